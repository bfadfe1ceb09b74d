using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Icon sheet of the older format. Model.convertToResourceAll turns user sheets into textures
    /// sliced in 32 by 32 pixel cells; records point at one cell through Ref.
    /// </summary>
    public class Icon : ResourceItem
    {
        /// <summary>
        /// Old system icon sheet ids mapped to the ids that replace them, applied to records saved
        /// before rom version 25.
        /// </summary>
        public static Dictionary<Guid, Guid> SystemIconReplaceDic = new Dictionary<Guid, Guid>();

        /// <summary>
        /// A cell of an icon sheet: the sheet id and the cell index x. Stored as the 16 id bytes
        /// followed by x as an Int32.
        /// </summary>
        public class Ref
        {
            public Guid guId;
            public int x;

            public Ref()
            {
            }

            public Ref(BinaryReader reader)
            {
                guId = Util.readGuid(reader);
                x = reader.ReadInt32();
            }

            public void save(BinaryWriter writer)
            {
                writer.Write(guId.ToByteArray());
                writer.Write(x);
            }
        }
    }
}
