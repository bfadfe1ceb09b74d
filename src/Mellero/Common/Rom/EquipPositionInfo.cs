/*
 * Names an equipment position and links it by BaseId to another id; save and load add BaseId's 16
 * bytes after the base fields.
 */
using System;
using System.IO;

namespace Mellero.Common.Rom
{
    public class EquipPositionInfo : RomItem
    {
        public Guid BaseId
        {
            get;
            set;
        }

        public EquipPositionInfo()
        {
        }

        /// <summary>
        /// Sets the base item's id and name directly, then the link.
        /// </summary>
        public EquipPositionInfo(Guid inId, string inName, Guid inBaseId)
        {
            guId = inId;
            name = inName;
            BaseId = inBaseId;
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
