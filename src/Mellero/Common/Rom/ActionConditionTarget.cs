/*
 * Whose value a condition checks: SELF, or the minimum, maximum or average over friends or
 * enemies.
 */
namespace Mellero.Common.Rom
{
	public enum ActionConditionTarget
	{
		SELF,
		FRIEND_MIN,
		FRIEND_MAX,
		FRIEND_AVERAGE,
		ENEMY_MIN,
		ENEMY_AVERAGE,
		ENEMY_MAX
	}
}
