using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// A map record: the events placed on it and the camera it starts with.
	/// </summary>
	public class Map : RomItem
	{
		public Guid mapCamera;
		public List<EventRef> events = new List<EventRef>();

		/// <summary>
		/// One event placed on the map, by the event's guid.
		/// </summary>
		public class EventRef : IChunk
		{
			public Guid guId;

			public void save(BinaryWriter writer)
			{
				writer.Write(guId.ToByteArray());
			}

			public void load(BinaryReader reader)
			{
				guId = Util.readGuid(reader);
			}
		}

		/// <summary>
		/// The battle backdrop of a map and where its centre lies; a RomItem so that it copies
		/// through RomItem.Clone.
		/// </summary>
		public class BattleSetting : RomItem
		{
			public Guid battleBg;
			public int battleBgCenterX;
			public int battleBgCenterZ;

			public override void save(BinaryWriter writer)
			{
				base.save(writer);
				writer.Write(battleBg.ToByteArray());
				writer.Write(battleBgCenterX);
				writer.Write(battleBgCenterZ);
			}

			public override void load(BinaryReader reader)
			{
				base.load(reader);
				battleBg = Util.readGuid(reader);
				battleBgCenterX = reader.ReadInt32();
				battleBgCenterZ = reader.ReadInt32();
			}
		}

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(mapCamera.ToByteArray());
			GameSettings.writeList(writer, events);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			mapCamera = Util.readGuid(reader);
			GameSettings.readList(reader, events);
		}
	}
}
