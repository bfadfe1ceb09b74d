/*
 * Keeps a per-type registry of hashtag names found in the free-text tag or search fields of
 * catalog items, and edits those fields to add, rename or remove tags. A tag exists only as a
 * "#name" token inside an item's text (RomItem.tags, LayoutNode.SearchTag, ActionInfo.tags,
 * MenuItem.SearchTag), so reading an item's tags also registers any new names in tagDic under the
 * item's type. GetInfoListByType prunes names that no catalog item of that type still uses before
 * returning them. save and load persist the registry as chunks, CBData carries one item's tag list
 * for applying to another item, and ParseTag splits a search string into tag tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;

namespace Mellero.Common.Rom
{
    public class TagDataManager : IChunk
    {
        // TagDataManager::save で保存した順番と同じにしておくこと
        public void save(BinaryWriter writer)
        {
            // Stream layout: type count, then for each type its FullName, its entry count and each
            // ManagedTagInfo chunk.
            writer.Write(tagDic.Count);
            foreach (KeyValuePair<Type, Dictionary<string, ManagedTagInfo>> pair in tagDic)
            {
                writer.Write(pair.Key.FullName);
                writer.Write(pair.Value.Count);
                foreach (KeyValuePair<string, ManagedTagInfo> jpair in pair.Value)
                {
                    RomItem.writeChunk(writer, jpair.Value);
                }
            }
        }
        public void load(BinaryReader reader)
        {
            int tpCount = reader.ReadInt32();
            for (int i = 0; i < tpCount; i++)
            {
                // If the stored name does not resolve to a type, the else branch still reads the
                // count and skips every chunk, so the stream stays aligned for the next type.
                Type type = Type.GetType(reader.ReadString());
                if (type != null)
                {
                    Dictionary<string, ManagedTagInfo> nameAndinfo = new Dictionary<string, ManagedTagInfo>();
                    int nameAndInfoCount = reader.ReadInt32();
                    for (int j = 0; j < nameAndInfoCount; j++)
                    {
                        ManagedTagInfo info = new ManagedTagInfo();
                        RomItem.readChunk(reader, info);
                        // When a name repeats within one type, the first entry read is kept.
                        if (!nameAndinfo.ContainsKey(info.name))
                        {
                            nameAndinfo.Add(info.name, info);
                        }
                    }
                    // Dictionary.Add throws on a repeated key, so load expects tagDic to hold no
                    // entry for this type yet.
                    tagDic.Add(type, nameAndinfo);
                }
                else
                {
                    int skipCount = reader.ReadInt32();
                    for (int j = 0; j < skipCount; j++)
                    {
                        RomItem.skipChunk(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Maps an item type (LayoutNodeWrapper folded into LayoutNode) to its registered tags,
        /// keyed by the '#'-prefixed name.
        /// </summary>
        private Dictionary<Type, Dictionary<string, ManagedTagInfo>> tagDic = new Dictionary<Type, Dictionary<string, ManagedTagInfo>>();

        public IEnumerable<ManagedTagInfo> GetInfoListByType(Type type)
        {
            // An unknown type yields an empty sequence and leaves tagDic unchanged.
            if (tagDic.ContainsKey(type))
            {
                CleanDictionary(type);
                return tagDic[type].Values.Cast<ManagedTagInfo>();
            }
            else
                return Array.Empty<ManagedTagInfo>();
        }

        private void CleanDictionary(Type type)
        {
            // Entries for these two types are returned without pruning.
            if (type == typeof(MenuSettings.MenuItem) || type == typeof(LayoutProperties.LayoutNode))
                return;

            // Holds every tag token still used by catalog items of this type. Example: items carry
            // "#red #blue" and the registry holds #red and #green, so #green is removed.
            var itemTags = new HashSet<string>(Catalog.sInstance.getFullList().Where(item => ToType(item) == type).SelectMany(item => GetItemTagsPartImpl(item)).Distinct());

            // ToList copies the pairs, because removing keys while enumerating the dictionary
            // itself would throw.
            foreach (var pair in tagDic[type].ToList())
            {
                if (!itemTags.Contains(pair.Key))
                    tagDic[type].Remove(pair.Key);
            }
        }

        private static Guid ToGuid(object item)
        {
            if (item is RomItem romItem)
                return romItem.guId;
            if (item is LayoutProperties.LayoutNode node)
                return node.Guid;
            if (item is ActionInfo actionInfo)
                return actionInfo.guId;
            if (item is MenuSettings.MenuItem menuItem)
                return menuItem.guid;
            return System.Guid.Empty;
        }

        /// <summary>
        /// Folds LayoutNodeWrapper into LayoutNode so both share one registry entry.
        /// </summary>
        private static Type ToType(object item)
        {
            Type type = item.GetType();
            if (type == typeof(LayoutProperties.LayoutNodeWrapper))
            {
                type = typeof(LayoutProperties.LayoutNode);
            }
            return type;
        }

        /// <summary>
        /// tagsAndMemo receives the item's raw text, and the returned list also registers any tag
        /// not yet in tagDic.
        /// </summary>
        public List<ManagedTagInfo> GetItemTagsAndMemo(object item, ref string tagsAndMemo)
        {
            tagsAndMemo = GetItemMemoImpl(item);
            return GetItemTagsImpl(item);
        }

        /// <summary>
        /// Called only for the side effect of registering the item's tags.
        /// </summary>
        public void CollectItemTags(object item)
        {
            GetItemTagsImpl(item);
        }

        private List<ManagedTagInfo> GetItemTagsImpl(object item)
        {
            Type type = ToType(item);
            var tags = new HashSet<ManagedTagInfo>();
            var guid = ToGuid(item);
            // AddToDictionaryIfNeeded returns the same instance for the same name, so the set
            // drops repeats such as "#a #a".
            foreach (var jpart in GetItemTagsPartImpl(item))
            {
                var info = AddToDictionaryIfNeeded(item, jpart);
                if (!tags.Contains(info))
                {
                    tags.Add(info);
                }
            }
            return tags.ToList();
        }

        private IEnumerable<string> GetItemTagsPartImpl(object item)
        {
            // Splits only on space, CR and LF, then keeps tokens that start with '#' and are
            // longer than one character. Example: "memo #a #\n#b" gives "#a" and "#b", while "x#c"
            // is dropped because it does not start with '#'.
            return GetItemMemoImpl(item).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(part => part.StartsWith("#") && part.Length > 1);
        }

        private string GetItemMemoImpl(object item)
        {
            if (item is RomItem romItem)
                return romItem.tags;
            if (item is LayoutProperties.LayoutNode node)
                return node.SearchTag;
            if (item is ActionInfo actionInfo)
                return actionInfo.tags;
            if (item is MenuSettings.MenuItem menuItem)
                return menuItem.SearchTag;
            // Unrecognised item types have no text, so they have no tags.
            return "";
        }

        public ManagedTagInfo AddToDictionaryIfNeeded(object item, string name)
        {
            // "red" and "#red" share one entry.
            name = NormalizeName(name);
            Type type = ToType(item);
            if (!tagDic.ContainsKey(type))
            {
                tagDic.Add(type, new Dictionary<string, ManagedTagInfo>());
            }
            var dic = tagDic[type];
            ManagedTagInfo info;
            if (dic.ContainsKey(name))
            {
                info = dic[name];
            }
            else
            {
                info = new ManagedTagInfo();
                info.name = name;
                dic.Add(name, info);
            }
            return info;
        }

        /// <summary>
        /// Registers the name first, then appends " #name" only if absent. Example: "#a" with
        /// AddTag("b") becomes "#a #b", and a second call changes nothing.
        /// </summary>
        public void AddTag(object item, string name)
        {
            AddToDictionaryIfNeeded(item, name);

            if (!ContainsTag(item, name))
            {
                name = NormalizeName(name);
                if (item is RomItem romItem)
                {
                    romItem.tags = romItem.tags  + " " + name;
                }
                else if (item is LayoutProperties.LayoutNode node)
                {
                    node.SearchTag = node.SearchTag + " " + name;
                }
                else if (item is ActionInfo actionInfo)
                {
                    actionInfo.tags = actionInfo.tags + " " + name;
                }
                else if (item is MenuSettings.MenuItem menuItem)
                {
                    menuItem.SearchTag = menuItem.SearchTag + " " + name;
                }
            }
        }

        /// <summary>
        /// Checking membership also registers all of the item's current tags.
        /// </summary>
        private bool ContainsTag(object item, string name)
        {
            var searchTarget = NormalizeName(name);
            return GetItemTagsImpl(item).Exists(x => x.name == searchTarget);
        }

        private string NormalizeName(string name)
        {
            if (!name.StartsWith("#"))
            {
                return "#" + name;
            }
            else
            {
                return name;
            }
        }

        public ManagedTagInfo RenameTag(object item, string oldName, string newName, bool addWhenNotContains = true)
        {
            // The new name is registered even if the item lacks the old tag, and newInfo is
            // returned on every path.
            var newInfo = AddToDictionaryIfNeeded(item, newName);
            if (ContainsTag(item, oldName))
            {
                // The lookahead requires whitespace or end of text after the name without
                // consuming it. Example: renaming #red to #blue in "#red #redish" gives "#blue
                // #redish".
                var pattern = @"\b*" + Regex.Escape(NormalizeName(oldName)) + @"(?=\s|\z)";
                // Doubling '$' makes the new name literal in Regex.Replace's substitution syntax.
                var replacement = NormalizeName(newName).Replace("$", "$$");
                if (item is RomItem romItem)
                {
                    romItem.tags = Regex.Replace(romItem.tags, pattern, replacement);
                    return newInfo;
                }
                else if (item is LayoutProperties.LayoutNode node)
                {
                    node.SearchTag = Regex.Replace(node.SearchTag, pattern, replacement);
                    return newInfo;
                }
                else if (item is ActionInfo actionInfo)
                {
                    actionInfo.tags = Regex.Replace(actionInfo.tags, pattern, replacement);
                    return newInfo;
                }
                else if (item is MenuSettings.MenuItem menuItem)
                {
                    menuItem.SearchTag = Regex.Replace(menuItem.SearchTag, pattern, replacement);
                    return newInfo;
                }
            }
            else if (addWhenNotContains)
            {
                AddTag(item, newName);
            }
            return newInfo;
        }

        /// <summary>
        /// Renames across every catalog item of the given type. Items without the old tag are not
        /// given the new one, and the old registry entry stays until GetInfoListByType prunes it.
        /// </summary>
        public void RenameTag(Type type, string oldName, string newName)
        {
            var list = Catalog.sInstance.getFullList().Where(item => ToType(item) == type);
            foreach (var item in list)
            {
                RenameTag((object)item, oldName, newName, false);
            }
        }

        public void RemoveTag(object item, string name)
        {
            if (ContainsTag(item, name))
            {
                // Unlike RenameTag, the whitespace after the name is consumed. Example: removing
                // #a from "#a #b" leaves "#b".
                var pattern = @"\b*" + Regex.Escape(NormalizeName(name)) + @"(\s|\z)";
                var replacement = "";
                if (item is RomItem romItem)
                {
                    romItem.tags = Regex.Replace(romItem.tags, pattern, replacement);
                }
                else if (item is LayoutProperties.LayoutNode node)
                {
                    node.SearchTag = Regex.Replace(node.SearchTag, pattern, replacement);
                }
                else if (item is ActionInfo actionInfo)
                {
                    actionInfo.tags = Regex.Replace(actionInfo.tags, pattern, replacement);
                }
                else if (item is MenuSettings.MenuItem menuItem)
                {
                    menuItem.SearchTag = Regex.Replace(menuItem.SearchTag, pattern, replacement);
                }
            }
        }

        /// <summary>
        /// Replaces the whole text. Tags in it are registered only when the item is next read.
        /// </summary>
        public void SetDescription(object item, string text)
        {
            if (item is RomItem romItem)
            {
                romItem.tags = text;
            }
            else if (item is LayoutProperties.LayoutNode node)
            {
                node.SearchTag = text;
            }
            else if (item is ActionInfo actionInfo)
            {
                actionInfo.tags = text;
            }
            else if (item is MenuSettings.MenuItem menuItem)
            {
                menuItem.SearchTag = text;
            }
        }

        /// <summary>
        /// Persisted as two strings, name then description, and load must read them in that order.
        /// </summary>
        public class ManagedTagInfo : IChunk
        {
            public string name;
            public string description;

            public ManagedTagInfo()
            {
                name = "";
                description = "";
            }

            public void save(BinaryWriter writer)
            {
                writer.Write(name);
                writer.Write(description);
            }

            public void load(BinaryReader reader)
            {
                name = reader.ReadString();
                description = reader.ReadString();
            }
        }

        public CBData GetCBDataFromItem(object item)
        {
            var cbdata = new CBData();
            // Snapshot of the item's tags, which registers any new ones.
            cbdata.tags.AddRange(GetItemTagsImpl(item));
            return cbdata;
        }

        public void SetCBDataToItem(object item, CBData cbdata)
        {
            // Adds the tags and keeps existing ones. AddTag skips names already present, and a
            // null or empty cbdata changes nothing.
            if (cbdata != null && cbdata.tags.Count > 0)
            {
                foreach (var tagInfo in cbdata.tags)
                {
                    AddTag(item, tagInfo.name);
                }
            }
        }

        /// <summary>
        /// Chunk layout: tag count followed by each ManagedTagInfo chunk.
        /// </summary>
        public class CBData : RomItem
        {
            public List<TagDataManager.ManagedTagInfo> tags = new List<TagDataManager.ManagedTagInfo>();
            public override void save(BinaryWriter writer)
            {
                writer.Write(tags.Count);
                foreach (var info in tags)
                {
                    writeChunk(writer, info);
                }
            }

            public override void load(BinaryReader reader)
            {
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    TagDataManager.ManagedTagInfo info = new TagDataManager.ManagedTagInfo();
                    readChunk(reader, info);
                    tags.Add(info);
                }
            }
        }

        /// <summary>
        /// Cuts text just before each '#', or before "-#" when minusTag is set, and trims trailing
        /// space from each piece. Example: "x-#a#b" gives "x", "-#a", "#b" with minusTag, and "x-",
        /// "#a", "#b" without it.
        /// </summary>
        private static List<string> SplitWithSharp(string text, bool minusTag = false)
        {
            List<string> tokens = new List<string>();

            if (string.IsNullOrEmpty(text))
                return tokens;

            int searchPos = 0;
            int lastPos = 0;
            int safeCount = 1000;
            // Each pass handles one '#'. After 1000 passes the loop ends without adding the
            // remaining text.
            while (safeCount-- > 0)
            {
                var sharp = text.IndexOf('#', searchPos);
                if (sharp < 0)
                {
                    var last = text.Substring(lastPos).TrimEnd();
                    if (string.IsNullOrEmpty(last))
                        break;
                    tokens.Add(last);
                    break;
                }

                var from = sharp;
                if (minusTag && sharp > 0 && text[sharp - 1] == '-')
                {
                    from = sharp - 1;
                }
                // Consecutive '#' characters with nothing between them produce no empty token,
                // because from equals lastPos.
                if (from > lastPos)
                {
                    var str = text.Substring(lastPos, from - lastPos).TrimEnd();
                    if (!string.IsNullOrEmpty(str))
                        tokens.Add(str);
                    lastPos = from;
                }

                searchPos = sharp + 1;
            }

            return tokens;
        }

        /// <summary>
        /// Splits on space, ideographic space, CR and LF, then on '#', and keeps only "#x" or "-#x"
        /// tokens. Example: "#a#b -#c memo" with minusTag gives "a", "b", "c". Without minusTag,
        /// "-#c" splits into "-" and "#c", still yielding "c".
        /// </summary>
        public static List<string> ParseTag(string tagString, bool withoutSharp = true, bool minusTag = false)
        {
            List<string> tagArray = new List<string>();
            if (string.IsNullOrEmpty(tagString))
                return tagArray;

            foreach (var jpart in tagString.Split(new[] { ' ', '\u3000', '\r' , '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                foreach (var ktoken in SplitWithSharp(jpart, minusTag))
                {
                    if (ktoken.StartsWith("#") && ktoken.Length > 1)
                    {
                        if (withoutSharp)
                            tagArray.Add(ktoken.Substring(1));
                        else
                            tagArray.Add(ktoken);
                    }
                    else if (ktoken.StartsWith("-#") && ktoken.Length > 2)
                    {
                        // With withoutSharp, the "-#" prefix is stripped as well, so "-#c" and
                        // "#c" both give "c".
                        if (withoutSharp)
                            tagArray.Add(ktoken.Substring(2));
                        else
                            tagArray.Add(ktoken);
                    }
                }
            }

            return tagArray;
        }
    }
}
