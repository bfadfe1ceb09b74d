/*
 * Defines binary-serializable records that refer to items, skills, drops, commands, attributes and
 * conditions by Guid, plus battle AI actions grouped into sheets. Each class implements IChunk
 * with a save that writes its fields in a fixed order and a load that must read them back in
 * exactly that order. Several loads check Util.isEndOfStream before trailing fields, so a shorter
 * stream still loads and the remaining fields keep their current values. ActionInfo stores its
 * conditions as Event.Condition entries plus a counter flag, and converts to and from the
 * ActionCondition list for the early part of its layout and for the conditions property.
 */
using ModelExporter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using YamlDotNet.Serialization;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// 装備品が可能な職業IDリスト
	/// </summary>
	public class ItemInfo : IChunk
	{
		/// <summary>
		/// アイテムID参照
		/// </summary>
		public Guid item;

		/// <summary>
		/// 装備可能フラグ
		/// </summary>
		public bool enabled;

		/// <summary>
		/// 職業毎に個別フラグ
		/// </summary>
		public bool enabledJob;


		/// <summary>
		/// Writes the Guid bytes, then enabled, then enabledJob; load reads them back in the same
		/// order, so any new field must be added to both at the same position.
		/// </summary>
		public virtual void save(BinaryWriter writer)
		{
			writer.Write(item.ToByteArray());
			writer.Write(enabled);
			writer.Write(enabledJob);
		}

		public virtual void load(BinaryReader reader)
		{
			item = Util.readGuid(reader);
			enabled = reader.ReadBoolean();
			enabledJob = reader.ReadBoolean();
		}

	}

	/// <summary>
	/// 習得中技能のID，Level
	/// </summary>
	public class SkillInfo : IChunk
	{
		/// <summary>
		/// Guid参照
		/// </summary>
		public Guid skill;

		/// <summary>
		/// レベル 1-
		/// </summary>
		public int level = 1;


		/// <summary>
		/// Layout is the skill Guid followed by level as a 4-byte Int32.
		/// </summary>
		public virtual void save(BinaryWriter writer)
		{
			writer.Write(skill.ToByteArray());
			writer.Write(level);
		}

		public virtual void load(BinaryReader reader)
		{
			skill = Util.readGuid(reader);
			level = reader.ReadInt32();
		}

	}

	/// <summary>
	/// ドロップするアイテム
	/// </summary>
	public class DropInfo : IChunk
	{
		/// <summary>
		/// guidで参照する
		/// </summary>
		public Guid item;

		/// <summary>
		/// 値（万分率表記）
		/// </summary>
		public float percent;

		/// <summary>
		/// percent is written twice: first truncated to an int, then as a float. For example, 12.5
		/// writes 12 and then 12.5f, so a reader that stops after the int still gets a usable whole
		/// value.
		/// </summary>
		public void save(BinaryWriter writer)
		{
			writer.Write(item.ToByteArray());
			writer.Write((int)percent);
			writer.Write(percent);
		}

		/// <summary>
		/// The int is read first and kept if the stream ends there; otherwise the float that
		/// follows overwrites it with the exact value.
		/// </summary>
		public void load(BinaryReader reader)
		{
			item = Util.readGuid(reader);
			percent = reader.ReadInt32();
			if (Util.isEndOfStream(reader)) return;
			percent = reader.ReadSingle();
		}
	}

	/// <summary>
	/// 使用可能なコマンド
	/// </summary>
	public class CommandInfo : IChunk
	{
		/// <summary>
		/// 実行する戦闘時コマンド
		/// </summary>
		public Guid command;

		/// <summary>
		/// メニュー表記が特殊なものなどは指定する。
		///  -単語帳機能 "random1, word;random2, word;.."
		/// </summary>
		public String parameter = "";

		public CommandInfo()
		{

		}

		public CommandInfo(Guid inBattleCommand)
		{
			command = inBattleCommand;
		}

		/// <summary>
		/// BinaryWriter.Write(string) writes a length-prefixed string and throws on null, so
		/// parameter must be non-null when saving.
		/// </summary>
		public void save(BinaryWriter writer)
		{
			writer.Write(command.ToByteArray());
			writer.Write(parameter);
		}

		public void load(BinaryReader reader)
		{
			command = Util.readGuid(reader);
			parameter = reader.ReadString();
		}

	}

	/// <summary>
	/// 付帯効果
	/// </summary>
	public class AttributeInfo : IChunk
	{
		/// <summary>
		/// 付帯能力
		/// </summary>
		public Guid attribute;

		/// <summary>
		/// 値
		/// </summary>
		public int value;

		public AttributeInfo()
		{

		}

		public AttributeInfo(Guid inAttribute, int inValue)
		{
			attribute = inAttribute;
			value = inValue;
		}

		/// <summary>
		/// Layout is the attribute Guid followed by value as an Int32.
		/// </summary>
		public void save(BinaryWriter writer)
		{
			writer.Write(attribute.ToByteArray());
			writer.Write(value);
		}

		public void load(BinaryReader reader)
		{
			attribute = Util.readGuid(reader);
			value = reader.ReadInt32();
		}

	}

	/// <summary>
	/// 行動内容
	/// </summary>
	public class ActionInfo : IChunk
	{
		/// <summary>
		/// Turn.
		/// </summary>
		public int turn = 1;

		/// <summary>
		/// minimum HP percent.
		/// </summary>
		public int minHPPercent = 0;

		/// <summary>
		/// maximum HP percent.
		/// </summary>
		public int maxHPPercent = 100;

		/// <summary>
		/// Weight.
		/// </summary>
		public int weight = 100;

		/// <summary>
		/// Action type.
		/// </summary>
		public ActionType type;

		/// <summary>
		/// Referenced by the action.
		/// </summary>
		public Guid refByAction;

		/// <summary>
		/// SKILL action parameter.
		/// </summary>
		public LearnedSkillSelectionType learnedSkillSelection;

		/// <summary>
		/// Exposes the same storage as the refByAction field, so writing through either one changes
		/// both.
		/// </summary>
		public Guid RefByAction { get => refByAction; set => refByAction = value; }

		/// <summary>
		/// true 反撃型
		/// </summary>
		public bool counter = false;

		/// <summary>
		/// Option.
		/// </summary>
		public int option = 50;

		/// <summary>
		/// 行動を連続させます
		/// </summary>
		public bool continuous;

		/// <summary>
		/// Each get rebuilds a list from conditionList and counter, so editing the returned list
		/// changes nothing. A set replaces both conditionList and counter, and null clears them.
		/// The getter skips conditions with no ActionCondition form, so assigning its result back
		/// drops those conditions.
		/// </summary>
		[YamlIgnore]
		public List<Rom.ActionInfo.ActionCondition> conditions
		{
			get => ToLegacyConditionsForRuntime();
			set => MigrateLegacyConditions(value ?? new List<Rom.ActionInfo.ActionCondition>());
		}
		public List<Event.Condition> conditionList = new List<Event.Condition>();

		/// <summary>
		/// 遷移ターゲット
		/// </summary>
		public string tags = "";

		/// <summary>
		/// GUID
		/// </summary>
		public Guid guId = Guid.NewGuid();

		public ActionTargetType actionTarget = 0;

		/// <summary>
		/// Condition record used in the first condition block of ActionInfo's binary layout. It is
		/// also the element type of the conditions property.
		/// </summary>
		public class ActionCondition : IChunk
		{
			public ActionConditionType type;
			public float min;
			public float max;
			public string option = "";
			public Guid refByConiditon;
			public ActionConditionTarget conditionTarget;

			public void save(BinaryWriter writer)
			{
				writer.Write((int)type);
				writer.Write(min);
				writer.Write(max);
				writer.Write(option);
				writer.Write(refByConiditon.ToByteArray());
				writer.Write((int)conditionTarget);
			}

			/// <summary>
			/// If the stream ends after the Guid, conditionTarget keeps its default value.
			/// </summary>
			public void load(BinaryReader reader)
			{
				type = (ActionConditionType)reader.ReadInt32();
				min = reader.ReadSingle();
				max = reader.ReadSingle();
				option = reader.ReadString();
				refByConiditon = Util.readGuid(reader);
				if (Util.isEndOfStream(reader)) return;
				conditionTarget = (ActionConditionTarget)reader.ReadInt32();
			}
		}

		/// <summary>
		/// Layout: turn, HP range, type, refByAction, option, the ActionCondition block,
		/// continuous, tags, guId, actionTarget, counter, the Event.Condition block,
		/// learnedSkillSelection, weight. load depends on this exact order.
		/// </summary>
		public void save(BinaryWriter writer)
		{
			writer.Write(turn);
			writer.Write(minHPPercent);
			writer.Write(maxHPPercent);

			writer.Write((int)type);
			writer.Write(refByAction.ToByteArray());
			writer.Write(option);
			// ToLegacyConditions returns an empty list if any condition has no ActionCondition
			// form. This block can therefore be empty while the full data is carried by
			// conditionList and counter further on.
			var legacyConditions = ToLegacyConditions();
			writer.Write(legacyConditions.Count);
			foreach (var c in legacyConditions)
			{
				writer.writeChunk(c);
			}
			writer.Write(continuous);

			writer.Write(tags);
			writer.Write(guId.ToByteArray());
			writer.Write((int)actionTarget);
			writer.Write(counter);

			writer.Write(conditionList.Count);
			foreach (var cond in conditionList)
			{
				cond.save(writer);
			}

			writer.Write((int)learnedSkillSelection);
			writer.Write(weight);
		}

		/// <summary>
		/// Each early end of the stream passes the ActionCondition list through
		/// MigrateLegacyConditions. A complete stream ignores that list and reads conditionList and
		/// counter directly. Fields that are not reached keep their current values.
		/// </summary>
		public void load(BinaryReader reader)
		{
			turn = reader.ReadInt32();
			minHPPercent = reader.ReadInt32();
			maxHPPercent = reader.ReadInt32();
			type = (ActionType)reader.ReadInt32();
			refByAction = Util.readGuid(reader);
			option = reader.ReadInt32();
			// Clearing before reading keeps conditions from an earlier load of the same instance
			// out of the result.
			conditionList.Clear();
			counter = false;
			List<ActionInfo.ActionCondition> legacyConditions = new List<ActionInfo.ActionCondition>();
			// When the stream ends right after option, a non-default HP range becomes one HP
			// condition. For example, min 20 and max 80 become COND_TYPE_BATTLEAI_HP with index 20
			// and option 80.
			if (Util.isEndOfStream(reader))
			{
				if (minHPPercent != 0 || maxHPPercent != 100)
				{
					legacyConditions.Add(new ActionInfo.ActionCondition
					{
						type = ActionConditionType.HP,
						min = minHPPercent,
						max = maxHPPercent,
					});
				}
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			{
				var count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var cond = new ActionInfo.ActionCondition();
					reader.readChunk(cond);
					legacyConditions.Add(cond);
				}
			}
			// Past this point every field is optional. On an early end only the ActionCondition
			// list read above is converted, and the HP range fields are not added to it.
			if (Util.isEndOfStream(reader))
			{
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			continuous = reader.ReadBoolean();
			if (Util.isEndOfStream(reader))
			{
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			tags = reader.ReadString();
			if (Util.isEndOfStream(reader))
			{
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			guId = Util.readGuid(reader);
			if (Util.isEndOfStream(reader))
			{
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			actionTarget = (ActionTargetType)reader.ReadInt32();
			if (Util.isEndOfStream(reader))
			{
				MigrateLegacyConditions(legacyConditions);
				return;
			}
			// counter comes straight from the stream here, not from any COUNTER entry. The
			// Event.Condition count follows with no end-of-stream check in between.
			counter = reader.ReadBoolean();
			{
				var count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var cond = new Event.Condition();
					cond.load(reader);
					conditionList.Add(cond);
				}
			}
			// learnedSkillSelection and weight are optional trailing fields; if they are missing,
			// weight stays at its current value, which is 100 on a new instance.
			if (Util.isEndOfStream(reader)) return;
			learnedSkillSelection = (LearnedSkillSelectionType)reader.ReadInt32();
			if (Util.isEndOfStream(reader)) return;
			weight = reader.ReadInt32();
		}

		/// <summary>
		/// Rebuilds conditionList and counter from scratch. Any COUNTER entry only sets the flag,
		/// even when repeated, and entries that LegacyToEventCond maps to null are dropped.
		/// </summary>
		private void MigrateLegacyConditions(List<ActionInfo.ActionCondition> legacy)
		{
			conditionList.Clear();
			counter = false;
			foreach (var old in legacy)
			{
				if (old.type == ActionConditionType.COUNTER)
				{
					counter = true;
					continue;
				}
				var cond = LegacyToEventCond(old);
				if (cond != null)
				{
					conditionList.Add(cond);
				}
			}
		}

		/// <summary>
		/// Works all-or-nothing for save. A single condition without an ActionCondition form, such
		/// as a local switch, makes the whole result empty, including the COUNTER entry.
		/// </summary>
		private List<ActionInfo.ActionCondition> ToLegacyConditions()
		{
			var legacy = new List<ActionInfo.ActionCondition>();
			foreach (var cond in conditionList)
			{
				var old = EventCondToLegacy(cond);
				if (old == null)
				{
					return new List<ActionInfo.ActionCondition>();
				}
				legacy.Add(old);
			}
			if (counter)
			{
				legacy.Add(new ActionInfo.ActionCondition { type = ActionConditionType.COUNTER });
			}
			return legacy;
		}

		/// <summary>
		/// Unlike ToLegacyConditions, this skips conditions it cannot convert and keeps the rest,
		/// so the conditions getter can return a partial list.
		/// </summary>
		private List<ActionInfo.ActionCondition> ToLegacyConditionsForRuntime()
		{
			var legacy = new List<ActionInfo.ActionCondition>();
			foreach (var cond in conditionList)
			{
				var old = EventCondToLegacy(cond);
				if (old != null)
				{
					legacy.Add(old);
				}
			}
			if (counter)
			{
				legacy.Add(new ActionInfo.ActionCondition { type = ActionConditionType.COUNTER });
			}
			return legacy;
		}

		/// <summary>
		/// min becomes index and max becomes option, truncated by the int cast (25.9 becomes 25).
		/// AVRAGE_LEVEL always uses EQUAL_LOWER and ignores conditionTarget. TURN leaves cond at
		/// its default, STATE carries only the Guid, and SWITCH takes its name from the option
		/// string.
		/// </summary>
		private static Event.Condition LegacyToEventCond(ActionInfo.ActionCondition old)
		{
			switch (old.type)
			{
				case ActionConditionType.HP:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_HP,
						index = (int)old.min,
						option = (int)old.max,
						cond = (Script.Command.ConditionType)old.conditionTarget,
					};
				case ActionConditionType.MP:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_MP,
						index = (int)old.min,
						option = (int)old.max,
						cond = (Script.Command.ConditionType)old.conditionTarget,
					};
				case ActionConditionType.AVRAGE_LEVEL:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_LEVEL,
						index = (int)old.min,
						option = (int)old.max,
						cond = Script.Command.ConditionType.EQUAL_LOWER,
					};
				case ActionConditionType.TURN:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_TURN,
						index = (int)old.min,
						option = (int)old.max,
					};
				case ActionConditionType.STATE:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_STATE,
						refGuid = old.refByConiditon,
					};
				case ActionConditionType.CONSUMPTION_STATUS:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_BATTLEAI_CONSUMPTION,
						index = (int)old.min,
						option = (int)old.max,
						cond = (Script.Command.ConditionType)old.conditionTarget,
						refGuid = old.refByConiditon,
					};
				case ActionConditionType.SWITCH:
					return new Event.Condition
					{
						type = Event.Condition.Type.COND_TYPE_SWITCH,
						name = old.option ?? "",
						option = 0,
					};
				default:
					return null; // COUNTER handled externally
			}
		}

		/// <summary>
		/// Reverse of LegacyToEventCond; HP, MP, TURN and CONSUMPTION always convert. For LEVEL, a
		/// round trip from ActionCondition loses conditionTarget, because that value is not stored
		/// going either way.
		/// </summary>
		private static ActionInfo.ActionCondition EventCondToLegacy(Event.Condition cond)
		{
			switch (cond.type)
			{
				case Event.Condition.Type.COND_TYPE_BATTLEAI_HP:
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.HP,
						min = cond.index,
						max = cond.option,
						conditionTarget = (ActionConditionTarget)cond.cond,
					};
				case Event.Condition.Type.COND_TYPE_BATTLEAI_MP:
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.MP,
						min = cond.index,
						max = cond.option,
						conditionTarget = (ActionConditionTarget)cond.cond,
					};
				case Event.Condition.Type.COND_TYPE_BATTLEAI_LEVEL:
					// legacy only has EQUAL_LOWER; other ops cannot be represented
					if (cond.cond != Script.Command.ConditionType.EQUAL_LOWER) return null;
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.AVRAGE_LEVEL,
						min = cond.index,
						max = cond.option,
					};
				case Event.Condition.Type.COND_TYPE_BATTLEAI_TURN:
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.TURN,
						min = cond.index,
						max = cond.option,
					};
				case Event.Condition.Type.COND_TYPE_BATTLEAI_STATE:
					// option (0=states, 1=!states) has no legacy equivalent
					if (cond.cond != 0 || cond.option != 0) return null;
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.STATE,
						refByConiditon = cond.refGuid,
					};
				case Event.Condition.Type.COND_TYPE_BATTLEAI_CONSUMPTION:
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.CONSUMPTION_STATUS,
						min = cond.index,
						max = cond.option,
						conditionTarget = (ActionConditionTarget)cond.cond,
						refByConiditon = cond.refGuid,
					};
				case Event.Condition.Type.COND_TYPE_SWITCH:
					// only non-local, option==0 is representable
					if (cond.local || cond.option != 0) return null;
					return new ActionInfo.ActionCondition
					{
						type = ActionConditionType.SWITCH,
						option = cond.name,
					};
				default:
					return null;
			}
		}

		/// <summary>
		/// 敵の詳細情報などで表示するたたかいの状態のサマリー
		/// </summary>
		public string CreateConditionDigest(
			string[] condNames,
			Func<ActionConditionTarget, string> getConditionTargetName,
			Func<ActionConditionTarget, string> getLevelTargetName,
			Func<BattleAiStateTarget, string> getStateTargetName)
		{
			// With no conditions and no counter, the summary is the first label in condNames, or
			// "" if the array is empty.
			if (conditionList.Count == 0 && !counter)
			{
				return condNames.Length > 0 ? condNames[0] : "";
			}
			string result = null;
			// Returns "" for any label index outside condNames, so a short array leaves blank
			// labels instead of throwing.
			string nm(int p) { return p < 0 || p >= condNames.Length ? "" : condNames[p]; }
			void append(string s)
			{
				// Parts are joined with " / ". For example, HP 0～50 plus counter gives
				// "(target)HP-label 0～50% / counter-label".
				result = result == null ? s : result + " / " + s;
			}
			// Prefixes the condition with its target name in parentheses, taken by casting cond to
			// ActionConditionTarget.
			string targetPrefix(Event.Condition c) => "(" + getConditionTargetName((ActionConditionTarget)c.cond) + ")";
			foreach (var cond in conditionList)
			{
				switch (cond.type)
				{
					case Event.Condition.Type.COND_TYPE_BATTLEAI_HP:
						append(targetPrefix(cond) + nm(1) + " " + cond.index + "～" + cond.option + "%"); break;
					case Event.Condition.Type.COND_TYPE_BATTLEAI_MP:
						append(targetPrefix(cond) + nm(2) + " " + cond.index + "～" + cond.option + "%"); break;
					case Event.Condition.Type.COND_TYPE_BATTLEAI_LEVEL:
						append("(" + getLevelTargetName((ActionConditionTarget)cond.cond) + ")" + nm(3) + " " + cond.index + "～" + cond.option); break;
					case Event.Condition.Type.COND_TYPE_BATTLEAI_TURN:
						append(nm(4) + " " + cond.index + "～" + cond.option); break;
					case Event.Condition.Type.COND_TYPE_BATTLEAI_STATE:
					{
						// Looks up the state by Guid in the Catalog singleton. An unknown Guid
						// gives an empty name, and a nonzero option appends the negation "でない".
						var st = Catalog.sInstance.getItemFromGuid(cond.refGuid);
						var not = cond.option != 0 ? "でない" : "";
						append("(" + getStateTargetName((BattleAiStateTarget)cond.cond) + ")" + nm(5) + " " + (st != null ? st.name : "") + not); break;
					}
					case Event.Condition.Type.COND_TYPE_BATTLEAI_CONSUMPTION:
					{
						// The label is the consumption name from the game settings lookup, or
						// empty if the Guid is not found.
						var cs = Catalog.sInstance.getGameSettings().GetCastStatusParamInfo(cond.refGuid);
						append(targetPrefix(cond) + (cs != null ? cs.ConsumptionName : "") + " " + cond.index + "～" + cond.option + "%"); break;
					}
					case Event.Condition.Type.COND_TYPE_BATTLEAI_DISTANCE:
						append(targetPrefix(cond) + nm(12) + " " + cond.index + "～" + cond.option); break;
					case Event.Condition.Type.COND_TYPE_BATTLEAI_EQUIPMENT:
					{
						var eq = Catalog.sInstance.getItemFromGuid(cond.refGuid);
						var not = cond.option != 0 ? "でない" : "";
						append(nm(13) + " " + (eq != null ? eq.name : "") + not); break;
					}
					case Event.Condition.Type.COND_TYPE_BATTLEAI_CLASS:
					{
						var cl = Catalog.sInstance.getItemFromGuid(cond.refGuid);
						var not = cond.option != 0 ? "でない" : "";
						append(nm(14) + " " + (cl != null ? cl.name : "") + not); break;
					}
					case Event.Condition.Type.COND_TYPE_BATTLEAI_STATUS:
					{
						var select = Catalog.sInstance.getGameSettings().GetCastStatusParamInfo(cond.refGuid);
						// The consumption name is used only when the entry is a consumption whose
						// ConsumptionId equals refGuid. Otherwise the entry's name is used.
						var ss = select != null ? (select.Consumption && select.ConsumptionId == cond.refGuid ? select.ConsumptionName : select.name) : "";
						append(targetPrefix(cond) + ss + " " + cond.index + "～" + cond.option); break;
					}
					case Event.Condition.Type.COND_TYPE_SWITCH:
					case Event.Condition.Type.COND_TYPE_ARRAY_SW:
						append(nm(6) + " " + cond.name); break;
					case Event.Condition.Type.COND_TYPE_VARIABLE:
					case Event.Condition.Type.COND_TYPE_ARRAY_VAR:
						append(nm(7) + " " + cond.name); break;
					case Event.Condition.Type.COND_TYPE_STRVARIABLE:
					case Event.Condition.Type.COND_TYPE_ARRAY_STRVAR:
						append(nm(10) + " " + cond.name); break;
					// Condition types with no case here add nothing to the summary.
					case Event.Condition.Type.COND_TYPE_OR:
						append(nm(11)); break;
				}
			}
			if (counter)
			{
				append(nm(8));
			}
			// If every condition was of an unlisted type and counter is false, result is still
			// null and the default label is returned.
			return result ?? (condNames.Length > 0 ? condNames[0] : "");
		}
	}

	/// <summary>
	/// Action sheet.
	/// </summary>
	public class AISheet : IChunk
	{
		/// <summary>
		/// Name.
		/// </summary>
		public string name = "";

		/// <summary>
		/// Gets max defined turn count.
		/// </summary>
		[YamlIgnore]
		public int MaxTurn
		{
			// Takes the largest turn among the actions and never returns less than 1. Turns 1, 3
			// and 2 give 3, and an empty list gives 1.
			get
			{
				int maxTurn = 0;
				foreach (var action in actions)
				{
					if (action.turn > maxTurn)
					{
						maxTurn = action.turn;
					}
				}
				if (maxTurn < 1) return 1;
				return maxTurn;
			}
		}

		/// <summary>
		/// GUID.
		/// </summary>
		public Guid guId = Guid.NewGuid();
		/// <summary>
		/// Sheet-level conditions, saved before the actions.
		/// </summary>
		public List<Event.Condition> condList = new List<Event.Condition>();

		/// <summary>
		/// Script.
		/// </summary>
		public List<ActionInfo> actions = new List<ActionInfo>();

		/// <summary>
		/// A null name is saved as "". Each action goes through writeChunk, and load reads it back
		/// with readChunk in the same order.
		/// </summary>
		public void save(BinaryWriter writer)
		{
			writer.Write(name ?? "");
			writer.Write(guId.ToByteArray());

			writer.Write(condList.Count);
			foreach (var cond in condList)
			{
				cond.save(writer);
			}

			writer.Write(actions.Count);

			foreach (ActionInfo action in actions)
			{
				writer.writeChunk(action);
			}
		}

		/// <summary>
		/// There are no end-of-stream checks here, so the full layout is required. The lists are
		/// cleared first so a reused sheet does not gain extra entries.
		/// </summary>
		public void load(BinaryReader reader)
		{
			name = reader.ReadString();
			guId = Util.readGuid(reader);

			condList.Clear();
			{
				var count = reader.ReadInt32();
				for (int i = 0; i < count; i++)
				{
					var cond = new Event.Condition();
					cond.load(reader);
					condList.Add(cond);
				}
			}

			actions.Clear();
			int infoCount = reader.ReadInt32();
			for (int i = 0; i < infoCount; i++)
			{
				ActionInfo actionInfo = new ActionInfo();
				reader.readChunk(actionInfo);
				actions.Add(actionInfo);
			}
		}

	}

	public class AvailableConditionInfo : IChunk
	{
		public Guid condition;

		/// <summary>
		/// true:有効
		/// </summary>
		public bool Enabled { get; set; } = true;

		public int level = 1;


		/// <summary>
		/// Layout is the condition Guid, then level, then Enabled.
		/// </summary>
		public virtual void save(BinaryWriter writer)
		{
			writer.Write(condition.ToByteArray());
			writer.Write(level);
			writer.Write(Enabled);
		}

		public virtual void load(BinaryReader reader)
		{
			condition = Util.readGuid(reader);
			level = reader.ReadInt32();
			Enabled = reader.ReadBoolean();
		}

	}

	public class ConditionInfo : IChunk
	{
		public Guid condition;

		/// <summary>
		/// ダメージ、ステータス上昇値等
		/// </summary>
		public int value;

		public ConditionInfo()
		{

		}

		/// <summary>
		/// When no value is given, value defaults to 1.
		/// </summary>
		public ConditionInfo(Guid inCondition, int inValue = 1)
		{
			condition = inCondition;
			value = inValue;
		}

		public virtual void save(BinaryWriter writer)
		{
			writer.Write(condition.ToByteArray());
			writer.Write(value);
		}

		public virtual void load(BinaryReader reader)
		{
			condition = Util.readGuid(reader);
			value = reader.ReadInt32();
		}

	}

	/// <summary>
	/// Adds Enabled, level and TargetTags to ItemInfo. CanUse mirrors the inherited enabled flag,
	/// while Enabled is a separate stored flag.
	/// </summary>
	public class AvailableItemInfo : ItemInfo, IAvailableInfo
	{

		public string TargetTags { get; set; }

		public Guid Id { get => item; set => item = value; }

		public bool CanUse { get => enabled; }

		/// <summary>
		/// true:有効
		/// </summary>
		public bool Enabled { get; set; } = true;

		public int level = 1;

		public int Level { get => level; }

		/// <summary>
		/// The ItemInfo fields come first, then Enabled and level, then TargetTags with a presence
		/// flag in front of it.
		/// </summary>
		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(Enabled);
			writer.Write(level);
			// The presence flag keeps null apart from "": null writes only false and loads back as
			// null, while "" writes true followed by an empty string.
			if (TargetTags == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				writer.Write(TargetTags);
			}
		}

		/// <summary>
		/// Unlike the skill version, this load has no end-of-stream checks, so all trailing fields
		/// must be present.
		/// </summary>
		public override void load(BinaryReader reader)
		{
			base.load(reader);
			Enabled = reader.ReadBoolean();
			level = reader.ReadInt32();
			if (reader.ReadBoolean())
			{
				TargetTags = reader.ReadString();
			}
		}

	}

	/// <summary>
	/// Adds Enabled and an optional TargetTags to SkillInfo. CanUse is always true, and Level comes
	/// from the inherited level field.
	/// </summary>
	public class AvailableSkillInfo : SkillInfo, IAvailableInfo
	{
		public string TargetTags { get; set; }

		public Guid Id { get => skill; set => skill = value; }

		public bool CanUse { get => true; }

		/// <summary>
		/// true:有効
		/// </summary>
		public bool Enabled { get; set; } = true;

		public int Level { get => level; }

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(Enabled);
			if (TargetTags == null)
			{
				writer.Write(false);
			}
			else
			{
				writer.Write(true);
				writer.Write(TargetTags);
			}
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			Enabled = reader.ReadBoolean();
			// If the stream ends after Enabled, TargetTags keeps its current value, which is null
			// on a new instance.
			if (Util.isEndOfStream(reader)) return;
			if (reader.ReadBoolean())
			{
				TargetTags = reader.ReadString();
			}
		}

	}

	/// <summary>
	/// Extends ConditionInfo with an Enabled flag written after the base fields.
	/// </summary>
	public class ConditionDefenceInfo : ConditionInfo
	{
		public bool Enabled { get; set; } = true;

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(Enabled);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			Enabled = reader.ReadBoolean();
		}
	}

}
