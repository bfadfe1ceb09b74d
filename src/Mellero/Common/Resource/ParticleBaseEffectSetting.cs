/*
 * An effect setting that stores a sound GUID, a time and three target choices, kept separate from
 * the base class's stored fields, while its used-GUID list extends the base one.
 */
using System;
using System.IO;

namespace Mellero.Common.Resource
{
	public class ParticleBaseEffectSetting : Character2DAnimSet
	{
		public enum TargetType : int
		{
			TARGET,
			SOURCE,
			SOURSE_TO_TARGET,
			TARGET_TO_SOURCE,
		}

		public Guid se;
		public float time;
		public TargetType start = TargetType.TARGET;
		public TargetType end = TargetType.TARGET;
		public TargetType direction = TargetType.TARGET;

		/// <summary>
		/// Record layout is the 16 GUID bytes, a 4-byte float, then start, end and direction as one
		/// byte each, for 23 bytes in all; save writes the same order.
		/// </summary>
		public override void load( BinaryReader reader )
		{
			se = Util.readGuid( reader );
			time = reader.ReadSingle();
			// Each TargetType round-trips through one byte, which covers the four values 0 to 3.
			start = (TargetType)reader.ReadByte();
			end = (TargetType)reader.ReadByte();
			direction = (TargetType)reader.ReadByte();
		}
		public override void save( BinaryWriter writer )
		{
			writer.Write( se.ToByteArray() );
			writer.Write( time );
			writer.Write( (byte)start );
			writer.Write( (byte)end );
			writer.Write( (byte)direction );
		}
		public override void saveUsedGUID( BinaryWriter writer, bool inIncludeChildUseRomGUID )
		{
			base.saveUsedGUID( writer, inIncludeChildUseRomGUID );
			// An empty GUID is skipped, so nothing is written for it.
			if( se != Guid.Empty )
				writer.Write( se.ToByteArray() );
		}
	}
}
