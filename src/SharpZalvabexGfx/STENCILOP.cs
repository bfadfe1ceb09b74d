/*
 * Stencil operations kKEEP, kREPLACE, kINC and kDEC, with kKEEP as the default.
 */
namespace SharpZalvabexGfx
{
	public enum STENCILOP
	{
		kKEEP,
		kREPLACE,
		kINC,
		kDEC
	}
}
