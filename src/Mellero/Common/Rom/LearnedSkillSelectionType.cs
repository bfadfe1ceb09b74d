/*
 * Criteria for picking a learned skill: attack power or cost, debuff, buff or recovery.
 */
namespace Mellero.Common.Rom
{
	public enum LearnedSkillSelectionType
	{
		ATTACK_POWER,
		ATTACK_COST,
		DEBUFF,
		BUFF,
		RECOVERY
	}
}
