/*
 * Resource item with no data of its own: load and save only call ResourceItem, so its record is
 * exactly the base record.
 */
using System.IO;
using System.Xml.Serialization;

namespace Mellero.Common.Resource
{
    public class Lut : ResourceItem
    {
        public override void load(BinaryReader reader)
        {
            base.load(reader);
        }
        public override void save(BinaryWriter writer)
        {
            base.save(writer);
        }
    }
}
