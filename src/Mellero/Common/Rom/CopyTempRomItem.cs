/*
 * Stores a list of Guids and saves it after the base RomItem fields as an Int32 count followed by
 * the 16 bytes of each Guid.
 */
namespace Mellero.Common.Rom
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    public class CopyTempRomItem : RomItem
    {
        List<Guid> IdList { get; set; } = new List<Guid>();

        public CopyTempRomItem() { }
        public CopyTempRomItem(List<Guid> inIdList)
        {
            this.IdList.AddRange(inIdList);
            // Remove drops one Guid.Empty per call and returns false once none is left, so the
            // empty loop strips every empty id.
            while (IdList.Remove(Guid.Empty)) { }
        }

        public CopyTempRomItem(List<RomItem> inRomList) : this(inRomList.Select(x => x.guId).ToList()) { }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(IdList.Count);
            foreach(Guid id in IdList)
            {
                writer.Write(id.ToByteArray());
            }
        }
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            int count = reader.ReadInt32();
            // The list is replaced rather than appended to, so loading into an instance that
            // already has ids keeps none of the old ones.
            IdList = new List<Guid>(count);
            for(int i = 0; i < count; i++)
            {
                IdList.Add(Util.readGuid(reader));
            }
        }
    }
}
