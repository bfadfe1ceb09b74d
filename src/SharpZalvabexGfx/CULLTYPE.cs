/*
 * Culling modes in the same order as CullType, so values 0 to 3 line up between the two.
 */
namespace SharpZalvabexGfx
{
	public enum CULLTYPE
	{
		kBACK,
		kNONE,
		kFRONT,
		kDOUBLE
	}
}
