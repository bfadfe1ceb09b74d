/*
 * Status change effect measured against a second status. It appends BaseStatusId and a ShowValue
 * flag after the Id, ChangeParam and ChangeType that StatusChangeEffectParam writes.
 */
using System.IO;

namespace Mellero.Common.Rom
{
	public class ConsumptionStatusValueChangeEffectParam : StatusChangeEffectParam
	{
		/// <summary>種類</summary>
		public override EffectType Type { get { return EffectType.ConsumptionStatusValueChange; } }

		/// <summary>基準値id</summary>
		public System.Guid BaseStatusId { get; set; }
		/// <summary>基準値を表示する</summary>
		public bool ShowValue { get; set; } = true;
		
		public ConsumptionStatusValueChangeEffectParam()
		{
		}

		public ConsumptionStatusValueChangeEffectParam(System.Guid inStatusId, System.Guid inBaseStatusId)
		{
			StatusId = inStatusId;
			BaseStatusId = inBaseStatusId;
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);
			writer.Write(BaseStatusId.ToByteArray());
			writer.Write(ShowValue);
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);
			BaseStatusId = Util.readGuid(reader);

			// Records saved without ShowValue end after BaseStatusId, so ShowValue keeps its
			// initializer value of true.
			if (Util.isEndOfStream(reader))		// 保存データのversion差異を消化する
				return;

			ShowValue = reader.ReadBoolean();
		}

		public override void ChangeId(System.Collections.Generic.Dictionary<System.Guid, RomItem> inChangeIdDic)
		{
			// The base call remaps Id, which is also StatusId; BaseStatusId is a separate field
			// and needs its own lookup.
			base.ChangeId(inChangeIdDic);
			if (inChangeIdDic.ContainsKey(BaseStatusId))
			{
				BaseStatusId = inChangeIdDic[BaseStatusId].guId;
			}
		}
	}
}
