/*
 * Stores per-slot equipment data keyed by the Guid of each EquipParamInfo entry in the current
 * game settings. Every integer access turns its index into a Guid by reading
 * Catalog.sInstance.getGameSettings(true).EquipParamInfoList again. EquipmentItemArray holds NItem
 * values and EquipmentBoolList holds bool flags, and both use the same layout: Add fills slots in
 * list order, the integer indexers read or replace existing slots, and the Guid indexers work on
 * the key directly. Both rely on the settings list keeping the same order between Add calls and
 * later lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// This class for equipment items with BattleParameter
    /// </summary>
    public class EquipmentItemArray
    {
        /// <summary>
        /// The position resolves through the settings list to a Guid, and a slot whose Guid has no
        /// entry reads as null; with 3 settings entries and two added items, index 2 returns null.
        /// </summary>
        public NItem this[int index]
        {
            get
            {
                List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList;
                if (index < 0 || index >= EquipParamInfoList.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                if (index >= EquipParamInfoList.Count)
                {
                    return null;
                }
                else if (!ItemDic.ContainsKey(EquipParamInfoList[index].guId))
                {
                    return null;
                }
                return ItemDic[EquipParamInfoList[index].guId];
            }
            // Only overwrites a slot already present in ItemDic, so assigning to an index whose
            // Guid was never added is silently dropped; out-of-range indexes throw in both
            // accessors.
            set
            {
                List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList;
                if (index < 0 || index >= EquipParamInfoList.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                if ((index < EquipParamInfoList.Count) && ItemDic.ContainsKey(EquipParamInfoList[index].guId))
                {
                    ItemDic[EquipParamInfoList[index].guId] = value;
                }
            }
        }
        /// <summary>
        /// Unlike the integer setter, this setter inserts any Guid, even one not in the settings
        /// list, which raises ItemDic.Count and so shifts the slot the next Add fills.
        /// </summary>
        public NItem this[Guid id]
        {
            get
            {
                if (!ItemDic.ContainsKey(id))
                    return null;
                return ItemDic[id];
            }
            set
            {
                ItemDic[id] = value;
            }
        }

        /// <summary>
        /// For those who need BattleParam.num only
        /// </summary>
        public int Length
        {
            // Counts settings slots, not stored items, so it can exceed ItemDic.Count.
            get
            {
                return Catalog.sInstance.getGameSettings(true).EquipParamInfoList.Count;
            }
        }

        public void Clear()
        {
            ItemDic.Clear();
        }

        /// <summary>
        /// The slot is chosen by ItemDic.Count: with entries A, B, C the first Add goes under A,
        /// the second under B, and a fourth Add is ignored once three items are stored.
        /// </summary>
        public void Add(NItem inItem)
        {
            List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList; // getting game data 
            int iItemDicCount = ItemDic.Count;                          // Current ItemDictionary has items
            if (iItemDicCount < EquipParamInfoList.Count)               // It is not limit yet? (Left < Right)
            {
                ItemDic.Add(EquipParamInfoList[iItemDicCount].guId, inItem);    // ItemDictionary added [EP guid, Item]
            }
        }

       /// <summary>
       /// Yields stored values in the dictionary's own enumeration order and skips empty slots, so
       /// it need not match index order; ToArray gives positional results.
       /// </summary>
       public IEnumerator<NItem> GetEnumerator()
        {
            return ItemDic.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns Length elements in settings order, with null for slots that lack an item, e.g.
        /// [x, y, null] for three slots with two added items.
        /// </summary>
        public NItem[] ToArray()
        {
            NItem[] items = new NItem[this.Length];
            for (int i = 0; i < this.Length; i++)
            {
                items[i] = this[i];
            }
            return items;
        }

        // This is the dictionary that has the equipment parameter name guid as the key and the equipped item as the item data.
        public Dictionary<Guid, NItem> ItemDic { get; set; } = new Dictionary<Guid, NItem>();
    }

    /// <summary>
    /// Uses the same slot scheme as EquipmentItemArray but stores bool flags, and its getters have
    /// no missing-key fallback.
    /// </summary>
    public class EquipmentBoolList
    {
        public bool this[int index]
        {
            get
            {
                List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList;
                if (index < 0 || index >= EquipParamInfoList.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                if (index >= EquipParamInfoList.Count)
                {
                    return false;
                }
                // Throws KeyNotFoundException from the dictionary when the slot's Guid was never
                // added, rather than returning false.
                return ItemDic[EquipParamInfoList[index].guId];
            }
            set
            {
                List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList;
                if (index < 0 || index >= EquipParamInfoList.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                if ((index < EquipParamInfoList.Count) && ItemDic.ContainsKey(EquipParamInfoList[index].guId))
                {
                    ItemDic[EquipParamInfoList[index].guId] = value;
                }
            }
        }
        public bool this[Guid id]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown Guid, while the setter below inserts
                // it.
                return ItemDic[id];
            }
            set
            {
                ItemDic[id] = value;
            }
        }

        /// <summary>
        /// For those who need BattleParam.num only
        /// </summary>
        public int Count
        {
            // Counts stored flags, not settings slots, so it can be smaller than the
            // EquipParamInfoList count.
            get
            {
                return ItemDic.Count;
            }
        }

        public void Clear()
        {
            ItemDic.Clear();
        }

        /// <summary>
        /// The flag goes under the Guid at position ItemDic.Count and is dropped once every slot is
        /// filled.
        /// </summary>
        public void Add(bool inItem)
        {
            List<EquipParamInfo> EquipParamInfoList = Catalog.sInstance.getGameSettings(true).EquipParamInfoList; // getting game data 
            int iItemDicCount = ItemDic.Count;                          // Current ItemDictionary has items
            if (iItemDicCount < EquipParamInfoList.Count)               // It is not limit yet? (Left < Right)
            {
                ItemDic.Add(EquipParamInfoList[iItemDicCount].guId, inItem);    // ItemDictionary added [EP guid, Item]
            }
        }

        public IEnumerator<bool> GetEnumerator()
        {
            return ItemDic.Values.GetEnumerator();
        }

        // This is the dictionary that has the equipment parameter name guid as the key and true/false toggle as the item data.
        public Dictionary<Guid, bool> ItemDic { get; set; } = new Dictionary<Guid, bool>();
    }
}
