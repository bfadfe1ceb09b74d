/*
 * Texture usage kind of kDefault, kNormal or k2D, with kDefault at zero.
 */
namespace SharpZalvabexGfx
{
	public enum TEXTUREUSAGE
	{
		kDefault,
		kNormal,
		k2D
	}
}
