/*
 * A BinaryWriter that also keeps a list of the items already written through it.
 * RomItem.saveUsedGUID uses that list to skip an item it meets again during the same write.
 */
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace Mellero.Common.Rom
{
    public class CheckProcessedRomBinaryWriter : BinaryWriter
    {
        public CheckProcessedRomBinaryWriter() : base()
        {

        }
        public CheckProcessedRomBinaryWriter(Stream stream) : base(stream)
        {
        }
        public CheckProcessedRomBinaryWriter(Stream output, Encoding encoding, bool leaveOpen) : base(output, encoding, leaveOpen)
        {
        }

        public List<RomItem> ProcessedRomList { get; private set; } = new List<RomItem>();
    }
}
