using System;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// A record that can stand on a map and carries the event run for it. The deriving record
	/// saves eventRef itself.
	/// </summary>
	public abstract class Placeable : RomItem
	{
		public Guid eventRef;
	}
}
