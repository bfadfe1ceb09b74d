/*
 * Side a cast applies to: ally, enemy, both or none, with ALLY as the default.
 */
namespace Mellero.Common.Rom
{
	public enum CastType
	{
		ALLY,
		ENEMY,
		BOTH,
		NONE
	}
}
