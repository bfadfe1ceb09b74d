/*
 * Texture filter of kNEAREST or kBILINEAR, with kNEAREST as the zero default.
 */
namespace SharpZalvabexGfx
{
	public enum TEXTUREFILTER
	{
		kNEAREST,
		kBILINEAR
	}
}
