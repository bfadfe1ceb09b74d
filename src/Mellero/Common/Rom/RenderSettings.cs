using System.IO;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// Render settings of a skit camera. No field of it is read here, so it stores nothing; the
	/// chunk framing around it skips whatever a stored chunk holds.
	/// </summary>
	public class RenderSettings : IChunk
	{
		public void save(BinaryWriter writer)
		{
		}

		public void load(BinaryReader reader)
		{
		}
	}
}
