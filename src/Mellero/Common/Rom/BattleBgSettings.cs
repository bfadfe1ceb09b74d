/*
 * Serializes a battle background reference, a GUID plus two integer center coordinates, with save
 * writing them in the same order load reads them.
 */
using System;
using System.IO;

namespace Mellero.Common.Rom
{
    public class BattleBgSettings : IChunk
    {
        public Guid bgGuid;
        public int centerX;
        public int centerZ;

        public void load(BinaryReader reader)
        {
            this.bgGuid = Util.readGuid(reader);
            this.centerX = reader.ReadInt32();
            this.centerZ = reader.ReadInt32();
        }

        public void save(BinaryWriter writer)
        {
            // The field order here must match load exactly, because the stream carries no tags.
            writer.Write(this.bgGuid.ToByteArray());
            writer.Write(this.centerX);
            writer.Write(this.centerZ);
        }
    }
}
