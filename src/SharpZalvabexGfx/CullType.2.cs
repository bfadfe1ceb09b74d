/*
 * Culling modes Back, None, Front and Double, numbered 0 to 3 as in CULLTYPE.
 */
using System;

namespace SharpZalvabexGfx
{
	public enum CullType
	{
		Back,
		None,
		Front,
		Double
	}
}
