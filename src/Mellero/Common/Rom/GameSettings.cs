using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// The project's game settings: the cast status definitions, equipment slots, named formulas,
	/// variables, title music and the event lists.
	/// </summary>
	public class GameSettings : RomItem
	{
		/// <summary>
		/// Ids of the system statuses, in the order of StatusKeys (max HP, max MP, attack, defense,
		/// magic, speed, dexterity, evasion, poison-damage reduction).
		/// </summary>
		public static readonly Guid[] StatusIDs =
		{
			new Guid("C7A5B3D2-F721-4828-A120-1366E34C4BAE"),
			new Guid("E3283F48-0A73-4F6F-B87C-88671C6F3255"),
			new Guid("14E1F909-326B-4303-B53C-BFA0E25CBB6F"),
			new Guid("EE0E8455-E18F-4899-A722-F5459835CB2F"),
			new Guid("AC2B695B-4BEB-4A8A-A4EA-18673E8327AA"),
			new Guid("561C926C-E5CB-42C5-B5CE-AD280877E7A6"),
			new Guid("A7A18AE9-2D63-4F21-9152-D12EB0D9FECA"),
			new Guid("9322A987-8FA1-40C5-951B-C8B638D8FF8B"),
			new Guid("361136B9-3F00-462D-B62E-B1833AF2DAA2"),
		};
		public static readonly string[] StatusKeys = { "mhp", "mmp", "atk", "def", "mgc", "spd", "dex", "rcv", "pdrr" };
		private static readonly string[] StatusNames = { "Max HP", "Max MP", "Attack", "Defense", "Magic", "Speed", "Dexterity", "Evasion", "Poison Damage Reduction" };

		/// <summary>
		/// The equipment slots of older data, in their old order: weapon, shield, head, body and
		/// two accessories. They are also the ids of the default slots in EquipParamInfoList.
		/// </summary>
		public static readonly Guid[] EquipPositionIDs =
		{
			NItem.EquipWeaponID, NItem.EquipArmID, NItem.EquipHeadID, NItem.EquipBodyID, NItem.EquipAccessory1ID, NItem.EquipAccessory2ID,
		};

		public Guid maxHPStatusID { get { return StatusIDs[0]; } }
		public Guid maxMPStatusID { get { return StatusIDs[1]; } }
		public Guid powerStatusID { get { return StatusIDs[2]; } }
		public Guid vitalityStatusID { get { return StatusIDs[3]; } }
		public Guid magicStatusID { get { return StatusIDs[4]; } }
		public Guid speedStatusID { get { return StatusIDs[5]; } }
		public Guid dexterityStatusID { get { return StatusIDs[6]; } }
		public Guid recoveryStatusID { get { return StatusIDs[7]; } }
		public Guid poisonDamageReductionPercentStatusID { get { return StatusIDs[8]; } }

		/// <summary>
		/// The consumable HP, the consumption id of the max HP status.
		/// </summary>
		public Guid hpStatusID
		{
			get { return GetCastStatusParamInfo(StatusKeys[0])?.ConsumptionId ?? Guid.Empty; }
		}

		public List<StatusParamInfo> CastStatusParamInfoList = new List<StatusParamInfo>();
		public List<EquipParamInfo> EquipParamInfoList = new List<EquipParamInfo>();
		/// <summary>
		/// Named formulas; a formula field "#name" stands for the Text of the one named name.
		/// </summary>
		public List<Formula> FormulaList = new List<Formula>();
		public string RawEscapePercentFormula = Formula.DEFAULT_ESCAPEPERCENT_FORMULA;
		public int MaxLevel = GameData.Hero.MAX_LEVEL;
		public bool useLevelUpSystem = true;
		public float DefaultRotateSpeed = 18.0f;
		public VariableDefs varDefs = new VariableDefs();
		public Guid BGMTitle;
		public Guid BGSTitle;
		public Guid GraphicEquipIconsSprite;
		public List<Guid> commonEvents = new List<Guid>();
		public List<Guid> battleEvents = new List<Guid>();
		/// <summary>
		/// Events made for a record (an item's or a cast's own event).
		/// </summary>
		public List<Guid> sourceEvents = new List<Guid>();

		/// <summary>
		/// Words the game shows for the equipment kinds.
		/// </summary>
		public class Glossary
		{
			public string weapon = "";
			public string shield = "";
			public string head = "";
			public string armor = "";
			public string legs = "";
			public string accessory = "";
		}

		/// <summary>
		/// New settings hold the system statuses (max HP and max MP with their consumable HP and
		/// MP), the six old equipment slots and the default formula.
		/// </summary>
		public GameSettings()
		{
			for (int i = 0; i < StatusIDs.Length; i++)
			{
				var consumption = i < 2;
				CastStatusParamInfoList.Add(new StatusParamInfo(StatusIDs[i], StatusNames[i], StatusKeys[i], i,
					consumption, Guid.Empty, Guid.Empty, consumption ? StatusKeys[i].Substring(1).ToUpper() : "", consumption ? StatusKeys[i].Substring(1) : "", consumption ? i : 0));
			}
			var slotTypes = new[] { EquipParamInfo.EquipType.Weapon, EquipParamInfo.EquipType.Shield, EquipParamInfo.EquipType.Head, EquipParamInfo.EquipType.Body, EquipParamInfo.EquipType.Accessory, EquipParamInfo.EquipType.Accessory };
			for (int i = 0; i < EquipPositionIDs.Length; i++)
			{
				EquipParamInfoList.Add(new EquipParamInfo { guId = EquipPositionIDs[i], name = slotTypes[i].ToString(), Type = slotTypes[i] });
			}
			FormulaList.Add(Formula.CreateDefaultFormula());
		}

		public StatusParamInfo GetCastStatusParamInfo(string inKey)
		{
			return CastStatusParamInfoList.FirstOrDefault(x => x.Key == inKey);
		}

		public StatusParamInfo GetCastStatusParamInfo(int inNo)
		{
			return CastStatusParamInfoList.FirstOrDefault(x => x.Index == inNo);
		}

		/// <summary>
		/// Numbers count consumable statuses by ConsumptionIndex first (isSkillStatus is then
		/// true), then statuses by Index.
		/// </summary>
		public StatusParamInfo GetCastStatusParamInfo(int inNo, out bool isSkillStatus)
		{
			var info = CastStatusParamInfoList.FirstOrDefault(x => x.Consumption && x.ConsumptionIndex == inNo);
			isSkillStatus = info != null;
			return info ?? GetCastStatusParamInfo(inNo);
		}

		/// <summary>
		/// Finds the status by its id or, unless inStatusOnly, by the id of its consumable value
		/// (direct or percent).
		/// </summary>
		public StatusParamInfo GetCastStatusParamInfo(Guid inId, bool inStatusOnly = false)
		{
			return CastStatusParamInfoList.FirstOrDefault(x => x.guId == inId
				|| (!inStatusOnly && (x.ConsumptionId == inId || x.ConsumptionPercentId == inId)));
		}

		public int GetEquipParamIndex(EquipParamInfo.EquipType inType)
		{
			return EquipParamInfoList.FindIndex(x => x.Type == inType);
		}

		/// <summary>
		/// Resolves a formula field: "#name" gives the Text of the formula named name (trimmed), any
		/// other text is itself the formula. An empty field, or a name not in FormulaList, gives "0"
		/// with inEmptyToZero and otherwise the default formula's text.
		/// </summary>
		public string GetFormula(string inRawFormula, bool inEmptyToZero = false)
		{
			if (!string.IsNullOrEmpty(inRawFormula) && inRawFormula[0] != '#')
			{
				return inRawFormula;
			}
			var formula = string.IsNullOrEmpty(inRawFormula) ? null : FormulaList.FirstOrDefault(x => x.Name == inRawFormula.Substring(1).Trim());
			if (formula != null)
			{
				return formula.Text;
			}
			if (inEmptyToZero)
			{
				return "0";
			}
			return (FormulaList.FirstOrDefault(x => x.guId == Formula.DefaultId) ?? Formula.CreateDefaultFormula()).Text;
		}

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writeList(writer, CastStatusParamInfoList);
			writeList(writer, EquipParamInfoList);
			writeList(writer, FormulaList);
			writer.Write(RawEscapePercentFormula);
			writer.Write(MaxLevel);
			writer.Write(useLevelUpSystem);
			writer.Write(DefaultRotateSpeed);
			writeChunk(writer, varDefs);
			writer.Write(BGMTitle.ToByteArray());
			writer.Write(BGSTitle.ToByteArray());
			writer.Write(GraphicEquipIconsSprite.ToByteArray());
			foreach (var list in new[] { commonEvents, battleEvents, sourceEvents })
			{
				writer.Write(list.Count);
				foreach (var guid in list)
				{
					writer.Write(guid.ToByteArray());
				}
			}
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			readList(reader, CastStatusParamInfoList);
			readList(reader, EquipParamInfoList);
			readList(reader, FormulaList);
			RawEscapePercentFormula = reader.ReadString();
			MaxLevel = reader.ReadInt32();
			useLevelUpSystem = reader.ReadBoolean();
			DefaultRotateSpeed = reader.ReadSingle();
			readChunk(reader, varDefs);
			BGMTitle = Util.readGuid(reader);
			BGSTitle = Util.readGuid(reader);
			GraphicEquipIconsSprite = Util.readGuid(reader);
			foreach (var list in new[] { commonEvents, battleEvents, sourceEvents })
			{
				list.Clear();
				int count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					list.Add(Util.readGuid(reader));
				}
			}
		}

		/// <summary>
		/// A count, then each item as a chunk.
		/// </summary>
		internal static void writeList<T>(BinaryWriter writer, List<T> list) where T : IChunk
		{
			writer.Write(list.Count);
			foreach (var item in list)
			{
				writeChunk(writer, item);
			}
		}

		internal static void readList<T>(BinaryReader reader, List<T> list) where T : IChunk, new()
		{
			list.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				var item = new T();
				readChunk(reader, item);
				list.Add(item);
			}
		}
	}
}
