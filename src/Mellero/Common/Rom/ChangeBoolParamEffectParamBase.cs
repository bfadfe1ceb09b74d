/*
 * Base for effects that carry one bool ChangeParam, written as a single byte right after the Id
 * from EffectParamBase and read back in that same order.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public abstract class ChangeBoolParamEffectParamBase : EffectParamBase
	{
		public bool ChangeParam { get; set; }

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

			ChangeParam = reader.ReadBoolean();
		}
	}
}
