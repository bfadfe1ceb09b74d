using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// The effect parameters of an item, a skill side or a condition. In the stream each parameter
	/// is its EffectType and Id, which pick its class, followed by the parameter as a chunk.
	/// </summary>
	public class EffectParamSettings : IChunk
	{
		/// <summary>
		/// The kind of record the parameters belong to.
		/// </summary>
		public enum TargetType
		{
			ItemEffectParam,
			SkillEffectParamParty,
			SkillEffectParamEnemy,
			ConditionEffectParam,
		}

		private readonly TargetType target;

		public List<EffectParamBase> EffectParamList { get; set; } = new List<EffectParamBase>();

		/// <summary>
		/// Set while the owner still holds its effects in its own older fields; the owner clears it
		/// when its data carries these parameters.
		/// </summary>
		public bool UseOldEffectParam { get; set; }

		public EffectParamSettings(TargetType inTarget, bool inUseOldEffectParam)
		{
			target = inTarget;
			UseOldEffectParam = inUseOldEffectParam;
		}

		public void Clear()
		{
			EffectParamList.Clear();
		}

		private IEnumerable<T> Params<T>(EffectParamBase.EffectType inType) where T : EffectParamBase
		{
			return EffectParamList.Where(x => x.Type == inType).OfType<T>();
		}

		public StatusChangeEffectParam GetStatusChangeEffectParam(Guid inId)
		{
			return Params<StatusChangeEffectParam>(EffectParamBase.EffectType.StatusChange).FirstOrDefault(x => x.Id == inId);
		}

		public List<ConsumptionStatusValueChangeEffectParam> GetConsumptionStatusValueChangeEffectParamList()
		{
			return Params<ConsumptionStatusValueChangeEffectParam>(EffectParamBase.EffectType.ConsumptionStatusValueChange).ToList();
		}

		public ConsumptionStatusValueChangeEffectParam GetConsumptionStatusChangeEffectParam(Guid inId, Util.StatusChangeType inChangeType)
		{
			return GetConsumptionStatusValueChangeEffectParamList().FirstOrDefault(x => x.Id == inId && x.ChangeType == inChangeType);
		}

		public EffectParamBase GetAdditionalEquipmentEffectParam(Guid inId)
		{
			return Params<EffectParamBase>(EffectParamBase.EffectType.AdditionalEquipment).FirstOrDefault(x => x.Id == inId);
		}

		public ReferenceIdEffectParam GetReferenceIdEffectParam(short inSignature)
		{
			return Params<ReferenceIdEffectParam>(EffectParamBase.EffectType.ReferenceId).FirstOrDefault(x => x.Signature == inSignature);
		}

		/// <summary>
		/// The message with this id; with inCreate a missing one is added, empty.
		/// </summary>
		public EffectParamBase GetMessageEffectParam(Guid inId, bool inCreate)
		{
			var param = Params<MessageParam>(EffectParamBase.EffectType.Message).FirstOrDefault(x => x.MessageId == inId);
			if (param == null && inCreate)
			{
				param = new MessageParam(inId);
				EffectParamList.Add(param);
			}
			return param;
		}

		/// <summary>
		/// The value of the enabled battle impact inId that applies to inTag: one whose target tags
		/// are empty or include inTag. 0 when there is none.
		/// </summary>
		public int GetEffectParam(Guid inId, string inTag)
		{
			var param = Params<BattleImpactIntParamEffectParam>(EffectParamBase.EffectType.BattleImpact).FirstOrDefault(x => x.Id == inId && x.Enabled
				&& (!(x is BattleImpactIntTagsParamEffectParam tagged) || string.IsNullOrEmpty(tagged.TargetTags) || TagDataManager.ParseTag(tagged.TargetTags, false).Contains(inTag)));
			return param?.Param ?? 0;
		}

		/// <summary>
		/// The system tag of a battle command kind, "#" and its lowercased name (see
		/// FilterTagProperty.TagTypes).
		/// </summary>
		public static string GetTag(BattleCommand.CommandType inType)
		{
			return "#" + inType.ToString().ToLower();
		}

		public List<ConditionInfo> GetAttachConditionList()
		{
			return Params<AttachConditionEffectParam>(EffectParamBase.EffectType.AttachCondition)
				.Select(x => new ConditionInfo { condition = x.Id, value = x.Enabled ? 1 : 0 }).ToList();
		}

		public List<ConditionInfo> GetDetachConditionList()
		{
			return Params<DetachConditionEffectParam>(EffectParamBase.EffectType.DetachCondition)
				.Select(x => new ConditionInfo { condition = x.Id, value = x.Enabled ? 1 : 0 }).ToList();
		}

		public List<AttributeInfo> GetAttributeDefenceList()
		{
			return Params<AttributeDefenceChangeEffectParam>(EffectParamBase.EffectType.AttributeDefenceChange)
				.Select(x => new AttributeInfo { attribute = x.Id, value = x.ChangeParam }).ToList();
		}

		public List<ConditionInfo> GetConditionDefenceList()
		{
			return Params<ConditionDefenceChangeEffectParam>(EffectParamBase.EffectType.ConditionDefenceChange)
				.Select(x => new ConditionInfo { condition = x.Id, value = x.ChangeParam }).ToList();
		}

		/// <summary>
		/// The parameters none of the lists above covers (formulas, impacts, messages...).
		/// </summary>
		public List<EffectParamBase> GetEtcEffectParamList()
		{
			var listed = new[]
			{
				EffectParamBase.EffectType.StatusChange, EffectParamBase.EffectType.ConsumptionStatusValueChange,
				EffectParamBase.EffectType.AttributeDefenceChange, EffectParamBase.EffectType.ConditionDefenceChange,
				EffectParamBase.EffectType.AttachCondition, EffectParamBase.EffectType.DetachCondition,
				EffectParamBase.EffectType.AdditionalEquipment, EffectParamBase.EffectType.ReferenceId,
			};
			return EffectParamList.Where(x => !listed.Contains(x.Type)).ToList();
		}

		/// <summary>
		/// The roms whose tags satisfy every tag of inTargetTags: "#a" must be among a rom's tags,
		/// "-#a" must not. A system tag (FilterTagProperty.TagTypes) is tested against an NItem's
		/// properties instead of its tags.
		/// </summary>
		public static IEnumerable<RomItem> ExtractRoms(IEnumerable<RomItem> inRomList, string inTargetTags)
		{
			var filters = TagDataManager.ParseTag(inTargetTags, false, true)
				.Select(x => x[0] == '-' ? new FilterTagProperty(x.Substring(2), true) : new FilterTagProperty(x.Substring(1), false)).ToList();
			return inRomList.Where(rom =>
			{
				var tags = TagDataManager.ParseTag(rom.tags);
				return filters.All(f => f.TagType == FilterTagProperty.TagTypes.UserTag
					? tags.Contains(f.Tag) != f.IsMinusTag
					: (rom as NItem)?.IsMatchSystemTags(f) ?? true);
			}).ToList();
		}

		/// <summary>
		/// Replaces inOld with inNew in every formula parameter.
		/// </summary>
		public void ReplaceFormula(string inOld, string inNew)
		{
			foreach (var param in EffectParamList.OfType<FormulaEffectParamBase>())
			{
				param.Replace(inOld, inNew);
			}
		}

		/// <summary>
		/// Passes the raw formula of every formula parameter through inProcess and keeps the result.
		/// </summary>
		public void ProcessRawFormula(Func<string, string> inProcess)
		{
			foreach (var param in EffectParamList.OfType<FormulaEffectParamBase>())
			{
				param.RawFormula = inProcess(param.RawFormula);
			}
		}

		public void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			foreach (var param in EffectParamList)
			{
				param.ChangeId(inChangeIdDic);
			}
		}

		public void save(BinaryWriter writer)
		{
			writer.Write(EffectParamList.Count);
			foreach (var param in EffectParamList)
			{
				writer.Write((int)param.Type);
				writer.Write(param.Id.ToByteArray());
				RomItem.writeChunk(writer, param);
			}
		}

		/// <summary>
		/// A parameter whose kind and id name no known class is skipped.
		/// </summary>
		public void load(BinaryReader reader)
		{
			Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				var type = (EffectParamBase.EffectType)reader.ReadInt32();
				var param = CreateEffectParam(type, Util.readGuid(reader));
				RomItem.readChunk(reader, param);
				if (param is UseIdEffectDataBridge bridge)
				{
					param = bridge.EffectParam;
				}
				if (param != null)
				{
					EffectParamList.Add(param);
				}
			}
		}

		private EffectParamBase CreateEffectParam(EffectParamBase.EffectType inType, Guid inId)
		{
			switch (inType)
			{
				case EffectParamBase.EffectType.StatusChange: return new StatusChangeEffectParam();
				case EffectParamBase.EffectType.ConsumptionStatusValueChange: return new ConsumptionStatusValueChangeEffectParam();
				case EffectParamBase.EffectType.AttributeDefenceChange: return new AttributeDefenceChangeEffectParam();
				case EffectParamBase.EffectType.ConditionDefenceChange: return new ConditionDefenceChangeEffectParam();
				case EffectParamBase.EffectType.AttachCondition: return new AttachConditionEffectParam();
				case EffectParamBase.EffectType.DetachCondition: return new DetachConditionEffectParam();
				case EffectParamBase.EffectType.AdditionalEquipment: return AdditionalEquipmentEffectParamBase.CreateEffectParam(inId);
				case EffectParamBase.EffectType.AbnormalAction: return AbnormalActionEffectParamBase.CreateEffectParam(inId);
				case EffectParamBase.EffectType.EquipmentImpact: return new EquipmentImpactEffectParam();
				case EffectParamBase.EffectType.BattleImpact: return BattleImpactEffectParamBase.CreateEffectParam(inId);
				case EffectParamBase.EffectType.MapImpact: return MapImpactEffectParamBase.CreateEffectParam(inId);
				// An item's empty damage formula falls back to the default formula; a skill's or a
				// condition's counts as 0.
				case EffectParamBase.EffectType.ConsumptionValueFormula: return new ConsumptionValueFormulaEffectParam(target != TargetType.ItemEffectParam);
				case EffectParamBase.EffectType.SkillAttribute: return new SkillAttributeEffectParam();
				case EffectParamBase.EffectType.DamageDrain: return new DamageDrainEffectParam();
				case EffectParamBase.EffectType.ReferenceId: return new ReferenceIdEffectParam();
				case EffectParamBase.EffectType.Message: return new MessageParam();
				case EffectParamBase.EffectType.AttachConditionDetachTiming: return new AttachConditionDetachTimingEffectParam();
				case EffectParamBase.EffectType.InvalidCondition: return new InvalidConditionEffectParam();
				case EffectParamBase.EffectType.BattleImpactExtend: return BattleImpactExtendEffectParamBase.CreateEffectParam(inId);
				case EffectParamBase.EffectType.MapImpactExtend: return MapImpactExtendEffectParamBase.CreateEffectParam(inId);
				case EffectParamBase.EffectType.UseIdEffectDataBridge: return new UseIdEffectDataBridge();
				case EffectParamBase.EffectType.UseTagAttributeDefenceChange: return new UseTagAttributeDefenceChangeEffectParam();
				case EffectParamBase.EffectType.UseTagConditionDefenceChange: return new UseTagConditionDefenceChangeEffectParam();
				case EffectParamBase.EffectType.UseTagAttachCondition: return new UseTagAttachConditionEffectParam();
				case EffectParamBase.EffectType.UseTagDetachCondition: return new UseTagDetachConditionEffectParam();
				case EffectParamBase.EffectType.UseTagAttachConditionDetachTiming: return new UseTagAttachConditionDetachTimingEffectParam();
				case EffectParamBase.EffectType.UseTagInvalidCondition: return new UseTagInvalidConditionEffectParam();
				case EffectParamBase.EffectType.UseTagEquipmentImpact: return new UseTagEquipmentImpactEffectParam();
				case EffectParamBase.EffectType.CriticalConsumptionValueFormula: return new CriticalConsumptionValueFormulaEffectParam();
				case EffectParamBase.EffectType.SkillCriticalTerms: return new SkillCriticalTermsEffectParam();
				default: return null;
			}
		}
	}
}
