/*
 * Blend presets; kCOUNT is 6, which equals the number of presets before it.
 */
namespace SharpZalvabexGfx
{
	public enum BLENDTYPE
	{
		kOPAQUE,
		kALPHA,
		kADD,
		kSUB,
		kMODULATE,
		kPREMULTIPLIED,
		kCOUNT
	}
}
