/*
 * Holds a list of animation items, each naming a sliced texture by GUID together with speed,
 * playback type and angle and height offsets, plus set-wide billboard, scale, alpha and lighting
 * settings. The binary layout ends with optional fields: load stops at end of stream and leaves
 * defaults, while save always writes every field. Static convert methods build a set from a
 * Character's slice data or from a Face's four expression textures, create any missing textures in
 * Catalog.sInstance, and add the new set there with the NEVER overwrite rule. The textures also
 * feed error checks, GUID output, related-file lists and internal-format paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class SliceAnimationSet : ResourceItem
    {
        public enum BillboardType
        {
            BILLBOARD = 0,
            VERTICAL = 1,
            NONE = 2,
            NONE_HORIZONTAL = 3,
            SPRITE = 16,
            PATTERN = 17,
        }

        public BillboardType billboardType = BillboardType.BILLBOARD;

        /// <summary>
        /// Pixel resolution at scale 1; Resolution and older saved data are converted to and from
        /// scale through this value.
        /// </summary>
        public const UInt32 SLICEANIM_BASE_RESOLUTION = 48;

        /// <summary>
        /// Derived from scale, not from the stored resolution field, and truncated to an integer.
        /// Example: scale 0.5 gives 48 / 0.5 = 96; scale 2 gives 24.
        /// </summary>
        public UInt32 Resolution
        {
            get
            {
                return (UInt32)(SliceAnimationSet.SLICEANIM_BASE_RESOLUTION / scale);
            }
        }

        /// <summary>
        /// Percentage view of scale: setting 150 stores 1.5, and reading gives 150 back.
        /// </summary>
        public float Scale
        {
            get
            {
                return scale * 100;
            }
            set
            {
                scale = value / 100.0f;
            }
        }

        public bool UseAlpha
        {
            get
            {
                return useAlpha;
            }
            set
            {
                useAlpha = value;
            }
        }

        public bool UseLighting
        {
            get
            {
                return useLighting;
            }
            set
            {
                useLighting = value;
            }
        }

        [YamlIgnore]
        public override Boolean ConvertableToInternalFormat
        {
            get { return true; }
        }

        /// <summary>
        /// A display-only check always passes; otherwise the first erroring item makes the set an
        /// error.
        /// </summary>
        protected override Boolean IsErrorImp(Boolean inCheckDispOnly)
        {
            if (!inCheckDispOnly)
            {
                foreach (var it in this.items)
                {
                    if (it.IsError(inCheckDispOnly))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After the base GUIDs, writes the texture GUID of each item in item order.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);

            foreach ( var item in this.items )
            {
                item.texture.saveUsedGUID(writer);
            }
        }

        public List<SliceAnimationSet.Item> items = new List<Item>();

        /// <summary>
        /// Written and read for layout purposes, but only used to derive scale when a stream ends
        /// before the scale field.
        /// </summary>
        private UInt32 resolution = SliceAnimationSet.SLICEANIM_BASE_RESOLUTION;
        private float scale = 1;
        private Boolean useAlpha;
        private Boolean useLighting = true;

        public SliceAnimationSet() : base()
        {
        }

        /// <summary>
        /// The two leading values are written as Int32 by save and read here as Single; both take
        /// four bytes, so the layout stays aligned and the values are discarded.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // 使用しなくなったパラメータを読み捨てる
            reader.ReadSingle(); // singleHeight
            reader.ReadSingle(); // cameraheight

            // Cleared so that loading into an existing instance replaces its items instead of
            // appending.
            items.Clear();

            // アイテム数を取得する
            var count = reader.ReadInt32();

            // 各アイテムを読み込んでいく
            for (var cnt = 0; cnt < count; ++cnt)
            {
                var item = new SliceAnimationSet.Item();
                RomItem.readChunk(reader, item);
                items.Add(item);
            }

            // Older streams end after the items; every later field keeps its default.
            if (Util.isEndOfStream(reader))
                return;

            resolution = reader.ReadUInt32();

            if (Util.isEndOfStream(reader))
            {
                // Streams that have a resolution but no scale get scale from the resolution.
                // Example: resolution 96 gives 48 / 96 = 0.5.
                scale = (SliceAnimationSet.SLICEANIM_BASE_RESOLUTION / (float)resolution);
                return;
            }

            scale = reader.ReadSingle();

            if (Util.isEndOfStream(reader))
                return;

            billboardType = (SliceAnimationSet.BillboardType)reader.ReadInt32();

            if (Util.isEndOfStream(reader))
                return;

            // This byte is written by save from useAlpha.
            useAlpha = reader.ReadBoolean();

            // useLighting defaults to true when the stream ends before this byte.
            if (Util.isEndOfStream(reader))
                return;

            useLighting = reader.ReadBoolean();
        }

        /// <summary>
        /// Writes every optional field in the order load reads it, so data saved here always loads
        /// fully.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            // いらない数値を書き込む
            writer.Write((Int32)1); // singleHeight
            writer.Write((Int32)1); // cameraheight

            // アイテムの数をしまう
            writer.Write((Int32)items.Count);

            // 各アイテムを書く
            foreach (var item in items)
            {
                RomItem.writeChunk(writer, item);
            }

            // おまけ
            writer.Write((UInt32)this.resolution);
            writer.Write((Single)this.scale);
            writer.Write((Int32)this.billboardType);
            writer.Write((Boolean)this.useAlpha);
            writer.Write((Boolean)this.useLighting);
        }

        /// <summary>
        /// Items whose texture GUID is empty are skipped.
        /// </summary>
        public override void CheckRecourceConsistency(Catalog inCatalog)
        {
            foreach (var item in items)
            {
                Guid guid = item.texture.getGuid();

                if (guid != Guid.Empty)
                {
                    inCatalog.isExistItem(guid);
                }
            }
        }

        /// <summary>
        /// One holder per item in item order; a texture shared by several items appears more than
        /// once.
        /// </summary>
        public override List<ResourceHolder> GetResourceHolderList()
        {
            var ret_val = new List<ResourceHolder>(this.items.Count);
            foreach (var item in this.items)
            {
                ret_val.Add(item.texture);
            }
            return ret_val;
        }

        /// <summary>
        /// Creates a texture cut into slices from the animation file. Rows are 4 or 8 by direction
        /// type, otherwise 1, and columns equal the frame count. Example: DIRTYPE_8 with 6 frames
        /// gives vsliceParam 8 and hsliceParam 6. The item takes its name from the last
        /// underscore-separated part of the file name, so "hero_walk.png" gives "walk", and a name
        /// without underscores is used whole.
        /// </summary>
        static private Item createItem(Character2DAnimSet set, Option option)
        {
            bool needResize = false;
            var item = new Item();
            // テクスチャ作成
            Texture tex = Texture.createTextureResource(set.path, Catalog.sInstance, true, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.CountSlice, out needResize);
            if (option != null)
            {
                tex.option = option;
            }

            item.texture.setGuid(tex.guId);

            tex.slice = Texture.Slice.CountSlice;
            tex.vsliceParam = (set.directionType == Character2DAnimSet.DirectionType.DIRTYPE_4)
                            ? 4
                            : (set.directionType == Character2DAnimSet.DirectionType.DIRTYPE_8)
                            ? 8
                            : 1;
            tex.hsliceParam = set.animationFrame;

            item.speed = set.animationSpeed;
            // Cast by numeric value between two enums, so their member order must match.
            item.animationType = (SliceAnimationSet.Item.AnimationType)set.animationType;
            string[] names = System.IO.Path.GetFileNameWithoutExtension(tex.path).Split('_');
            item.name = names[names.Length - 1];

            return item;
        }

        /// <summary>
        /// Only characters whose display type is Slice convert; others return null. The first item
        /// comes from the character itself and the rest from subItemList, in order.
        /// </summary>
        static public SliceAnimationSet convert(Character chr)
        {

            if (chr.getDisplayType() != Character.DisplayType.Slice)
            {
                return null;
            }

            SliceAnimationSet anim = new SliceAnimationSet();

            anim.items.Add(createItem(chr, chr.option));

            foreach (var set in chr.subItemList)
            {
                anim.items.Add(createItem(set, chr.option));
            }
            anim.option = chr.option;
            anim.name = System.IO.Path.GetFileNameWithoutExtension(chr.path);
            Catalog.sInstance.addItem(anim, Catalog.OVERWRITE_RULES.NEVER);

            return anim;
        }

        /// <summary>
        /// Face items are single-frame: speed 1 and ANIMTYPE_SINGLE.
        /// </summary>
        static private Item createItem(ResourceHolder tex, string name)
        {
            return new Item
            {
                texture   = tex,
                speed     = (int)(1.0f),
                animationType = Item.AnimationType.ANIMTYPE_SINGLE,
                name      = name
            };
        }

        /// <summary>
        /// Reuses the face's GUID, source and metadata, so the set takes the face's identity in the
        /// catalog. The four expression slots map by index to the names normal, smile, anger and
        /// sorrow and to Face.FaceType.
        /// </summary>
        static public SliceAnimationSet convert(Face face)
        {
            SliceAnimationSet anim = new SliceAnimationSet();

            string[] name_list = { "normal", "smile", "anger", "sorrow" };

            if (anim != null)
            {
                anim.guId = face.guId;
                anim.source = face.source;

                for (int i = 0; i < 4; i++)
                {
                    var tex_holder = face.textures[i];

                    var base_texture = Catalog.sInstance.getItemFromGuid(tex_holder.getGuid(), false) as Texture;
                    // The stored GUID does not resolve to a Texture, so one is created from the
                    // face's image path. If the path is empty, missing or creation fails, the
                    // original holder is kept.
                    if (base_texture == null)
                    {
                        // テクスチャリソース作成
                        var path = face.getFacePath((Face.FaceType)i);
                        if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
                        {
                            bool needResize;
                            base_texture = Texture.createTextureResource(path, Catalog.sInstance, true, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out needResize);
                            if ((base_texture != null) && (face.option != null))
                            {
                                base_texture.option = face.option;
                            }
                            if (base_texture != null)
                            {
                                tex_holder = new ResourceHolder();
                                tex_holder.setGuid(base_texture.guId);
                            }
                        }
                    }

                    anim.items.Add(createItem(tex_holder, name_list[i]));

                    // Only textures that resolved or were created get the top-left origin and the
                    // non-sRGB setting.
                    if (base_texture != null)
                    {
                        base_texture.origin = Texture.SpriteOrigin.LEFT_TOP;

                        // ディフューズマップをNot Srgbで使います。
                        base_texture.Srgb = false;
                    }
                }

                anim.option     = face.option;
                anim.name       = face.name;
                anim.path       = face.path;
                anim.dlcGuid    = face.dlcGuid;
                anim.relatedPath = face.relatedPath;
                // Face scale is a percentage: scaleX 150 becomes 1.5.
                anim.scale      = (float)((float)face.scaleX / 100.0f); // パーセンテージから小数点計算に直す
                Catalog.sInstance.addItem(anim, Catalog.OVERWRITE_RULES.NEVER);
            }

            return anim;
        }

        /// <summary>
        /// This set never counts as an emote; the emote scale, origin and scale members below
        /// return fixed values and their setters discard input.
        /// </summary>
        public bool isEmote()
        {
            return false;
        }

        public float emoteScale
        {
            get
            {
                return 1.0f;
            }
        }


        public Int32 originX
        {
            get { return 0; }
            set { }
        }

        public Int32 originY
        {
            get { return 0; }
            set { }
        }

        public Int32 scaleX
        {
            get { return (Int32)(100); }
            set { }
        }

        public Int32 scaleY
        {
            get { return (Int32)(100); }
            set { }
        }

        /// <summary>
        /// True only when there is exactly one item, as for a character without sub-items.
        /// </summary>
        public bool isSingle
        {
            get
            {
                return items.Count == 1;
            }
        }

        ////////////////////////////////////////////////////////////////
        #region Internal Format
        ////////////////////////////////////////////////////////////////

        /// <summary>
        /// Unity用データ受け渡し用の Dictionary を生成して返却します
        /// </summary>
        /// <returns>生成された Dictionary</returns>
        public override Dictionary<String, String> getInternalFormatFilePath()
        {
            // Merges the path tables of every item's texture; items whose holder doesn't resolve
            // to a Texture are skipped, and later items overwrite equal keys.
            var dict = new Dictionary<String, String>();

            foreach (var item in items)
            {
                var texture = item.texture.getResource() as Texture;
                if (texture != null)
                {
                    foreach (var kvp in texture.getInternalFormatFilePath())
                    {
                        dict[kvp.Key] = kvp.Value;
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// 関連するファイルのパスリストを取得する
        /// </summary>
        /// <returns></returns>
        public override List<string> getRelatedFiles()
        {
            // Removes duplicates by file name alone, upper-cased and without the directory,
            // keeping the first path. Example: "a/X.png" and then "b/x.PNG" yield only "a/X.png".
            List<string> paths = new List<string>(this.items.Count);

            foreach (var item in items)
            {
                var base_texture = item.texture.getResource() as Texture;
                if (base_texture != null)
                {
                    bool setted    = false;
                    string new_key = Path.GetFileName(base_texture.path).ToUpper();
                    foreach (var key in paths)
                    {
                        string cur_key = Path.GetFileName(key).ToUpper();
                        if (cur_key == new_key)
                        {
                            setted = true;
                            break;
                        }
                    }
                    if (!setted)
                    {
                        paths.Add(base_texture.path);
                    }
                }
            }

            return paths;
        }
        #endregion Internal Format

        /// <summary>
        /// 関連するリソースファイルのコピーは行わない
        /// </summary>
        /// <param name="inSrcPath"></param>
        /// <param name="inDstPath"></param>
        /// <param name="inIsOverwrite"></param>
        /// <param name="inIsExistFileRename"></param>
        public override void CopySourceResourceFile(string inSrcPath, string inDstPath = null, bool inIsOverwrite = false, bool inIsExistFileRename = false)
        {
        }


        /// <summary>
        /// One animation within the set, read and written as a chunk through RomItem.
        /// </summary>
        public class Item : IChunk
        {
            public string name = "";

            public ResourceHolder texture = new ResourceHolder();

            /// <summary>
            /// Default for new items only; load and both createItem methods overwrite it.
            /// </summary>
            public int speed = 200;

            public enum AnimationType
            {
                ANIMTYPE_SINGLE,
                ANIMTYPE_REVERSE,
                ANIMTYPE_LOOP
            }
            public AnimationType animationType = AnimationType.ANIMTYPE_LOOP;

            public float yAngleOffset = 0.0f;
            public float yPosOffset = 0.0f;

            /// <summary>
            /// An error if the holder reports one, if its resource is not a Texture (null
            /// included), or if checking throws.
            /// </summary>
            public Boolean IsError(Boolean inCheckDispOnly = true)
            {
                try
                {
                    if (this.texture.IsError(inCheckDispOnly))
                        return true;

                    return !(this.texture.getResource() is Texture);
                }
                catch (Exception)
                {
                    // 例外時はエラー扱い
                    return true;
                }
            }

            /// <summary>
            /// Reads name, a 16-byte GUID, speed and the animation type by its enum name; a name
            /// not in AnimationType makes Enum.Parse throw. The two offsets are optional and stay 0
            /// in older data.
            /// </summary>
            public void load(BinaryReader reader)
            {
                name = reader.ReadString();
                texture.setGuid(Util.readGuid(reader));
                speed = reader.ReadInt32();
                animationType = (AnimationType)Enum.Parse(typeof(AnimationType), reader.ReadString());

                if (Util.isEndOfStream(reader))
                    return;

                yAngleOffset = reader.ReadSingle();

                if (Util.isEndOfStream(reader))
                    return;

                yPosOffset = reader.ReadSingle();
            }

            /// <summary>
            /// Field order matches load; the type is stored as its name, so renaming an enum member
            /// breaks reading existing data.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write((String)this.name);
                writer.Write((byte[])this.texture.getGuid().ToByteArray());
                writer.Write((Int32)this.speed);
                writer.Write((String)this.animationType.ToString());
                writer.Write((Single)this.yAngleOffset);
                writer.Write((Single)this.yPosOffset);
            }
        }
    }
}
