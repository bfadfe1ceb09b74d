/*
 * Blend equations: add, subtract, reverse subtract, min and max, with Add as the default.
 */
namespace SharpZalvabexGfx
{
	public enum EquationType
	{
		Add,
		Subtract,
		ReverseSubtract,
		Min,
		Max
	}
}
