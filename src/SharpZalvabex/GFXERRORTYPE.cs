/*
 * Graphics error categories; kNONE is zero and the default value.
 */
namespace SharpZalvabex
{
	public enum GFXERRORTYPE
	{
		kNONE,
		kBUFFER,
		kTEXTURE,
		kVIEWPORT,
		kSURFACE,
		kSHADER,
		kMOTION
	}
}
