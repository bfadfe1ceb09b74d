namespace Mellero.Common.Rom
{
    /// <summary>
    /// Marks a BinaryWriter subclass that RomItem.writeChunk still frames with a length, like a plain BinaryWriter.
    /// </summary>
    public interface IBinaryModifier
    {
    }
}
