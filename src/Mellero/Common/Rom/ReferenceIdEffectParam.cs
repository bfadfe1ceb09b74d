/*
 * Effect holding a reference Id together with a short signature and a KeepLayout flag. RefId
 * aliases Id, so the record is Id, Signature as two bytes, Enabled, then KeepLayout.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public class ReferenceIdEffectParam : EffectParamBase
	{
		/// <summary>種類</summary>
		public override EffectType Type { get { return EffectType.ReferenceId; } }

		/// <summary>リファレンスシグニチャー</summary>
		public short Signature { get; set; }

		/// <summary>リファレンスID</summary>
		public System.Guid RefId { get { return Id; } set { Id = value; } }

		/// <summary>フォーマットをそのまま保持する</summary>
		public bool KeepLayout { get; set; }

		/// <summary>
		/// Signature defaults to 0 when no argument is given; by this point the base constructor
		/// has already set Enabled to true.
		/// </summary>
		public ReferenceIdEffectParam(short inSignature = 0)
		{
			Signature = inSignature;
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);
			writer.Write(Signature);
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			Signature = reader.ReadInt16();
		}

		/// <summary>
		/// データの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(KeepLayout);
		}

		/// <summary>
		/// データのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void load(BinaryReader reader)
		{
			base.load(reader);

			// Records that stop after Enabled leave KeepLayout false; base.load must run first
			// because KeepLayout follows Enabled in the stream.
			if (Util.isEndOfStream(reader))		// 保存データのversion差異を消化する
				return;

			KeepLayout = reader.ReadBoolean();
		}
	}
}
