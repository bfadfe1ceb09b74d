/*
 * Result of a containment test: Disjoint, Contains or Intersects, with Disjoint as the default.
 */
namespace Microsoft.Xna.Framework
{
	public enum ContainmentType
	{
		Disjoint,
		Contains,
		Intersects
	}
}
