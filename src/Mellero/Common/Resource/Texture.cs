/*
 * Keeps one texture asset in the catalog: its import settings (shape, usage, slicing, wrap,
 * filters, window borders, alpha mode), its source path and at most one SharpZalvabexGfx.Texture
 * that it owns through attachTexture and detachTexture. save writes the settings in a fixed order
 * and load reads them back in that order, with optional trailing fields that older streams may
 * lack. The paths that build a native texture (initializeTexture, load, import,
 * createTextureResource, convertModelTexture, createErrorTexture) create it from the current
 * fields, and applyToEntity pushes the sampling settings onto it afterwards. reImport copies or
 * converts the source image to PNG, then reload refreshes the native texture and invalidates the
 * thumbnails of materials that use it. A static GUID table maps each CommonTexture value to a
 * fixed asset id by position.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SharpZalvabexGfx;
using Mellero.Common.Properties;
using YamlDotNet.Serialization;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class Texture : ResourceItem
    {
        /// <summary>
        /// Bundles a texture's id, display name and bitmap into one value.
        /// </summary>
        private struct CommonTextureProperty
        {
            public Guid Guid
            {
                get;
                set;
            }

            public string Name
            {
                get;
                set;
            }

            public Bitmap Texture
            {
                get;
                set;
            }

            public CommonTextureProperty(Guid guid, string name, Bitmap texture)
            {
                Guid = guid;
                Name = name;
                Texture = texture;
            }
        }

        /// <summary>
        /// テクスチャの形状
        /// </summary>
        public enum Shape
        {
            /// <summary>
            /// The names are what save writes and load parses, and the positions (0, 1, 2) are what
            /// (int)shape passes to the native constructor and to setType, so renaming or
            /// reordering members changes both saved data and native behaviour.
            /// </summary>
            _2D, _Cube, _3D
        };
        /// <summary>
        /// テクスチャの使い方
        /// アプリケーション内ではshape, isColor, normalMapと情報を分散して持っていたが
        /// それをenum一つで持つように変更する
        /// </summary>
        public enum Usage
        {
            /// <summary>
            /// Cast directly to TEXTUREUSAGE in every native call, so the numeric values must match
            /// that enum; load also maps the legacy names RGB, RGB_A1 and RGB_A8 onto Default.
            /// </summary>
            Default,    // 旧:Channel.RGB|Channel.Alpha8|不変オブジェクト(kDefault)
            Normal,     // 旧:Channel.Normal
            _2D = 2,   // 旧:Shape._2D|Channel.RGB_A1
        }

        /// <summary>
        /// Path of the image the asset was imported from; reImport and ChangeReImportPath start
        /// from it, and save writes it first in the optional tail so that older streams simply lack
        /// it.
        /// </summary>
        public string importPath = "";
        /// <summary>
        /// The four import values default to 1, and load's direction-type rewrite tests for exactly
        /// that all-ones state.
        /// </summary>
        public int ImportHSlice { get; set; } = 1;
        public int ImportVSlice { get; set; } = 1;
        public int ImportX { get; set; } = 1;
        public int ImportY { get; set; } = 1;

        [YamlIgnore]
        private SharpZalvabexGfx.Texture m_texture;

        /// <summary>
        /// -1 marks size and bit depth as not yet known until a caller sets them through Width,
        /// Height and NumBits; GetDivWidth and GetDivHeight return these values as they stand.
        /// </summary>
        private int m_width = -1;
        private int m_height = -1;
        private int m_numbits = -1;

        public Shape shape = Shape._2D;
        /// <summary>
        /// File-dialog filter passed to checkReImportPath, limiting re-import sources to these
        /// image extensions.
        /// </summary>
        private string filter = "File|*.png;*.bmp;*.jpeg;*.jpg;*.gif;*.tiff;*.tif;*.hdr";

        /// <summary>
        /// 旧Channel
        /// </summary>
        public Usage usage = Usage.Default;     // kDefault

        public enum Slice
        {
            NoSlice, Window, PixelSlice, CountSlice
        };
        /// <summary>
        /// Window turns off mipmap generation through m_genmipmap, while PixelSlice and CountSlice
        /// change how hsliceParam and vsliceParam are read in GetDivWidth and GetDivHeight and
        /// enable IsShrinkEdge.
        /// </summary>
        public Slice slice = Slice.NoSlice;

        public bool m_compress = false;

        /// <summary>
        /// テクスチャが出力するαの状態
        /// </summary>
        public enum PremultipliedType
        {
            Compatible,         // 保存したPNGにα値を合成する（旧互換）
            Straight,           // α非分離のままにする
            Premultiplied,      // α分離をして保存する（DDSの場合はフォーマットもPMAに）
        }
        /// <summary>
        /// Stored as a uint in the binary stream, so the member order here is part of the saved
        /// format.
        /// </summary>
        public PremultipliedType premultiplied = PremultipliedType.Compatible;

        public bool m_srgb = false;

        public enum Wrap
        {
            Repeat, Clamp, Mirror
        };
        public Wrap wrapU = Wrap.Repeat;
        public Wrap wrapV = Wrap.Repeat;
        public Wrap wrapW = Wrap.Repeat;

        public enum Filter
        {
            Nearest, Bilinear
        };
        public Filter magFilter = Filter.Bilinear;
        public Filter minFilter = Filter.Bilinear;

        public enum FillType
        {
            FILL_STREATCH, 
            FILL_REPEAT, 
        };
        public FillType fillType = FillType.FILL_REPEAT;

        /// <summary>
        /// Cell width in pixels under PixelSlice, or number of columns under CountSlice; under
        /// CountSlice a value of 0 makes GetDivWidth divide by zero, and vsliceParam plays the same
        /// role for rows.
        /// </summary>
        public int hsliceParam = 1;
        public int vsliceParam = 1;
        /// <summary>
        /// Takes effect only through IsShrinkEdge, which also requires a pixel or count slice.
        /// </summary>
        private bool shrinkEdge = true;

        /// <summary>
        /// The window border insets are serialized in left, right, top, bottom order, not in the
        /// order they are declared here.
        /// </summary>
        public int top = 0;
        public int bottom = 0;
        public int left = 0;
        public int right = 0;

        public bool keepAspectForWindow;
        public int sliderMargin;
        public SpriteOrigin origin;

        [YamlIgnore]
        public bool attachFromCatalog;

        public override string ImportPath
        {
            get { return importPath; }
            set { importPath = value; }
        }

        /// <summary>
        /// True for every slice mode except Window; the value is passed into each native
        /// constructor and into setGenMipmap.
        /// </summary>
        public bool m_genmipmap => slice != Slice.Window;

        /// <summary>
        /// Reserved id given to the error texture built by createErrorTexture; SourceFileName
        /// reports no file for it.
        /// </summary>
        public static Guid UnknownId = new Guid("B669D5FA-B579-4D4D-BC5B-9A4E11BA7CA5");

        /// <summary>
        /// Position i holds the id for CommonTexture value i, so Arrow (0) maps to the first entry
        /// and ArrowRight (64) to the last; both lists have 65 entries and must be extended
        /// together and never reordered.
        /// </summary>
        [YamlIgnore]
        private static Guid[] commonTextureIds = {
            new Guid("1F6BFE94-05F7-45F3-B02A-6332E5A2E684"),
            new Guid("819C3939-60D9-42AD-9CB3-83F8B45E8908"),
            new Guid("a4caa8bb-4df6-47d9-9fa9-95d1206d290b"),
            new Guid("9E581C31-947A-4CCD-A79F-085C41EC6D95"),
            new Guid("1E6C4A98-F049-4CD3-BB0C-0B8339DC197E"),
            new Guid("314BF448-730B-4730-9584-7AC287E78164"),
            new Guid("7E6A42AD-A76D-4060-A5D4-5F58E638B41D"),
            new Guid("A3893A2F-0D59-4901-883E-AE17D41F43AD"),
            new Guid("28C1DA40-0CD7-48B7-8AAB-5DB2344B16A1"),
            new Guid("6308EB6C-EF5D-49B3-BA87-08E610914F78"),
            new Guid("D3AA1448-B9BD-4E41-8395-50408DA295AF"),
            new Guid("0E751D2A-A082-4FC8-A9DA-F86983656620"),
            new Guid("EA6F3086-6198-4CDD-8759-68D7A2A4B17D"),
            new Guid("6713B072-19BF-41AB-8458-6C7F81DECC80"),
            new Guid("9D754C86-C56F-4081-8C8D-3DD89949D837"),
            new Guid("59ED8CA4-8194-42EA-978D-4F080F8B7336"),
            new Guid("0F1CFEF2-1764-4D22-B0C2-F204E7930163"),
            new Guid("10DAC35A-6821-47FF-B80E-D22834FEBFFC"),
            new Guid("53E3656A-B451-4639-80D6-40F2EECDE3CA"),
            new Guid("791E0040-0F7C-49D2-91B0-6001D5712026"),
            new Guid("3A16480B-3434-4FF9-800F-A223F53B2080"),
            new Guid("35588D4F-056A-4805-8B6A-7F300BE48289"),
            new Guid("CBBA418A-C31B-4754-8F5D-316D7D3F67FC"),
            new Guid("82F00C9B-7CCB-4821-B695-0E772298E5CC"),
            new Guid("C83892DE-7F4A-4739-8F81-41E7E8433944"),
            new Guid("7D06625F-3062-4777-83EF-3A1222D241B5"),
            new Guid("CA089654-9E45-4230-8FF7-632E036EFBA0"),
            new Guid("440DFAC6-7FAA-49AB-8784-9606AE321BD0"),
            new Guid("3231D431-B22C-4F7D-9EF5-85A921BA1D1E"),
            new Guid("F9FF1573-C860-4168-88F8-226C2CEDA457"),
            new Guid("F575F664-B1F4-4FA5-86FF-76F7092DE44E"),
            new Guid("9995FB69-AB29-4F81-8CC5-5D8B86C6D7A9"),
            new Guid("CE25B43B-4A60-46A6-A40E-32417694A757"),
            new Guid("337E830C-3AE6-4A2B-90E5-B60F0AEDFB60"),
            new Guid("AE828F6D-5DCC-4326-91F5-2A8B888CF769"),
            new Guid("D189A39F-94E4-4396-9AD7-22E7216BD324"),
            new Guid("8669A7FF-B477-46B2-AD89-32DBF9BF8BA1"),
            new Guid("43D2471E-6AC0-431F-902C-2B2AC0A715AB"),
            new Guid("6F88C070-5C36-4304-B554-5D6A1ECFE9A2"),
            new Guid("314971ED-132F-43FB-8810-5083C9949915"),
            new Guid("587872D7-62B4-4CE8-AB38-CB91578D862F"),
            new Guid("B7AA9F26-162D-46B0-9EF0-B92FCE7FB897"),
            new Guid("2C2CD879-E5DC-4005-B7C6-4B6F46260ED9"),
            new Guid("1C45533E-1B44-43BA-BD4C-8DFFE57462AB"),
            new Guid("D3D47796-3B25-462E-B201-21515F31E63A"),
            new Guid("8FCCCC8E-094A-418C-AE56-73C717ED8E2B"),
            new Guid("01728093-5ADA-4E82-8836-BBA5777FC000"),
            new Guid("A68E7ABB-2114-42B2-86E0-7689A0D778F5"),
            new Guid("D63AD7E2-47AC-4A3E-B23C-96852DC3E749"),
            new Guid("99D2E055-0970-478A-8115-40F5C94CE98A"),
            new Guid("C3662090-CF10-47D7-A2F3-210D2EA170CE"),
            new Guid("8EA4C80C-D6AB-46BF-BAB7-3934AEB94B87"),
            new Guid("F9E70151-BF0B-4B7E-B95A-09BCA4651609"),
            new Guid("D9EEF89C-07D6-4945-865F-6EE4D5740BC9"),
            new Guid("7A469574-33D1-466F-B986-A8E431D10840"),
            new Guid("53204C37-A6C4-4D5F-8EA9-7CDC277AE46C"),
            new Guid("152C7B86-E43C-49C1-AB85-B72FB5529A93"),
            new Guid("D30AA8F5-E828-4918-9C60-1CFF0196B2C2"),
            new Guid("4A72E98D-3F24-426F-93E2-924E56F34D29"),
            new Guid("4C3FB826-B318-4411-9675-37E51C20844B"),
            new Guid("AA92CC6C-06CA-4994-AE20-C0A50E9ADFD3"),
			new Guid("ea7679f5-8683-4baf-b23e-8466a43ba8ed"),
			new Guid("5cd6fdf6-9f2e-4c04-bd93-32b20f44d021"),
			new Guid("642332a4-686f-43a9-a5e0-274772cb642b"),
            new Guid("cc4414d6-9859-46ff-a2ce-b001a6f19c55"),
        };

        /// <summary>
        /// Values start at 0 so that they index commonTextureIds directly; None (-1) is only a "not
        /// found" result from GetCommonTextureFromGuid.
        /// </summary>
        public enum CommonTexture
        {
            None = -1,
            Arrow, 
            BattleNeedle, 
            BattleNumber, 
            BattleStatusBG, 
            BattleStatusBGEffect, 
            EquipIcons,
            ExpBar, 
            ExpBarMax, 
            ExpPanel,
            InputCancel, 
            InputDelete, 
            InputDecide,
            InputType0, 
            InputType1, 
            InputType2, 
            InputType3,
            LvPanel,
            MenuClose, 
            MenuPageLeft, 
            MenuPageRight, 
            PageIcons, 
            PageIconsON, 
            PageIconsOFF,
            ResultBack, 
            StatusBar, 
            StatusBarPanel, 
            VRCtrlParts, 
            VRCtrlPartsB, 
            VrpadA, 
            VrpadB,
            VrpadBack, 
            VrpadDown,
            VrpadHome, 
            VrpadLButton, 
            VrpadLeft, 
            VrpadLStick, 
            VrpadLStickBase,
            VrpadLT, 
            VrpadLThumb, 
            VrpadRButton, 
            VrpadRight, 
            VrpadRStick, 
            VrpadRStickBase, 
            VrpadRT, 
            VrpadRThumb,
            VrpadStart, 
            VrpadUp, 
            VrpadX, 
            VrpadY,
            GameIcon,
            MessageWindow,
            DefaultWindow,
            Infopanel,
            ChoiceWindow,
            DefaultSelectableWindow,
            DefaultSelectedWindow,
            BattleCommand3D,
            BattleStatus3D,
            EscapeIcon,
            ReturnIcon,
            NewIcon,
            DefaultIcon,
			MenuChange,
			MapPlayerIcon,
			ArrowRight,
        };

        /// <summary>
        /// Optional hook that reImport tries first; a false return makes reImport fall back to
        /// CopyImageFile, and a null hook means the copy always runs.
        /// </summary>
        public static Func<Texture, string, bool> CreateSortingImage = null;

        /// <summary>
        /// セルのフレームの進行方向
        /// </summary>
        public enum DirectionType
        {
            /// <summary>
            /// Saved as a uint, so these explicit values are part of the stream format.
            /// </summary>
            DownLeftUpRight  = 0,   // 進行：下左上右
            DownLeftRightUp  = 1,   // 進行：下左右上
            UpLeftDownRight  = 2,   // 進行：上左下右
        }

        /// <summary>
        /// スプライト原点指定
        /// </summary>
        public enum SpriteOrigin
        {
            /// <summary>
            /// Saved by name through origin.ToString() and parsed back by name in load.
            /// </summary>
            LEFT_TOP,
            TOP,
            RIGHT_TOP,
            LEFT,
            CENTER,
            RIGHT,
            LEFT_BOTTOM,
            BOTTOM,
            RIGHT_BOTTOM
        };

        public Texture()
        {
        }

        /// <summary>
        /// エディター上の状態開放
        /// </summary>
        public void detachTexture()
        {
            // Dispose, then detach from managed tracking, then clear the field, so a second call
            // does nothing.
            if (m_texture != null)
            {
                m_texture.Dispose();
                m_texture.managedResourceDetach();
                m_texture = null;
            }
        }

        /// <summary>
        /// カタログ削除時に呼び出されるメソッド
        /// </summary>
        public override void onCatalogCleanup()
        {
            // Releases the native texture when the catalog cleans this item up.
            detachTexture();
        }

        /// <summary>
        /// 外部からアタッチするためのメソッド(メモリリークに気を付けてください)
        /// </summary>
        public void attachTexture(SharpZalvabexGfx.Texture texture)
        {
        	// Re-attaching a texture equal to the one already held returns early, because
        	// detachTexture below would otherwise dispose the object that is about to be stored.
        	if( texture != null && texture.isEqual( m_texture ) ) return;
            // The old texture is released before the new one is stored; passing null therefore
            // just detaches.
            detachTexture();
            m_texture = texture;
            if (m_texture != null)
            {
                m_texture.managedResourceAttach();
            }
        }

        public void initializeTexture()
        {
            // ●●はなぜ初期化時にリソースのロードをしなかったのか
            // 理由が出てくるまではしておく
            if (m_texture == null && FileUtil.Exists(path))
            {
                attachFromCatalog = true;
                attachTexture(new SharpZalvabexGfx.Texture(this.path, this.guId, (int)this.shape, m_srgb, m_genmipmap, (TEXTUREUSAGE)usage, m_compress, (PREMULTIPLIEDTYPE)premultiplied));
                // The constructor takes only shape, sRGB, mipmap, usage, compression and alpha
                // mode; filters and wrap modes reach the native texture only through this call.
                applyToEntity();
            }
        }

        public override void initializeZalvabexGfx()
        {
            // The base initialisation runs before the texture is built from this item's path and
            // settings.
            base.initializeZalvabexGfx();
            initializeTexture();
        }

        /// <summary>
        /// ロード
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            // The flag is raised only while the fixed-layout block is read and is lowered again
            // before the optional tail.
            BinaryReaderWrapper.sTemporaryIgnore = true;
            // Every field is read in exactly the order save writes it; enum fields are stored by
            // name and parsed back with Enum.Parse.
            this.shape = (Shape)Enum.Parse(typeof(Shape), reader.ReadString());
            string str = reader.ReadString();
            // Legacy channel names all become Default; for example "RGB_A1" loads as Default and
            // not as _2D.
            if ((str == "RGB") || (str == "RGB_A1") || (str == "RGB_A8"))
            {
                // このロードをした後でシェーダ実装を上位実装に切り替え、RGBというシェーダは使用しない
                // RGBはα無しでも上位実装でRGB_Aで読み込むと、シェーダでα8とテクスチャセル補完があるべき場所で0固定となりテクスチャがひび割れたようになるため
                this.usage = Usage.Default;    // kDefault
            }
            else
            {
                try
                {
                    // Any other string goes through Enum.Parse, which also accepts numeric text
                    // such as "2" (giving _2D); a name it cannot parse lands in the catch below
                    // and falls back to Default.
                    this.usage = (Usage)Enum.Parse(typeof(Usage), str);
                }
                catch
                {
                    // 不正な値になっている場合はメモリ管理するデフォルトとして読み込む
                    this.usage = Usage.Default;    // kDefault
                }
            }
            this.slice = (Slice)Enum.Parse(typeof(Slice), reader.ReadString());
            this.m_srgb = reader.ReadBoolean();
            this.wrapU = (Wrap)Enum.Parse(typeof(Wrap), reader.ReadString());
            this.wrapV = (Wrap)Enum.Parse(typeof(Wrap), reader.ReadString());
            this.wrapW = (Wrap)Enum.Parse(typeof(Wrap), reader.ReadString());
            this.magFilter = (Filter)Enum.Parse(typeof(Filter), reader.ReadString());
            this.minFilter = (Filter)Enum.Parse(typeof(Filter), reader.ReadString());
            this.fillType = (FillType)Enum.Parse(typeof(FillType), reader.ReadString());
            // Border order left, right, top, bottom matches save.
            this.left = reader.ReadInt32();
            this.right = reader.ReadInt32();
            this.top = reader.ReadInt32();
            this.bottom = reader.ReadInt32();
            this.hsliceParam = reader.ReadInt32();
            this.vsliceParam = reader.ReadInt32();
            this.origin = (SpriteOrigin)Enum.Parse(typeof(SpriteOrigin), reader.ReadString());
            BinaryReaderWrapper.sTemporaryIgnore = false;
            // Each later field is read only if the stream still has data, so a stream that ends
            // early keeps the current values of every remaining field; the nesting makes the
            // fields be taken strictly in save's order.
            if (!Util.isEndOfStream(reader))
            {
                this.importPath = reader.ReadString();
                if (!Util.isEndOfStream(reader))
                {
                    m_compress = reader.ReadBoolean();
                    if (!Util.isEndOfStream(reader))
                    {
                        shrinkEdge = reader.ReadBoolean();
                        if (!Util.isEndOfStream(reader))
                        {
                            keepAspectForWindow = reader.ReadBoolean();
                            if (!Util.isEndOfStream(reader))
                            {
                                sliderMargin = reader.ReadInt32();
                                if (!Util.isEndOfStream(reader))
                                {
                                    // Cast straight from uint with no range check, the same way
                                    // save writes it.
                                    premultiplied = (PremultipliedType)reader.ReadUInt32();
                                    if (!Util.isEndOfStream(reader))
                                    {
                                        // First of the two direction values that save writes.
                                        ImportDirectionType = (DirectionType)(int)reader.ReadUInt32();

                                        // The four import values tested here have not been read
                                        // yet, so they still hold the item's prior values (1 on a
                                        // new instance); when all are 1, DownLeftRightUp is folded
                                        // into DownLeftUpRight.
                                        if (ImportDirectionType == DirectionType.DownLeftRightUp && ImportHSlice == 1 && ImportVSlice == 1 && ImportX == 1 && ImportY == 1)
                                        {
                                            // 画像名からの自動判定が適用されている
                                            //　左→下　の条件を満たし　横・縦スライス数が1で移動方向縦横比が1の場合
                                            // 処理簡略化の為に左→下→右→上の時はまとめすべてのセルで　左→下　にしておく
                                            ImportDirectionType = DirectionType.DownLeftUpRight;
                                        }

                                        // Read after the direction check above, so these values
                                        // never take part in it.
                                        ImportHSlice = reader.ReadInt32();
                                        ImportVSlice = reader.ReadInt32();
                                        ImportX = reader.ReadInt32();
                                        ImportY = reader.ReadInt32();

                                        // save always writes a second direction value, so for
                                        // streams it produced this read replaces whatever the
                                        // check above set; only streams that end here keep the
                                        // rewritten value.
                                        if (!Util.isEndOfStream(reader))
                                        {
                                            // カウント方法のセーブデータのバグ対応の為本当に使用する値を再度取得する
                                            // 下記データはImportDirectionTypeの使用が復活した場合など以外は使用しない
                                            ImportDirectionType = (DirectionType)(int)reader.ReadUInt32();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The native texture is built from the values just read only when the static flags ask
            // for resource attachment and this is not a clipboard load.
            if (sAttachResource && !sClipboardLoad)
            {
                attachFromCatalog = true;
                attachTexture(new SharpZalvabexGfx.Texture(this.path, this.guId, (int)this.shape, m_srgb, m_genmipmap, (TEXTUREUSAGE)usage, m_compress, (PREMULTIPLIEDTYPE)premultiplied));
                applyToEntity();
            }
        }

        /// <summary>
        /// セーブ
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            // The write order must mirror load field for field; inserting a field anywhere but the
            // end breaks older streams, because load detects missing fields only at the tail.
            base.save(writer);
            writer.Write(this.shape.ToString());
            writer.Write(this.usage.ToString());
            writer.Write(this.slice.ToString());
            writer.Write(this.m_srgb);
            writer.Write(this.wrapU.ToString());
            writer.Write(this.wrapV.ToString());
            writer.Write(this.wrapW.ToString());
            writer.Write(this.magFilter.ToString());
            writer.Write(this.minFilter.ToString());
            writer.Write(this.fillType.ToString());
            writer.Write(this.left);
            writer.Write(this.right);
            writer.Write(this.top);
            writer.Write(this.bottom);
            writer.Write(this.hsliceParam);
            writer.Write(this.vsliceParam);
            writer.Write(this.origin.ToString());

            // The tail fields follow in the same order as load's nested end-of-stream checks.
            writer.Write(importPath);

            writer.Write(m_compress);
            writer.Write(shrinkEdge);
            writer.Write(keepAspectForWindow);
            writer.Write(sliderMargin);
            writer.Write((uint)premultiplied);

            // Direction type is written here and again as the last field; load reads both, and the
            // last one is the value it keeps.
            writer.Write((uint)ImportDirectionType);
            writer.Write(ImportHSlice);
            writer.Write(ImportVSlice);
            writer.Write(ImportX);
            writer.Write(ImportY);
            writer.Write((uint)ImportDirectionType);    // これは現状決め打ちにしているのの保存　ゲームが動く方の処理
        }

        /// <summary>
        /// リソースの整合性をチェックする
        /// </summary>
        /// <param name="inCatalog"></param>
        public override void CheckRecourceConsistency(Catalog inCatalog)
        {
           File.Exists(this.path);
        }

        /// <summary>
        /// No-op when nothing is attached; each cast depends on these enums having the same numeric
        /// values as the native ones.
        /// </summary>
        public void applyToEntity()
        {
            if (m_texture != null)
            {
                m_texture.setSrgb(m_srgb);
                m_texture.setGenMipmap(m_genmipmap);
                m_texture.setMagFilter((TEXTUREFILTER)magFilter);
                m_texture.setMinFilter((TEXTUREFILTER)minFilter);
                m_texture.setUWrap((WRAPTYPE)wrapU);
                m_texture.setVWrap((WRAPTYPE)wrapV);
                m_texture.setWWrap((WRAPTYPE)wrapW);
                m_texture.setType((int)shape);
                m_texture.setUsage((TEXTUREUSAGE)usage);
                m_texture.setCompress(m_compress);
                m_texture.setPremultiplied((PREMULTIPLIEDTYPE)premultiplied);
            }
        }

        /// <summary>
        /// 参照するマテリアルのサムネイルを更新(破棄)する
        /// </summary>
        public void invalidateReferencedMaterialThumbnail()
        {
            // Visits every material in the catalog and invalidates its thumbnail and the
            // thumbnails of models using it whenever one of its texture slots holds this item's
            // GUID.
            Catalog.sInstance.enumItems<Material>((Material m) =>
            {
                SharpZalvabexGfx.Material material = m.getMaterial();
                if (material == null)
                {
                    return;
                }
                // Slots are probed by index up to the native maximum, and there is no early exit,
                // so a material using this texture in two slots is invalidated twice.
                for (int i = 0; i < SharpZalvabexGfx.Material.getMaterialTextureNumMax(); ++i)
                {
                    // Each handle returned by getTexture is disposed after the GUID comparison.
                    using (SharpZalvabexGfx.Texture t = material.getTexture(i))
                    {
                        if (t != null && t.getGuid() == this.guId)
                        {
                            m.invalidateThumbnail();
                            // 3Dモデルもアイコンなしで通常削除すると古いサムネイルが使われることがあったので追加
                            m.invalidateReferencingModelThumbnail();
                        }
                    }
                }
            });
        }

        // ---------------------------------------------------------------------
        // 派生クラス関連

        [YamlIgnore]
        public int ShapeType
	    {
		    // These int wrappers expose the enum fields by numeric value without range checks and
		    // are skipped by the YAML serializer.
		    get{ return (int)shape; }
		    set{ shape = (Shape)value; }
	    }
	
        [YamlIgnore]
	    public int ChannelType
	    {
		    get{ return (int)usage; }
		    set{ usage = (Usage)value; }
	    }
	
        [YamlIgnore]
	    public int SliceType
	    {
		    get{ return (int)slice; }
		    set{ slice = (Slice)value; }
	    }

        [YamlIgnore]
        public bool Srgb
        {
            get { return m_srgb; }
            set { m_srgb = value;  }
        }

        [YamlIgnore]
        public int WrapU
        {
            get { return (int)wrapU; }
            set { wrapU = (Wrap)value; }
        }

        [YamlIgnore]
        public int WrapV
        {
            get { return (int)wrapV; }
            set { wrapV = (Wrap)value; }
        }

        [YamlIgnore]
        public int WrapW
        {
            get { return (int)wrapW; }
            set { wrapW = (Wrap)value; }
        }

        [YamlIgnore]
        public int MagFilter
        {
            get { return (int)magFilter; }
            set { magFilter = (Filter)value; }
        }

        [YamlIgnore]
        public int MinFilter
        {
            get { return (int)minFilter; }
            set { minFilter = (Filter)value; }
        }

        [YamlIgnore]
        public int WindowFillType
        {
            get { return (int)fillType; }
            set { fillType = (FillType)value; }
        }

        [YamlIgnore]
        public int Top
        {
            get { return top; }
            set { top = value; }
        }

        [YamlIgnore]
        public int Bottom
        {
            get { return bottom; }
            set { bottom = value; }
        }

        [YamlIgnore]
        public int Left
        {
            get { return left; }
            set { left = value; }
        }

        [YamlIgnore]
        public int Right
        {
            get { return right; }
            set { right = value; }
        }

        [YamlIgnore]
        public int HsliceParam
        {
            get { return hsliceParam; }
            set { hsliceParam = value; }
        }

        [YamlIgnore]
        public int VsliceParam
        {
            get { return vsliceParam; }
            set { vsliceParam = value; }
        }

        /// <summary>
        /// Not marked YamlIgnore, unlike the int wrapper ImportDirection below, which reads and
        /// writes it.
        /// </summary>
        public DirectionType ImportDirectionType { get; set; }

        [YamlIgnore]
        public int Origin
        {
            get { return (int)origin; }
            set { origin = (SpriteOrigin)value; }
        }

        [YamlIgnore]
        public bool Compress
        {
            get { return m_compress; }
            set { m_compress = value; }
        }

        [YamlIgnore]
        public int Premultiplied
        {
            get { return (int)premultiplied; }
            set { premultiplied = (PremultipliedType)value; }
        }

        [YamlIgnore]
        public bool ShrinkEdge
        {
            get { return shrinkEdge; }
            set { shrinkEdge = value; }
        }

        public bool IsShrinkEdge
        {
            // True only when shrinking is enabled and the slice mode is PixelSlice or CountSlice;
            // for example, Window returns false even with shrinkEdge set.
            get { return shrinkEdge && (slice == Slice.CountSlice || slice == Slice.PixelSlice); }
        }

        [YamlIgnore]
        public bool KeepAspect
        {
            get { return keepAspectForWindow; }
            set { keepAspectForWindow = value; }
        }

        [YamlIgnore]
        public int SliderMargin
        {
            get { return sliderMargin; }
            set { sliderMargin = value; }
        }

        [YamlIgnore]
        public int ImportDirection
        {
            get { return (int)ImportDirectionType; }
            set { ImportDirectionType = (DirectionType)value; }
        }

        // ---------------------------------------------------------------------
        // ファイル関連
        [YamlIgnore]
        public override string SourceFileName
        {
            get
            {
                // The error texture has no real source file, so an empty name is returned for it
                // instead of the file name of its path.
                if (guId == UnknownId)
                {
                    return "";
                }
                return Path.GetFileName(path);
            }
        }

        /// <summary>
        /// 参照カウンタを取得する
        /// </summary>
        public override int RefCount
        {
            get
            {
                // Returns -1 whenever a native texture is attached, and the base count otherwise.
                if (m_texture != null)
                {
                    return -1; //マネージドリソースが有効なときは無効値を返す　解放操作が出来ないのでsetもしない
                }
                return base.RefCount;
            }
        }
        /// <summary>
        /// 参照カウンタを利用するかどうか
        /// </summary>
        public override bool UseRefCount
        {
            get
            {
                return true;    // マネージドリソース使用中もカウントは行いたい上、ロード済み・未ロードの見分けが付かないため
            }
        }

        [YamlIgnore]
        public override bool ConvertableToInternalFormat
        {
            get
            {
                return true;
            }
        }

        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            // A missing SourcePath counts as an error unless the item belongs to a system DLC id
            // and the file exists under the project directory; an exception during that second
            // check also leaves the result as an error.
            if (!FileUtil.Exists(SourcePath))
            {
                if (Catalog.isSystemId(this.dlcGuid))
                {
                    try
                    {
                        if (FileUtil.Exists(Path.Combine(Catalog.sInstance.ProjectDir, SourcePath)))
                        {
                            return false;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                return true;
            }

            return false;
        }

        public static string makeCreatePath(string srcpath, bool overwrite = false)
        {
            // Delegates destination-path creation to the shared helper, keyed by this resource
            // type.
            return makeCreateFilePath(typeof(Texture), srcpath, overwrite);
        }

        /// <summary>
        /// インポート
        /// </summary>
        /// <param name="srcpath"></param>
        /// <returns></returns>
        public static Texture import(string srcpath, Shape inShape)
        {
            // 保存先のフォルダ作成
            string dstpath = makeCreatePath(srcpath, false);
            // The destination comes from makeCreatePath without overwrite before the two-path
            // overload is called.
            return import(srcpath, dstpath, inShape);
        }


        public static Texture import(string srcpath, string dstpath, Shape inShape = Shape._2D)
        {
            // ファイルがなかったときreloadが処理されないようカタログ登録前に変更する
            string ext = Path.GetExtension(srcpath).ToUpper();
            // HDR, PNG and BMP files are copied as-is over any existing file; every other format
            // is re-encoded as PNG, and dstpath is switched to .png so that the catalog lookup
            // below uses the new name (photo.jpg becomes photo.png).
            if (ext == ".HDR" || ext == ".PNG" || ext == ".BMP")
            {
                File.Copy(srcpath, dstpath, true);
            }
            else
            {
                try
                {
                    // PNGで保存(他の形式だと試した所コンパイルの時にクラッシュする可能性がしました)
                    dstpath = Path.ChangeExtension(dstpath, "png");
                    using (Image image = Image.FromFile(srcpath))
                    {
                        image.Save(dstpath, ImageFormat.Png);
                    }
                }
                catch (Exception e)
                {
                    // A decode or save failure shows an error box and returns null before anything
                    // is added to the catalog.
                    SBControl.SBMessageBox.Show(null, Util.FormatExceptionForUser(e), Resources.str_warning, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
                }
            }
            // If the catalog already has an item at dstpath, that item is reused and only its
            // importPath changes.
            Texture res = Catalog.sInstance.getItemFromPath(dstpath, true) as Texture;
            if (res == null)
            {
                res = new Texture();
                res.shape = inShape;
                res.name = Path.GetFileNameWithoutExtension(dstpath);
                res.setPath(dstpath);
				// インポート時にリソースを接続させておかないとsrgbに反映されない
				res.attachFromCatalog = true;
				// The native GUID is set again after construction, and the item is added to the
				// catalog only after the native texture exists.
				res.attachTexture(new SharpZalvabexGfx.Texture(res.path, res.guId, (int)res.shape, res.Srgb, res.m_genmipmap, (TEXTUREUSAGE)res.usage, res.Compress, (PREMULTIPLIEDTYPE)res.Premultiplied));
                res.m_texture.setGuid(res.guId);
                Catalog.sInstance.addItem(res, Catalog.OVERWRITE_RULES.NEVER);
            }
            // Runs for both new and reused items, so the last import source is always recorded.
            res.importPath = srcpath;
            return res;
        }

        /// <summary>
        /// 指定した画像ファイルをPNG形式で保存する（指定したファイルがPNG形式であった場合はそのままコピーする）
        /// </summary>
        internal static bool CopyImageFile(string inSrcFilePath, ref string inDstFilePath)
        {
            // Returns false on any exception and true otherwise; for formats that are not copied
            // directly, the caller's destination path variable is changed to the .png name.
            try
            {
                string ext = Path.GetExtension(inSrcFilePath).ToUpper();
                if (ext == ".PNG" || ext == ".BMP" || ext == ".HDR")
                {
                    File.Copy(inSrcFilePath, inDstFilePath, true);
                }
                else
                {
                    using (Image image = Image.FromFile(inSrcFilePath))
                    {
                        // The file deleted here is the destination under its original extension;
                        // the PNG is then saved under the new name, so "a.jpg" is removed and
                        // "a.png" is written.
                        if (File.Exists(inDstFilePath))
                        {
                            File.Delete(inDstFilePath);
                        }

                        // PNGで保存(他の形式だと試した所コンパイルの時にクラッシュする可能性がしました)
                        inDstFilePath = Path.ChangeExtension(inDstFilePath, "png");
                        image.Save(inDstFilePath, ImageFormat.Png);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override void ChangeReImportPath()
        {
            // A null result leaves importPath unchanged; nothing is reloaded here.
            string path = checkReImportPath(importPath, filter, true);
            if (path == null)
            {
                return;
            }
            importPath = path;
        }

        public override void reImport()
        {
            try
            {
                // Resolves the source (null ends the call), produces the image at this.path,
                // records the source and reloads; any exception is swallowed, leaving the earlier
                // state.
                string path = checkReImportPath(importPath, filter);
                if (path == null)
                {
                    return;
                }
                if (CreateSortingImage != null)
                {
                    // Passing this.path by ref lets CopyImageFile repoint the item's own path to
                    // the .png file when the source had to be converted.
                    if (CreateSortingImage(this, path) == false)
                    {
                        // PNGではないので、Pngに変更して読み込みと保存を行う
                        if (!CopyImageFile(path, ref this.path))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    if (!CopyImageFile(path, ref this.path))
                    {
                        return;
                    }

                }

                // The import source is recorded only after the image file has been written
                // successfully.
                importPath = path;
                // reload()内でnotifyChanged()を呼ぶと再帰呼び出しとなりかねないので
                // 呼び出し側で参照解放などしてから最後にnotifyChanged()を呼ぶ
                reload();
            }
            catch (Exception)
            {
            }
        }

        public override void reload()
        {
            try
            {
                // Invalidates this item's own thumbnail, then refreshes the native texture, then
                // invalidates each material that uses it; any exception ends these steps, but
                // base.reload still runs below.
                invalidateThumbnail();

                m_texture.reloadIfLoaded();
                Catalog.sInstance.enumItems<Material>((Material m) =>
                {
                    SharpZalvabexGfx.Material material = m.getMaterial();
                    if (material == null)
                    {
                        return;
                    }
                    int idx = 0;
                    String name = "";
                    bool hideInEditor = false;
                    UNIFORMPARAMTYPE type = UNIFORMPARAMTYPE.kINVALID;
                    // Slots are enumerated by index until getSlotName returns false; only
                    // texture-typed slots are looked up by name.
                    while (material.getSlotName(idx++, ref type, ref hideInEditor, out name))
                    {
                        if (type == UNIFORMPARAMTYPE.kTEXTURE)
                        {
                            using (SharpZalvabexGfx.Texture t = material.getTexture(name))
                            {
                                if (t != null && t.getGuid() == this.guId)
                                {
                                    m.invalidateThumbnail();
                                    m.invalidateReferencingModelThumbnail();
                                    // Returning ends the lambda for this material only, so each
                                    // material is invalidated at most once and enumeration goes on
                                    // with the next one.
                                    return;
                                }
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
            }
            base.reload();
        }


        /// <summary>
        /// テクスチャのロード
        /// まとめて処理することを意図としていないので注意
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static public Texture createTextureResource(string path, Catalog catalog, bool srgb, bool addToCatalog,
            Shape shape, Usage usage, Slice slice, out bool isNew)
        {
            // A candidate item is built first, so the comparison below uses the path as normalised
            // by setPath.
            Texture res = new Texture();
            res.shape = shape;
            res.usage = usage;
            res.slice = slice;
            res.name = Path.GetFileNameWithoutExtension(path);
            res.source = ResourceSource.RES_USER;
            res.setPath(path);
            res.m_srgb = srgb;

            if (catalog != null)
            {
                Texture exist = null;
                // Matches on path equality; if several items share the path, the last one
                // enumerated is returned.
                catalog.enumItems<Texture>((Texture r) =>
                {
                    if (r.path == res.path)
                    {
                        exist = r;
                    }
                });
                if (exist != null)
                {
                    // An existing item is returned as-is; the srgb, shape, usage and slice
                    // arguments do not change it.
                    isNew = false;
                    return exist;
                }
            }

            isNew = true;
            // The native texture is created and the item registered only when addToCatalog is set
            // and a catalog is given; otherwise the caller attaches it, as convertModelTexture
            // does.
            if (addToCatalog && catalog != null)
            {
                res.attachTexture(new SharpZalvabexGfx.Texture(res.path, res.guId, (int)shape, res.Srgb, res.m_genmipmap, (TEXTUREUSAGE)res.usage, res.Compress, (PREMULTIPLIEDTYPE)res.Premultiplied));
                res.m_texture.setGuid(res.guId);
                catalog.addItem(res, Catalog.OVERWRITE_RULES.NEVER);
            }

            return res;
        }

        static private bool isThumbnailTexturePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // Matches ".thumb." anywhere in the file name, case-insensitively; "wood.thumb.png"
            // matches, while "thumb.png" does not because it has no leading dot.
            return System.IO.Path.GetFileName(path).IndexOf(".thumb.", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static public void convertModelTexture(Catalog catalog, string basename, SharpZalvabexGfx.ModelData mdl, List<Texture> list, List<Material> mlist, MaterialSet mset, string srcDir = null)
        {
            // Walks the model's materials until getMaterial returns null; for each texture slot it
            // finds or creates a Texture item and repoints the slot's GUID to it, then builds a
            // Material when a shader name exists and assigns it to the material set.
            uint mi = 0;
            for (; ; )
            {
                // mi is incremented as each material is fetched, so mi-1 below is the index of the
                // current material.
                using (SharpZalvabexGfx.Material m = mdl.getMaterial(mi++))
                {
                    if (m == null)
                    {
                        // 最初に見つかったマテリアルがnullならポリゴンデータであるためbreak
                        break;
                    }

                    string name = "";
                    SharpZalvabexGfx.UNIFORMPARAMTYPE type = SharpZalvabexGfx.UNIFORMPARAMTYPE.kTEXTURE;
                    for (int ti = 0; ; ++ti)
                    {
                        bool hideInEditor = false;
                        if (!m.getSlotName(ti, ref type, ref hideInEditor, out name))
                        {
                            // mを取り出した時にnullで接続していないSlotがないので代わりにbreakしておく
                            break;
                        }

                        // テクスチャのセットのみ実行
                        if (type == SharpZalvabexGfx.UNIFORMPARAMTYPE.kTEXTURE)
                        {
                            using (SharpZalvabexGfx.Texture tex = m.getTexture(name))
                            {
                                if (tex == null)
                                {
                                    continue;
                                }

                                // モデルが使用するパスはワークスペースフォルダからの相対パスであるため "/" で解釈
                                string path = tex.getFilePath();
                                // Forward slashes become backslashes so that the "\res\" search
                                // and the file-name lookup below see one separator style.
                                path = path.Replace("/", "\\");

                                // サムネイルTexturePathを含む場合は上書きしない
                                if (isThumbnailTexturePath(path))
                                {
                                    continue;
                                }

                                if (!string.IsNullOrEmpty(srcDir))
                                {
                                    // モデルファイルがあるフォルダからの相対パスのテクスチャを検索する
                                    string resolved = Model.findTexturePath(srcDir, Path.GetFileName(path));
                                    if (!string.IsNullOrEmpty(resolved))
                                    {
                                        path = resolved.Replace("/", "\\");
                                    }
                                }

                                // IndexOf gives -1 when "\res\" is absent, and the increment turns
                                // that into 0, keeping the whole path; for "C:\p\res\t\a.png" the
                                // index is 4, plus 1 gives 5, and the path becomes "res\t\a.png".
                                int number = path.IndexOf("\\res\\");    // ../../res でインポートされていたモデルリソースがresフォルダを表す値
                                number++;
                                path = path.Substring(number);

                                bool isNew;
                                // Called with addToCatalog false, so new items are not registered
                                // here; they are collected in list for the caller.
                                Texture res = createTextureResource(path, catalog, tex.isSrgb(), false, Shape._2D, Usage.Default, Slice.NoSlice, out isNew);
                                if (res == null)
                                {
                                    continue;
                                }
                                // The model's slot is repointed to the resource GUID for both new
                                // and existing items.
                                tex.setGuid(res.guId);
                                if (res.m_texture == null)
                                {
                                    // Attached only when the item has no native texture yet; the
                                    // model's sRGB flag goes into the constructor and into m_srgb.
                                    res.attachTexture(new SharpZalvabexGfx.Texture(res.path, res.guId, (int)res.shape, tex.isSrgb(), res.m_genmipmap, (TEXTUREUSAGE)res.usage, res.Compress, (PREMULTIPLIEDTYPE)res.Premultiplied));
                                    res.m_srgb = tex.isSrgb();
                                    res.m_texture.setGuid(res.guId);
                                    list.Add(res);
                                }
                            }
                        }
                    }
                    // Materials without a shader name still had their textures processed above;
                    // they simply get no Material item.
                    if (m.getShaderName() == null)
                    {
                        continue;
                    }

                    // マテリアルでデフォルトには含まれていないものを作成
                    Material mat = new Material();
                    mat.setText(m.getDefText());
                    mat.name = basename + "(" + m.getName() + ")";
                    mlist.Add(mat);
                    // The slot index is the model material index, so materials skipped above leave
                    // their slots in mset unassigned.
                    mset.setMaterial((int)mi-1, mat.guId, true);
                }
            }
        }

        /// <summary>
        /// ゲーム内部で使用しているリソースの取得
        /// テクスチャであるため、テクスチャを返す
        /// </summary>
        /// <returns></returns>
        public SharpZalvabexGfx.Texture getTexture()
        {
            // Returns the held native texture itself, or null when none is attached.
            return m_texture;
        }

        [YamlIgnore]
        public int Width
        {
            get { return m_width; }
            set { m_width = value; }
        }
        [YamlIgnore]
        public int Height
        {
            get { return m_height; }
            set { m_height = value; }
        }
        [YamlIgnore]
        public int NumBits
        {
            get { return m_numbits; }
            set { m_numbits = value; }
        }

        /// <summary>
        /// 画像タイプ
        /// 「.」が付かないことに注意
        /// </summary>
        [YamlIgnore]
        public string ImageType {
			get{ 
				string ext = getExtension();
				// Drops the leading character of getExtension; ".png" gives "png", while an empty
				// or one-character result gives "".
				if ( ext.Length <= 1){
					return "";
				}
				return ext.Substring(1);
			}
		}

        // reflectionMapをGameViewに反映させるmethod
        public static void setReflectionMap(SharpZalvabexGfx.GameView gameview, string name)
        {
            // Every texture whose name matches is applied in turn, so with duplicate names the
            // last one enumerated wins, and an item with no native texture passes null.
            Catalog.sInstance.enumItems<Texture>((Texture t) =>
                {
                    if (t.name == name)
                    {
                        gameview.setReflectionMap(t.m_texture);
                    }
                });
        }

        public int GetDivWidth()
        {
            // Width 256 gives 64 under CountSlice with hsliceParam 4, and 32 under PixelSlice with
            // hsliceParam 32; every other mode returns the full width, which is -1 until Width is
            // set.
            switch (slice)
            {
                case Slice.PixelSlice:
                    return hsliceParam;
                case Slice.CountSlice:
                    return Width / hsliceParam;
                default:
                    {
                        // テクスチャビューと同様実質横分割未満の場合はテクスチャの横幅を戻す
                        return Width;
                    }
            }
        }

        public int GetDivHeight()
        {
            // The same rules as GetDivWidth, applied to Height and vsliceParam.
            switch (slice)
            {
                case Slice.PixelSlice:
                    return vsliceParam;
                case Slice.CountSlice:
                    return Height / vsliceParam;
                default:
                    {
                        // テクスチャビューと同様縦分割未満の場合はテクスチャの縦幅を戻す
                        return Height;
                    }
            }
        }

        public override bool initializingAfterLoading()
        {
            // Base post-load work runs first, then the native texture is built if it is still
            // missing.
            bool ret = base.initializingAfterLoading();
            initializeTexture();
            return ret;
        }

        protected override void afterRenamePath(String inNewPath)
        {
            if (m_texture != null)
            {
                // Keeps the native texture's file path in step with the item's new path.
                m_texture.renamePath(inNewPath);
            }
        }

        public override void setNativeResourcePath(String inFolderPath)
        {
            try
            {
                // The current directory is changed for the duration of the call so that
                // Path.GetFullPath resolves the relative path against inFolderPath ("res\a.png"
                // under "D:\p" becomes "D:\p\res\a.png"); the inner try makes sure the old
                // directory is restored even if renamePath throws.
                string prevCurrent = System.IO.Directory.GetCurrentDirectory();
                Util.SetCurrentDirectory(inFolderPath);
                try
                {
                    if (m_texture != null)
                    {
                        m_texture.renamePath(Path.GetFullPath(path));
                    }
                }
                catch (System.Exception)
                {

                }
                Util.SetCurrentDirectory(prevCurrent);
            }
            catch (System.Exception)
            {

            }
        }

        public void setTextureGuid(Guid guid)
		{
            if (m_texture != null)
            {
                // Does nothing when no native texture is attached.
                m_texture.setGuid(guid);
            }
        }

        public static Guid GetCommonTextureGuid(CommonTexture commonTexture)
        {
            // Indexes the table directly, so passing None (-1) throws IndexOutOfRangeException.
            return commonTextureIds[(int)commonTexture];
        }

        public static Guid[] GetCommonTextureGuidList()
        {
            // Returns the static array itself, so a caller that writes into it changes every later
            // lookup.
            return commonTextureIds;
        }

        public static CommonTexture GetCommonTextureFromGuid(Guid guid)
        {
            // Linear search; the position of the match is converted back to the enum, and no match
            // gives None.
            for (int loop = 0; loop < commonTextureIds.Length; ++loop)
            {
                if (guid == commonTextureIds[loop])
                {
                    return (CommonTexture)loop;
                }
            }

            return CommonTexture.None;
        }

        public static bool isCommonTextureGuid(Guid guid)
        {
            foreach (var common_guid in commonTextureIds)
            {
                if (guid == common_guid)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Returns null when the GUID is not a common texture, when the catalog has no Texture with
        /// it, or when its file is missing; otherwise each call opens a new Bitmap from the file,
        /// which the caller must dispose.
        /// </summary>
        public static Bitmap GetCommonTextureBitmapFromGuid(Guid guid)
        {
            foreach (var common_guid in commonTextureIds)
            {
                if (guid == common_guid)
                {
                    Texture texture = Catalog.sInstance.getItemFromGuid<Texture>(common_guid);
                    if (texture != null && File.Exists(texture.path))
                    {
                        return new Bitmap(texture.path);
                    }
                }
            }
            return null;
        }

        public static Texture getDefaultCommonTexture(CommonTexture commonTexture)
        {
            // Indexes the table the same way as GetCommonTextureGuid and returns the catalog item,
            // or whatever getItemFromGuid returns when none exists.
            return Catalog.sInstance.getItemFromGuid<Texture>(commonTextureIds[(int)commonTexture]);
        }
        
        //shape以外はインポート時と同じ値に
        //allocateManagedの実処理内でググるとファイルからの再ロードパスだったので
        //ファイルはダメ　メモリから読む
        public static Texture createErrorTexture(bool inSRGB)
        {
            // Built outside the catalog with the fixed UnknownId, and sized from the bundled error
            // bitmap.
            Texture res = new Texture();

            res.guId = Texture.UnknownId;
            res.name = "UnknownTexture";
            res.source = ResourceSource.RES_USER;
            res.shape = Shape._2D;

            Bitmap bitmap = Resources.ErrorTexture;

            res.Width = bitmap.Width;
            res.Height = bitmap.Height;

            using (MemoryStream outStream = new MemoryStream())
            {
                // The bitmap is re-encoded into a memory stream in its own format so that the
                // native loader reads it from memory instead of from a file.
                bitmap.Save(outStream, bitmap.RawFormat);
                TEXTURESHAPE shape = TEXTURESHAPE.k2D;
                TEXTUREUSAGE usage = TEXTUREUSAGE.kDefault;
                SharpZalvabexGfx.Texture mgd_tex = SharpZalvabexGfx.Texture.load(outStream, inSRGB, true, shape, usage);
                if (mgd_tex != null)
                {
                    res.attachTexture(mgd_tex);
                    mgd_tex.setGuid(res.guId);
				}
            }
            res.m_texture.setGuid(res.guId);

            return res;
        }
    }
}
