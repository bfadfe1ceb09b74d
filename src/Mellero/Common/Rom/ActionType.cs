/*
 * Kinds of battle action, from attack and skill to guard, charge and escape.
 */
namespace Mellero.Common.Rom
{
	public enum ActionType
	{
		ATTACK,
		CRITICAL,
		DO_NOTHING,
		SKILL,
		GUARD,
		CHARGE,
		ESCAPE,
		FORCE_CRITICAL,
		USE_LEARNED_SKILL
	}
}
