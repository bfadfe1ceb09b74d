/*
 * Holds a list of animation items, each pointing to a texture by GUID with playback speed, play
 * mode and billboard offsets, plus set-wide scale, billboard mode, alpha and lighting flags. The
 * binary layout has optional trailing fields: load stops at the end of the stream and keeps
 * defaults, so shorter data still loads. Two static convert methods build a set from a Character
 * with 2D slice display or from a Face's four expression textures. They create textures in
 * Catalog.sInstance where needed and add the new set with the NEVER overwrite rule. Other
 * overrides expose the item textures for consistency checks, GUID lists, internal-format export
 * and related-file lists.
 */
using SharpZalvabexGfx;
using System;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{
    // スライスアニメーションセット
    public class SliceAnimationSet : ResourceItem
    {
        /// <summary>
        /// Stored as its integer value, so saved data depends on these member values staying fixed.
        /// </summary>
        public enum BillboardType
        {
            BILLBOARD,
            VERTICAL,
            NONE,
            NONE_HORIZONTAL,
            SPRITE = 0b010000,
            PATTERN,
        }

        public BillboardType billboardType = BillboardType.BILLBOARD;

        /// <summary>
        /// Derived from scale, not from the resolution field: scale 0.5 gives 96 and scale 2 gives
        /// 24; the uint cast truncates, so scale 0.7 gives 68.
        /// </summary>
        public uint Resolution { get => (uint)(SLICEANIM_BASE_RESOLUTION / scale); }
        /// <summary>
        /// Exposes scale as a percentage: setting 150 stores 1.5, and scale 1 reads back as 100.
        /// </summary>
        public float Scale { get => scale*100; set => scale = value/100; }
        public const uint SLICEANIM_BASE_RESOLUTION = 48;	//スライスアニメの１コマの大きさ[px]
        public bool UseAlpha { get => useAlpha; set => useAlpha = value; }
        /// <summary>
        /// Written and read to keep the file layout; on load it only matters for old data, where
        /// scale is derived from it.
        /// </summary>
        private uint resolution = SLICEANIM_BASE_RESOLUTION;
        private float scale = 1;
        private bool useAlpha = false;
        private bool useLighting = true;
        public bool UseLighting { get => useLighting; set => useLighting = value; }
        [YamlIgnore] public override bool ConvertableToInternalFormat { get => true; }

        /// <summary>
        /// Item errors are checked only when inCheckDispOnly is false; then any failing item makes
        /// the whole set an error.
        /// </summary>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            if (!inCheckDispOnly)
            {
                foreach (var item in items)
                {
                    if (item.IsError(inCheckDispOnly))
                        return true;
                }
            }
            return false;
        }

        // アイテム
        public class Item : Rom.IChunk
        {
            public string name = "";               // 名前
            public ResourceHolder texture = new ResourceHolder();  // テクスチャ
            /// <summary>
            /// Default for new items; items built from a Face use 1 instead.
            /// </summary>
            public int speed = 200;                 // 再生速度
            public enum AnimationType { ANIMTYPE_SINGLE, ANIMTYPE_REVERSE, ANIMTYPE_LOOP };
            public AnimationType animationType = AnimationType.ANIMTYPE_LOOP;
            //ビルボードの角度調整用変数
            public float yAngleOffset = 0;
            public float yPosOffset = 0;

            /// <summary>
            /// An error when the holder reports one, when the resolved resource is not a Texture
            /// (including null), or when either check throws.
            /// </summary>
            public bool IsError(bool inCheckDispOnly=true)
            {
                try
                {
                    if (texture.IsError(inCheckDispOnly))
                        return true;
                    return !(texture.getResource() is Texture);
                }
                catch (Exception)
                {
                    return true;
                }
            }

            /// <summary>
            /// The animation type is stored by member name and parsed with Enum.Parse, so an
            /// unknown name throws and member names must stay as they are.
            /// </summary>
            public void load(BinaryReader reader)
            {
                name = reader.ReadString();
                texture.setGuid(Util.readGuid(reader));
                speed = reader.ReadInt32();
                animationType = (AnimationType)Enum.Parse(typeof(AnimationType), reader.ReadString());
                // Data that ends after the animation type leaves both offsets at 0.
                if (Util.isEndOfStream(reader))
                    return;
                yAngleOffset = reader.ReadSingle();
                if (Util.isEndOfStream(reader))
                    return;
                yPosOffset = reader.ReadSingle();
            }

            public void save(BinaryWriter writer)
            {
                writer.Write(name);
                writer.Write(texture.getGuid().ToByteArray());
                writer.Write(speed);
                writer.Write(animationType.ToString());
                writer.Write(yAngleOffset);
                writer.Write(yPosOffset);
            }
        }
        public List<Item> items = new List<Item>();

        public SliceAnimationSet() : base()
        {
        }

        /// <summary>
        /// After the base fields come two discarded leading values, the item chunks, and then
        /// resolution, scale, billboard type, useAlpha and useLighting. Each trailing field is
        /// optional in that order, and missing ones keep their defaults.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            //以下の二つは旧バージョンからの読み込みのために残してある。
            var version = reader.ReadSingle();
            var chunkCount = reader.ReadSingle();

            items.Clear();
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var tmp = new Item();
                Mellero.Common.Rom.RomItem.readChunk(reader, tmp);
                items.Add(tmp);
            }

            if (Util.isEndOfStream(reader))
                return;

            resolution = reader.ReadUInt32();
            // Old data stores only resolution, so scale is derived from it: resolution 96 gives 48
            // / 96 = 0.5.
            if (Util.isEndOfStream(reader))
            {
                //旧フォーマット
                scale = (float)SLICEANIM_BASE_RESOLUTION / resolution;
                return;
            }

            scale = reader.ReadSingle();
            if (Util.isEndOfStream(reader))
                return;
            billboardType = (BillboardType)reader.ReadInt32();
            if (Util.isEndOfStream(reader))
                return;
            useAlpha = reader.ReadBoolean();   // useAlpha
            if (Util.isEndOfStream(reader))
                return;
            useLighting = reader.ReadBoolean();
        }

        /// <summary>
        /// Writes every trailing field, so saved data always has the full layout that load reads.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(1);
            writer.Write(1);

            writer.Write(items.Count);
            foreach (var item in items)
            {
                Mellero.Common.Rom.RomItem.writeChunk(writer, item);
            }

            writer.Write(resolution);
            writer.Write(scale);
            writer.Write((int)billboardType);
            writer.Write(useAlpha);
            writer.Write(useLighting);
        }

        /// <summary>
        /// Only non-empty texture GUIDs are passed to the catalog check.
        /// </summary>
        public override void CheckRecourceConsistency(Catalog inCatalog)
        {
            foreach (var item in items)
            {
                var guid = item.texture.getGuid();
                if (guid != Guid.Empty)
                {
                    inCatalog.isExistItem(guid);
                }
            }
        }

        /// <summary>
        /// Returns the items' own holder objects in item order, not copies.
        /// </summary>
        public override List<ResourceHolder> GetResourceHolderList()
        {
            var resHolderList = new List<ResourceHolder>(items.Count);
            foreach (var item in items)
            {
                resHolderList.Add(item.texture);
            }
            return resHolderList;
        }

        /// <summary>
        /// Base GUIDs come first, then each item's texture GUID in item order.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
            foreach (var item in items)
            {
                item.texture.saveUsedGUID(writer);
            }
        }

        /// <summary>
        /// Creates a count-sliced texture from the anim set's image. It has 4 or 8 rows for 4- or
        /// 8-direction sets, else 1, and one column per animation frame. The item name is the last
        /// underscore-separated part of the file name: "hero_walk" gives "walk", and a name without
        /// '_' is kept whole.
        /// </summary>
        private static Item createItem(Character2DAnimSet set, Option inOption)
        {
            bool listCreatedCurrentDuplicate;
            var texture = Texture.createTextureResource(set.path, Catalog.sInstance, true, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.CountSlice, out listCreatedCurrentDuplicate);
            if (inOption != null)
                texture.option = inOption;
            var item = new Item();
            item.texture.setGuid(texture.guId);

            texture.slice = Texture.Slice.CountSlice;
            texture.vsliceParam = (set.directionType == Character2DAnimSet.DirectionType.DIRTYPE_4) ? 4 : ((set.directionType == Character2DAnimSet.DirectionType.DIRTYPE_8) ? 8 : 1);
            texture.hsliceParam = set.animationFrame;
            item.speed = set.animationSpeed;
            item.animationType = (Item.AnimationType)set.animationType;

            //ファイル名から名前を取る
            var name_spl = Path.GetFileNameWithoutExtension(texture.path).Split(new char[] { '_' });
            item.name = name_spl[name_spl.Length - 1];       // 名前
            return item;
        }
        /// <summary>
        /// Returns null unless the character uses 2D slice display. The character itself becomes
        /// the first item, followed by each sub-item, and the set is named after the character's
        /// file.
        /// </summary>
        public static SliceAnimationSet convert(Character chr)
        {
            if (chr.getDisplayType() != Character.DisplayType.DISPLAY_SLICE2D)
                return null;

            var c = new SliceAnimationSet();
            c.items.Add(createItem(chr, chr.option));
            // Each sub-item is cast to Character2DAnimSet, so every entry must be one.
            foreach (Character2DAnimSet n in chr.subItemList)
            {
                c.items.Add(createItem(n, chr.option));
            }
            c.option = chr.option;
            c.name = Path.GetFileNameWithoutExtension(chr.path);

            Catalog.sInstance.addItem(c, Catalog.OVERWRITE_RULES.NEVER);

            return c;
        }

        /// <summary>
        /// Wraps the given holder object itself rather than a copy, with speed 1 and single play.
        /// </summary>
        private static Item createItem(ResourceHolder tex, string name)
        {
            return new Item()
            {
                texture = tex,
                speed = 1,
                animationType = Item.AnimationType.ANIMTYPE_SINGLE,
                name = name,    // 名前
            };
        }
		/// <summary>
		/// Builds four items in Face.FaceType order. Each texture is looked up in the catalog, and
		/// if it is missing, a new unsliced texture is made from the face's file when that file
		/// exists. Otherwise the original holder is kept even if it does not resolve.
		/// </summary>
		public static SliceAnimationSet convert(Face face)
		{
            var sta = new SliceAnimationSet();
            var names = new string[] { "normal", "smile", "anger", "sorrow" };
            // 順序は Face.FaceType と同一
            if (sta != null)
            {
                // The set reuses the face's GUID and source instead of getting a new identity.
                sta.guId = face.guId;
                sta.source = face.source;
                for (int i = 0; i < 4; ++i)
                {
                    var texH = face.textures[i];
                    var tex = Catalog.sInstance.getItemFromGuid(texH.getGuid()) as Texture;
                    if (tex == null)
                    {
                        var path = face.getFacePath((Face.FaceType)i);
                        if (!string.IsNullOrEmpty(path))
                        {
                            if (File.Exists(path))
                            {
                                bool listCreatedCurrentDuplicate;
                                tex = Texture.createTextureResource(path, Catalog.sInstance, true, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out listCreatedCurrentDuplicate);
                                if (tex != null)
                                {
                                    if (face.option != null)
                                        tex.option = face.option;
                                }

                                if (tex != null)
                                {
                                    texH = new ResourceHolder();
                                    texH.setGuid(tex.guId);
                                }
                            }
                        }
                    }
                    // texH is either the face's original holder or the new one made for a created
                    // texture.
                    sta.items.Add(createItem(texH, names[i]));

                    // Found or created textures are set to a left-top origin with Srgb off.
                    if (tex != null)
                    {
                        tex.origin = Texture.SpriteOrigin.LEFT_TOP;
                        tex.Srgb = false;
                    }
                }
                sta.option = face.option;
                sta.name = face.name;
                sta.path = face.path;
                sta.dlcGuid = face.dlcGuid;
                sta.relatedPath = face.relatedPath;
                // scaleX is a percentage: 150 gives scale 1.5, so Resolution becomes 32.
                sta.scale = face.scaleX / 100f;
                Catalog.sInstance.addItem(sta, Catalog.OVERWRITE_RULES.NEVER);
            }
            return sta;
        }

        /// <summary>
        /// These members return fixed values and their setters discard input; isSingle is true only
        /// with exactly one item.
        /// </summary>
        public bool isEmote() { return false; }
        public float emoteScale { get { return 1.0f; } }

        // エディタ互換用
        public int originX { get { return 0; } set { } }
        public int originY { get { return 0; } set { } }
        public int scaleX { get { return 100; } set { } }
        public int scaleY { get { return 100; } set { } }
        public bool isSingle { get { return items.Count == 1; } }

        /// <summary>
        /// Items whose texture does not resolve are skipped, and a later item's entry overwrites an
        /// earlier one with the same key.
        /// </summary>
        public override Dictionary<String, String> getInternalFormatFilePath()
        {
            Dictionary < String, String> fileList = new Dictionary<String, String>();
            foreach (var item in items)
            {
                var texture = item.texture.getResource() as Texture;
                if (texture == null)
                    continue;
                foreach (var f in texture.getInternalFormatFilePath())
                    fileList[f.Key] = f.Value;
            }
            return fileList;
        }

        /// <summary>
        /// Removes duplicates by file name alone, ignoring folder and case: "a/Hero.png" and
        /// "b/HERO.PNG" keep only the first, and full paths are returned.
        /// </summary>
        public override List<string> getRelatedFiles()
        {
            var textures = new List<string>(items.Count);
            foreach (var item in items)
            {
                var texture = item.texture.getResource() as Texture;
                if (texture == null)
                    continue;
                var result = false;
                var name = Path.GetFileName(texture.path).ToUpper();
                foreach (var t in textures)
                {
                    if (Path.GetFileName(t).ToUpper() == name)
                    {
                        result = true;
                        break;
                    }
                }
                if (!result)
                    textures.Add(texture.path);
            }
            return textures;
        }
        /// <summary>
        /// Nothing is copied by this override; the item textures are separate resources referenced
        /// by GUID.
        /// </summary>
        public override void CopySourceResourceFile(string inSrcPath, string inDstPath = null, bool inIsOverwrite = false, bool inIsExistFileRename = false)
        {
            //スライスアニメは複数ファイル扱いとなるため、ファイルのリネーム、上書き判定はこの時点では行わない。
        }
    }
}
