/*
 * Defines the equipment add-on effect parameters, each identified by a Guid in Id that
 * CreateEffectParam maps back to a new instance of the right class. Two intermediate bases add a
 * single ChangeParam, an int or a Guid, written after the Id that EffectParamBase.SaveParam
 * writes. Concrete classes append their own fields after that, and LoadParam must read them back
 * in the same order. ChangeId overrides remap stored Guids through a dictionary of replaced ids,
 * so references follow renumbered data. EquipTypeEffectParam also handles records that lack a
 * stored equip position.
 */
using System.IO;
using System;
using System.Collections.Generic;

namespace Mellero.Common.Rom
{
	public abstract class AdditionalEquipmentEffectParamBase : EffectParamBase
	{
		public override EffectType Type { get { return EffectType.AdditionalEquipment; } }

		/// <summary>
		/// 引数として渡されたIdから装備品追加パラメータのインスタンスを作成する
		/// ここに随時追加していくことでシステムコードを修正せずに追加が可能.
		/// また、迂闊に現行のクラスを変更するとセーブデータ等に影響が出るので絶対に編集しないこと
		/// </summary>
		/// <param name="inId">作成するパラメータのId</param>
		/// <returns>現状まで作成されたIdの場合は対応するインスタンスを.それ以外はnullを返す</returns>
		public static AdditionalEquipmentEffectParamBase CreateEffectParam(Guid inId)
		{
			// Checks run in order and the first match wins, so an Id duplicated between the NItem
			// ids and the static fields below would always build the earlier class; an unknown Id
			// returns null.
			if (NItem.WeaponAttrAttackID == inId) { return new WeaponAttrAttackEffectParam(); }
			if (WeaponAttributeID == inId) { return new WeaponAttributeEffectParam(); }
			if (WeaponConditionID == inId) { return new WeaponConditionEffectParam(); }
			if (NItem.MoveForwardID == inId) { return new MoveForwardEffectParam(); }
			if (NItem.EquipTypeID == inId) { return new EquipTypeEffectParam(); }
			if (NItem.CriticalID == inId) { return new CriticalEffectParam(); }
			if (NItem.MaxDamageID == inId) { return new MaxDamageEffectParam(); }
			if (LearnSkillId == inId) { return new EquipmentLearnSkillEffectParam(); }
			if (AttachConditionId == inId) { return new EquipmentAttachConditionEffectParam(); }
			if (CriticalEffectId == inId) { return new CriticalEffectEffectParam(); }

			// ここで生成するクラスで扱うパラメータが追加された場合は、
			// ここに追加したクラスのComboBoxListを渡すための処理を追加する

			return null;
		}

		//とりあえずGuidが被らないものであれば良いのでここにべた書き
		public static Guid LearnSkillId = new Guid("{ad1e6252-d9d8-42f5-a7fc-62cb821160cb}");
		public static Guid AttachConditionId = new Guid("{75f88ecf-51bb-4d91-bd82-88df12e86eb5}");
		public static Guid CriticalEffectId = new Guid("{c7dd7457-c235-4b7b-b945-5a3c45b00c9d}");
		public static Guid WeaponAttributeID = new Guid("{95A824A0-38F0-45E9-BCDD-A93D9447DB5D}");
		public static Guid WeaponConditionID = new Guid("{9BA5A1EC-ADE2-4C50-AB15-A09F731C342E}");
	}

	/// <summary>
	/// intで値を扱うタイプが居たためbase派生とは別に用意
	/// (floatで値を保存してるのでintでは扱えないかも)
	/// </summary>
	public abstract class AdditionalEquipmentIntParamEffectParamBase : AdditionalEquipmentEffectParamBase
	{
		/// <summary>増減値</summary>
		public int ChangeParam { get; set; }

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);

			// Written as 4 bytes right after the base Id; LoadParam reads it back with ReadInt32
			// at the same position.
			writer.Write(ChangeParam);
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);

			ChangeParam = reader.ReadInt32();
		}
	}

	/// <summary>
	/// データ上はIntと同じだが、IntParam基準でFloatにしたれ、という話もあるので別立て
	/// </summary>
	public abstract class AdditionalEquipmentIdParamEffectParamBase : AdditionalEquipmentEffectParamBase
	{
		/// <summary>増減値</summary>
		public Guid ChangeParam { get; set; }

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);

			// Written as the 16-byte array from Guid.ToByteArray and read back by Util.readGuid at
			// the same position in LoadParam.
			writer.Write(ChangeParam.ToByteArray());
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);

			ChangeParam = Util.readGuid(reader);
		}
	}


	//以後個別のパラメータクラス
	//上記Baseを継承する
	public class WeaponAttrAttackEffectParam : AdditionalEquipmentIntParamEffectParamBase
	{
		/// <summary>武器属性として使用する属性ID</summary>
		public Guid AttributeId { get; set; }

		public WeaponAttrAttackEffectParam()
		{
			Id = NItem.WeaponAttrAttackID;
		}

		/// <summary>
		/// The record layout is Id, ChangeParam, then AttributeId; base.SaveParam must run first so
		/// that LoadParam, which also calls base first, reads the fields in the same order.
		/// </summary>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);
			writer.Write(AttributeId.ToByteArray());
		}

		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			AttributeId = Util.readGuid(reader);
		}

		/// <summary>
		/// The base call remaps Id; AttributeId is replaced only when the dictionary holds it and
		/// is otherwise kept.
		/// </summary>
		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);
			if (inChangeIdDic.ContainsKey(AttributeId))
			{
				AttributeId = inChangeIdDic[AttributeId].guId;
			}
		}
	}

	public class WeaponAttributeEffectParam : AdditionalEquipmentIntParamEffectParamBase
	{
		/// <summary>適用する属性ID</summary>
		public Guid AttributeId { get; set; }

		public WeaponAttributeEffectParam()
		{
			Id = WeaponAttributeID;
		}

		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);
			writer.Write(AttributeId.ToByteArray());
		}

		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			AttributeId = Util.readGuid(reader);
		}

		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);
			if (inChangeIdDic.ContainsKey(AttributeId))
			{
				AttributeId = inChangeIdDic[AttributeId].guId;
			}
		}
	}

	public class WeaponConditionEffectParam : AdditionalEquipmentIdParamEffectParamBase
	{
		public WeaponConditionEffectParam()
		{
			Id = WeaponConditionID;
		}
	}

	public class MoveForwardEffectParam : AdditionalEquipmentIntParamEffectParamBase
	{
		public MoveForwardEffectParam()
		{
			Id = NItem.MoveForwardID;
		}
	}

	public class EquipTypeEffectParam : AdditionalEquipmentEffectParamBase
	{
		/// <summary>装着部位を変更するID</summary>
		public Guid EquipTypeId { get; set; }

		/// <summary>装着部位を変更する場合の場所</summary>
		public NItem.EquipPos EquipPos { get; set; }

		public EquipTypeEffectParam()
		{
			Id = NItem.EquipTypeID;
		}

		/// <summary>
		/// データの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void save(BinaryWriter writer)
		{
			// base.save writes the SaveParam data and then Enabled, and only after that is
			// EquipPos appended as an int, so the position sits at the very end of the record.
			base.save(writer);
			writer.Write((int)EquipPos);
		}

		/// <summary>
		/// データのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void load(BinaryReader reader)
		{
			// Mirrors save: LoadParam reads Id and EquipTypeId, base.load then reads Enabled if
			// bytes remain, and only after that is the weapon id cleared and EquipPos resolved.
			base.load(reader);

			//----- 変換 -----//
			// 武器のEquipTypeIDは存在しないので処理
			if (EquipTypeId == NItem.EquipWeaponID)
				EquipTypeId = Guid.Empty;
			//----- 変換 -----//

			if (Util.isEndOfStream(reader))		// 保存データのversion差異を消化する
			{
				// Records with no trailing int get EquipPos from the index of EquipTypeId in
				// GameSettings.EquipPositionIDs, cast to the enum; a match that casts to LEGS
				// becomes NONE. If nothing matches, EquipPos keeps its current value.
				for (int i = 0; i < GameSettings.EquipPositionIDs.Length; i++)
				{
					if (GameSettings.EquipPositionIDs[i] == EquipTypeId)
					{
						EquipPos = (NItem.EquipPos)i;
						if (EquipPos == NItem.EquipPos.LEGS)
							EquipPos = NItem.EquipPos.NONE;
						return;
					}
				}
			}
			else
				EquipPos = (NItem.EquipPos)reader.ReadInt32();
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			// The Guid written here comes from EquipPos, not from the EquipTypeId property.
			// SHIELD, HEAD, ARMOR and ACCESSORY map to the NItem arm, head, body and first
			// accessory ids, and any other position writes Guid.Empty. LoadParam reads this Guid
			// back into EquipTypeId.
			base.SaveParam(writer);

			Guid tmpId = Guid.Empty;
			switch (EquipPos)
			{
				case NItem.EquipPos.SHIELD:
					tmpId = NItem.EquipArmID;
					break;
				case NItem.EquipPos.HEAD:
					tmpId = NItem.EquipHeadID;
					break;
				case NItem.EquipPos.ARMOR:
					tmpId = NItem.EquipBodyID;
					break;
				case NItem.EquipPos.ACCESSORY:
					tmpId = NItem.EquipAccessory1ID;
					break;
			}
			writer.Write(tmpId.ToByteArray());
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			EquipTypeId = Util.readGuid(reader);
		}

		/// <summary>
		/// Apart from the base Id, only EquipTypeId is remapped; EquipPos is an enum value, not an
		/// id.
		/// </summary>
		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);
			if (inChangeIdDic.ContainsKey(EquipTypeId))
			{
				EquipTypeId = inChangeIdDic[EquipTypeId].guId;
			}
		}
	}

	public class CriticalEffectParam : AdditionalEquipmentIntParamEffectParamBase
	{
		public CriticalEffectParam()
		{
			Id = NItem.CriticalID;
		}
	}

	public class CriticalEffectEffectParam : AdditionalEquipmentIdParamEffectParamBase
	{
		public CriticalEffectEffectParam()
		{
			Id = AdditionalEquipmentEffectParamBase.CriticalEffectId;
		}
	}

	public class MaxDamageEffectParam : AdditionalEquipmentIntParamEffectParamBase
	{
		public MaxDamageEffectParam()
		{
			Id = NItem.MaxDamageID;
		}
	}

	public class EquipmentLearnSkillEffectParam : AdditionalEquipmentIdParamEffectParamBase
	{
		public EquipmentLearnSkillEffectParam()
		{
			Id = AdditionalEquipmentEffectParamBase.LearnSkillId;
		}
	}

	public class EquipmentAttachConditionEffectParam : AdditionalEquipmentIdParamEffectParamBase
	{
		public EquipmentAttachConditionEffectParam()
		{
			Id = AdditionalEquipmentEffectParamBase.AttachConditionId;
		}
	}
}
