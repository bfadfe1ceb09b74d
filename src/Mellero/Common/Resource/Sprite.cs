namespace Mellero.Common.Resource
{
    /// <summary>
    /// Picture of the older format; Model.convertToResourceAll makes a texture of it.
    /// </summary>
    public class Sprite : ResourceItem
    {
        public Texture.SpriteOrigin origin;
    }
}
