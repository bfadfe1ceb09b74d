/*
 * Unit that saves to a BinaryWriter and loads from a BinaryReader; unlike IGameDataItem, load
 * takes no Catalog.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public interface IChunk
	{
		void save(BinaryWriter writer);

		void load(BinaryReader reader);
	}
}
