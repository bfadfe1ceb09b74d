/*
 * Shader passes; Count is 5, which equals the number of passes before it.
 */
namespace SharpZalvabexGfx
{
	public enum ShaderPass
	{
		Main,
		Shadow,
		Outline,
		Pickup,
		HiddenArea,
		Count
	}
}
