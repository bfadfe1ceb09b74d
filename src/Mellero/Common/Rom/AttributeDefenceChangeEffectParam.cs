/*
 * Effect that changes an attribute defence by an int amount, saved through the inherited
 * Id-then-ChangeParam layout.
 */
namespace Mellero.Common.Rom
{
	public class AttributeDefenceChangeEffectParam : ChangeIntParamEffectParamBase
	{
		// 種類
		public override EffectType Type { get { return EffectType.AttributeDefenceChange; } }

		public AttributeDefenceChangeEffectParam()
		{
		}

		public AttributeDefenceChangeEffectParam(System.Guid inId, int inChangeParam = 0)
		{
			Id = inId;
			ChangeParam = inChangeParam;
		}
	}
}
