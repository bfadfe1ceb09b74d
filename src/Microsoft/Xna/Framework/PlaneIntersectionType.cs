/*
 * Where a shape lies relative to a plane: Front, Back or Intersecting.
 */
namespace Microsoft.Xna.Framework
{
	public enum PlaneIntersectionType
	{
		Front,
		Back,
		Intersecting
	}
}
