/*
 * Texture formats; kINVALID is -1, so it lies outside the counted range, kRGBA is 0 and the zero
 * default, and kCOUNT is 26, the number of formats from kRGBA through kCOMPRESSED_BC6.
 */
namespace SharpZalvabexGfx
{
    public enum TEXTUREFFORMAT
    {
        kINVALID = -1,
        kRGBA,
        kRGB8,
        kR8,
        kR16,
        kR16F,
        kRGBA16F,
        kRGB32F,
        kRGBA32F,
        kDEPTH16,
        kDEPTH24_STENCIL8,
        kSHADOW16,
        kSRGBA8,
        kSRGB8,
        kRGB10_A2,
        kCOMPRESSED_RGB,
        kCOMPRESSED_SRGB,
        kCOMPRESSED_RGBA1,
        kCOMPRESSED_SRGBA1,
        kCOMPRESSED_RGBA8,
        kCOMPRESSED_SRGBA8,
        kCOMPRESSED_BC1,
        kCOMPRESSED_BC1S,
        kCOMPRESSED_BC3,
        kCOMPRESSED_BC3S,
        kCOMPRESSED_BC5,
        kCOMPRESSED_BC6,
        kCOUNT
    }
}
