/*
 * Manages three kinds of shader resource: system and builtin shaders read from .cg files under the
 * application's library folder, and user shaders whose source code is stored in the resource
 * itself. System and builtin shaders are scanned once into static lists, and each may have a
 * tab-separated .TXT file beside it with localized descriptions and parameter names. User shaders
 * are saved as tagged binary fields and compiled by the graphics engine under a name made from
 * their GUID. A static, lock-guarded reference count lets several resources share one native
 * handle, which is deleted only when the last of them releases it. The expected order is load,
 * then initializingAfterLoading to get a handle, then onCatalogCleanup to drop it; text lookups
 * try the current language, its parent cultures, then "en".
 */
using SharpZalvabexGfx;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{

    public class Shader : ResourceItem
    {
        /// <summary>
        /// System and Builtin shaders get their native handle from the file at path; User shaders
        /// are compiled from sourceCode.
        /// </summary>
        public enum Type
        {
            System,
            Builtin,
            User,
        }

        /// <summary>
        /// Starting source for a new user shader; save writes an empty string in place of a null
        /// sourceCode.
        /// </summary>
        public const string DefaultSourceCode = "// User Shader\n// Declare uniform parameters below.\n// Example: uniform float u_roughness = 0.5;\n//          uniform sampler2D u_mainTex;\n";
        /// <summary>
        /// Joins a parameter's display name and description in one text, e.g. "Roughness|Surface
        /// roughness" gives name "Roughness" and description "Surface roughness".
        /// </summary>
        public const char ParamDescriptionSeparator = '|';

        [YamlIgnore] public bool IsProjection { get => isProjection; set => isProjection = value; }
        [YamlIgnore] public bool UseSelectionSymbol { get => useSelectionSymbol; set => useSelectionSymbol = value; }
        /// <summary>
        /// These flags make each scan run once; releaseBuiltin empties the lists but leaves the
        /// flags set, so a later add call returns without rescanning.
        /// </summary>
        private static bool addSystemDone = false;
        private static bool addBuiltinDone = false;
        private static List<Shader> system = new List<Shader>();
        private static List<Shader> builtin = new List<Shader>();

        // シェーダエンジン識別名ごとの参照カウント。複数のアセット（配置時の複製含む）が
        // 同じネイティブハンドル（shader）を共有するため、最後の参照が外れるまで Delete を遅延する。
        private static readonly Dictionary<string, int> sNativeShaderRefCount = new Dictionary<string, int>();
        /// <summary>
        /// Guards every read and write of sNativeShaderRefCount.
        /// </summary>
        private static readonly object sNativeShaderRefCountLock = new object();

        /// <summary>
        /// For System and Builtin this handle is created from path; for User it is set only through
        /// acquireNativeShader and may be the same engine object other resources with the same GUID
        /// hold.
        /// </summary>
        private SharpZalvabexGfx.Shader shader;

        // シェーダソースコード
        public Shader.Type type;
        /// <summary>
        /// First culture tried by Description and getParamInfo; null or empty skips straight to
        /// "en".
        /// </summary>
        public static String sCurrentLanguage;
        public string sourceCode = DefaultSourceCode;
        public bool isProjection;
        public bool useSelectionSymbol;

        // シェーダエンジンに登録した識別名（= 共有キー）。
        private string registeredEngineName;

        // 多言語用
        private Dictionary<string, string> dicDescription = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by culture name, then by shader parameter name.
        /// </summary>
        private Dictionary<string, Dictionary<string, ParamInfo>> dicParam = new Dictionary<string, Dictionary<string, ParamInfo>>();

        /// <summary>
        /// When no description is given, description holds the same text as name.
        /// </summary>
        public class ParamInfo
        {
            public String name;           // 名前
            public String description;    // 解説
        }

        /// <summary>
        /// A new user shader has no native handle until RegisterToEngine or
        /// RegisterToEngineIfNeeded runs.
        /// </summary>
        public Shader() : base()
        {
            type = Shader.Type.User;
        }

        /// <summary>
        /// The native shader is created from the file right away; only the scans in
        /// addSystemShaders and addBuiltinShaders use this.
        /// </summary>
        public Shader(string path, Type t) : base()
        {
            this.shader = new SharpZalvabexGfx.Shader(path);
            this.path = path;
            this.type = t;
		}

        /// <summary>
        /// Reads tag/value pairs in any order until the stream ends or an unknown tag appears; the
        /// unknown tag string has already been consumed when the loop stops.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            var isEnd = false;
            while (!isEnd && reader.BaseStream.Position != reader.BaseStream.Length)
            {
                BinaryReaderWrapper.sTemporaryIgnore = true;
                var tag = reader.ReadString();
                BinaryReaderWrapper.sTemporaryIgnore = false;

                switch (tag)
                {
                case "SourceCode":
                    sourceCode = reader.ReadString();
                    break;

                case "ShaderType":
                    type = (Shader.Type)reader.ReadInt32();
                    break;

                case "IsProjection":
                    isProjection = reader.ReadBoolean();
                    break;

                case "UseSelectionSymbol":
                    useSelectionSymbol = reader.ReadBoolean();
                    break;

                // The count covers all cultures together; each record is culture, parameter name
                // and the packed text made by ToParamTranslationText.
                case "ParamTranslations":
                    var paramCount = reader.ReadInt32();
                    for (int i = 0; i < paramCount; i++)
                    {
                        var culture = reader.ReadString();
                        var paramName = reader.ReadString();
                        var text = reader.ReadString();

                        SetParamTranslation(culture, paramName, text);
                    }
                    break;

                case "DescriptionTranslations":
                    var descCount = reader.ReadInt32();
                    for (int i = 0; i < descCount; i++)
                    {
                        var key = reader.ReadString();
                        var descText = reader.ReadString();

                        SetDescriptionTranslation(key, descText);
                    }
                    break;

                default:
                    isEnd = true;
                    break;
                }
            }
            // Only non-user shaders get a handle here, from the file at path; user shaders are
            // compiled later in initializingAfterLoading.
            if (type != Shader.Type.User)
                this.shader = new SharpZalvabexGfx.Shader(path);
        }
        /// <summary>
        /// ShaderType is always written; every other tag is written only for user shaders, since
        /// other types are rebuilt from path on load.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write("ShaderType");
            writer.Write((int)type);
            if (type == Shader.Type.User)
            {
                writer.Write("SourceCode");
                writer.Write(sourceCode == null ? "" : sourceCode);

                writer.Write("ParamTranslations");

                // The total is counted first because load reads one count and then that many
                // records.
                var count = 0;

                foreach (var p in dicParam)
                {
                    count += p.Value.Count;
                }

                writer.Write(count);
                foreach (var p in dicParam)
                {
                    foreach(var pp in p.Value)
                    {
                        writer.Write(p.Key);
                        writer.Write(pp.Key);
                        writer.Write(ToParamTranslationText(pp.Value));
                    }
                }

                writer.Write("DescriptionTranslations");

                writer.Write(dicDescription.Count);

                foreach (var d in dicDescription)
                {
                    writer.Write(d.Key);
                    writer.Write(d.Value);
                }

                writer.Write("IsProjection");
                writer.Write(isProjection);

                writer.Write("UseSelectionSymbol");
                writer.Write(useSelectionSymbol);
            }
        }

        /// <summary>
        /// Runs once; the folder path mixes the platform separator with backslashes. The extension
        /// test is case-insensitive, so "a.cg" and "A.CG" both match, and each shader gets its
        /// sidecar text from loadDescription.
        /// </summary>
        public static void addSystemShaders(string apppath)
        {
            if (addSystemDone)
                return;

            var dir = apppath + Path.DirectorySeparatorChar + "lib\\sysresource\\shader\\system";
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.EnumerateFiles(dir))
                {
                    if (Path.GetExtension(file).ToUpper() == ".CG")
                    {
                        var shader = new Shader(file, Type.System);
                        loadDescription(shader);
                        system.Add(shader);
                    }
                }
            }
            addSystemDone = true;
        }

        /// <summary>
        /// Same scan as addSystemShaders, over the builtin folder and with Type.Builtin.
        /// </summary>
        public static void addBuiltinShaders(string apppath)
        {
            if (addBuiltinDone)
                return;

            var dir = apppath + Path.DirectorySeparatorChar + "lib\\sysresource\\shader\\builtin";
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.EnumerateFiles(dir))
                {
                    if (Path.GetExtension(file).ToUpper() == ".CG")

                    {
                        var shader = new Shader(file, Type.Builtin);
                        loadDescription(shader);
                        builtin.Add(shader);
                    }
                }
            }
            addBuiltinDone = true;
        }

        /// <summary>
        /// Reads a UTF-8 file with the shader's base name and a .TXT extension from the same
        /// folder. Fields are tab-separated, with empty fields dropped so runs of tabs count as
        /// one: "DESCRIPTION, culture, text" and "DECL_PARAM, parameter, culture, name, optional
        /// description". For duplicate keys, the first line wins.
        /// </summary>
        private static void loadDescription(Shader shader)
        {
            var dir = Path.GetDirectoryName(shader.path);
            var fileName = dir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(shader.path) + ".TXT";
            if (File.Exists(fileName))
            {
                using (var fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // テキストストリーム変換
                    using (var reader = new StreamReader(fileStream, Encoding.UTF8))
                    {
                        // Only CRLF separates lines; a file with bare LF endings is read as a
                        // single line.
                        var lines = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.None);

                        foreach (var line in lines)
                        {
                            {
                                var spl = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                                if (spl.Length >= 3 && spl[0].StartsWith("DESCRIPTION"))
                                {
                                    var culture = spl[1];
                                    if (!shader.dicDescription.ContainsKey(culture))
                                        shader.dicDescription.Add(culture, processing_string(spl[2]));
                                }
                                if (spl.Length >= 4 && spl[0].StartsWith("DECL_PARAM"))
                                {
                                    var culture = spl[2];
                                    if (!shader.dicParam.ContainsKey(culture))
                                        shader.dicParam.Add(culture, new Dictionary<string, ParamInfo>());
                                    if (!shader.dicParam[culture].ContainsKey(spl[1]))
                                    {
                                        var pi = new ParamInfo();
                                        pi.name = processing_string(spl[3]);
                                        // Example: "DECL_PARAM\tu_roughness\ten\tRoughness" has
                                        // four fields, so name and description are both
                                        // "Roughness".
                                        pi.description = (spl.Length >= 5) ? processing_string(spl[4]) : pi.name; // descriptionがなければnameをコピー
                                        shader.dicParam[culture].Add(spl[1], pi);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Strips one leading and one trailing quote, single or double, each checked on its
            // own, then turns each literal backslash-n into CRLF; e.g. "\"A\\nB\"" becomes A,
            // CRLF, B.
            string processing_string(string s)
            {
                var ns = s;
                var len = s.Length;

                // 前後の " を取る
                if (len > 0)
                {
                    if (s[0] == '"' || s[0] == '\'')
                    {
                        ns = s.Substring(1);
                        // len follows ns after the leading quote is cut, so the next test reads
                        // the last character of the shortened string.
                        len--;
                    }
                    if (ns[len - 1] == '"' || ns[len - 1] == '\'')
                    {
                        ns = ns.Substring(0, len - 1);
                    }
                }

                // 改行文字を適切な文字コードに置換
                ns = ns.Replace("\\n", "\r\n");
                return ns;
            }
        }

        /// <summary>
        /// Deletes the native handle of every builtin and system shader and empties both lists.
        /// </summary>
        public static void releaseBuiltin()
        {
            foreach (var s in builtin)
                s.shader.Delete();
            builtin.Clear();

            foreach (var s in system)
                s.shader.Delete();
            system.Clear();
        }

        /// <summary>
        /// User shaders are compiled from source here; other types are recreated from path, as in
        /// load.
        /// </summary>
        public override bool initializingAfterLoading()
        {
            var result = base.initializingAfterLoading();

            if (type != Type.User)
            {
                this.shader = new SharpZalvabexGfx.Shader(path);
            }
            else
            {
                RegisterToEngine();
            }

            return result;
        }

        /// <summary>
        /// The engine name is the GUID in "N" format (32 hex digits, no hyphens), so resources
        /// sharing a GUID share a name. Each call compiles a new handle, and acquireNativeShader
        /// counts it only if the name is new for this resource.
        /// </summary>
        public void RegisterToEngine()
        {
            if (type != Type.User)
                return;
            if (String.IsNullOrEmpty(sourceCode))
                return;

            var engineName = guId.ToString("N");
            var native = SharpZalvabexGfx.Shader.loadFromSource(engineName, sourceCode);
            acquireNativeShader(engineName, native);
        }

        // ロード時と編集確定時に参照を確立する。
        // 同じエンジン識別名のハンドルが既に登録済み（複製直後など）ならそのハンドルを使い回し、
        // その識別名の最初の登録なら今回生成したハンドルを採用する。
        // 参照は engineName 単位で数える。
        private void acquireNativeShader(string inEngineName, SharpZalvabexGfx.Shader inNativeShader)
        {
            // A null handle, such as a failed compile, leaves the current handle and count
            // untouched.
            if (inNativeShader == null)
                return;

            // Only a change of name adds a reference, so recompiling under the same name swaps the
            // handle without counting again. Example: A and a duplicate B share a GUID; A acquires
            // (1), B acquires (2), B releases (1, no Delete), A releases (0, Delete).
            if (registeredEngineName != inEngineName)
            {
                // Drops the old name's reference first, which deletes the old handle if this was
                // its last holder.
                releaseNativeShader();   // 識別名が変わる場合は旧エントリを解放
                lock (sNativeShaderRefCountLock)
                {
                    // A missing key gives 0, so the first registration stores 1.
                    sNativeShaderRefCount.TryGetValue(inEngineName, out var count);
                    sNativeShaderRefCount[inEngineName] = count + 1;
                }
                registeredEngineName = inEngineName;
            }
            shader = inNativeShader;
        }

        // 自身が保持する参照を外す。最後の参照であれば、エンジンへ登録したネイティブハンドルを Delete する。
        private void releaseNativeShader()
        {
            // With no registered name, only the fields are cleared. A missing count reads as 0,
            // goes to -1 and is treated as the last reference.
            if (registeredEngineName != null)
            {
                bool isLast = false;
                lock (sNativeShaderRefCountLock)
                {
                    sNativeShaderRefCount.TryGetValue(registeredEngineName, out var count);
                    count--;
                    if (count <= 0)
                    {
                        sNativeShaderRefCount.Remove(registeredEngineName);
                        isLast = true;
                    }
                    else
                    {
                        sNativeShaderRefCount[registeredEngineName] = count;
                    }
                }
                if (isLast)
                {
                    // Delete runs after the lock is released, on this resource's own handle.
                    shader?.Delete();
                }
            }
            // Cleared in every case, so the next GetEngineShader or RegisterToEngineIfNeeded looks
            // the handle up or compiles it again.
            shader = null;
            registeredEngineName = null;
        }

        /// <summary>
        /// Does nothing if a handle is already held. It prefers a handle the engine already has
        /// under this GUID's name, so a duplicate shares it instead of compiling again.
        /// </summary>
        public void RegisterToEngineIfNeeded()
        {
            if (type != Type.User)
                return;
            if (shader != null)
                return;
            if (String.IsNullOrEmpty(sourceCode))
                return;

            var engineName = guId.ToString("N");
            var existing = SharpZalvabexGfx.Shader.findByName(engineName);
            if (existing != null)
            {
                acquireNativeShader(engineName, existing);
            }
            else
            {
                RegisterToEngine();
            }
        }

        /// <summary>
        /// Only user shaders hold counted references; system and builtin handles are freed by
        /// releaseBuiltin.
        /// </summary>
        public override void onCatalogCleanup()
        {
            if (type == Type.User)
                releaseNativeShader();
        }

        /// <summary>
        /// Returns the static list itself as a read-only view, so later additions show through it.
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
        /// Order: the cached handle, then the engine's handle under this GUID's name, then a fresh
        /// compile. A handle found by name is returned without being cached or counted.
        /// </summary>
        public SharpZalvabexGfx.Shader GetEngineShader()
        {
            if (type != Type.User)
                return this.shader;

            // 自身のキャッシュが有効ならそれを使う
            if (this.shader != null)
                return this.shader;

            var found = SharpZalvabexGfx.Shader.findByName(guId.ToString("N"));
            if (found != null)
                return found;

            // 自分のシェーダがエンジン側に未登録ならソースから登録する。
            RegisterToEngine();
            return this.shader;
        }

        /// <summary>
        /// Appends lowercase ".cg" and compares with exact, case-sensitive string equality; builtin
        /// shaders are searched before system ones, and null means no match.
        /// </summary>
        public static Shader getShader(string name)
        {
            name += ".cg";

            foreach (var s in builtin)
            {
                if (s.SourceFileName == name)
                    return s;
            }

            foreach (var s in system)
            {
                if (s.SourceFileName == name)
                    return s;
            }

            return null;
        }

        /// <summary>
        /// Also false when no shader matches or the match is a system shader.
        /// </summary>
        public static bool IsBuiltinShader(string name)
        {
            var shader = getShader(name);
            return shader?.type == Type.Builtin;
        }

        /// <summary>
        /// Returns the first description found along the culture fallback chain, or "" if none
        /// exists.
        /// </summary>
        public string Description
        {
            get
            {
                foreach (var culture in getCultureFallbacks(sCurrentLanguage))
                {
                    if (dicDescription.TryGetValue(culture, out var desc))
                        return desc;
                }
                return "";
            }
        }

        /// <summary>
        /// Example: "en-US" gives ["en"]; the walk stops at the invariant culture, whose Name is
        /// empty. Unknown names return an empty list instead of throwing, and a repeated name stops
        /// the loop.
        /// </summary>
        public static List<string> GetParentCultures(string culture)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(culture))
                return result;
            CultureInfo info;
            try
            {
                info = CultureInfo.GetCultureInfo(culture);
            }
            catch (CultureNotFoundException)
            {
                return result;
            }
            for (var parent = info.Parent; parent != null && !string.IsNullOrEmpty(parent.Name); parent = parent.Parent)
            {
                if (result.Contains(parent.Name))
                    break;
                result.Add(parent.Name);
            }
            return result;
        }

        /// <summary>
        /// Example: "ja-JP" yields "ja-JP", "ja", "en"; for an English culture "en" can come twice,
        /// which only repeats a lookup.
        /// </summary>
        private static IEnumerable<string> getCultureFallbacks(string culture)
        {
            if (!string.IsNullOrEmpty(culture))
            {
                yield return culture;
                foreach (var parent in GetParentCultures(culture))
                    yield return parent;
            }
            yield return "en";
        }

        /// <summary>
        /// Exact culture only, with no fallback, unlike Description.
        /// </summary>
        public string GetDescriptionTranslation(string culture)
        {
            return dicDescription.TryGetValue(culture, out var text) ? text : "";
        }

        /// <summary>
        /// Empty text removes the culture's entry, so empty descriptions are never stored or saved.
        /// </summary>
        public void SetDescriptionTranslation(string culture, string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                dicDescription.Remove(culture);
                return;
            }
            dicDescription[culture] = text;
        }

        /// <summary>
        /// Merges: the other resource's cultures overwrite matching ones here, and cultures only
        /// present here are kept.
        /// </summary>
        public void CopyDescriptionTranslationsFrom(Shader other)
        {
            if (other == null) return;
            foreach (var d in other.dicDescription)
                SetDescriptionTranslation(d.Key, d.Value);
        }

        /// <summary>
        /// If no culture in the chain has the parameter, a new unstored ParamInfo is returned with
        /// both fields set to the raw parameter name.
        /// </summary>
        public ParamInfo getParamInfo(String name)
        {
            foreach (var culture in getCultureFallbacks(sCurrentLanguage))
            {
                if (dicParam.TryGetValue(culture, out var paramsByName) && paramsByName.TryGetValue(name, out var paramInfo))
                    return paramInfo;
            }
            var pi = new ParamInfo();
            pi.description = pi.name = name;
            return pi;
        }

        /// <summary>
        /// Exact culture only; returns the packed form, or "" when missing.
        /// </summary>
        public string GetParamTranslation(string culture, string paramName)
        {
            if (dicParam.TryGetValue(culture, out var paramsByName) && paramsByName.TryGetValue(paramName, out var pi))
                return ToParamTranslationText(pi);
            return "";
        }

        /// <summary>
        /// Inverse of SetParamTranslation: just the name when there is no separate description,
        /// else name, '|', description with line breaks escaped; e.g. "Rough" with "A\r\nB" gives
        /// "Rough|A\\nB".
        /// </summary>
        private static string ToParamTranslationText(ParamInfo pi)
        {
            if (String.IsNullOrEmpty(pi.description) || pi.description == pi.name)
                return pi.name;

            return pi.name + ParamDescriptionSeparator + pi.description.Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Empty text removes the parameter from that culture but keeps the culture's dictionary.
        /// Existing ParamInfo objects are updated in place, and new ones are created for unknown
        /// parameters.
        /// </summary>
        public void SetParamTranslation(string culture, string paramName, string translatedName)
        {
            if (String.IsNullOrEmpty(translatedName))
            {
                if (dicParam.TryGetValue(culture, out var pp))
                    pp.Remove(paramName);
                return;
            }

            if (!dicParam.TryGetValue(culture, out var cultureParams))
            {
                cultureParams = new Dictionary<string, ParamInfo>();
                dicParam.Add(culture, cultureParams);
            }

            if (!cultureParams.TryGetValue(paramName, out var pi))
            {
                pi = new ParamInfo();
                cultureParams.Add(paramName, pi);
            }

            // Splits at the first '|', so later '|' characters stay in the description; "Rough|"
            // leaves an empty description, which then takes the name.
            var separatorIndex = translatedName.IndexOf(ParamDescriptionSeparator);
            if (separatorIndex >= 0)
            {
                pi.name = translatedName.Substring(0, separatorIndex);
                pi.description = translatedName.Substring(separatorIndex + 1).Replace("\\n", "\r\n");

                if (String.IsNullOrEmpty(pi.description))
                    pi.description = pi.name;
            }
            else
            {
                pi.name = pi.description = translatedName;
            }
        }

        /// <summary>
        /// 他のシェーダリソースから翻訳文字列をコピーする。
        /// guId は変更しない。
        /// </summary>
        public void CopyParamTranslationsFrom(Shader other)
        {
            if (other == null)
                return;

            // Goes through the packed text, so this resource fills its own ParamInfo objects and
            // never shares the other's; description line breaks come back as CRLF.
            foreach (var paramsByCulture in other.dicParam)
            {
                foreach (var paramsByName in paramsByCulture.Value)
                    SetParamTranslation(paramsByCulture.Key, paramsByName.Key, ToParamTranslationText(paramsByName.Value));
            }
        }
    }

}
