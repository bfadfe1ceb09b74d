using System.IO;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Face pictures of the older format: one per FaceType, each converted into textures[type].
    /// </summary>
    public class Face : ResourceItem
    {
        public enum FaceType
        {
            NORMAL,
            SMILE,
            ANGER,
            SORROW,
        }

        public ResourceHolder[] textures = { new ResourceHolder(), new ResourceHolder(), new ResourceHolder(), new ResourceHolder() };
        /// <summary> Scale in percent. </summary>
        public float scaleX = 100;

        /// <summary>
        /// The normal face is path itself; the others lie beside it with the face name added,
        /// e.g. hero.png gives hero_smile.png.
        /// </summary>
        public string getFacePath(FaceType type)
        {
            if (type == FaceType.NORMAL || string.IsNullOrEmpty(path))
                return path;
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_" + type.ToString().ToLower() + Path.GetExtension(path));
        }
    }
}
