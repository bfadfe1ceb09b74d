/*
 * Horizontal text alignment: left, center or right, with left as the zero default.
 */
namespace SharpZalvabexGfx
{
	public enum HTEXTALIGN
	{
		kALIGN_HLEFT,
		kALIGN_HCENTER,
		kALIGN_HRIGHT
	}
}
