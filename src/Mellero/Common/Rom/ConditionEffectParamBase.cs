/*
 * Base for condition effects that keep their values in one list of type-tagged slots instead of
 * separate fields. Derived classes expose properties as fixed slot indexes and need no save code
 * of their own. Setters pad the list up to the requested index. Getters return a typed default
 * when the slot is missing or holds another type. SaveParam and LoadParam write and read the whole
 * list after the base Id, and ChangeId walks every slot to remap Id-typed values.
 */
using Microsoft.Xna.Framework;
using System;
using System.IO;
using System.Collections.Generic;

// ConditionManageで扱うエフェクトクラスのベース
namespace Mellero.Common.Rom
{
	public abstract class ConditionEffectParamBase : EffectParamBase
	{
		// 使用するパラメータの型を列挙.必要に応じて追加
		protected enum ParamType
		{
			Int,
			Float,
			Double,
			Bool,
			Id,
			String,
			Color,
		}

		// 使用するパラメータを登録するリスト
		List<Tuple<ParamType, object>> paramList = new List<Tuple<ParamType, object>>();
		/// <summary>
		/// Returns null both for an index past the end and for a tag mismatch, so an Int slot read
		/// with GetBoolParam yields false rather than an exception.
		/// </summary>
		protected object GetParam(int inIdx, ParamType inType)
		{
			if (inIdx < paramList.Count)
			{
				var param = paramList[inIdx];
				if (param.Item1 == inType)
					return param.Item2;
			}
			return null;
		}

		// 登録されたパラメータを取得して適切な型にキャスト、キャスト出来ない場合はデフォルト値を返す (※inIdxを直接指定して使用)
		protected int GetIntParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Int);
			if (param != null)
				return (int)param;
			return 0;
		}

		protected float GetFloatParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Float);
			if (param != null)
				return (float)param;
			return 0.0f;
		}
		
		protected double GetDoubleParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Double);
			if (param != null)
				return (double)param;
			return 0.0;
		}

		protected bool GetBoolParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Bool);
			if (param != null)
				return (bool)param;
			return false;
		}

		protected Guid GetIdParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Id);
			if (param != null)
				return (Guid)param;
			return Guid.Empty;
		}

		protected string GetStringParam(int inIdx)
		{
			// The as-cast also turns a stored null into an empty string.
			var param = GetParam(inIdx, ParamType.String) as string;
			if (param != null)
				return param;
			return "";
		}
		
		protected Color GetColorParam(int inIdx)
		{
			var param = GetParam(inIdx, ParamType.Color);
			if (param != null)
				return (Color)param;
			return Color.White;
		}

		// パラメータを設定 ※inIdxが連番でなくてもgapは空いた状態でデフォルト値が詰められるだけなので、
		// 取得メソッドをタイプ別に集約するなどしていなければ、逆に作りやすいと考えるので連番である必要はないと見る
		protected void SetParam(int inIdx, ParamType inType, object inParam)
		{
			// Gaps are filled with Int 0. For example, SetParam(3, true) on an empty list adds Int
			// 0 at indexes 0 to 2 and Bool true at 3, so GetIdParam(1) then returns Guid.Empty.
			for (int i = paramList.Count; i <= inIdx; i++)
				paramList.Add(new Tuple<ParamType, object>(ParamType.Int, 0));
			paramList[inIdx] = new Tuple<ParamType, object>(inType, inParam);
		}
		protected void SetParam(int inIdx, int inParam)
		{
			SetParam(inIdx, ParamType.Int, inParam);
		}
		protected void SetParam(int inIdx, float inParam)
		{
			SetParam(inIdx, ParamType.Float, inParam);
		}
		protected void SetParam(int inIdx, double inParam)
		{
			SetParam(inIdx, ParamType.Double, inParam);
		}
		protected void SetParam(int inIdx, bool inParam)
		{
			SetParam(inIdx, ParamType.Bool, inParam);
		}
		protected void SetParam(int inIdx, Guid inParam)
		{
			SetParam(inIdx, ParamType.Id, inParam);
		}
		protected void SetParam(int inIdx, string inParam)
		{
			SetParam(inIdx, ParamType.String, inParam);
		}
		protected void SetParam(int inIdx, Color inParam)
		{
			SetParam(inIdx, ParamType.Color, inParam);
		}

		/// <summary>
		/// 各クラス固有のデータの保存
		/// </summary>
		/// <param name="writer">ストリーム</param>
		public override void SaveParam(BinaryWriter writer)
		{
			base.SaveParam(writer);
			
			//ここに上書きを書くことでsceheme.yamlはそのままにできる
			writer.Write(paramList.Count);
			foreach (var token in paramList)
			{
				writer.Write((int)token.Item1);
				switch (token.Item1)
				{
					case ConditionEffectParamBase.ParamType.Int:
						writer.Write((int)token.Item2);
						break;
					case ConditionEffectParamBase.ParamType.Float:
						writer.Write((float)token.Item2);
						break;
					case ConditionEffectParamBase.ParamType.Double:
						writer.Write((double)token.Item2);
						break;
					case ConditionEffectParamBase.ParamType.Bool:
						writer.Write((bool)token.Item2);
						break;
					case ConditionEffectParamBase.ParamType.Id:
						writer.Write(((Guid)token.Item2).ToByteArray());
						break;
					case ConditionEffectParamBase.ParamType.String:
						writer.Write(token.Item2 as string);
						break;
					case ConditionEffectParamBase.ParamType.Color:
						writer.Write(((Color)token.Item2).PackedValue);
						break;
				}
			}
		}

		/// <summary>
		/// 各クラス固有のデータのロード
		/// </summary>
		/// <param name="reader">ストリーム</param>
		public override void LoadParam(BinaryReader reader)
		{
			base.LoadParam(reader);

			int paramCnt = reader.ReadInt32();
			// The loaded list replaces whatever the constructor set, so values from the stream
			// take the place of constructor defaults.
			paramList = new List<Tuple<ParamType, object>>(paramCnt);
			for (int i = 0; i < paramCnt; i++)
			{
				var type = (ParamType)reader.ReadInt32();
				object data;
				switch (type)
				{
					case ParamType.Int:
						data = reader.ReadInt32();
						break;
					case ParamType.Float:
						data = reader.ReadSingle();
						break;
					case ParamType.Double:
						data = reader.ReadDouble();
						break;
					case ParamType.Bool:
						data = reader.ReadBoolean();
						break;
					case ParamType.Id:
						data = Util.readGuid(reader);
						break;
					case ParamType.String:
						data = reader.ReadString();
						break;
					case ParamType.Color:
						data = new Color(){ PackedValue = reader.ReadUInt32() };
						break;
					// An unknown tag stops reading at that point; the slots read so far are kept
					// and the rest of this record is left unread.
					default:
						// ここに来てはいけない
						return;
				}
				paramList.Add(new Tuple<ParamType, object>(type, data));
			}
		}

		public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
		{
			base.ChangeId(inChangeIdDic);

			for (int i = 0; i < paramList.Count; i++ )
			{
				// Slots not tagged Id read as Guid.Empty here; an Id slot whose value is a
				// dictionary key is rewritten with the replacement's guId.
				var param = GetIdParam(i);
				if (inChangeIdDic.ContainsKey(param))
				{
					SetParam(i, inChangeIdDic[param].guId);
				}
			}
		}
	}
}
