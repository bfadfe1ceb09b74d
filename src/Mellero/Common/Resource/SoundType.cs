/*
 * Sound format tag, either WAV or OGG, with SOUND_WAV at zero.
 */
namespace Mellero.Common.Resource
{
	public enum SoundType
	{
		SOUND_WAV,
		SOUND_OGG
	}
}
