/*
 * Algorithm choice of VIEW, VIEWADJUST or LINEAR, with VIEW at zero as the default.
 */
namespace SharpZalvabexGfx
{
	public enum SSAOALGORITHM
	{
		VIEW,
		VIEWADJUST,
		LINEAR
	}
}
