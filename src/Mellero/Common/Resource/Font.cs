/*
 * Holds the settings of a font resource, whose source is a TrueType file, an installed family or
 * an image. It stores these settings in a binary stream after the base resource fields. The font
 * type decides what Path returns, and it forces ForceExport on for installed fonts. Re-import is
 * handed to a static handler that callers assign, and while that handler is unset both re-import
 * methods do nothing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// リソース: フォント
    /// </summary>
    public class Font : ResourceItem
    {
        public enum FontType
        {
            TrueType,
            Installed,
            Image
        };
        public bool UseToMessageDefault
        {
            get; set;
        }
        public bool UseToLayoutDefault
        {
            get; set;
        }
        public FontType type;

        public FontType Type
        {
            get { return this.type; }
        }
        public string fontFamily = "";
        public int Size { get; set; } = 24;
        public float DefaultScale { get; set; } = 1.0f;
        /// <summary>
        /// Installed fonts are identified by fontFamily, and every other type uses the base path.
        /// </summary>
        public string Path => Type != FontType.Installed ? path : fontFamily;
        public float RubyScale { get; set; } = 0.5f;
        public int RubyOffset { get; set; }
        public int YOffset { get; set; }
        public int LineOffset { get; set; }
        public bool UseGdi { get; set; }
        public int BoldWeight { get; set; }

        public string importPath = "";
        public override string ImportPath { get => importPath; set => importPath = value; }
        [YamlIgnore]
        public static Func<Font, bool, bool> ReImportHandler;

        /// <summary>
        /// ファイル存在のチェックを実施するかどうか
        /// </summary>
        [YamlIgnore]
        public override bool ForceExport
        {
            // Always true for Installed, so a setter call on an installed font is ignored and
            // cannot turn it off.
            get
            {
                return this.type == FontType.Installed || base.ForceExport;
            }
            set
            {
                if (Type != FontType.Installed)
                    base.ForceExport = value;
            }
        }

        public override void reImport()
        {
            // The bool passed is false here and true in ChangeReImportPath, which is the only
            // difference between the two calls.
            ReImportHandler?.Invoke(this, false);
        }

        public override void ChangeReImportPath()
        {
            ReImportHandler?.Invoke(this, true);
        }

        /// <summary>
        /// セーブ
        /// </summary>
        /// <param name="writer"></param>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write((int)this.type);
            // A zero Int32 follows the type, and load reads and discards it, so both sides must
            // keep it to stay aligned.
            writer.Write(0);

            writer.Write(Size);
            writer.Write(DefaultScale);
            writer.Write(fontFamily);
            writer.Write(RubyScale);
            writer.Write(RubyOffset);
            writer.Write(LineOffset);
            writer.Write(UseGdi);
            writer.Write(YOffset);
            writer.Write(BoldWeight);

            // A null importPath is written as an empty string.
            writer.Write(importPath ?? "");
        }

        /// <summary>
        /// ロード
        /// </summary>
        /// <param name="reader"></param>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // Fields are read in exactly the order save writes them, including LineOffset before
            // UseGdi and YOffset.
            type = (FontType)reader.ReadInt32();
            reader.ReadInt32();

            Size = reader.ReadInt32();
            DefaultScale = reader.ReadSingle();
            fontFamily = reader.ReadString();
            RubyScale = reader.ReadSingle();
            RubyOffset = reader.ReadInt32();
            LineOffset = reader.ReadInt32();
            UseGdi = reader.ReadBoolean();
            YOffset = reader.ReadInt32();
            BoldWeight = reader.ReadInt32();

            // Data that ends before the import path leaves importPath at its current value instead
            // of reading past the end.
            if (Util.isEndOfStream(reader))
                return;

            importPath = reader.ReadString();
        }

    }
}
