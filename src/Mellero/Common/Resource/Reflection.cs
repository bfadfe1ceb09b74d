/*
 * Resource item that adds nothing to ResourceItem: load and save only call the base, so its stream
 * layout is just the base record.
 */
using System.IO;
using System.Xml.Serialization;

namespace Mellero.Common.Resource
{
    public class Reflection : ResourceItem
    {
        public Reflection()
        {
        }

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
