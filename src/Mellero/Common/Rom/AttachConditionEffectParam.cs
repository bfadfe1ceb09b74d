/*
 * Effect that sets a condition-attaching flag. It reuses the inherited bool ChangeParam as
 * Enabled, so the flag is written by SaveParam and again as the trailing Enabled byte, and an
 * optional ChangeType is stored after both.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public class AttachConditionEffectParam : ChangeBoolParamEffectParamBase
	{
		// 種類
		public override EffectType Type { get { return EffectType.AttachCondition; } }

		// 有効／無効
		public override bool Enabled { get { return ChangeParam; } set { ChangeParam = value; } }

		/// <summary>付与タイプ</summary>
		public Condition.AttachConditionTermsType ChangeType { get; set; }

		public AttachConditionEffectParam()
		{
		}

		public AttachConditionEffectParam(System.Guid inId)
		{
			// シリアル化のバージョン問題のため更に古い形で設定する
			Id = inId;
			ChangeParam = true;
		}

		/// <summary>
		/// データの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void save(BinaryWriter writer)
		{
			base.save(writer);

			// AddCondition is stored as nothing at all; on load, a record that ends here leaves
			// ChangeType at its existing value.
			if (Condition.AttachConditionTermsType.AddCondition == ChangeType)
				return;

			writer.Write((int)ChangeType);
		}

		/// <summary>
		/// データのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void load(BinaryReader reader)
		{
			base.load(reader);

			if (Util.isEndOfStream(reader))		// 保存データのversion差異を消化する
				return;

			ChangeType = (Condition.AttachConditionTermsType)reader.ReadInt32();
		}
	}
}
