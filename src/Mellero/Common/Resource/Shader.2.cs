/*
 * Wraps a graphics-engine shader as a catalog resource of one of three kinds. System and builtin
 * shaders come from .cg files under the application's lib folder, are kept in two static lists and
 * are found by getShader; user shaders keep their source text in the item and are compiled from it
 * under the item's GUID string. A .TXT file beside each .cg file supplies per-language
 * descriptions and parameter labels, chosen through sCurrentLanguage with "en" as fallback. User
 * shaders are registered with the engine after loading or on demand by GetEngineShader, and are
 * deleted again by onCatalogCleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{
    public class Shader : ResourceItem
    {
        public enum Type
        {
            System,
            Builtin,
            User,
        };

        /// <summary>
        /// Once set, the matching add method returns at once, so repeat calls neither rescan the
        /// folder nor add duplicate entries to the static lists.
        /// </summary>
        private static Boolean addSystemDone = false;
        private static Boolean addBuiltinDone = false;

        /// <summary>
        /// Shared by every instance: filled by the add methods, searched by getShader (builtin
        /// first), and emptied by releaseBuiltin.
        /// </summary>
        private static List<Shader> system = new List<Shader>();
        private static List<Shader> builtin = new List<Shader>();

        /// <summary>
        /// For user shaders this is null until RegisterToEngine compiles the source, and is null
        /// again after onCatalogCleanup.
        /// </summary>
        private SharpZalvabexGfx.Shader shader;

        /// <summary>
        /// Keyed by language code; only the first DESCRIPTION line per language is kept.
        /// </summary>
        private Dictionary<string, string> dicDescription = new Dictionary<string, string>();
        /// <summary>
        /// Language code, then parameter key from the description file, then the display info for
        /// that parameter.
        /// </summary>
        private Dictionary<string, Dictionary<string, ParamInfo>> dicParam = new Dictionary<string, Dictionary<string, ParamInfo>>();

        public Type type;
        public string sourceCode = Mellero.Common.Resource.Shader.DefaultSourceCode;

        /// <summary>
        /// Shared by all shaders; when null or absent from a shader's tables, lookups fall back to
        /// "en".
        /// </summary>
        public static string sCurrentLanguage = null;

        public const string DefaultSourceCode = "// User Shader\n// Declare uniform parameters below.\n// Example: uniform float u_roughness = 0.5;\n//          uniform sampler2D u_mainTex;\n";

        /// <summary>
        /// A user shader whose engine shader is created later by RegisterToEngine.
        /// </summary>
        public Shader() : base()
        {
            this.type = Type.User;
        }

        /// <summary>
        /// Compiles the engine shader from the file at once; used for system and builtin shaders.
        /// </summary>
        public Shader(string path, Type t) : base()
        {
            this.shader = new SharpZalvabexGfx.Shader(path);
            this.path = path;
            this.type = t;
        }

        /// <summary>
        /// After the base fields, reads pairs of a string tag and its value until the stream ends,
        /// so the two tagged fields may come in either order or be absent.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            while (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                // バージョン切り替え時に古いものを読んでしまうのを回避
                BinaryReaderWrapper.sTemporaryIgnore = true;
                // The flag is set only while the tag string is read and is cleared before any
                // value is read.
                string id = reader.ReadString();
                BinaryReaderWrapper.sTemporaryIgnore = false;

                if (id == "SourceCode")
                {
                    this.sourceCode = reader.ReadString();
                }
                else if (id == "ShaderType")
                {
                    this.type = (Type)reader.ReadInt32();
                }
            }

            // ShaderType from the stream decides the kind; non-user shaders are rebuilt from
            // this.path instead of from stored source.
            if (this.type != Type.User)
            {
                // ファイルのロード
                this.shader = new SharpZalvabexGfx.Shader(this.path);
            }
        }

        /// <summary>
        /// ShaderType is always written; SourceCode only for user shaders, with null written as an
        /// empty string.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            writer.Write((String)"ShaderType");
            writer.Write((Int32)this.type);

            if (this.type == Type.User)
            {
                writer.Write((String)"SourceCode");
                writer.Write((String)(string.IsNullOrEmpty(this.sourceCode) ? "" : this.sourceCode));
            }
        }

        /// <summary>
        /// Example: apppath "C:\App" scans "C:\App\lib\sysresource\shader\system". The extension is
        /// upper-cased, so ".cg" and ".Cg" both match. A missing folder leaves the list empty but
        /// still sets the done flag.
        /// </summary>
        public static void addSystemShaders(string apppath)
        {
            if (addSystemDone)
                return;

            string dir = apppath + Path.DirectorySeparatorChar + "lib\\sysresource\\shader\\system";
            if (Directory.Exists(dir))
            {
                foreach (string path in Directory.EnumerateFiles(dir))
                {
                    if (Path.GetExtension(path).ToUpper() == ".CG")
                    {
                        var item = new Shader(path, Type.System);
                        loadDescription(item);
                        Shader.system.Add(item);
                    }
                }
            }

            addSystemDone = true;
        }

        /// <summary>
        /// Same scan as addSystemShaders, over the builtin folder and into the builtin list.
        /// </summary>
        public static void addBuiltinShaders(string apppath)
        {
            if (addBuiltinDone)
                return;

            string dir = apppath + Path.DirectorySeparatorChar + "lib\\sysresource\\shader\\builtin";
            if (Directory.Exists(dir))
            {
                foreach (string path in Directory.EnumerateFiles(dir))
                {
                    if (Path.GetExtension(path).ToUpper() == ".CG")
                    {
                        var item = new Shader(path, Type.Builtin);
                        loadDescription(item);
                        Shader.builtin.Add(item);
                    }
                }
            }

            addBuiltinDone = true;
        }

        /// <summary>
        /// Reads the UTF-8 .TXT file with the same base name as the shader, splitting it into lines
        /// on CRLF and each line into tab-separated columns. DESCRIPTION lines are: tag, language,
        /// text. DECL_PARAM lines are: tag, parameter key, language, name, and an optional
        /// description that defaults to the name.
        /// </summary>
        private static void loadDescription(Shader shader)
        {
            // Strips one leading quote and one trailing quote (single or double) and turns a
            // literal backslash-n into CRLF. Example: "Soft\nlight" in quotes becomes Soft, line
            // break, light.
            Func<string, string> processing_string = s =>
            {
                string s2 = s;
                int length = s.Length;

                if (length > 0)
                {
                    if (s[0] == '"' || s[0] == '\'')
                    {
                        s2 = s.Substring(1);
                        length--;
                    }
                    if (s2[length - 1] == '"' || s2[length - 1] == '\'')
                    {
                        s2 = s2.Substring(0, length - 1);
                    }
                    s2 = s2.Replace(@"\n", "\r\n");
                }

                return s2;
            };

            string fileName_txt = Path.GetDirectoryName(shader.path) + Path.DirectorySeparatorChar +
                                  Path.GetFileNameWithoutExtension(shader.path) + ".TXT";

            if (File.Exists(fileName_txt))
            {
                using (FileStream fs = new FileStream(fileName_txt, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8))
                    {
                        string[] txt = sr.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        foreach (string t in txt)
                        {
                            // Empty entries are removed, so several tabs in a row count as one
                            // separator and an empty field shifts later columns left.
                            string[] column = t.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

                            // 説明文
                            if (column.Length >= 3)
                            {
                                // StartsWith is used, so any tag beginning with DESCRIPTION
                                // matches.
                                if (column[0].StartsWith("DESCRIPTION"))
                                {
                                    string lang = column[1];
                                    if (!shader.dicDescription.ContainsKey(lang))
                                    {
                                        shader.dicDescription.Add(lang, processing_string(column[2]));
                                    }
                                }
                            }

                            // 宣言パラメータの説明
                            if (column.Length >= 4)
                            {
                                if (column[0].StartsWith("DECL_PARAM"))
                                {
                                    string lang = column[2];
                                    if (!shader.dicParam.ContainsKey(lang))
                                    {
                                        shader.dicParam.Add(lang, new Dictionary<string, ParamInfo>());
                                    }
                                    // Only the first entry for a parameter key in a given language
                                    // is kept.
                                    if (!shader.dicParam[lang].ContainsKey(column[1]))
                                    {
                                        ParamInfo info = new ParamInfo();
                                        info.name        = processing_string(column[3]);
                                        info.description = (column.Length >= 5 ? processing_string(column[4]) : info.name);
                                        shader.dicParam[lang].Add(column[1], info);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the engine shaders of both static lists, then empties them.
        /// </summary>
        public static void releaseBuiltin()
        {
            foreach (Shader shader in Shader.builtin)
            {
                shader.shader.Delete();
            }
            Shader.builtin.Clear();

            foreach (Shader shader in Shader.system)
            {
                shader.shader.Delete();
            }
            Shader.system.Clear();
        }

        public class ParamInfo
        {
            public string name;
            public string description;
        };

        public string Description
        {
            get
            {
                // カレント言語の説明文を取得
                string lang = sCurrentLanguage;
                // Example: with sCurrentLanguage "ja" and only an "en" entry, the English text is
                // returned; with neither, an empty string.
                if ((lang == null) || (!dicDescription.ContainsKey(lang)))
                {
                    lang = "en";
                }
                if (dicDescription.ContainsKey(lang))
                    return dicDescription[lang];
                return "";
            }
        }

        public ParamInfo getParamInfo(string name)
        {
            // カレント言語のパラメータ情報を取得
            string lang = sCurrentLanguage ?? "";
            // The fallback is per language, not per parameter: if the current language has a table
            // but lacks this key, "en" is not consulted.
            if (!dicParam.ContainsKey(lang))
            {
                lang = "en";
            }
            if (dicParam.ContainsKey(lang) && dicParam[lang].ContainsKey(name))
                return dicParam[lang][name];

            // When nothing is found, the requested name serves as both name and description.
            ParamInfo info = new ParamInfo();
            info.description = info.name = name;
            return info;
        }

        /// <summary>
        /// Non-user shaders rebuild the engine shader from their path; user shaders compile their
        /// stored source.
        /// </summary>
        public override Boolean initializingAfterLoading()
        {
            Boolean ret = base.initializingAfterLoading();

            if (this.type != Type.User)
            {
                this.shader = new SharpZalvabexGfx.Shader(this.path);
                return ret;
            }

            this.RegisterToEngine();

            return ret;
        }

        /// <summary>
        /// ユーザーシェーダを描画用シェーダとして登録します
        /// guId.ToString("N") で検索できるようになる
        /// </summary>
        public void RegisterToEngine()
        {
            // Non-user shaders and empty source are skipped. The engine name is the GUID in "N"
            // format (32 hex digits without hyphens), which is how findByName locates it later.
            if (this.type != Type.User)
                return;

            // ソースコードが未設定なら登録しない
            if (string.IsNullOrEmpty(this.sourceCode))
                return;

            // ソースコードから読み込む
            string shaderName = guId.ToString("N");
            this.shader = SharpZalvabexGfx.Shader.loadFromSource(shaderName, this.sourceCode);
        }

        /// <summary>
        /// 未登録の場合のみ描画用シェーダとして登録します
        /// </summary>
        public void RegisterToEngineIfNeeded()
        {
            if (this.type != Type.User)
                return;
            if (this.shader != null)
                return;
            if (string.IsNullOrEmpty(this.sourceCode))
                return;

            // An engine shader already registered under this GUID name is not compiled again, and
            // this.shader stays null.
            if (SharpZalvabexGfx.Shader.findByName(guId.ToString("N")) != null)
                return;

            RegisterToEngine();
        }

        /// <summary>
        /// コンテンツ再作成対策
        /// </summary>
        public override void onCatalogCleanup()
        {
            // ユーザーシェーダのリソースは、再作成の対象なので、コンテンツを解放した時に、破棄する。
            // Loadする時に、再初期化する
            if (this.type == Type.User)
            {
                // Only user shaders are released here; system and builtin shaders are released by
                // releaseBuiltin.
                if (this.shader != null)
                {
                    this.shader.Delete();
                    this.shader = null;
                }
                return;
            }

        }

        /// <summary>
        /// Returns the live static list as a read-only view, so its contents change with later add
        /// or release calls.
        /// </summary>
        public static IReadOnlyList<Shader> GetBuiltinShaders()
        {
            return builtin;
        }

        public static IReadOnlyList<Shader> GetSystemShaders()
        {
            return system;
        }

        /// <summary>
        /// For user shaders, tries the cached shader, then an engine shader already registered
        /// under the GUID name (without caching it), then compiles the source. It returns null when
        /// the source is empty.
        /// </summary>
        public SharpZalvabexGfx.Shader GetEngineShader()
        {
            if (this.type != Type.User)
                return this.shader;

            if (this.shader != null)
                return this.shader;

            // 再登録を試みる
            SharpZalvabexGfx.Shader shader = SharpZalvabexGfx.Shader.findByName(guId.ToString("N"));
            if (shader != null)
                return shader;

            RegisterToEngine();
            return this.shader;
        }

        public static Shader getShader(String name)
        {
            // Only lowercase ".cg" is appended, and == compares case-sensitively. Builtin shaders
            // are searched first, so a builtin name shadows a system one.
            name += ".cg";
            foreach (var shader in Shader.builtin)
            {
                if (shader.SourceFileName == name)
                    return shader;
            }
            foreach (var shader in Shader.system)
            {
                if (shader.SourceFileName == name)
                    return shader;
            }

            return null;
        }
    }
}
