/*
 * Scope of a state check: SELF, or any or all of the friends or enemies.
 */
namespace Mellero.Common.Rom
{
	public enum BattleAiStateTarget
	{
		SELF,
		FRIEND_ANY,
		FRIEND_ALL,
		ENEMY_ANY,
		ENEMY_ALL
	}
}
