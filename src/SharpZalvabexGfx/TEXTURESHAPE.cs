/*
 * Texture shape: 2D, cube or 3D, with k2D as the zero default.
 */
namespace SharpZalvabexGfx
{
	public enum TEXTURESHAPE
	{
		k2D,
		kCube,
		k3D
	}
}
