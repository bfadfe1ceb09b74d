/*
 * Entry with a Guid id, an enabled flag, a level, target tags and a read-only CanUse.
 */
using System;

namespace Mellero.Common.Rom
{
	public interface IAvailableInfo
	{
		bool Enabled { get; set; }

		Guid Id { get; set; }

		bool CanUse { get; }

		int Level { get; }

		string TargetTags { get; set; }
	}
}
