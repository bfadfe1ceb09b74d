using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.Resource;
using Mellero.Common.Rom;

namespace Mellero.Common
{
    /// <summary>
    /// The project's database: every record and resource by guid, saved in one file in ProjectDir.
    /// The file holds the rom version, then for each item its type name and the item as a chunk.
    /// </summary>
    public class Catalog
    {
        public enum FileType
        {
            RBR,
        }

        public enum OVERWRITE_RULES
        {
            NEVER,
            ALWAYS,
        }

        /// <summary>
        /// The version saves are written under: above every version the loaders test, and the one RomItem.Clone copies at.
        /// </summary>
        private const int CURRENT_ROM_VERSION = 74;

        public static Catalog sInstance;

        /// <summary>
        /// The version the records being read were written under; the current one except while a file is loaded.
        /// </summary>
        public static int sRomVersion = CURRENT_ROM_VERSION;

        public string ProjectDir = "";
        public bool isLoading;

        private List<RomItem> items = new List<RomItem>();
        private Dictionary<Guid, RomItem> itemDic = new Dictionary<Guid, RomItem>();
        private Dictionary<int, Folder> rootFolders = new Dictionary<int, Folder>();

        public static void resetCurrentRomVersion()
        {
            sRomVersion = CURRENT_ROM_VERSION;
        }

        /// <summary>
        /// True for the id of a package the engine or a DLC brought in (a user's own resources have none).
        /// </summary>
        public static bool isSystemId(Guid guid)
        {
            return guid != Guid.Empty;
        }

        /// <summary>
        /// NEVER keeps an item already held under the same guid; ALWAYS puts the new one in its place.
        /// </summary>
        public void addItem(RomItem item, OVERWRITE_RULES rule)
        {
            RomItem old;
            if (itemDic.TryGetValue(item.guId, out old))
            {
                if (rule == OVERWRITE_RULES.NEVER)
                    return;
                items[items.IndexOf(old)] = item;
            }
            else
            {
                items.Add(item);
            }
            itemDic[item.guId] = item;
        }

        public void deleteItem(RomItem item)
        {
            if (items.Remove(item))
                itemDic.Remove(item.guId);
        }

        /// <summary>
        /// With inSearchMain, an item this catalog lacks is also looked for in sInstance.
        /// </summary>
        public RomItem getItemFromGuid(Guid guid, bool inSearchMain = true)
        {
            RomItem item;
            if (itemDic.TryGetValue(guid, out item))
                return item;
            return inSearchMain && sInstance != null && sInstance != this ? sInstance.getItemFromGuid(guid, false) : null;
        }

        public T getItemFromGuid<T>(Guid guid, bool inSearchMain = true) where T : RomItem
        {
            return getItemFromGuid(guid, inSearchMain) as T;
        }

        public RomItem getItemFromPath(string path, bool inIgnoreCase)
        {
            var comparison = inIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return getFiltered<ResourceItem>().FirstOrDefault(x => string.Equals(x.path, path, comparison));
        }

        public bool isExistItem(Guid guid)
        {
            return itemDic.ContainsKey(guid);
        }

        /// <summary>
        /// Items of the type, and with inIncludeDerived of its subclasses too.
        /// </summary>
        public List<RomItem> getFilteredItemList(Type type, bool inIncludeDerived)
        {
            return items.Where(x => inIncludeDerived ? type.IsInstanceOfType(x) : x.GetType() == type).ToList();
        }

        public List<T> getFilteredItemList<T>(bool inIncludeDerived = true) where T : RomItem
        {
            return getFilteredItemList(typeof(T), inIncludeDerived).Cast<T>().ToList();
        }

        public IEnumerable<T> getFiltered<T>() where T : RomItem
        {
            return items.OfType<T>();
        }

        public List<RomItem> getFullList()
        {
            return new List<RomItem>(items);
        }

        /// <summary>
        /// Runs the action on a snapshot, so it may add or delete items.
        /// </summary>
        public void enumItems<T>(Action<T> action) where T : RomItem
        {
            foreach (var item in getFilteredItemList<T>())
                action(item);
        }

        /// <summary>
        /// The folder for a category path ("A\B") under the root folder with the given key, made where missing.
        /// </summary>
        public Folder findOrCreateFolderByCategory(int inRootKey, string category)
        {
            Folder folder;
            if (!rootFolders.TryGetValue(inRootKey, out folder))
                rootFolders[inRootKey] = folder = new Folder();
            foreach (var part in category.Split(RomItem.CATEGORY_SPLITTER))
            {
                var child = folder.AllItems(false).OfType<Folder>().FirstOrDefault(x => x.name == part);
                if (child == null)
                    folder.AddChild(child = new Folder() { name = part }, false);
                folder = child;
            }
            return folder;
        }

        /// <summary>
        /// The project's one GameSettings; with inCreate it is made when missing, else null then.
        /// </summary>
        public GameSettings getGameSettings(bool inCreate = false)
        {
            return getSingle<GameSettings>(inCreate);
        }

        public LayoutProperties getLayoutProperties()
        {
            return getSingle<LayoutProperties>(true);
        }

        private T getSingle<T>(bool inCreate) where T : RomItem, new()
        {
            var ret = getFiltered<T>().FirstOrDefault();
            if (ret == null && inCreate)
                addItem(ret = new T(), OVERWRITE_RULES.NEVER);
            return ret;
        }

        /// <summary>
        /// The event one of whose sheets runs the script.
        /// </summary>
        public Rom.Event getEventByScript(Rom.Script script)
        {
            return getFiltered<Rom.Event>().FirstOrDefault(ev => ev.sheetList.Any(sheet => sheet.script == script.guId));
        }

        private string getFilePath(FileType type, string inPath)
        {
            return string.IsNullOrEmpty(inPath) ? Path.Combine(ProjectDir, "catalog." + type.ToString().ToLowerInvariant()) : inPath;
        }

        /// <summary>
        /// Writes every item under the current rom version to inPath, or to the catalog file in ProjectDir when it is empty.
        /// inBackup keeps the former file as .bak, inKeepExisting leaves an existing file alone, inCreateDir makes a missing folder.
        /// </summary>
        public void save(FileType type, bool inBackup, bool inKeepExisting, bool inCreateDir, string inPath)
        {
            string path = getFilePath(type, inPath);
            if (File.Exists(path))
            {
                if (inKeepExisting)
                    return;
                if (inBackup)
                    File.Copy(path, path + ".bak", true);
            }
            if (inCreateDir)
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));

            resetCurrentRomVersion();
            // The GameSettings that records read while they load comes first, so loading finds it.
            var settings = getGameSettings(true);
            items.Remove(settings);
            items.Insert(0, settings);
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(sRomVersion);
                // By index: saving an item may add one (a single record another reads), which is saved too.
                for (int i = 0; i < items.Count; i++)
                {
                    writer.Write(items[i].GetType().FullName);
                    RomItem.writeChunk(writer, items[i]);
                }
            }
        }

        /// <summary>
        /// Reads a file save wrote under the version it was written with, adds each item and then lets each finish its loading.
        /// Items of a type this build lacks are skipped.
        /// </summary>
        public void load(FileType type, string inPath = "")
        {
            var loaded = new List<RomItem>();
            var previous = Util.sCurrentCatalog;
            Util.sCurrentCatalog = this;
            isLoading = true;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(getFilePath(type, inPath))))
                {
                    sRomVersion = reader.ReadInt32();
                    while (!Util.isEndOfStream(reader))
                    {
                        var itemType = typeof(Catalog).Assembly.GetType(reader.ReadString());
                        if (itemType == null)
                        {
                            RomItem.skipChunk(reader);
                            continue;
                        }
                        var item = (RomItem)Activator.CreateInstance(itemType);
                        RomItem.readChunk(reader, item);
                        addItem(item, OVERWRITE_RULES.ALWAYS);
                        loaded.Add(item);
                    }
                }
                foreach (var item in loaded)
                    item.initializingAfterLoading();
            }
            finally
            {
                resetCurrentRomVersion();
                isLoading = false;
                Util.sCurrentCatalog = previous;
            }
        }
    }
}
