/*
 * Holds a plain pair of float coordinates, X and Y, with a shared Zero value.
 */
namespace Microsoft.Xna.Framework
{
	public struct Vector2
	{
		public float X;
		public float Y;

		public static Vector2 Zero = new Vector2(0f, 0f);

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
