/*
 * Wraps another effect parameter and serializes its type, its Id and then its own chunk, so the
 * loader can build the right class before reading its data.
 */
using System;
using System.IO;

namespace Mellero.Common.Rom
{
	public class UseIdEffectDataBridge : EffectParamBase
	{
		public override EffectType Type { get { return EffectType.UseIdEffectDataBridge; } }

		/// <summary>エフェクトクラス固有データ</summary>
		public EffectParamBase EffectParam { get; set; }

		/// <summary>
		/// データの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void save(BinaryWriter writer)
		{
			// The bridge's own Id and Enabled are never written, and a null EffectParam writes
			// nothing.
			if (null == EffectParam)
				return;

			writer.Write((int)EffectParam.Type);
			writer.Write(EffectParam.Id.ToByteArray());

			RomItem.writeChunk(writer, EffectParam);
		}

		/// <summary>
		/// データのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void load(BinaryReader reader)
		{
			EffectParam = null;

			var myType = (EffectType)reader.ReadInt32();
			var myId = Util.readGuid(reader);

			// Only the two extend types are rebuilt; any other type leaves EffectParam null and
			// reads no chunk.
			switch (myType)
			{
				case EffectType.BattleImpactExtend:
					EffectParam = BattleImpactExtendEffectParamBase.CreateEffectParam(myId);
					break;
				case EffectType.MapImpactExtend:
					EffectParam = MapImpactExtendEffectParamBase.CreateEffectParam(myId);
					break;
				default:
					return;
			}

			RomItem.readChunk(reader, EffectParam);
		}
	}
}
