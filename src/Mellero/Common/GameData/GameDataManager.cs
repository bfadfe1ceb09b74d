using System.IO;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// Nested save items are stored as an Int32 length and then the item, so a reader always
    /// lands after the item, whether it reads all of it or not.
    /// </summary>
    public static class GameDataManager
    {
        internal static void saveChunk(IGameDataItem item, BinaryWriter writer)
        {
            var stream = new MemoryStream();
            item.save(new BinaryWriter(stream));
            writer.Write((int)stream.Length);
            writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
        }

        internal static void readChunk(Catalog catalog, IGameDataItem item, BinaryReader reader)
        {
            int length = reader.ReadInt32();
            item.load(catalog, new BinaryReader(new MemoryStream(reader.ReadBytes(length))));
        }
    }
}
