/*
 * A resource item that stores two one-byte division counts, both defaulting to 1, after the base
 * fields.
 */
using System.IO;
using System.Windows.Forms;

namespace Mellero.Common.Resource
{
    public class EffectSource : ResourceItem
    {
        public byte xDiv = 1;
        public byte yDiv = 1;

		public override void save( BinaryWriter writer )
		{
			base.save( writer );
			// These two bytes follow the base fields, and load must read them back in this same
			// order.
			writer.Write( xDiv );
			writer.Write( yDiv );
		}

		public override void load( BinaryReader reader )
		{
			base.load( reader );
			xDiv = reader.ReadByte();
			yDiv = reader.ReadByte();
		}
	}
}
