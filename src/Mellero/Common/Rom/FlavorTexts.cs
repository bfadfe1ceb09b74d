/*
 * Holds an index-addressed list of flavor text strings for a database item. The indexer reads
 * out-of-range positions as empty strings and grows the list when writing past its end. save
 * writes the count and each string, and load appends the stored strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mellero.Common.Resource;

namespace Mellero.Common.Rom
{
    public class FlavorTexts : IChunk
    {
        private List<String> strings = new List<String>();
        private IDatabaseItem dbItem;

        public FlavorTexts(IDatabaseItem inDBItem)
        {
            dbItem = inDBItem;
        }

        public String this[int index]
        {
            get
            {
                // Out-of-range reads give String.Empty rather than throwing.
                if (index < 0 || strings.Count <= index)
                {
                    return String.Empty;
                }

                return strings[index];
            }

            set
            {
                // Pads with empty strings: setting index 3 on an empty list adds three empties and
                // then the value, giving Count 4. A negative index skips padding and the List
                // indexer throws ArgumentOutOfRangeException.
                while (strings.Count <= index)
                {
                    strings.Add(String.Empty);
                }

                strings[index] = value;
            }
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
                // A null entry is written as an empty string.
                writer.Write(strings[i] ?? String.Empty);
            }
        }

        public void load(BinaryReader reader)
        {
            // Strings are appended to the current list, so entries already present stay in front
            // of the loaded ones.
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                strings.Add(reader.ReadString());
            }
        }
    }
}
