/*
 * Wrap modes kREPEAT, kCLAMP and kMIRROR, with kREPEAT at zero as the default.
 */
namespace SharpZalvabexGfx
{
	public enum WRAPTYPE
	{
		kREPEAT,
		kCLAMP,
		kMIRROR
	}
}
