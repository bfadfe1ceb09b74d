/*
 * Item categories, from NO_EFFECT and the expendables to equipment kinds and ALL.
 */
namespace Mellero.Common.Rom
{
	public enum ItemType
	{
		NO_EFFECT,
		EXPENDABLE,
		EXPENDABLE_WITH_SKILL,
		WEAPON,
		SHIELD,
		HEAD,
		ARMOR,
		ACCESSORY,
		ALL,
		ARM,
		LEG
	}
}
