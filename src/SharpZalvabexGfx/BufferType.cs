/*
 * Buffer kinds: vertex, index, uniform, shader storage, copy read and copy write.
 */
using System;

namespace SharpZalvabexGfx
{
	public enum BufferType
	{
		Vertex,
		Index,
		Uniform,
		ShaderStorage,
		CopyRead,
		CopyWrite
	}
}
