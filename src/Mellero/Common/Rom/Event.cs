using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// An event: a list of sheets, each with the conditions that enable it, a graphic and the
	/// script it runs.
	/// </summary>
	public class Event : RomItem
	{
		public List<Sheet> sheetList = new List<Sheet>();

		/// <summary>
		/// The record (item, skill...) this event was made for.
		/// </summary>
		public Guid ParentGuid { get; set; }

		/// <summary>
		/// The cast this event belongs to.
		/// </summary>
		public Guid CastGuid { get; set; }

		/// <summary>
		/// Text of the template the event was made from, one "key:value" line each.
		/// </summary>
		public string templateInfo = "";

		public Sheet FirstSheet
		{
			get { return sheetList.Count > 0 ? sheetList[0] : null; }
		}

		/// <summary>
		/// Adds a sheet with a new, empty script, which goes into the catalog.
		/// </summary>
		public void addNewSheet(Catalog catalog, string name, Script.Trigger trigger)
		{
			var script = new Script();
			script.name = name;
			catalog.addItem(script, Catalog.OVERWRITE_RULES.NEVER);
			sheetList.Add(new Sheet { name = name, trigger = trigger, script = script.guId });
		}

		public class Sheet : IChunk
		{
			public string name = "";
			public Script.Trigger trigger;
			public Guid graphic;
			public Guid script;
			public List<Condition> condList = new List<Condition>();

			public void save(BinaryWriter writer)
			{
				writer.Write(name);
				writer.Write((int)trigger);
				writer.Write(graphic.ToByteArray());
				writer.Write(script.ToByteArray());
				GameSettings.writeList(writer, condList);
			}

			public void load(BinaryReader reader)
			{
				name = reader.ReadString();
				trigger = (Script.Trigger)reader.ReadInt32();
				graphic = Util.readGuid(reader);
				script = Util.readGuid(reader);
				GameSettings.readList(reader, condList);
			}
		}

		/// <summary>
		/// One condition. Variable conditions name their variable (local to the event when local
		/// is set, or by a numeric index from older data while index is not negative); battle AI
		/// conditions keep their range in index..option, their comparison or target in cond and
		/// the record they test in refGuid. ActionInfo and AISheet save it without a chunk frame, so
		/// its fields are read back in the same order whatever follows.
		/// </summary>
		public class Condition : IChunk
		{
			public enum Type
			{
				COND_TYPE_SWITCH,
				COND_TYPE_VARIABLE_OLD,
				COND_TYPE_VARIABLE,
				COND_TYPE_STRVARIABLE,
				COND_TYPE_ARRAY_SW,
				COND_TYPE_ARRAY_VAR,
				COND_TYPE_ARRAY_STRVAR,
				COND_TYPE_OR,
				COND_TYPE_BATTLEAI_HP,
				COND_TYPE_BATTLEAI_MP,
				COND_TYPE_BATTLEAI_LEVEL,
				COND_TYPE_BATTLEAI_TURN,
				COND_TYPE_BATTLEAI_STATE,
				COND_TYPE_BATTLEAI_CONSUMPTION,
				COND_TYPE_BATTLEAI_DISTANCE,
				COND_TYPE_BATTLEAI_EQUIPMENT,
				COND_TYPE_BATTLEAI_CLASS,
				COND_TYPE_BATTLEAI_STATUS,
			}

			public Type type;
			public int index = -1;
			public int option;
			public Script.Command.ConditionType cond;
			public bool local;
			public string name = "";
			public string pointerName = "";
			public Guid refGuid;
			public List<Script.Attr> attrList = new List<Script.Attr>();

			public void save(BinaryWriter writer)
			{
				writer.Write((int)type);
				writer.Write(index);
				writer.Write(option);
				writer.Write((int)cond);
				writer.Write(local);
				writer.Write(name);
				writer.Write(pointerName);
				writer.Write(refGuid.ToByteArray());
				Script.Attr.writeList(writer, attrList);
			}

			public void load(BinaryReader reader)
			{
				type = (Type)reader.ReadInt32();
				index = reader.ReadInt32();
				option = reader.ReadInt32();
				cond = (Script.Command.ConditionType)reader.ReadInt32();
				local = reader.ReadBoolean();
				name = reader.ReadString();
				pointerName = reader.ReadString();
				refGuid = Util.readGuid(reader);
				attrList = Script.Attr.readList(reader);
			}
		}

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(ParentGuid.ToByteArray());
			writer.Write(CastGuid.ToByteArray());
			writer.Write(templateInfo);
			GameSettings.writeList(writer, sheetList);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			ParentGuid = Util.readGuid(reader);
			CastGuid = Util.readGuid(reader);
			templateInfo = reader.ReadString();
			GameSettings.readList(reader, sheetList);
		}
	}
}
