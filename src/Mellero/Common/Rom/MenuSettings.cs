using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// The menu of a layout screen: its items (each with sub-items), how many lines it shows and
	/// the screen resolution its positions and sizes are given in.
	/// </summary>
	public class MenuSettings : IChunk
	{
		public Guid guId = Guid.NewGuid();
		public List<MenuItem> items = new List<MenuItem>();
		public int maxLineNum;
		public int lineOffset;
		public Vector2 resolution;

		public MenuSettings()
		{
		}

		/// <summary>
		/// A deep copy with a new guid.
		/// </summary>
		public MenuSettings(MenuSettings inSrc)
		{
			if (inSrc != null)
			{
				this.CopyFrom(inSrc);
			}
			guId = Guid.NewGuid();
		}

		public class MenuItem : IChunk
		{
			public enum ActionType
			{
				NONE, MAIN_MENU, ITEM, SKILL, EQUIP, SAVE,
				CONFIG, EXIT_APPLICATION, EVENT_COMMON_AND_CLOSE, CLOSE_LAYOUT, CLOSE_LAYOUT_DECIDE, MEMBER,
				DICTIONARY, MAP, ITEM_TARGET, EQUIPMENT_CATEGOTY, EQUIPMENT_SELECT_ITEM, SKILL_SELECT,
				SKILL_TARGET, SAVE_ASK, __, SHOP_SELECT, SHOP_BUY, SHOP_BUY_QUANTITY,
				SHOP_SELL, SHOP_SELL_QUANTITY, START_NEW_GAME, LOAD_GAME, CHANGE_BGM_VOLUME, CHANGE_SE_VOLUME,
				CHANGE_MESSAGE_SPEED, CHANGE_CURSOR_POSITION, RESTORE_CONFIG, STATUS, DECIDE, CANCEL,
				MEMBER_SELECT, RESERVE_SELECT, SHOP_CHANGE_AMOUNT, SHOP_DECIDE, SHOW_MENU, SHOW_FREE_LAYOUT,
				ITEM_ENHANCE, ITEM_TRASH, ITEM_TRASH_ASK, ITEM_DICTIONARY, SKILL_DICTIONARY, RETURN_TITLE,
				SHOW_BACKLOG, INPUT_BINDING, INPUT_BINDING_AWAITING_INPUT, INPUT_BINDING_DECIDE, INPUT_BINDING_CANCEL, INPUT_BINDING_DEFAULT,
			}

			public enum LayoutType
			{
				TEXT_PANEL,
				IMAGE_PANEL,
				RENDER_PANEL,
			}

			public enum SortTypes
			{
				Database,
			}

			public Guid guid = Guid.NewGuid();
			public string name = "";
			/// <summary>
			/// The name in English.
			/// </summary>
			public string usName = "";
			public string text = "";
			/// <summary>
			/// The menu (MenuSettings.guId) the action opens.
			/// </summary>
			public Guid openMenu;
			public LayoutType layoutType;
			public Guid image;
			public string SearchTag = "";
			public string sliderVariable = "";
			public Vector2 position;
			public Vector2 size;
			/// <summary>
			/// The conditions under which the item shows.
			/// </summary>
			public Script.ConditionAttr visibilitySwitch = new Script.ConditionAttr();
			public List<MenuItem> subItems = new List<MenuItem>();

			public void save(BinaryWriter writer)
			{
				writer.Write(guid.ToByteArray());
				writer.Write(name);
				writer.Write(usName);
				writer.Write(text);
				writer.Write(openMenu.ToByteArray());
				writer.Write((int)layoutType);
				writer.Write(image.ToByteArray());
				writer.Write(SearchTag);
				writer.Write(sliderVariable);
				foreach (var v in new[] { position, size })
				{
					writer.Write(v.X);
					writer.Write(v.Y);
				}
				visibilitySwitch.save(writer);
				GameSettings.writeList(writer, subItems);
			}

			public void load(BinaryReader reader)
			{
				guid = Util.readGuid(reader);
				name = reader.ReadString();
				usName = reader.ReadString();
				text = reader.ReadString();
				openMenu = Util.readGuid(reader);
				layoutType = (LayoutType)reader.ReadInt32();
				image = Util.readGuid(reader);
				SearchTag = reader.ReadString();
				sliderVariable = reader.ReadString();
				position = new Vector2(reader.ReadSingle(), reader.ReadSingle());
				size = new Vector2(reader.ReadSingle(), reader.ReadSingle());
				visibilitySwitch.load(reader);
				GameSettings.readList(reader, subItems);
			}
		}

		/// <summary>
		/// Every item, each followed by its sub-items, depth first.
		/// </summary>
		public List<MenuItem> ParseAllItems()
		{
			var ret = new List<MenuItem>();
			void add(List<MenuItem> list)
			{
				foreach (var item in list)
				{
					ret.Add(item);
					add(item.subItems);
				}
			}
			add(items);
			return ret;
		}

		/// <summary>
		/// The images the items show, each once.
		/// </summary>
		public List<Guid> GetUsingResourceGuids()
		{
			return ParseAllItems().Select(x => x.image).Where(x => x != Guid.Empty).Distinct().ToList();
		}

		/// <summary>
		/// Scales the items' positions and sizes from the current resolution to inResolution, each
		/// axis by its own ratio or, with inVerticalScaling, both by the vertical one; the menu then
		/// is in inResolution. A menu with no resolution yet only takes the new one.
		/// </summary>
		public void ConvertItemParametersWithResolution(Vector2 inResolution, bool inChangePosition, bool inChangeSize, bool inVerticalScaling)
		{
			if (resolution.X > 0 && resolution.Y > 0)
			{
				float sy = inResolution.Y / resolution.Y;
				float sx = inVerticalScaling ? sy : inResolution.X / resolution.X;
				foreach (var item in ParseAllItems())
				{
					if (inChangePosition)
					{
						item.position = new Vector2(item.position.X * sx, item.position.Y * sy);
					}
					if (inChangeSize)
					{
						item.size = new Vector2(item.size.X * sx, item.size.Y * sy);
					}
				}
			}
			resolution = inResolution;
		}

		/// <summary>
		/// Items that open a menu found in inConversions (old menu guid to converted layout) open
		/// the converted layout's menu instead.
		/// </summary>
		public void ChangeOpenMenuGuid2ConvaertLayout(Dictionary<Guid, LayoutProperties.LayoutNode> inConversions)
		{
			foreach (var item in ParseAllItems())
			{
				if (inConversions.TryGetValue(item.openMenu, out var node))
				{
					item.openMenu = node.MenuSettings.guId;
				}
			}
		}

		public void save(BinaryWriter writer)
		{
			writer.Write(guId.ToByteArray());
			writer.Write(maxLineNum);
			writer.Write(lineOffset);
			writer.Write(resolution.X);
			writer.Write(resolution.Y);
			GameSettings.writeList(writer, items);
		}

		public void load(BinaryReader reader)
		{
			guId = Util.readGuid(reader);
			maxLineNum = reader.ReadInt32();
			lineOffset = reader.ReadInt32();
			resolution = new Vector2(reader.ReadSingle(), reader.ReadSingle());
			GameSettings.readList(reader, items);
		}
	}
}
