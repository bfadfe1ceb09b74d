/*
 * Bit flags where STRING is 1 and ReadOnly is 2, so both together give 3; DOUBLE is zero.
 */
using System;

namespace Mellero.Common.GameData
{
	[Flags]
	public enum VariableType
	{
		DOUBLE = 0,
		STRING = 1,
		ReadOnly = 2
	}
}
