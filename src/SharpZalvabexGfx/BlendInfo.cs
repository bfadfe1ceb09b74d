namespace SharpZalvabexGfx
{
    /// <summary>
    /// Blend state that an ICBMaterial carries; nothing reads its contents yet.
    /// </summary>
    public struct BlendInfo
    {
    }
}
