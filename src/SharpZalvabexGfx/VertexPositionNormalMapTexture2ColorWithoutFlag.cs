/*
 * Full-precision vertex holding position, two texture coordinates, color, normal and tangent as
 * vectors.
 */
using SharpZalvabexMath;

namespace SharpZalvabexGfx
{
	public struct VertexPositionNormalMapTexture2ColorWithoutFlag
	{
		public Vector3 pos;

		public Vector2 tc;

		public Vector2 tc2;

		public Color color;

		public Vector3 normal;

		public Vector3 tangent;
	}
}
