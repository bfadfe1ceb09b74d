/*
 * Extension methods for chunks. CopyFrom copies one chunk into another by saving it to memory and
 * loading it back. writeChunk and readChunk let any BinaryWriter or BinaryReader frame a chunk by
 * handing it to RomItem's static writeChunk and readChunk.
 */
using System.IO;

namespace Mellero.Common.Rom
{
    public static class IChunkExtensions
    {
        /// <summary>
        /// オブジェクトをコピーする
        /// </summary>
        /// <param name="dest"></param>
        /// <param name="src"></param>
        public static void CopyFrom(this IChunk dest, IChunk src)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            using (var reader = new BinaryReader(stream))
            {
                src.save(writer);
                // The writer and reader share one stream, so it must be rewound before load can
                // read the bytes that save just wrote.
                stream.Seek(0, SeekOrigin.Begin);
                dest.load(reader);
            }
        }

        public static void writeChunk(this BinaryWriter writer, IChunk chunk)
        {
            RomItem.writeChunk(writer, chunk);
        }

        public static void readChunk(this BinaryReader reader, IChunk chunk)
        {
            RomItem.readChunk(reader, chunk);
        }
    }
}
