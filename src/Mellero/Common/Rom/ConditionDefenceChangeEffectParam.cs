/*
 * Effect that changes a condition defence by an int amount, saved through the inherited
 * Id-then-ChangeParam layout.
 */
namespace Mellero.Common.Rom
{
	public class ConditionDefenceChangeEffectParam : ChangeIntParamEffectParamBase
	{
		// 種類
		public override EffectType Type { get { return EffectType.ConditionDefenceChange; } }

		public ConditionDefenceChangeEffectParam()
		{
		}

		public ConditionDefenceChangeEffectParam(System.Guid inId, int inChangeParam = 0)
		{
			Id = inId;
			ChangeParam = inChangeParam;
		}
	}
}
