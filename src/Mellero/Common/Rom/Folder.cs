using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A folder of items. Only ChildIds are saved; the owner attaches the children again after loading.
    /// </summary>
    public class Folder : RomItem
    {
        public List<Guid> ChildIds = new List<Guid>();
        private List<RomItem> children = new List<RomItem>();

        /// <summary>
        /// With inSetCategory the child's category becomes its folder path.
        /// </summary>
        public void AddChild(RomItem child, bool inSetCategory)
        {
            children.Add(child);
            child.Parent = this;
            if (!ChildIds.Contains(child.guId))
                ChildIds.Add(child.guId);
            if (inSetCategory)
                child.category = child.getCategory();
        }

        /// <summary>
        /// Removes the child from this folder or, when it is not a direct child, from the sub-folder holding it.
        /// </summary>
        public void RemoveChild(RomItem child)
        {
            if (children.Remove(child))
            {
                ChildIds.Remove(child.guId);
                child.Parent = null;
                return;
            }
            foreach (var folder in children.OfType<Folder>())
                folder.RemoveChild(child);
        }

        public List<RomItem> AllItems(bool recursive)
        {
            var ret = new List<RomItem>(children);
            if (recursive)
                ret.AddRange(AllFolders().SelectMany(x => x.children));
            return ret;
        }

        /// <summary>
        /// Every folder below this one, at any depth.
        /// </summary>
        public IEnumerable<Folder> AllFolders()
        {
            return children.OfType<Folder>().SelectMany(x => new[] { x }.Concat(x.AllFolders()));
        }

        public string GetDisplayName(string locale)
        {
            return name;
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write(ChildIds.Count);
            foreach (var id in ChildIds)
                writer.Write(id.ToByteArray());
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);
            ChildIds.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
                ChildIds.Add(Util.readGuid(reader));
        }
    }
}
