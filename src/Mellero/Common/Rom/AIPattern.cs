/*
 * Three AI patterns, with NORMAL at zero as the default.
 */
namespace Mellero.Common.Rom
{
	public enum AIPattern
	{
		NORMAL,
		CLEVER,
		TRICKY
	}
}
