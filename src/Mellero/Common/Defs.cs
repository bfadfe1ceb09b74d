/*
 * Keeps the project's variable definitions and constant definitions, and reads and writes both as
 * binary chunks. VariableDefs holds one flat list of entries. A global entry is identified by type
 * and id, and a local entry also by the event Guid that owns it. Lookups by name can go through an
 * optional cache that is switched on and off with setToUseVariableDictionary. Lookup by numeric
 * index creates a missing entry on demand. ConstantDefs holds constant entries, each with its own
 * list of elements, and stores every value as text that is parsed with the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using Mellero.Common.Rom;
using Mellero.Common.GameData;
using System.Globalization;

namespace Mellero.Common
{
    /// <summary>
    /// プロジェクト内の変数
    /// </summary>
    public class VariableDefs : IChunk
    {
        /// <summary>
        /// Every insertion goes through addEntry, so no entry has an empty name and no two entries
        /// share the same id and type (and, for locals, the same owner event).
        /// </summary>
        List<Entry> entries = new List<Entry>();
        public bool loaded = false;
        public const string LOCAL_PREFIX = "L";

        public class Entry : IChunk
        {
            public int id;
            public VarType type;
            public string name;
            public Guid evGuid = Guid.Empty;
            public string path = "";
            public UInt16 expandLevel;
            
            public Entry() { }

            public void save(BinaryWriter writer)
            {
                writer.Write(id);
                writer.Write((byte)type);
                writer.Write(name);
                writer.Write(evGuid.ToByteArray());
                writer.Write(path);
                writer.Write(expandLevel);
            }

            /// <summary>
            /// Fields after the event Guid are optional in the stream. When the stream ends there,
            /// path is derived from the type and expandLevel stays 0.
            /// </summary>
            public void load(BinaryReader reader)
            {
                id = reader.ReadInt32();
                type = (VarType)reader.ReadByte();
                name = reader.ReadString();
                evGuid = Util.readGuid(reader);
                if (Util.isEndOfStream(reader))
                    path = getDefaultFolderName();
                else
                    path = reader.ReadString();
                if (Util.isEndOfStream(reader)) return;
                expandLevel = reader.ReadUInt16();
            }
            /// <summary>
            /// Local types get an empty folder. Other types are reduced to their low nibble, so
            /// CONSTANT_ARRAY (7) maps to "Constant". Types with no case, such as DOUBLE_ARRAY and
            /// CROSS_SAVE, also get an empty folder.
            /// </summary>
            private string getDefaultFolderName()
            {
                if ((type & VarType.ATTR_LOCAL) != 0) return "";

                switch (type & VarType.ATTR_TYPE)
                {
                    case VarType.FLAG: return "Flag";
                    case VarType.DOUBLE: return "Numeric";
                    case VarType.STRING: return "String";
                    case VarType.CONSTANT:
                    case VarType.CONSTANT_ARRAY: return "Constant";
                }

                return "";
            }

            /// <summary>
            /// Every local type shares the prefix "L", whatever its base type. LOCAL_DOUBLE (0x12)
            /// has the ATTR_LOCAL bit set, so it returns "L" before the low nibble is examined.
            /// </summary>
            public static string getPrefix(VarType inType)
            {
                if ((inType & VarType.ATTR_LOCAL) != 0) return LOCAL_PREFIX;
                var type = (inType & VarType.ATTR_TYPE);
                switch (type)
                {
                    case VarType.FLAG: return "F";
                    case VarType.DOUBLE: return "N";
                    case VarType.STRING: return "S";
                    case VarType.DOUBLE_ARRAY: return "A";
                    case VarType.CROSS_SAVE: return "C";
                    case VarType.CONSTANT: return "K";
                    case VarType.CONSTANT_ARRAY: return "KA";
                }

                return "";
            }

            /// <summary>
            /// With addSuffix, a DOUBLE entry with id 5 and name "hp" gives "N5hp". Without it,
            /// only the prefix comes back.
            /// </summary>
            public string getIdString(bool addSuffix = false)
            {
                if (addSuffix)
                {
                    return getPrefix(type) + id + name;
                }
                else
                {
                    return getPrefix(type);
                }
            }

            public bool isLocal()
            {
                return (type & VarType.ATTR_LOCAL) != 0;
            }

            /// <summary>
            /// Besides an exact match, any two of the global FLAG, STRING and DOUBLE types count as
            /// matching. Local types are never "normal" here, because the switch compares whole
            /// values.
            /// </summary>
            public bool isMatchType(VarType varType)
            {
                if (this.type == varType) { return true; }
                if (isNormalVar(varType) && isNormalVar(this.type)) { return true; }
                return false;
            }

            public static bool isNormalVar(VarType varType)
            {
                switch (varType)
                {
                    case VariableDefs.VarType.FLAG:
                    case VariableDefs.VarType.STRING:
                    case VariableDefs.VarType.DOUBLE:
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The low nibble (ATTR_TYPE) holds the base type and 0x10 marks a local. LOCAL_FLAG,
        /// LOCAL_DOUBLE and LOCAL_STRING follow ATTR_LOCAL implicitly as 0x11, 0x12 and 0x13, which
        /// equals ATTR_LOCAL OR'd with FLAG, DOUBLE and STRING.
        /// </summary>
        public enum VarType
        {
            SYSTEM = 0,
            ATTR_TYPE = 0xF,
            FLAG = 1,
            DOUBLE = 2,
            STRING = 3,
            DOUBLE_ARRAY = 4,
            CROSS_SAVE = 5,
            CONSTANT = 6,
            CONSTANT_ARRAY = 7,

            ATTR_LOCAL = 0x10,
            LOCAL_FLAG,
            LOCAL_DOUBLE,
            LOCAL_STRING
        };

        /// <summary>
        /// Drops every local entry whose owning event Guid no longer appears among the catalog's
        /// events.
        /// </summary>
        public void cleanupLocalVariables()
        {
            var availableEventGuids = new HashSet<Guid>();
            foreach (var item in Catalog.sInstance.getFiltered<Rom.Event>())
            {
                availableEventGuids.Add(item.guId);
            }
            entries.RemoveAll(x => x.isLocal() && !availableEventGuids.Contains(x.evGuid));
        }

        /// <summary>
        /// Keeps only the locals owned by guId, then clears their owner to Guid.Empty. After that
        /// they only match lookups whose owner is Guid.Empty.
        /// </summary>
        public void cleanupLocalVariables(Guid guId)
        {
            entries.RemoveAll(x => x.isLocal() && x.evGuid != guId);
            foreach (var item in entries.Where(x => x.isLocal()))
            {
                item.evGuid = Guid.Empty;
            }
        }

        public void removeEntry(Entry entry)
        {
            entries.Remove(entry);
        }

        public Entry getVariableEntry(Guid owner, string idStr)
        {
            // The concatenation is the same string getIdString(true) produces, for example "N5hp".
            // The owner only has to match when the entry is local.
            return entries.FirstOrDefault(x => x.getIdString()+x.id+x.name == idStr && (!(x.isLocal()) || x.evGuid == owner));
        }
        public Entry getVariableEntry(VariableDefs.VarType type, int id)
        {
            return entries.FirstOrDefault(x => x.type == type && x.id == id);
        }

        /// <summary>
        /// Null whenever caching is off. While it is on, the key is (owner, name, isLocal).
        /// </summary>
        Dictionary<Tuple<Guid, string, bool>, Entry> cacheDict;
        public Entry getVariableEntry(Guid owner, string name, bool isLocal)
        {
            // A miss is stored as null too. An entry added later under the same key is therefore
            // not returned until the cache is recreated or switched off.
            if (cacheDict != null)
            {
                var key = new Tuple<Guid, string, bool>(owner, name, isLocal);
                if (cacheDict.ContainsKey(key))
                {
                    return cacheDict[key];
                }

                var res = entries.FirstOrDefault(x => x.name == name && x.isLocal() == isLocal && (!(isLocal) || x.evGuid == owner));
                cacheDict[key] = res;

                return res;
            }
            else
            {
                return entries.FirstOrDefault(x => x.name == name && x.isLocal() == isLocal && (!(isLocal) || x.evGuid == owner));
            }
        }
        
      
        /// <summary>
        /// An index at or above 65536 denotes a local. For example, FLAG with index 65539 is looked
        /// up as LOCAL_FLAG with id 3 and must belong to owner.
        /// </summary>
        public Entry getVariableEntry(Guid owner, VarType type, int index)
        {
            var isLocal = index >= VariableDefs.LOCAL_SWITCH_OFFSET_old;
            if (isLocal) {
                index -= VariableDefs.LOCAL_SWITCH_OFFSET_old;
                type |= VariableDefs.VarType.ATTR_LOCAL;
            }
            var entry =  entries.FirstOrDefault(x => x.id == index && x.type == type && (!isLocal || x.evGuid == owner) );
            // If no entry matches, one is created with a generated name made of the owner Guid,
            // the enum name of the type and the index. It passes addEntry's duplicate check
            // because the same key was just looked up.
            if (entry == null) {
                entry = new Entry();
                if (isLocal) entry.evGuid = owner;
                entry.type = type;
                entry.id = index;
                entry.name = owner.ToString() + type.ToString () + index.ToString();
                this.addEntry(entry);
            }
            return entry;
        }
        public Entry getFirstEntry(VarType varType)
        {
            return entries.FirstOrDefault(x => x.isMatchType(varType));
        }
        /// <summary>
        /// Enabling always starts with an empty cache. Disabling drops the cache, so lookups scan
        /// the list again.
        /// </summary>
        public void setToUseVariableDictionary(bool enable)
        {
            if (enable)
            {
                this.cacheDict = new Dictionary<Tuple<Guid, string, bool>, Entry>();
            }
            else
            {
                this.cacheDict = null;
            }
        }
        /// <summary>
        /// Returns every cached result since caching was enabled, including nulls for misses.
        /// Returns null when caching is off.
        /// </summary>
        public List<VariableDefs.Entry> getAllUsedVariableEntries()
        {
            return this.cacheDict?.Values.ToList();
        }

        /// <summary>
        /// Matches by name only, so it can return a local entry owned by any event.
        /// </summary>
        public Entry this[string name]
        {
            get
            {
                return entries.FirstOrDefault(x => x.name == name);
            }
        }     
        #region IChunk メンバー

        /// <summary>
        /// Writes the entry count first, then each entry through the chunk writer; load reads them
        /// back in the same order.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(entries.Count);
            foreach (Entry entry in entries)
            {
                RomItem.writeChunk(writer, entry);
            }
        }

        /// <summary>
        /// Each entry goes through addEntry, so entries with an empty name and duplicates of an
        /// earlier id/type/owner are dropped rather than loaded.
        /// </summary>
        public void load(BinaryReader reader)
        {
            loaded = true;
            entries.Clear();

            int num = reader.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                Entry entry = new Entry();
                RomItem.readChunk(reader, entry);
                this.addEntry(entry);
            }
        }

        /// <summary>
        /// Name clashes are only checked within the same scope: globals among globals, and locals
        /// among the same event's locals. Without addForceNumber, "x" comes back unchanged if it is
        /// free. Otherwise "x_2", "x_3" and so on are tried. With addForceNumber, the candidates
        /// start at "x_0", then "x_1", and so on.
        /// </summary>
        public string getUniqueName(string name, Guid evGuid, bool isLocal = false, bool addForceNumber = false, string middleName = "_")
        {
            string baseName = name;
            int num = addForceNumber ? 0 : 2;
            if (addForceNumber)
            {
                name = baseName + middleName + num;
            }
            while (entries.Exists(x => x.name == name && x.isLocal() == isLocal && (!(isLocal) || x.evGuid == evGuid)))
            {
                name = baseName + middleName + num;
                num++;
            }
            return name;
        }

        /// <summary>
        /// Returns the lowest id of 100 or more that is unused in the same scope. If ids 100 and
        /// 101 are taken, it returns 102.
        /// </summary>
        public int getUniqueID(Guid evGuid, bool isLocal)
        {
            int num = 100;
            while (entries.Exists(x => x.id == num && x.isLocal() == isLocal && (!(isLocal) || x.evGuid == evGuid)))
            {
                num++;
            }
            return num;
        }

        #endregion
        internal void clear()
        {
            entries.Clear();
        }

        /// <summary>
        /// 指定の名前の変数が無かったら追加する.
        /// </summary>
        public Entry addEntryWhenNotExists(Guid evGuid, string name)
        {
            // A non-empty Guid makes the new variable a local of that event. An empty Guid makes
            // it global.
            bool isLocal = evGuid != Guid.Empty;
            // If the name already exists in that scope, nothing is added and null is returned
            // instead of the existing entry.
            if (this.getVariableEntry(evGuid, name, isLocal) == null)
            {
                var entry = new Entry();
                entry.evGuid = evGuid;
                entry.type = VarType.DOUBLE;
                if (isLocal)
                {
                    entry.type |= VarType.ATTR_LOCAL;
                }
                entry.name = name;
                entry.id = this.getUniqueID(evGuid, entry.evGuid != Guid.Empty);
                this.addEntry(entry);

                return entry;
            }
            return null;
        }
        /// <summary>
        /// Names must be non-empty. For a local entry the duplicate check also compares the owner
        /// Guid; for a global entry id and type alone decide.
        /// </summary>
        public void addEntry(Entry entry)
        {
            if (String.IsNullOrEmpty(entry.name)) return;

            if (entries.Exists(x => x.id == entry.id && x.type == entry.type && (entry.isLocal() == false || x.evGuid == entry.evGuid)))
            {
                // idの変数が既にある
                return;
            }
            entries.Add(entry);
        }

        /// <summary>
        /// Takes the first entry with that name in any scope and returns -1 when there is none.
        /// </summary>
        public int getVariableID(string name)
        {
            var entry = entries.FirstOrDefault(x => x.name == name);
            if (entry != null)
                return entry.id;
            else
                return -1;
        }

        public IEnumerable<Entry> getVariableEntries()
        {
            return entries.Where(x => VariableDefs.Entry.isNormalVar(x.type));
        }
        public IEnumerable<Entry> getArrayEntries()
        {
            return entries.Where(x => x.type == VarType.DOUBLE_ARRAY);
        }
        /// <summary>
        /// Only LOCAL_DOUBLE and LOCAL_FLAG entries are returned; LOCAL_STRING entries of the event
        /// are left out.
        /// </summary>
        public IEnumerable<Entry> getLocalVarEntries(Guid evGuid)
        {
            return entries.Where(x => (x.type == VarType.LOCAL_DOUBLE || x.type == VarType.LOCAL_FLAG) && x.evGuid == evGuid);
        }
        public IEnumerable<Entry> getCrossSaveEntries()
        {
            return entries.Where(x => x.type == VarType.CROSS_SAVE);
        }
        public IEnumerable<Entry> getConstantEntries()
        {
            return entries.Where(x => x.type == VarType.CONSTANT || x.type == VarType.CONSTANT_ARRAY);
        }
        
        public const int MAX_SWITCH_old = 1000;
        public const int MAX_VARIABLE_old = 1000;
        public const int MAX_STR_VARIABLE_old = 256;
        /// <summary>
        /// Boundary used by the index-based getVariableEntry: indexes from here upward address
        /// locals, offset by this amount.
        /// </summary>
        public const int LOCAL_SWITCH_OFFSET_old = 65536;
}
    /// <summary>
    /// Unlike VariableDefs, this class writes each constant entry directly rather than wrapping it
    /// in a chunk. addEntry accepts duplicate entryIds, getByEntryId returns the first match and
    /// removeEntryById removes every match.
    /// </summary>
    public class ConstantDefs : IChunk
    {
        public IEnumerable<ConstantEntry> getAll()
        {
            return entries;
        }
        public ConstantEntry getByEntryId(int id)
        {
            return this.entries.FirstOrDefault(x => x.entryId == id);
        }

        public void addEntry(ConstantEntry entry)
        {
            this.entries.Add(entry);
        }
        public void removeEntryById(int entryId)
        {
            this.entries.RemoveAll(x => x.entryId == entryId);
        }
        List<ConstantEntry> entries = new List<ConstantEntry>();

        public void save(BinaryWriter writer)
        {
            writer.Write(entries.Count);
            foreach (ConstantEntry constEntry in entries)
            {
                constEntry.save(writer);
            }
        }

        public void load(BinaryReader reader)
        {
            entries.Clear();

            int num = reader.ReadInt32();
            for (int i = 0; i < num; i++)
            {
                ConstantEntry constEntry = new ConstantEntry();
                constEntry.load(reader);
                this.entries.Add(constEntry);
            }
        }

        /// <summary>
        /// The value is always kept as a string. Numeric reads parse it on each call.
        /// </summary>
        public class ConstantEntry : IChunk, Variable
        {
            public int entryId;

            public string value = "0";
            public bool isString;

            public List<ConstantElement> elements = new List<ConstantElement>();

            /// <summary>
            /// Elements are wrapped in chunks; the entry's own fields are written inline in the
            /// order load expects.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(entryId);
                writer.Write(isString);
                writer.Write(value);
                writer.Write(elements.Count);
                foreach (ConstantElement constEntry in elements)
                {
                    RomItem.writeChunk(writer, constEntry);
                }
            }

            public void load(BinaryReader reader)
            {
                entryId = reader.ReadInt32();
                isString = reader.ReadBoolean();
                value = reader.ReadString();
                int num = reader.ReadInt32();
                elements.Clear();
                for (int i = 0; i < num; i++)
                {
                    ConstantElement constEntry = new ConstantElement();
                    RomItem.readChunk(reader, constEntry);
                    elements.Add(constEntry);
                }
            }

            /// <summary>
            /// Saving through the Variable interface writes nothing. Only the public IChunk save
            /// serializes the constant.
            /// </summary>
            void Variable.save(BinaryWriter writer) { }
            /// <summary>
            /// A constant is always reported as ReadOnly, with the STRING flag added when isString
            /// is set.
            /// </summary>
            public VariableType getType()
            {
                VariableType ret = VariableType.ReadOnly;
                if (isString)
                {
                    ret |= VariableType.STRING;
                }
                return ret;
            }

            /// <summary>
            /// Parsing uses the invariant culture, so "1.5" yields 1.5 on every locale. Unparsable
            /// text such as "1,5" yields 0 because TryParse sets the result to 0 on failure.
            /// </summary>
            public double getDouble()
            {
                double num;
                double.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                return num;
            }

            public string getString()
            {
                return this.value;
            }

            /// <summary>
            /// Lets callers tell a real 0 apart from a value that failed to parse, which getDouble
            /// cannot do.
            /// </summary>
            public bool tryParseDouble(out double result)
            {
                return double.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            }

            
            /// <summary>
            /// One element of a constant, addressed by its index field, with the same read-only
            /// text value semantics as the entry that holds it.
            /// </summary>
            public class ConstantElement : IChunk, Variable
            {
                public int index;
                public string value = "0";
                public bool isString;
                public string memo = "";
                
                public void save(BinaryWriter writer)
                {
                    writer.Write(index);
                    writer.Write(isString);
                    writer.Write(value);
                    writer.Write(memo);
                }

                /// <summary>
                /// The memo is optional at the end of the stream. When it is absent, memo keeps its
                /// default empty string.
                /// </summary>
                public void load(BinaryReader reader)
                {
                    index = reader.ReadInt32();
                    isString = reader.ReadBoolean();
                    value = reader.ReadString();
                    if (!Util.isEndOfStream(reader))
                    {
                        memo = reader.ReadString();
                    }
                }
                /// <summary>
                /// As with the entry, saving through the Variable interface is a no-op. The chunk
                /// writer uses the public save.
                /// </summary>
                void Variable.save(BinaryWriter writer) { }
                public VariableType getType()
                {
                    VariableType ret = VariableType.ReadOnly;
                    if (isString)
                    {
                        ret |= VariableType.STRING;
                    }
                    return ret;
                }
                /// <summary>
                /// Returns 0 when the text does not parse with the invariant culture.
                /// </summary>
                public double getDouble()
                {
                    double num;
                    double.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out num);
                    return num;
                }

                public string getString()
                {
                    return this.value;
                }

                public bool tryParseDouble(out double result)
                {
                    return double.TryParse(this.value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
                }
            }
        }
        
    }


}
