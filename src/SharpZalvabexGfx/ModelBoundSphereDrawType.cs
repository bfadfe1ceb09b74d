/*
 * Which model bound spheres to draw: None, All, or only Selected ones.
 */
namespace SharpZalvabexGfx
{
	public enum ModelBoundSphereDrawType
	{
		None,
		All,
		Selected
	}
}
