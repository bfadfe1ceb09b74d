/*
 * Combinable flags: FORCE_EXPORT is 1, FORCE_EXPORT_BY_LOCALIZE is 2, and setting both gives 3.
 */
using System;

namespace Mellero.Common.Resource
{
	[Flags]
	public enum OptionFlags
	{
		NONE = 0,
		FORCE_EXPORT = 1,
		FORCE_EXPORT_BY_LOCALIZE = 2
	}
}
