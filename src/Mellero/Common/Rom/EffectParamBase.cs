/*
 * Root of every effect parameter: it carries the EffectType discriminator, the Id Guid and the
 * Enabled flag, and fixes the two-level save pattern that derived classes extend. save and load
 * wrap the class-specific SaveParam and LoadParam and add the trailing Enabled flag. Subclasses
 * override SaveParam and LoadParam to append fields after Id, or save and load to append after
 * Enabled. ChangeId replaces Ids through a dictionary of renamed items, and subclasses chain it
 * for their own Guid fields.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
	public abstract class EffectParamBase : IChunk
	{
		public enum EffectType
		{
			Unknown = -1,
			StatusChange,
			ConsumptionStatusValueChange,
			AttributeDefenceChange,
			ConditionDefenceChange,
			AttachCondition,
			DetachCondition,
			AdditionalEquipment,
			AbnormalAction,
			EquipmentImpact,
			BattleImpact,
			MapImpact,
			ConsumptionValueFormula,
			SkillAttribute,
			DamageDrain,
			ReferenceId,
			Message,
			AttachConditionDetachTiming,
			InvalidCondition,
			BattleImpactExtend,
			UseIdEffectDataBridge,		// このクラスが中継してデータを決める
			MapImpactExtend,			// EffectParamBaseを継承したMapImpactExtendEffectParamBaseの子クラスを扱うクラス.データ上はどちらか.
			UseTagAttributeDefenceChange,   	// これ以降はTagManageが扱うエフェクトクラス. Tagアクション中に必要な値はParamManage中のTagManageを参照する
			UseTagConditionDefenceChange,
			UseTagAttachCondition,
			UseTagDetachCondition,
			UseTagAttachConditionDetachTiming,
			UseTagInvalidCondition,
			UseTagEquipmentImpact,
			CriticalConsumptionValueFormula,
			SkillCriticalTerms,
		}

		public enum EffectCategoryType
		{
			StatusChange,					// 状態異常
			ConsumptionStatusValueChange,   // ステータス増減
			AttributeDefenceChange,			// 属性
			ConditionDefenceChange,			// 異常
			AttachCondition,				// 状態異常/ステータス増減/属性/異常付与条件
			DetachCondition,				// 状態異常/ステータス増減/属性/異常解除条件
			AdditionalEquipment,			// 追加効果(装備)
			AdvancedSettings,               // 詳細設定
			AbnormalAction,					// 異常時の動作

			EquipmentImpact,				// 装備時の能力値補正
			BattleImpact,					// スキル効果
			MapImpact,						// 異常/装備時のマップ補正
			AttachConditionDetachTiming,    // 異常解除率
			Message,						// 異常がかかったときのメッセージ
			InvalidCondition,				// 無効条件
			SkillCritical,                  // スキルのクリティカル条件
		}

		/// <summary>
		/// 発動の判定タイプ
		/// </summary>
		public enum CheckType
		{
			Once,								// 一回だけ判定を行なう
			Individual,							// 毎回判定を行なう
		}

		/// <summary>種類</summary>
		public abstract EffectType Type { get; }

		/// <summary>ユニーク</summary>
		public Guid Id { get; set; }

		/// <summary>処理するか</summary>
		public virtual bool Enabled { get; set; }

		public EffectParamBase()
		{
			// Enabled is virtual, so this call runs any derived override; classes that map Enabled
			// onto ChangeParam or a slot get true written there during construction.
			Enabled = true;
		}

		/// <summary>
		/// データの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public virtual void save(BinaryWriter writer)
		{
			SaveParam(writer);
			// Written after all SaveParam data, so any field added in SaveParam sits before this
			// byte.
			writer.Write(Enabled);
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public virtual void SaveParam(BinaryWriter writer)
		{
			writer.Write(Id.ToByteArray());
		}

		/// <summary>
		/// データのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public virtual void load(BinaryReader reader)
		{
			LoadParam(reader);

			// A record that ends right after LoadParam's data leaves Enabled at the true set by
			// the constructor.
			if (Util.isEndOfStream(reader))
				return;

			Enabled = reader.ReadBoolean();
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public virtual void LoadParam(BinaryReader reader)
		{
			Id = Util.readGuid(reader);
		}

		/// <summary>
		/// IDの置き換え
		/// </summary>
		/// <param name="inChangeIdDic">置き換え前IDと置き換え後データの辞書</param>
		public virtual void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			// Ids not in the dictionary are left unchanged; a match takes the guId of the
			// replacement RomItem.
			if (inChangeIdDic.ContainsKey(Id))
			{
				Id = inChangeIdDic[Id].guId;
			}
		}
	}
}
