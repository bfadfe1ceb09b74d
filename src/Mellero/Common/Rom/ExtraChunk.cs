/*
 * A RomItem that holds a Guid, a byte buffer with one serialized IChunk, and a TaggedData chunk.
 * writeChunk serializes a chunk into the buffer and readChunk parses that buffer back into a given
 * chunk. save and load then persist the id, the buffer length, the buffer bytes and the data, in
 * that order.
 */
using System;
using System.IO;
using System.Linq;

namespace Mellero.Common.Rom
{
    public class ExtraChunk : RomItem
    {
        internal Guid id;
        private byte[] buffer = new byte[0];
        // タグ付きデータ
        public Mellero.Common.common.TaggedData data = new Mellero.Common.common.TaggedData();
        public ExtraChunk(Guid chunkId)
        {
            this.id = chunkId;
        }
        public ExtraChunk() { }
        public Guid GetChunkId()
        {
            return id;
        }
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            id = Util.readGuid(reader);
            int sz = reader.ReadInt32();
            // The length prefix lets load read the buffer without knowing which chunk type is
            // stored in it.
            buffer = reader.ReadBytes(sz);
            Rom.RomItem.readChunk(reader, data);
        }
        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(id.ToByteArray());
            writer.Write(buffer.Length);
            writer.Write(buffer);
            Rom.RomItem.writeChunk(writer, data);
        }
        public void readChunk(IChunk chunk)
        {
            using (var ms = new MemoryStream(buffer))
            {
                using (var reader = new BinaryReader(ms))
                {
                    Rom.RomItem.readChunk(reader, chunk);
                }
            }
        }
        public void writeChunk(IChunk chunk)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    Rom.RomItem.writeChunk(writer, chunk);
                    // Each call replaces the buffer, so only the chunk written last is kept.
                    buffer = ms.ToArray();
                }
            }
        }
    }
}
