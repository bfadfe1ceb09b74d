/*
 * Debug draw outcome of None or LackOfVertexBuffer, with None as the default.
 */
namespace SharpZalvabexPhysics
{
	public enum DebugDrawError
	{
		None,
		LackOfVertexBuffer
	}
}
