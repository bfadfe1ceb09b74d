/*
 * Describes a decal as a referenced material resource plus a width and height. It reads and writes
 * these in a binary stream after the base resource fields. The material is kept as a GUID in a
 * ResourceHolder, and MaterialName, getZalvabexMaterial and the error check all resolve it through
 * that holder. getGfx wraps the decal in a GfxResourceBase whose holder points back at the decal
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// リソース: デカール
    /// </summary>
    public class Decal : ResourceItem
    {
        /// <summary>
        /// デカール参照先のマテリアルのリソース名を取得（表示用）
        /// </summary>
        public string MaterialName
        {
            get
            {
                return materialResource.getResource()?.name ?? "";
            }
        }

        /// <summary>
        /// このリソースが不正かどうかチェック
        /// </summary>
        /// <param name="inCheckDispOnly">チェック対象を表示中のものだけに絞る場合は true</param>
        /// <returns>不正であればtrue</returns>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            // Only a full check looks at the material reference, so with inCheckDispOnly true the
            // result is always false.
            if (!inCheckDispOnly && materialResource.IsError(inCheckDispOnly))
            {
                return true;
            }
            return false;
        }
        //マテリアル（スプライトマテリアルのみ可能）
        public Image Material { get; set; } = new Bitmap(1, 1);
        public ResourceHolder materialResource = new ResourceHolder();

        //横幅(m)
        public float Width { get; set; } = 1.0f;

        //高さ(m)
        public float Height { get; set; } = 0.5f;

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="reader"></param>
        public override void load(BinaryReader reader)
        {
            // Load order must match save: base fields, the material GUID, then Width and Height as
            // Singles.
            base.load(reader);

            //マテリアルID読み込み
            Guid guid = Util.readGuid(reader);
            materialResource.setGuid(guid);

            //幅、高さ
            Width = reader.ReadSingle();
            Height = reader.ReadSingle();
        }

        /// <summary>
        /// セーブ
        /// </summary>
        /// <param name="writer"></param>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            //マテリアルID書き出し
            writer.Write(materialResource.getGuid().ToByteArray());

            //幅、高さ
            writer.Write(Width);
            writer.Write(Height);
        }

        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
            // Adds the material GUID after the GUIDs the base writes.
            materialResource.saveUsedGUID(writer);
        }

        /// <summary>
        /// Kmyマテリアルを取得
        /// </summary>
        /// <returns></returns>
        public SharpZalvabexGfx.Material getZalvabexMaterial()
        {
            // Returns null when the holder resolves to nothing or to a resource that is not a
            // Material.
            Material material = materialResource.getResource() as Material;
            return material?.getMaterial();
        }

        /// <summary>
        /// グラフィックリソースを構築、返却する
        /// </summary>
        /// <returns>グラフィックリソース</returns>
        public GfxResourceBase getGfx()
        {
            // The inner holder gets this decal as its cache and this decal's guId, so it refers
            // back to the same decal.
            return new GfxResourceBase()
            {
                gfxResourceId = new ResourceHolder()
                {
                    cache = this,
                    guid = this.guId,
                },
                guId = base.guId,
            };
        }

        public override List<ResourceHolder> GetResourceHolderList()
        {
            // A new list holding only the material holder.
            return new List<ResourceHolder>()
            {
                materialResource
            };
        }
    }
}
