/*
 * A UTF-8 writer whose Type changes what RomItem.save writes. ExcludingName writes an empty name,
 * and any Type other than None writes an empty category, so byte comparisons ignore those fields.
 */
using System;
using System.IO;
using System.Text;

namespace Mellero.Common.Rom
{
    public class DiffCheckWriter : CheckProcessedRomBinaryWriter, IBinaryModifier
    {
        public enum DiffCheckType
        {
            None,
            ExcludingName,
            All,
        }

        public DiffCheckType Type { get; set; }

        public DiffCheckWriter(Stream inStream, DiffCheckType inType,bool leaveOpen = false)
            : base(inStream, System.Text.Encoding.UTF8, leaveOpen)
        {
            this.Type = inType;
        }
    }
}
