/*
 * Vertical text alignment: top, center or bottom, with top as the zero default.
 */
namespace SharpZalvabexGfx
{
	public enum VTEXTALIGN
	{
		kALIGN_VTOP,
		kALIGN_VCENTER,
		kALIGN_VBOTTOM
	}
}
