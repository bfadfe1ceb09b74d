/*
 * Base for effects that carry one int ChangeParam written after the base Id, plus
 * StatusChangeEffectParam, which appends an int-cast ChangeType after that value.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public abstract class ChangeIntParamEffectParamBase : EffectParamBase
	{
		/// <summary>増減値</summary>
		public  int ChangeParam { get; set; }

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);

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

	public class StatusChangeEffectParam : ChangeIntParamEffectParamBase
	{
		/// <summary>種類</summary>
		public override EffectType Type { get { return EffectType.StatusChange; } }

		/// <summary>ステータスid</summary>
		public System.Guid StatusId { get { return Id; } set { Id = value; } }

		/// <summary>増減タイプ</summary>
		public Util.StatusChangeType ChangeType { get; set; }

		public StatusChangeEffectParam()
		{
		}

		public StatusChangeEffectParam(System.Guid inId)
		{
			StatusId = inId;
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			// The record layout is Id, ChangeParam, ChangeType; derived classes such as
			// ConsumptionStatusValueChangeEffectParam append their fields after this.
			base.SaveParam(writer);
			writer.Write((int)ChangeType);
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			ChangeType = (Util.StatusChangeType)reader.ReadInt32();
		}
	}
}
