/*
 * Keeps per-formation equipment settings as a map from an item guid to a Param holding an item id
 * and a fixed-equipment type. GetParam creates and stores an entry on first access, so reading a
 * missing id also adds it and it will be saved. save writes the entry count and then, for each
 * entry, the key bytes followed by the Param chunk; load clears the map and reads the same layout
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Formation毎の装備設定を保持します。
    /// </summary>
    public class EquipParam : IChunk
    {
        /// <summary>
        /// 装備設定情報を取得します。
        /// </summary>
        /// <param name="inId">ItemId</param>
        /// <returns>対象アイテムのGuidから特定された設定情報</returns>
        public Param GetParam(Guid inId)
        {
            Param param;
            // On a miss a new Param is stored under the id before returning, so later saves
            // include it.
            if (!ParamDic.TryGetValue(inId, out param))
            {
                param = ParamDic[inId] = new Param();
            }
            return param;
        }

        /// <summary>
        /// 装備設定情報を削除します。
        /// </summary>
        /// <param name="inId"></param>
        public void RemoveParam(Guid inId)
        {
            ParamDic.Remove(inId);
        }

        private Dictionary<Guid, Param> ParamDic { get; set; } = new Dictionary<Guid, Param>();

        public EquipParam()
        {
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(ParamDic.Count);
            // Entries are written in the dictionary's enumeration order.
            foreach (KeyValuePair<Guid, Param> pair in ParamDic)
            {
                writer.Write(pair.Key.ToByteArray());
                RomItem.writeChunk(writer, pair.Value);
            }
        }

        public void load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            // Clearing first means the loaded data fully replaces earlier entries; a repeated key
            // in the stream keeps the last value read.
            ParamDic.Clear();
            for (int i = 0; i < count; i++)
            {
                Guid key = Util.readGuid(reader);
                var value = new Param();
                RomItem.readChunk(reader, value);
                ParamDic[key] = value;
            }
        }


        /// <summary>
        /// 装備品に関する設定情報を保持します。
        /// </summary>
        public class Param : IChunk
        {
            /// <summary>
            /// Npc/Weaponデータから参照ができます。
            /// </summary>
            public Guid ItemId
            {
                get;
                set;
            }

            /// <summary>
            /// 固定装備タイプを保持します。
            /// </summary>
            /// <remarks>ユーザ操作による変更は不可能です。</remarks>
            public Mellero.Common.Rom.Cast.EquipFixType FixType
            {
                get; set;
            }

            public Param()
            {

            }

            public void save(BinaryWriter writer)
            {
                writer.Write(ItemId.ToByteArray());
                // FixType is stored as one byte, so only values in 0..255 survive a round trip
                // unchanged.
                writer.Write((byte)FixType);
            }

            public void load(BinaryReader reader)
            {
                ItemId = Util.readGuid(reader);
                FixType = (Cast.EquipFixType)reader.ReadByte();
            }
        }
    }
}
