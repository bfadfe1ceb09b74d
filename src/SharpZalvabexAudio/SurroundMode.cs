/*
 * Audio surround choice of None, Binaural or Planar, with None as the default.
 */
namespace SharpZalvabexAudio
{
	public enum SurroundMode
	{
		None,
		Binaural,
		Planar
	}
}
