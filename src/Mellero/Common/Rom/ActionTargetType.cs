/*
 * Target choice for an action; AUTO is zero and so the default.
 */
namespace Mellero.Common.Rom
{
	public enum ActionTargetType
	{
		AUTO,
		FRIEND,
		ENEMY,
		SELF,
		OTHERS
	}
}
