/*
 * Names an equipment position with its own GUID and a BaseId GUID, stored after the base RomItem
 * data as 16 raw bytes.
 */
using System;
using System.IO;

namespace Mellero.Common.Rom
{
    public class EquipPositionInfo : RomItem
    {
        public Guid BaseId { get; set; }

        public EquipPositionInfo() { }
        /// <summary>
        /// Sets guId and name directly, so the item is complete without a load.
        /// </summary>
        public EquipPositionInfo(Guid inId, string inName, Guid inBaseId)
        {
            this.guId = inId;
            this.name = inName;
            this.BaseId = inBaseId;
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(BaseId.ToByteArray());
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            BaseId = Util.readGuid(reader);
        }
    }
}
