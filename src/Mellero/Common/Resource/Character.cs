using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Character of the older format: a model, a particle or a sliced picture, told apart by the
    /// file extension of path. A sliced character keeps its further animations in subItemList.
    /// </summary>
    public class Character : Character2DAnimSet
    {
        public List<Character2DAnimSet> subItemList = new List<Character2DAnimSet>();

        public DisplayType getDisplayType()
        {
            switch (Path.GetExtension(path).ToUpper())
            {
                case ".FBX":
                    return DisplayType.MODEL;
                case ".PTCL":
                case ".EFK":
                    return DisplayType.PARTICLE;
                default:
                    return DisplayType.SPRITE;
            }
        }

        /// <summary>
        /// Adds the files an FBX model brings with it: its .def file beside it and the pictures
        /// the .def names (lines "key file" or "key GUID file"), looked up beside the model and in
        /// its texture folder. Only files that exist are added, each once.
        /// </summary>
        public static void getRelatedFilesForFbx(string path, ref List<string> files)
        {
            string def = Path.ChangeExtension(path, ".def");
            if (!File.Exists(def))
                return;
            files.Add(def);
            string dir = Path.GetDirectoryName(path);
            foreach (string line in File.ReadAllLines(def))
            {
                string[] str = line.Trim().Split(' ');
                string name = Path.GetFileName(str[str.Length - 1]);
                string ext = Path.GetExtension(name).ToUpper();
                if (str.Length < 2 || (ext != ".PNG" && ext != ".BMP"))
                    continue;
                foreach (string file in new[] { Path.Combine(dir, name), Path.Combine(dir, "texture", name) })
                {
                    if (File.Exists(file) && !files.Contains(file))
                        files.Add(file);
                }
            }
        }
    }
}
