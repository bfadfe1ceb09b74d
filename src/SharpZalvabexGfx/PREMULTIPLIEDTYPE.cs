/*
 * Alpha mode choice: compatible, straight or premultiplied, with kCompatible at zero.
 */
namespace SharpZalvabexGfx
{
	public enum PREMULTIPLIEDTYPE
	{
		kCompatible,
		kStraight,
		kPremultiplied
	}
}
