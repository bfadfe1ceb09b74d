/*
 * When a sub game view draws, either OnDemand or Always, with OnDemand as the default.
 */
namespace SharpZalvabexGfx
{
	public enum SubGameViewDrawTrigger
	{
		OnDemand,
		Always
	}
}
