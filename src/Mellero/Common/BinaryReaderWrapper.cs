using System;
using System.IO;
using System.Text;

namespace Mellero.Common
{
    /// <summary>
    /// The reader RomItem.readChunk gives each chunk: it knows where the chunk lies in the file and which item is being read.
    /// </summary>
    public class BinaryReaderWrapper : BinaryReader
    {
        /// <summary>
        /// Guid of the item being read.
        /// </summary>
        public static Guid currentGuid;

        /// <summary>
        /// Set while a loader reads a property name rather than data.
        /// </summary>
        public static bool sTemporaryIgnore;

        /// <summary>
        /// File offset of this chunk's first byte.
        /// </summary>
        public long currentOffsetBias;

        public BinaryReaderWrapper(Stream input, Encoding encoding) : base(input, encoding)
        {
        }
    }
}
