/*
 * Item usage kinds; NONE is 0, EXPENDABLE 1, WEAPON 2, and ARMOR is set to 4, skipping 3.
 */
namespace Mellero.Common.Rom
{
	public enum ItemUsage
	{
		NONE,
		EXPENDABLE,
		WEAPON,
		ARMOR = 4
	}
}
