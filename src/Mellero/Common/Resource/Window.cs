namespace Mellero.Common.Resource
{
    /// <summary>
    /// Window frame picture of the older format: the borders in pixels and how the centre is
    /// filled. Model.convertToResourceAll makes a window-sliced texture of it.
    /// </summary>
    public class Window : ResourceItem
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
        public Texture.FillType fillType = Texture.FillType.FILL_REPEAT;
    }
}
