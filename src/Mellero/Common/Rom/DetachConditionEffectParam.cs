/*
 * Effect that clears a condition, storing Enabled in the inherited bool ChangeParam. Both
 * constructors end with ChangeParam true, because the base constructor's Enabled = true writes
 * through to it.
 */
namespace Mellero.Common.Rom
{
	public class DetachConditionEffectParam : ChangeBoolParamEffectParamBase
	{
		// 種類
		public override EffectType Type { get { return EffectType.DetachCondition; } }

		// 有効／無効
		public override bool Enabled { get { return ChangeParam; } set { ChangeParam = value; } }

		/// <summary> 既存データの値を解除するための割り切りフラグ </summary>
		public static System.Guid OnlyForDownId = new System.Guid("{80B096C8-6ACA-46AE-A7A4-B7869EF36E8C}");

		public DetachConditionEffectParam()
		{
		}

		public DetachConditionEffectParam(System.Guid inId)
		{
			// シリアル化のバージョン問題のため更に古い形で設定する
			Id = inId;
			ChangeParam = true;
		}
	}
}
