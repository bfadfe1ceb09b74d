/*
 * Keeps a list of text strings per index for a database item. The indexer returns empty text for
 * any out-of-range index, and growing the list on write fills gaps with empty strings. Save writes
 * a count then each string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Mellero.Common.Rom
{
    public class FlavorTexts : IChunk
    {
        private IDatabaseItem dbItem;

        private List<string> strings = new List<string>();

        public string this[int index]
        {
            get
            {
                // Reading never throws: negative or too-large indexes give string.Empty.
                if (index < 0 || index >= strings.Count)
                {
                    return string.Empty;
                }
                return strings[index];
            }
            set
            {
                // Writing index 3 into a list of 1 first appends empties at 1 and 2, then stores
                // at 3; a negative index skips the loop and fails on the list indexer.
                while (index >= strings.Count)
                {
                    strings.Add(string.Empty);
                }
                strings[index] = value;
            }
        }

        public FlavorTexts(IDatabaseItem inDBItem)
        {
            dbItem = inDBItem;
        }

        public int Count
        {
            get
            {
                return strings.Count;
            }
        }

        public void save(BinaryWriter writer)
        {
            writer.Write(strings.Count);
            for (int i = 0; i < strings.Count; ++i)
            {
                // Null entries are saved as empty strings, because BinaryWriter cannot write a
                // null string.
                writer.Write(strings[i] ?? string.Empty);
            }
        }

        public void load(BinaryReader reader)
        {
            var sz = reader.ReadInt32();
            // Reads into the existing list without clearing it.
            for (int i = 0; i < sz; ++i)
            {
                strings.Add(reader.ReadString());
            }
        }
    }
}
