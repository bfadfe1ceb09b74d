/*
 * Defines the abnormal-action effect parameters. Each one keeps its values in the indexed, typed
 * slot list inherited from ConditionEffectParamBase, so each property is only a fixed slot index
 * plus a cast. CreateEffectParam maps a stored Guid to a new, empty instance of the matching
 * class, which a loader can then fill. Each constructor writes its own Guid into Id, so the class
 * can be found again after a save and reload. Slots that were never set read back as the getter's
 * default, such as 0, false or Guid.Empty.
 */
using System;

namespace Mellero.Common.Rom
{
	public abstract class AbnormalActionEffectParamBase : ConditionEffectParamBase
	{
		/// <summary>種類</summary>
		public override EffectType Type { get { return EffectType.AbnormalAction; } }

		/// <summary>
		/// 引数として渡されたIdから異常時の動作パラメータのインスタンスを作成する
		/// ここに随時追加していくことでシステムコードを修正せずに追加が可能.
		/// また、迂闊に現行のクラスを変更するとセーブデータ等に影響が出るので絶対に編集しないこと
		/// </summary>
		/// <param name="inId">作成するパラメータのId</param>
		/// <returns>現状まで作成されたIdの場合は対応するインスタンスを.それ以外はnullを返す</returns>
		public static AbnormalActionEffectParamBase CreateEffectParam(Guid inId)
		{
			// Ids are compared one at a time, and an Id that matches none of the six falls through
			// to null, so callers must handle a null result for unknown ids.
			if (ActionDisabledId == inId) { return new ActionDisabledEffectParam(); }
			if (AttackTargetId == inId) { return new AttackTargetEffectParam(); }
			if (SlipDamageId == inId) { return new SlipDamageEffectParam(); }
			if(AttachForceId == inId) { return new AttachForceEffectParam(); }
			if(CommandDisabledId == inId) { return new CommandDisabledEffectParam(); }
			if(UseBattleAIId == inId) { return new UseBattleAIEffectParam(); }

			// ここで生成するクラスで扱うパラメータが追加された場合は、
			// ここに追加したクラスのComboBoxListを渡すための処理を追加する

			return null;
		}
		//とりあえずGuidが被らないものであれば良いのでここにべた書き
		public static Guid ActionDisabledId = new Guid("{5bef7393-2512-4f8d-b0c2-294aad57aaad}");
		public static Guid AttackTargetId = new Guid("{fcfba283-e2d4-4fb2-8a21-cdb5aae7bc9b}");
		public static Guid SlipDamageId = new Guid("{85603002-6475-4a21-b79a-b7ef210e7ab4}");
		public static Guid AttachForceId = new Guid("{6aefc6d7-c1b7-448a-b08e-1da1c607c8bb}");
		public static Guid CommandDisabledId = new Guid("{59622f62-536a-482e-91b5-59b4dd5965f6}");
		public static Guid UseBattleAIId = new Guid("{7B3E2C9A-1F4D-4A6B-9C8E-2D5F0A7B1E63}");
	}

	public class ActionDisabledEffectParam : AbnormalActionEffectParamBase
	{
		/// <summary>
		/// Enabled lives in slot 0 instead of the base auto-property, so it is saved with the slot
		/// list; the EffectParamBase constructor's Enabled = true therefore writes Bool true into
		/// slot 0.
		/// </summary>
		public override bool Enabled
		{
			get { return GetBoolParam(0); }
			set	{ SetParam(0, value); }
		}

		public ActionDisabledEffectParam()
		{
			Id = AbnormalActionEffectParamBase.ActionDisabledId;
		}
	}

	public class AttackTargetEffectParam : AbnormalActionEffectParamBase
	{
		public override bool Enabled
		{
			get { return GetBoolParam(0); }
			set { SetParam(0, value); }
		}

		/// <summary>
		/// Stored as an Int in slot 1 and cast both ways, so any int found there comes back as a
		/// TargetType even if no enum member has that value.
		/// </summary>
		public TargetType AttackTarget
		{
			get { return (TargetType)GetIntParam(1); }
			set { SetParam(1, (int)value); }
		}

		public AttackTargetEffectParam()
		{
			Id = AbnormalActionEffectParamBase.AttackTargetId;
			// Slot 0 already holds Enabled from the base constructor, so this fills slot 1 and the
			// list ends with two entries.
			AttackTarget = TargetType.PARTY_ALL;
		}
	}

	public class SlipDamageEffectParam : AbnormalActionEffectParamBase
	{
		public enum SituationType
		{
			Battle,
			Map
		}

		public enum SlipDamageCycleType
		{
			Second,				// 秒単位
			WalkSteps			// 歩数
		}

		/// <summary>
		/// Slots 0 to 6 hold Situation, StatusId, SlipDamageCycle, SlipDamageParam, SlipDamageType,
		/// SlipDamageLimit and MapSlipDamageCycle in that order; changing an index would make saved
		/// slot lists read into the wrong property.
		/// </summary>
		public SituationType Situation
		{
			get { return (SituationType)GetIntParam(0); }
			set { SetParam(0, (int)value); }
		}
		public Guid StatusId
		{
			get { return GetIdParam(1); }
			set { SetParam(1, value); }
		}
		public int SlipDamageCycle
		{
			get { return GetIntParam(2); }
			set { SetParam(2, value); }
		}
		public int SlipDamageParam
		{
			get { return GetIntParam(3); }
			set { SetParam(3, value); }
		}
		public Condition.SlipDamageType SlipDamageType
		{
			get { return (Condition.SlipDamageType)GetIntParam(4); }
			set { SetParam(4, (int)value); }
		}
		public int SlipDamageTypeIndex	// UI操作用にSlipDamageTypeのキャストのみ行うプロパティ. getter/setterにしたのはSlipDamageTypeとの不整合を避けるため.
		{
			get { return (int)SlipDamageType; }
			set { SlipDamageType = (Condition.SlipDamageType)value; }
		}
		public int SlipDamageLimit
		{
			get { return GetIntParam(5); }
			set { SetParam(5, value); }
		}
		public SlipDamageCycleType MapSlipDamageCycle
		{
			get { return (SlipDamageCycleType)GetIntParam(6); }
			set { SetParam(6, (int)value); }
		}

		public SlipDamageEffectParam()
		{
			Id = AbnormalActionEffectParamBase.SlipDamageId;
		}

		/// <summary>
		/// The parameterless constructor sets no slots, so every getter returns 0 or Guid.Empty.
		/// This one fills slots 0 to 4: for example, (Map, id) gives cycle 1, type Direct and param
		/// 10, while SlipDamageLimit and MapSlipDamageCycle stay unset and read as 0, which is
		/// Second.
		/// </summary>
		public SlipDamageEffectParam(SituationType inSituation, Guid inStatusId) : this()
		{
			Situation = inSituation;
			StatusId = inStatusId;
			SlipDamageCycle = 1;
			SlipDamageType = Condition.SlipDamageType.Direct;
			// Any other Situation value leaves SlipDamageParam unset, so it reads as 0.
			switch (inSituation)
			{
				case SituationType.Battle:
					SlipDamageParam = 1;
					break;
				case SituationType.Map:
					SlipDamageParam = 10;
					break;
				default:
					break;
			}
		}
	}

	public class AttachForceEffectParam : AbnormalActionEffectParamBase
	{
		public Guid StatusId
		{
			get { return GetIdParam(0); }
			set { SetParam(0, value); }
		}
		/// <summary>
		/// Enabled uses slot 1 here, after StatusId in slot 0. When the base constructor sets
		/// Enabled, slot 0 is padded with Int 0, so StatusId reads as Guid.Empty until it is set,
		/// because GetIdParam ignores a slot whose tag is not Id.
		/// </summary>
		public override bool Enabled
		{
			get { return GetBoolParam(1); }
			set { SetParam(1, value); }
		}
		public int AttachPercent
		{
			get { return GetIntParam(2); }
			set { SetParam(2, value); }
		}

		public AttachForceEffectParam()
		{
			Id = AbnormalActionEffectParamBase.AttachForceId;
		}

		public AttachForceEffectParam(Guid inStatusId) : this()
		{
			StatusId = inStatusId;
			// AttachPercent defaults to 20 only through this constructor; the parameterless one
			// leaves it unset, so it reads as 0.
			AttachPercent = 20;
		}
	}
}
