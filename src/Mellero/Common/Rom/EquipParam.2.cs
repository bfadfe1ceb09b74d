/*
 * Keeps per-item equipment settings (an item GUID and a fix type) keyed by GUID, and serializes
 * them as a count followed by key/chunk pairs. GetParam creates an entry on first access, so
 * callers always get a non-null Param.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.Rom
{
    public class EquipParam : IChunk
    {
        public class Param : IChunk
        {
            public Guid ItemId { get; set; }
            public Cast.EquipFixType FixType { get; set; }

            public void save(BinaryWriter writer)
            {
                writer.Write(ItemId.ToByteArray());
                writer.Write((byte)FixType);
            }

            public void load(BinaryReader reader)
            {
                ItemId = Util.readGuid(reader);
                FixType = (Cast.EquipFixType)reader.ReadByte();
            }
        }


        public Param GetParam(Guid inId)
        {
            Param param;
            // A missing key adds a new default Param to the dictionary, so simply reading a key
            // also adds an entry that save will write.
            if (!ParamDic.TryGetValue(inId, out param))
            {
                param = ParamDic[inId] = new Param();
            }
            return param;
        }

        public void RemoveParam(Guid inId)
        {
            ParamDic.Remove(inId);
        }



        private Dictionary<Guid, Param> ParamDic { get; set; } = new Dictionary<Guid, Param>();

        public void save(BinaryWriter writer)
        {
            // Entries are written in dictionary enumeration order; load does not depend on that
            // order.
            writer.Write(ParamDic.Count);
            foreach (var param in ParamDic)
            {
                writer.Write(param.Key.ToByteArray());
                RomItem.writeChunk(writer, param.Value);
            }
        }

        public void load(BinaryReader reader)
        {
            var sz = reader.ReadInt32();
            // Cleared before reading. If the stream repeats a key, the later entry overwrites the
            // earlier one.
            ParamDic.Clear();
            for (int i = 0; i < sz; ++i)
            {
                var key = Util.readGuid(reader);
                var param = new Param();
                RomItem.readChunk(reader, param);
                ParamDic[key] = param;
            }
        }
    }
}
