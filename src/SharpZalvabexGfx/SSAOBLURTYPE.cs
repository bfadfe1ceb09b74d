/*
 * Blur choice of LEGACY, BILATERAL or BILATERALHALF, with LEGACY as the default.
 */
namespace SharpZalvabexGfx
{
	public enum SSAOBLURTYPE
	{
		LEGACY,
		BILATERAL,
		BILATERALHALF
	}
}
