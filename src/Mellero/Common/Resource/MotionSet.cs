using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Motions of a converted model of the older format, taken from its .def file or from the
    /// motion folder beside it.
    /// </summary>
    public class MotionSet : ResourceItem
    {
        /// <summary> The model whose .def file named the motions, or empty. </summary>
        public Guid model;
        /// <summary> Motion names (.def lines "motion name") or motion files. </summary>
        public List<string> motions = new List<string>();

        /// <summary>
        /// Reads the "motion name" lines of the .def file beside path. Null when there is no such
        /// file or it names no motion.
        /// </summary>
        public static MotionSet createFromDefFine(string path, Guid model)
        {
            string def = Path.ChangeExtension(path, ".def");
            if (!File.Exists(def))
                return null;
            var set = new MotionSet { model = model };
            foreach (string line in File.ReadAllLines(def))
            {
                string[] str = line.Trim().Split(' ');
                if (str.Length > 1 && str[0].ToLower() == "motion")
                    set.motions.Add(str[1]);
            }
            return add(set, path);
        }

        /// <summary>
        /// Takes the .fbx files of the "motion" folder beside path. Null when there are none.
        /// </summary>
        public static MotionSet createFromMotionFolder(string path)
        {
            string dir = Path.Combine(Path.GetDirectoryName(path), "motion");
            if (!Directory.Exists(dir))
                return null;
            var set = new MotionSet();
            set.motions.AddRange(Directory.GetFiles(dir, "*.fbx"));
            return add(set, path);
        }

        private static MotionSet add(MotionSet set, string path)
        {
            if (set.motions.Count == 0)
                return null;
            set.name = Path.GetFileNameWithoutExtension(path);
            Catalog.sInstance.addItem(set, Catalog.OVERWRITE_RULES.NEVER);
            return set;
        }
    }
}
