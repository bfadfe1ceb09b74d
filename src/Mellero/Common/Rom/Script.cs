using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// An event script: a list of commands, each a function type with its attributes.
	/// </summary>
	public class Script : RomItem
	{
		/// <summary>
		/// What starts an event sheet.
		/// </summary>
		public enum Trigger
		{
			TALK,
			GETITEM,
		}

		public List<Command> commands = new List<Command>();

		public class Command : IChunk
		{
			public enum FuncType
			{
				SWITCH,
				IFSWITCH,
				IFVARIABLE,
				HLVARIABLE,
				STRING_VARIABLE,
				IF_STRING_VARIABLE,
				CHANGE_STRING_VARIABLE,
				GET_TERRAIN,
				PLMOVE,
				SPPICTURE,
				SPTEXT,
				SPMOVE,
				BTL_HEAL,
			}

			public enum ConditionType
			{
				EQUAL_LOWER,
			}

			/// <summary>
			/// Where GET_TERRAIN takes its position from.
			/// </summary>
			public enum FuncTerrainMode
			{
				MODE_PLAYER_POS,
				MODE_EVENT_POS,
				MODE_VARIABLE_POS,
			}

			/// <summary>
			/// Where HLVARIABLE takes its value from.
			/// </summary>
			public enum VarSourceType
			{
				VARIABLE,
				VARIABLE_REF,
			}

			public FuncType type;
			public List<Attr> attrList = new List<Attr>();

			public void save(BinaryWriter writer)
			{
				writer.Write((int)type);
				Attr.writeList(writer, attrList);
			}

			public void load(BinaryReader reader)
			{
				type = (FuncType)reader.ReadInt32();
				attrList = Attr.readList(reader);
			}
		}

		/// <summary>
		/// One argument of a command. In the stream each attribute is its kind (the position of its
		/// class in kinds) followed by its own fields.
		/// </summary>
		public abstract class Attr : IChunk
		{
			private static readonly Type[] kinds =
			{
				typeof(IntAttr), typeof(StringAttr), typeof(GuidAttr), typeof(VariableAttr),
				typeof(LocalVariableAttr), typeof(ArrayVariableAttr), typeof(ConditionAttr), typeof(SpotAttr),
			};

			public virtual int GetInt()
			{
				return 0;
			}

			public virtual string GetString()
			{
				return "";
			}

			public virtual Guid GetGuid()
			{
				return Guid.Empty;
			}

			public abstract void save(BinaryWriter writer);

			public abstract void load(BinaryReader reader);

			internal static void write(BinaryWriter writer, Attr attr)
			{
				writer.Write(Array.IndexOf(kinds, attr.GetType()));
				attr.save(writer);
			}

			internal static Attr read(BinaryReader reader)
			{
				var attr = (Attr)Activator.CreateInstance(kinds[reader.ReadInt32()]);
				attr.load(reader);
				return attr;
			}

			internal static void writeList(BinaryWriter writer, List<Attr> list)
			{
				writer.Write(list.Count);
				foreach (var attr in list)
				{
					write(writer, attr);
				}
			}

			internal static List<Attr> readList(BinaryReader reader)
			{
				var list = new List<Attr>();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					list.Add(read(reader));
				}
				return list;
			}
		}

		public class IntAttr : Attr
		{
			public int value;

			public override int GetInt()
			{
				return value;
			}

			public override void save(BinaryWriter writer)
			{
				writer.Write(value);
			}

			public override void load(BinaryReader reader)
			{
				value = reader.ReadInt32();
			}
		}

		/// <summary>
		/// An attribute whose value is a text: StringAttr holds the text itself, the variable
		/// attributes a variable's name.
		/// </summary>
		public abstract class TextAttr : Attr
		{
			public string value = "";

			public override string GetString()
			{
				return value;
			}

			public override void save(BinaryWriter writer)
			{
				writer.Write(value);
			}

			public override void load(BinaryReader reader)
			{
				value = reader.ReadString();
			}
		}

		public class StringAttr : TextAttr
		{
		}

		public class GuidAttr : Attr
		{
			public Guid value;

			public override Guid GetGuid()
			{
				return value;
			}

			public override void save(BinaryWriter writer)
			{
				writer.Write(value.ToByteArray());
			}

			public override void load(BinaryReader reader)
			{
				value = Util.readGuid(reader);
			}
		}

		/// <summary>
		/// A global variable named by value.
		/// </summary>
		public class VariableAttr : TextAttr
		{
			public VariableAttr()
			{
			}

			public VariableAttr(string name)
			{
				value = name;
			}
		}

		/// <summary>
		/// A variable local to the event that runs the script.
		/// </summary>
		public class LocalVariableAttr : TextAttr
		{
			public LocalVariableAttr()
			{
			}

			public LocalVariableAttr(string name)
			{
				value = name;
			}
		}

		/// <summary>
		/// An element of a global array variable: the array's name is value, the element index is
		/// pointer (a number or another variable).
		/// </summary>
		public class ArrayVariableAttr : VariableAttr
		{
			public Attr pointer = new IntAttr();

			public override void save(BinaryWriter writer)
			{
				base.save(writer);
				write(writer, pointer);
			}

			public override void load(BinaryReader reader)
			{
				base.load(reader);
				pointer = read(reader);
			}
		}

		public class ConditionAttr : Attr
		{
			public List<Event.Condition> condList = new List<Event.Condition>();

			public override void save(BinaryWriter writer)
			{
				GameSettings.writeList(writer, condList);
			}

			public override void load(BinaryReader reader)
			{
				GameSettings.readList(reader, condList);
			}
		}

		/// <summary>
		/// A spot (a numbered place) on a map.
		/// </summary>
		public class SpotAttr : Attr
		{
			public Guid mapGuid;
			public int id;

			public override void save(BinaryWriter writer)
			{
				writer.Write(mapGuid.ToByteArray());
				writer.Write(id);
			}

			public override void load(BinaryReader reader)
			{
				mapGuid = Util.readGuid(reader);
				id = reader.ReadInt32();
			}
		}

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			GameSettings.writeList(writer, commands);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			GameSettings.readList(reader, commands);
		}
	}
}
