/*
 * Stores a list of named clips, each a list of key-to-float pairs, along with a holder for a
 * linked model resource. It reads and writes all of this in a binary stream. load and save add
 * three things after the base resource fields: the model GUID, a clip count, and one chunk per
 * clip through RomItem. The two methods must keep the same field order. Each Clip writes itself
 * through IChunk as its name, a pair count, and then a string and a float for each pair.
 */
using System.Collections.Generic;
using System.IO;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class BlendShape : ResourceItem
    {
        /// <summary>
        /// Binary form is the name string, an Int32 pair count, then a key string and a Single
        /// value per pair.
        /// </summary>
        public class Clip : IChunk // IListをimplするからchunk化する
        {
            public class KeyValue
            {
                public string key;
                public float value;
            }

            public string name;
            public List<KeyValue> values = new List<KeyValue>();

            #region IChunk
            public void save(BinaryWriter writer)
            {
                writer.Write(name);

                writer.Write(values.Count);
                foreach (var value in values)
                {
                    writer.Write(value.key);
                    writer.Write(value.value);
                }
            }
            public void load(BinaryReader reader)
            {
                name = reader.ReadString();
                var numKeys = reader.ReadInt32();
                // Each pair read is appended to values in stream order.
                for (int i = 0; i < numKeys; ++i)
                {
                    var keyValue = new KeyValue();
                    keyValue.key = reader.ReadString();
                    keyValue.value = reader.ReadSingle();
                    values.Add(keyValue);
                }
            }
            #endregion
        }

        public List<Clip> items = new List<Clip>();
        public ResourceHolder modelResource = new ResourceHolder();

        public string ModelResourceName
        {
            get
            {
                // Yields an empty string when the holder resolves to no resource.
                return modelResource.getResource()?.name ?? "";
            }

            set
            {

            }
        }

        /// <summary>
        /// このリソースが不正かどうかチェック
        /// </summary>
        /// <param name="inCheckDispOnly">チェック対象を表示中のものだけに絞る場合は true</param>
        /// <returns>不正であればtrue</returns>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            // Only a full check looks at the model reference, so with inCheckDispOnly true this
            // always returns false.
            if (!inCheckDispOnly && modelResource.IsError(inCheckDispOnly))
            {
                return true;
            }
            return false;
        }

        public override List<ResourceHolder> GetResourceHolderList()
        {
            return new List<ResourceHolder>()
            {
                modelResource
            };
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="reader"></param>
        public override void load(BinaryReader reader)
        {
            // Base fields come first, so the GUID and clips are read from where base.load leaves
            // the stream.
            base.load(reader);

            // モデルリソース
            System.Guid guid = Util.readGuid(reader);
            modelResource.setGuid(guid);

            // クリップ
            items.Clear();
            // items is cleared first so a repeated load replaces the clips instead of adding to
            // them, and this count sets how many chunks follow.
            var numItems = reader.ReadInt32();
            for (int i = 0; i < numItems; ++i)
            {
                var item = new Clip();
                RomItem.readChunk(reader, item);
                items.Add(item);
            }
        }

        /// <summary>
        /// セーブ
        /// </summary>
        /// <param name="writer"></param>
        public override void save(BinaryWriter writer)
        {
            // Writes in the order load reads: base fields, the model GUID as raw bytes, the clip
            // count, then each clip as a chunk.
            base.save(writer);

            // モデルリソース
            writer.Write(modelResource.getGuid().ToByteArray());

            // クリップ
            writer.Write(items.Count);
            foreach (var item in items)
            {
                RomItem.writeChunk(writer, item);
            }
        }

        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
            // The model GUID is written after the GUIDs the base writes.
            modelResource.saveUsedGUID(writer);
        }
    }
}
