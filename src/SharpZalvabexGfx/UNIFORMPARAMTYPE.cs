/*
 * Uniform parameter types; unlike in TEXTUREFFORMAT, kINVALID comes last at 15, and kFLOAT is the
 * zero default.
 */
namespace SharpZalvabexGfx
{
    public enum UNIFORMPARAMTYPE
    {
        kFLOAT,
        kVEC2,
        kVEC3,
        kVEC4,
        kCOLOR3,
        kCOLOR4,
        kMATRIX,
        kINT,
        kINT2,
        kINT3,
        kBOOL,
        kBOOL_TRIGGER,
        kENUM,
        kENUM_TRIGGER,
        kTEXTURE,
        kINVALID
    }
}
