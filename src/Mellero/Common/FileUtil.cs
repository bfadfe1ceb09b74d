using System.IO;

namespace Mellero.Common
{
    public static class FileUtil
    {
        public static bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// With inFromProjectDir, a relative path is taken from the project folder, else from the current directory.
        /// </summary>
        public static string GetFullPath(string path, bool inFromProjectDir)
        {
            return Path.GetFullPath(inFromProjectDir ? Path.Combine(Catalog.sInstance?.ProjectDir ?? "", path) : path);
        }

        /// <summary>
        /// A file a resource refers to, relative to the resource's folder: true when its full path can be built.
        /// </summary>
        public static bool TryGetReferenceFullPath(string dir, string fileName, out string fullPath)
        {
            try
            {
                fullPath = Path.GetFullPath(Path.Combine(dir, fileName));
                return true;
            }
            catch (System.Exception)
            {
                fullPath = null;
                return false;
            }
        }
    }
}
