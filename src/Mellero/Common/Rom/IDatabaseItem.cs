/*
 * Database entry exposing a read-only EventRef Guid and an editable description.
 */
using System;

namespace Mellero.Common.Rom
{
	public interface IDatabaseItem
	{
		Guid EventRef { get; }

		string Description { get; set; }
	}
}
