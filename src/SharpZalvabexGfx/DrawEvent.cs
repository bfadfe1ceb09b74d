/*
 * Draw stages: after opaque, after opaque effect, after translucent, after post effect and after
 * UI.
 */
namespace SharpZalvabexGfx
{
    public enum DrawEvent
    {
        AfterOpaque,
        AfterOpaqueEffect,
        AfterTranslucent,
        AfterPostEffect,
        AfterUI
    }
}
