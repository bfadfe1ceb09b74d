/*
 * Chip kinds TERRAIN and ARTIFACT; the only one it shares with ChipType is TERRAIN, at zero.
 */
namespace Mellero.Common.Resource
{
	public enum ChipTypeOld
	{
		TERRAIN,
		ARTIFACT
	}
}
