/*
 * Targeting modes; because NONE is -1, the zero default is PARTY_ONE rather than NONE.
 */
namespace Mellero.Common.Rom
{
	public enum TargetType
	{
		NONE = -1,
		PARTY_ONE,
		PARTY_ALL,
		ENEMY_ONE,
		ENEMY_ALL,
		SELF,
		OTHERS,
		ALL,
		SELF_ENEMY_ONE,
		SELF_ENEMY_ALL,
		OTHERS_ALL,
		PARTY_ONE_ENEMY_ALL,
		PARTY_ALL_ENEMY_ONE,
		OTHERS_ENEMY_ONE,
		ONE,
		PARTY_RESERVE_ALL,
		OTHER_ONE
	}
}
