/*
 * Vertex layout that stores position, two texture coordinate pairs, normal and tangent as 16-bit
 * unsigned components, and color as one float.
 */
using SharpZalvabexMath;

namespace SharpZalvabexGfx
{
	public struct VertexPositionNormalMapTexture2ColorCompressed
	{
		public ushort posx;

		public ushort posy;

		public ushort posz;

		public ushort posw;

		public float color;

		public ushort tc0x;

		public ushort tc0y;

		public ushort tc1x;

		public ushort tc1y;

		public ushort nrmx;

		public ushort nrmy;

		public ushort nrmz;

		public ushort nrmw;

		public ushort tanx;

		public ushort tany;

		public ushort tanz;

		public ushort tanw;
	}
}
