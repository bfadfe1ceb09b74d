/*
 * Stores named values, each an int, string or float, and writes them to or reads them from a
 * binary stream. save writes the entry count, then per entry the name, the type code as an int and
 * the value in that type. load reads the same sequence back into a cleared dictionary. The setters
 * replace an entry's type and value in place, and the getters return a default when a name is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Common.common
{
    public class TaggedData : IChunk
    {
        /// <summary>
        /// The implicit values 0, 1 and 2 are written to the stream, so reordering or inserting
        /// members changes what saved data means.
        /// </summary>
        public enum TypeCode
        {
            INT,
            STRING,
            FLOAT,
        }
        public class Entry
        {
            public TypeCode type;
            /// <summary>
            /// A boxed value whose runtime type must match type, because the getters cast it
            /// directly.
            /// </summary>
            public Object data;
        }

        Dictionary<string, Entry> entries = new Dictionary<string, Entry>();

        public void save(System.IO.BinaryWriter writer)
        {
            writer.Write(entries.Count);
            foreach ( var pair in entries)
            {
                writer.Write(pair.Key);
                writer.Write((int)(pair.Value.type));
                // A type code other than these three writes no value, and load then reads none,
                // which keeps the stream aligned.
                switch (pair.Value.type)
                {
                    case TypeCode.INT:
                        writer.Write((int)pair.Value.data);
                        break;
                    case TypeCode.STRING:
                        writer.Write((string)pair.Value.data);
                        break;
                    case TypeCode.FLOAT:
                        writer.Write((float)pair.Value.data);
                        break;
                }
            }
        }

        public void load(System.IO.BinaryReader reader)
        {
            entries.Clear();
            var count = reader.ReadInt32();
            for(int i=0;i<count;i++)
            {
                var entryName = reader.ReadString();
                var entry = new Entry();
                entry.type = (TypeCode)(reader.ReadInt32());
                switch (entry.type)
                {
                    case TypeCode.INT:
                        entry.data = reader.ReadInt32();
                        break;
                    case TypeCode.STRING:
                        entry.data = reader.ReadString();
                        break;
                    case TypeCode.FLOAT:
                        entry.data = reader.ReadSingle();
                        break;
                }

                // Add throws on a repeated name, unlike the indexer the setters use.
                entries.Add(entryName, entry);
            }
        }

        public void setInt(string name, int i)
        {
            if(!entries.ContainsKey(name))
            {
                entries[name] = new Entry();
            }
            // The existing Entry is reused, so a reference obtained from get sees the new type and
            // value.
            entries[name].type = TypeCode.INT;
            entries[name].data = i;
        }
        public void setFloat(string name, float i)
        {
            if (!entries.ContainsKey(name))
            {
                entries[name] = new Entry();
            }
            entries[name].type = TypeCode.FLOAT;
            entries[name].data = i;
        }
        public void set(string name, string value)
        {
            if (!entries.ContainsKey(name))
            {
                entries[name] = new Entry();
            }
            entries[name].type = TypeCode.STRING;
            entries[name].data = value;
        }

        public int getInt(string name, int defaultValue = 0)
        {
            if (!entries.ContainsKey(name))
            {
                return defaultValue;
            }
            // Throws an invalid cast if the entry holds another type; no conversion is attempted.
            return (int)entries[name].data;

        }

        public float getFloat(string name, float defaultValue = 0)
        {
            if (!entries.ContainsKey(name))
            {
                return defaultValue;
            }
            return (float)entries[name].data;

        }

        public string getString(string name)
        {
            if (!entries.ContainsKey(name))
            {
                // A missing name gives an empty string; this getter takes no caller default.
                return "";
            }
            return (string)entries[name].data;
        }

        public Entry get(string name)
        {
            if (!entries.ContainsKey(name))
            {
                // Returns the live Entry, so changes made to it are what save later writes.
                return null;
            }
            return entries[name];
        }
    }
}
