/*
 * Stores input bindings as four tables, one for each pairing of Map or Menu with Key or Pad. Each
 * table maps an action index to an ordered list of input names, and a null entry marks an empty
 * slot. Every accessor reaches a table through GetBindings. Mouse, None and any other pairing
 * select no table, so setters do nothing and getters return null, 0 or false. save writes a
 * versioned binary layout that load reads back into the existing tables. Clone, Equals and
 * GetHashCode walk the same nested structure, so a clone compares equal to its source.
 */
using System.Collections.Generic;

namespace Mellero.Common.GameData
{
    public class InputBindings : IGameDataItem
    {
        /// <summary>
        /// 配列の最大数 = 可能なバインディング数
        /// </summary>
        public static readonly int MaxBindings = 4;

        /// <summary>
        /// バインド対象のカテゴリ
        /// </summary>
        public enum Category
        {
            None = -1,

            /// <summary>
            /// 移動・戦闘
            /// </summary>
            Map,

            /// <summary>
            /// メニュー
            /// </summary>
            Menu,
        };

        /// <summary>
        /// バインド対象のデバイス
        /// </summary>
        public enum Device
        {
            /// <summary>
            /// GetBindings maps no table to Mouse or None, so calls with these devices are ignored
            /// or return empty results.
            /// </summary>
            None = -1,

            /// <summary>
            /// キーボード
            /// </summary>
            Key,

            /// <summary>
            /// ゲームパッド
            /// </summary>
            Pad,

            /// <summary>
            /// マウス
            /// </summary>
            Mouse,
        };

        /// <summary>
        /// The outer list is indexed by table number: 0 is Map/Key, 1 is Map/Pad, 2 is Menu/Key and
        /// 3 is Menu/Pad. In each dictionary, an action index maps to a list whose position is the
        /// binding number and whose null entries are unbound slots.
        /// </summary>
        private List<Dictionary<int, List<string>>> inputBindings = new List<Dictionary<int, List<string>>>();
        /// <summary>
        /// 構成の元になった構成JSONファイルのhash値
        /// </summary>
        public int BaseBindingsHashCode { get; set; }

        public InputBindings()
        {
            // Creating every table up front lets load and GetBindings index by position without
            // checking whether a table exists.
            for(int i = 0; i < MaxBindings; ++i)
            {
                inputBindings.Add(new Dictionary<int, List<string>>());
            }
        }

        public void save(System.IO.BinaryWriter writer)
        {
            // The format number 2 is written first. load reads BaseBindingsHashCode only when this
            // number is 2 or more, so a stream written without the hash still loads.
            writer.Write(2);
            writer.Write(BaseBindingsHashCode);
            // The layout is the table count, then for each table its action count, and for each
            // action its key, its slot count and each slot.
            writer.Write(inputBindings.Count);

            for(int i = 0; i < inputBindings.Count; ++i)
            {
                var one = inputBindings[i];
                writer.Write(one.Count);

                foreach(var elm in one)
                {
                    writer.Write(elm.Key);
                    var list = elm.Value;
                    writer.Write(list.Count);

                    for(int k = 0; k < list.Count; ++k)
                    {
                        // Each slot is written as a null flag, followed by the string only when
                        // the slot is not null. BinaryWriter.Write(string) throws on null, so an
                        // empty slot is stored as the flag alone.
                        bool isNull = list[k] == null;
                        writer.Write(isNull);
                        if(!isNull)
                        {
                            writer.Write(list[k]);
                        }
                    }
                }
            }
        }

        public void load(Catalog catalog, System.IO.BinaryReader reader)
        {
            // Clearing first resets the hash to 0, which is what stays when the stream has no
            // hash. It also removes actions that the stream does not contain, so stale bindings do
            // not survive a load.
            Clear();

            var version = reader.ReadInt32();
            if(version >= 2)
            {
                BaseBindingsHashCode = reader.ReadInt32();
            }

            var count = reader.ReadInt32();

            for(int i = 0; i < count; ++i)
            {
                // Reading stops at the first table past the ones this instance holds, and the rest
                // of that data stays in the reader.
                if(i >= inputBindings.Count)
                {
                    break;
                }
                var one = inputBindings[i];
                var actionCount = reader.ReadInt32();
                for(int k = 0; k < actionCount; ++k)
                {
                    var key = reader.ReadInt32();
                    var nameCount = reader.ReadInt32();
                    var newList = new List<string>();
                    for(int m = 0; m < nameCount; ++m)
                    {
                        var isNull = reader.ReadBoolean();
                        if(isNull)
                        {
                            newList.Add(null);
                        }
                        else
                        {
                            newList.Add(reader.ReadString());
                        }
                    }
                    // Assigning through the indexer means a key repeated in the stream replaces
                    // the earlier list instead of throwing.
                    one[key] = newList;
                }
            }
        }

        /// <summary>
        /// Dictionaryの内容をクリアします
        /// </summary>
        public void Clear()
        {
            // Only the contents are emptied. The four dictionaries remain, so the indices used by
            // GetBindings stay valid.
            BaseBindingsHashCode = 0;
            foreach(var one in inputBindings)
            {
                one.Clear();
            }
        }

        /// <summary>
        /// 全ての構成が空か調べます
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            foreach(var one in inputBindings)
            {
                if(one.Count > 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both the category and the device are checked. For example, Map with Pad gives index 1
        /// and Menu with Key gives index 2. Any other pairing leaves the index at -1, and null is
        /// returned.
        /// </summary>
        Dictionary<int, List<string>> GetBindings(Category category, Device device)
        {
            int bindingsIndex = -1;
            if(category == Category.Map)
            {
                if (device == Device.Key)
                {
                    bindingsIndex = 0;
                }
                else if (device == Device.Pad)
                {
                    bindingsIndex = 1;
                }
            }
            if(category == Category.Menu)
            {
                if (device == Device.Key)
                {
                    bindingsIndex = 2;
                }
                else if (device == Device.Pad)
                {
                    bindingsIndex = 3;
                }
            }
            if(bindingsIndex >= 0)
            {
                return inputBindings[bindingsIndex];
            }
            return null;
        }

        public void SetInputName(Category category, Device device, int actionIndex, int index, string name)
        {
            var bindings = GetBindings(category, device);
            if(bindings != null)
            {
                if(bindings.ContainsKey(actionIndex) == false)
                {
                    bindings[actionIndex] = new List<string>();
                }

                var list = bindings[actionIndex];
                // The list is padded with nulls so that any slot can be written directly. Setting
                // index 2 on an empty list gives [null, null, name]. A negative index skips the
                // loop and then throws in the List indexer.
                while(list.Count <= index)
                {
                    list.Add(null);
                }
                list[index] = name;
            }
        }

        /// <summary>
        /// バインディングリストから入力名を取得する
        /// </summary>
        /// <param name="actionIndex">アクションID</param>
        /// <param name="index">アクションに対してバインドされている何番目に紐づいているか</param>
        /// <returns></returns>
        public string GetInputName(Category category, Device device, int actionIndex, int index)
        {
            var bindings = GetBindings(category, device);
            if(bindings != null)
            {
                if(bindings.ContainsKey(actionIndex))
                {
                    var list = bindings[actionIndex];
                    // A slot past the end of the list reads as null, the same as a padded empty
                    // slot.
                    if(index < list.Count)
                    {
                        return list[index];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 入力名に入れ替えつつ設定
        /// </summary>
        public void SetInputNameWithSwap(Category category, Device device, int actionIndex, int index, string name)
        {
            var bindings = GetBindings(category, device);
            if (bindings == null)
            {
                return;
            }
            // The target's current name is read before anything changes. Every action in the same
            // table whose list holds name then gets current in the first slot where name appears.
            // Example: action 3 slot 0 is "A" and action 5 slot 1 is "B". Calling with (3, 0, "B")
            // sets action 5 slot 1 to "A" and then action 3 slot 0 to "B". If the target slot was
            // empty, the other slot becomes null.
            var current = GetInputName(category, device, actionIndex, index);
            foreach (var one in bindings)
            {
                var swapIndex = one.Value.IndexOf(name);
                if (swapIndex >= 0)
                {
                    // This changes list contents only, not dictionary entries, so the foreach over
                    // the dictionary keeps running.
                    bindings[one.Key][swapIndex] = current;
                }
            }
            SetInputName(category, device, actionIndex, index, name);
        }

        /// <summary>
        /// 指定したアクションにバインドされている物理キーの数を取得します
        /// </summary>
        public int GetCount(Category category, Device device, int actionIndex)
        {
            var bindings = GetBindings(category, device);
            if(bindings != null)
            {
                if(bindings.ContainsKey(actionIndex))
                {
                    // The count includes null padding, so it is the number of slots and can exceed
                    // the number of bound inputs.
                    return bindings[actionIndex].Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// バインディングリストに指定した
        /// </summary>
        public bool IsExist(Category category, Device device, int actionIndex, int index)
        {
            var bindings = GetBindings(category, device);
            if(bindings != null)
            {
                if (bindings.ContainsKey(actionIndex))
                {
                    if(index < bindings[actionIndex].Count)
                    {
                        // A padded null slot reports false, even though it lies within the list's
                        // range.
                        if (bindings[actionIndex][index] != null)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 内容を新しく作成したインスタンスにコピーして返します
        /// </summary>
        public InputBindings Clone()
        {
            var newBindings = new InputBindings();
            // The constructor's empty tables are removed so that the copy has exactly as many
            // tables as this instance, in the same order.
            newBindings.inputBindings.Clear();
            newBindings.BaseBindingsHashCode = this.BaseBindingsHashCode;
            foreach(var bindings in inputBindings)
            {
                var newDictionary = new Dictionary<int, List<string>>();
                foreach(var elm in bindings)
                {
                    var newList = new List<string>();
                    // New lists are created so that edits to the copy never reach this instance. A
                    // null list becomes an empty list.
                    if(elm.Value != null)
                    {
                        foreach(var original in elm.Value)
                        {
                            newList.Add(original);
                        }
                    }
                    newDictionary[elm.Key] = newList;
                }
                newBindings.inputBindings.Add(newDictionary);
            }
            return newBindings;
        }

        public static bool operator ==(InputBindings left, InputBindings right)
        {
            // ReferenceEquals is used here because comparing with == would call this operator
            // again.
            if (object.ReferenceEquals(left, null))
            {
                return object.ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(InputBindings left, InputBindings right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            // The exact-type check means an instance of a derived type never equals an
            // InputBindings, whichever side it is on.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var other = obj as InputBindings;

            if (BaseBindingsHashCode != other.BaseBindingsHashCode)
            {
                return false;
            }

            if (inputBindings.Count != other.inputBindings.Count)
            {
                return false;
            }

            for (int i = 0; i < inputBindings.Count; ++i)
            {
                var one = inputBindings[i];
                var destOne = other.inputBindings[i];
                if(one.Count != destOne.Count)
                {
                    return false;
                }
                foreach(var elm in one)
                {
                    List<string> destList;
                    // Keys are looked up rather than compared in enumeration order, so tables
                    // filled in different orders still compare equal. Slot lists are compared
                    // position by position with string ==, where two nulls are equal.
                    if(destOne.TryGetValue(elm.Key, out destList) == false)
                    {
                        return false;
                    }

                    if (elm.Value.Count != destList.Count)
                    {
                        return false;
                    }

                    for (int k = 0; k < elm.Value.Count; ++k)
                    {
                        if(elm.Value[k] != destList[k])
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The hash mixes in the stored hash, each table size, each key, each list length and
            // each non-null name, using the factors 17 and 31. Null slots add nothing beyond their
            // list's length. The int arithmetic wraps on overflow when overflow checking is off,
            // which is the C# default.
            int hash = 17;

            hash = hash * 31 + BaseBindingsHashCode;
            if (inputBindings != null)
            {
                for (int i = 0; i < inputBindings.Count; ++i)
                {
                    var bindings = inputBindings[i];
                    if (bindings != null)
                    {
                        hash = hash * 31 + bindings.Count;
                        foreach (var pair in bindings)
                        {
                            hash = hash * 31 + pair.Key.GetHashCode();
                            if (pair.Value != null)
                            {
                                hash = hash * 31 + pair.Value.Count;
                                for (int k = 0; k < pair.Value.Count; ++k)
                                {
                                    var value = pair.Value[k];
                                    if (value != null)
                                    {
                                        hash = hash * 31 + value.GetHashCode();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return hash;
        }
    }
}
