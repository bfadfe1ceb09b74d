/*
 * Volume roll-off curves with explicit values: Fix 0, Linear 1, Logarithmic 2.
 */
namespace SharpZalvabexAudio
{
    public enum VolumeRollOffType
    {
        Fix = 0,
        Linear = 1,
        Logarithmic = 2
    }
}
