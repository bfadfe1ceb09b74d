/*
 * Primitive topologies: points, lines, line strip, triangles, triangle strip and triangle fan.
 */
namespace SharpZalvabexGfx
{
	public enum PrimitiveType
	{
		Points,
		Lines,
		LineStrip,
		Triangles,
		TriangleStrip,
		TriangleFan
	}
}
