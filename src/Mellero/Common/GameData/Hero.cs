using System;
using System.IO;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// A party member in a save: the cast it is made from, its level and experience. Stored as
    /// the cast id, level and exp.
    /// </summary>
    public class Hero : IGameDataItem
    {
        public const int MAX_LEVEL = 99;

        public Rom.Cast rom;
        public int level = 1;
        public int exp;

        public void save(BinaryWriter writer)
        {
            writer.Write(rom?.guId.ToByteArray() ?? Guid.Empty.ToByteArray());
            writer.Write(level);
            writer.Write(exp);
        }

        public void load(Catalog catalog, BinaryReader reader)
        {
            rom = catalog.getItemFromGuid(Util.readGuid(reader)) as Rom.Cast;
            level = reader.ReadInt32();
            exp = reader.ReadInt32();
        }
    }
}
