using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// A state a cast can be put in (poison, sleep...), with the effects it has while it lasts.
	/// </summary>
	public class Condition : RomItem
	{
		/// <summary>
		/// The built-in conditions, in the order of PredefinedConditionsIndex. The order fixes
		/// stored indices (see Attribute.getAttributeIndex).
		/// </summary>
		public static readonly Guid[] predefinedConditions =
		{
			new Guid("D10D66B4-8CCA-4607-BAF4-0089F796764C"),
			new Guid("32061D28-3B2F-4FB7-BB65-F93EB45D4686"),
			new Guid("015EA1B1-6876-443F-8A34-2FA4895CAA36"),
			new Guid("3E17200E-A2B8-44EC-AFA2-B6A1D9FA70DF"),
			new Guid("413F49F0-98F6-4259-B88F-D49EF324D1F5"),
			new Guid("FD38396B-BFF3-4AED-A840-AE038958CFE0"),
			new Guid("E8DD4FD0-A5D4-4EB5-9BCD-85455EACFED8"),
			new Guid("009B47B3-5818-4F12-8BFE-5D56B79AF378"),
		};

		/// <summary>
		/// Positions in predefinedConditions, in the order of the old poison..resistant8 fields.
		/// </summary>
		public enum PredefinedConditionsIndex
		{
			PoisonIndex,
			SleepIndex,
			ParalysisIndex,
			DownIndex,
			ConfusionIndex,
			FascinationIndex,
			Predefined7Index,
			Predefined8Index,
		}

		public enum SlipDamageType
		{
			Direct,
		}

		public enum AttachConditionTermsType
		{
			AddCondition,
			Step,
		}

		public enum AttachConditionDetachTimingType
		{
			TermsOnly,
		}

		/// <summary>
		/// Stored in the int ChangeParam of EquipmentImpactEffectParam.
		/// </summary>
		public enum EquipmentEffectType
		{
		}

		/// <summary>
		/// The condition counts as being knocked out.
		/// </summary>
		public bool deadCondition;

		/// <summary>
		/// Chance, in percent, that the condition takes hold.
		/// </summary>
		public int AttachPercent { get; set; } = 100;

		public EffectParamSettings EffectParamSettings { get; set; } = new EffectParamSettings(EffectParamSettings.TargetType.ConditionEffectParam, false);

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(deadCondition);
			writer.Write(AttachPercent);
			writeChunk(writer, EffectParamSettings);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			deadCondition = reader.ReadBoolean();
			AttachPercent = reader.ReadInt32();
			readChunk(reader, EffectParamSettings);
		}

		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			EffectParamSettings.ChangeId(inChangeIdDic);
		}
	}
}
