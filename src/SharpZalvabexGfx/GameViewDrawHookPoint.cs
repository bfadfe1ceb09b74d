/*
 * Hook points in game view drawing, from kBeforeShadow through kAfterFinalCopy.
 */
namespace SharpZalvabexGfx
{
	public enum GameViewDrawHookPoint
	{
		kBeforeShadow,
		kAfterOpaque,
		kGizmoWithDepth,
		kGizmoWithoutDepth,
		kAfterUI,
		kAfterFinalCopy
	}
}
