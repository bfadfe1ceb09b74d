/*
 * Contract for items written with a BinaryWriter and read back using a BinaryReader plus a
 * Catalog.
 */
using System.IO;

namespace Mellero.Common.GameData
{
	internal interface IGameDataItem
	{
		void save(BinaryWriter writer);

		void load(Catalog catalog, BinaryReader reader);
	}
}
