/*
 * Converts between radians and degrees using Pi stored as a float.
 */
namespace Microsoft.Xna.Framework
{
	public static class MathHelper
	{
		public const float Pi = 3.14159274f;

		public static float ToDegrees(float radians)
		{
			return radians * (180f / Pi);
		}

		public static float ToRadians(float degrees)
		{
			return degrees * (Pi / 180f);
		}
	}
}
