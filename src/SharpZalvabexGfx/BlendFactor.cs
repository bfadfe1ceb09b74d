/*
 * Blend factors: zero, one, and source or destination color or alpha, each paired with its
 * one-minus form.
 */
namespace SharpZalvabexGfx
{
    public enum BlendFactor
    {
        Zero,
        One,
        SrcColor,
        OneMinusSrcColor,
        DstColor,
        OneMinusDstColor,
        SrcAlpha,
        OneMinusSrcAlpha,
        DstAlpha,
        OneMinusDstAlpha
    }
}
