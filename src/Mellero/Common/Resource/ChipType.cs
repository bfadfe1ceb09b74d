/*
 * Two chip kinds, TERRAIN and STAIR_OR_SLOPE, with TERRAIN at zero as the default.
 */
namespace Mellero.Common.Resource
{
	public enum ChipType
	{
		TERRAIN,
		STAIR_OR_SLOPE
	}
}
