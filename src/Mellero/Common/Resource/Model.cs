/*
 * Defines the project's 3D model resource: it imports FBX and VRM files, plus MQO and OBJ through
 * an installed converter hook, copies them into the project, and builds one catalog Material per
 * model material, taking the text from a .def file, from the model's texture slots or from the VRM
 * material definition. The native ModelData in m_mdl must exist before material GUIDs, the spring
 * bone limit and the inherit-scale flag are pushed into it, and every creation path (import, load,
 * initializingAfterLoading, convert) does this itself. Re-import reuses existing Material items so
 * that stamps referencing this model keep their GUIDs, and then resyncs and rebuilds them. The
 * static errorHandle, errchecker and converter are shared by all imports. A separate static path
 * turns legacy catalog items into the newer model, texture, physics and stamp resources.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SharpZalvabexMath;
using SharpZalvabexGfx;
using Mellero.Common.Rom;
using YamlDotNet.Serialization;
using ModelExporter;
using SharpZalvabexBase;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using Mellero.Common.Resource.ImportOption;
using System.Windows.Forms;

namespace Mellero.Common.Resource
{
    public class Model : ResourceItem
    {
        /// <summary>
        /// tryConvert passes this hook the source path and its upper-case extension by ref, the
        /// temp .fbx destination as tmpPath and the effective scale. When the hook is null or
        /// returns true, tryConvert returns null and the import is abandoned.
        /// </summary>
        public delegate bool CONVERTER(ref string path, ref string ext, string tmpPath, float scale);
        /// <summary>
        /// For .FBX sources, tryConvert stores the return value in errorHandle. import treats any
        /// nonzero value as an error that has already been reported and stops.
        /// </summary>
        public delegate int ERRCHECKER(string path);
        /// <summary>
        /// The native model is kept out of YAML. It is recreated from path by import, load,
        /// initializingAfterLoading or convert, and it is disposed and set to null by
        /// onCatalogCleanup.
        /// </summary>
        [YamlIgnore]
        public SharpZalvabexGfx.ModelData m_mdl = null;
        /// <summary>
        /// These two fields are filled only by convert, from the loaded model's start and end
        /// times, so that the legacy conversion can pick them up.
        /// </summary>
        internal float startTimeForConvert;
        internal float endTimeForConvert;
        public MaterialSet m_materialSet = new MaterialSet();
        public bool m_isShield;
        public Vector3 m_previewOffset;
        public Vector3 m_previewAngle;

        /// <summary>
        /// convert sets this to the GUID of the motion set it builds, either from the .def file or
        /// from the motion folder, or to Empty when neither exists. convertToResourceAll copies it
        /// into the new stamp's motion reference.
        /// </summary>
        internal System.Guid motionSetForConvert = System.Guid.Empty;

        /// <summary>
        /// This holds the original source file outside the project. Re-import reads it again, and
        /// tryImportTexture and vrmTextureImport compare texture importPath values against keys
        /// that are derived from it.
        /// </summary>
        private string importPath = "";
        public override string ImportPath
        {
            get { return importPath; }
            set { importPath = value; }
        }
        /// <summary>
        /// The scale handed to the converter. It only takes effect while optimize is true, both in
        /// tryConvert and in OptimizeScale.
        /// </summary>
        private float convScale = 1f;
        private bool optimize;
        private bool fitCollision;
        /// <summary>
        /// スタンプのマテリアルを紐づいているすべてのモデルに同期する
        /// </summary>
        private bool syncStampMaterial = false;

        /// <summary>
        /// This static value is shared by every import. import resets it to 0 before it converts,
        /// and only the FBX error checker sets it again.
        /// </summary>
        public static int errorHandle = 0;

        public static Model.ERRCHECKER errchecker = null;
        public static Model.CONVERTER converter = null;
        /// <summary>
        /// Example: with optimize false this returns 1.0 whatever convScale holds. With optimize
        /// true and convScale 0.01 it returns 0.01.
        /// </summary>
        public float OptimizeScale { get { return !optimize ? 1.0f : convScale; } }
        public bool vertexCompressMode = true;
        /// <summary>
        /// The setter pushes the value into the native model only when one already exists.
        /// Otherwise the field is applied when the next ModelData is constructed.
        /// </summary>
        public bool VertexCompressMode
        {
            get
            {
                return this.vertexCompressMode;
            }
            set
            {
                this.vertexCompressMode = value;
                if (m_mdl != null) {
                    m_mdl.setVertexCompressMode(value);
                }
            }
        }
        public bool inheritScale = false;
        /// <summary>
        /// Works the same way as VertexCompressMode. The value goes straight to m_mdl if it exists,
        /// and every place that creates m_mdl later reapplies the stored field.
        /// </summary>
        public bool InheritScale
        {
            get
            {
                return this.inheritScale;
            }
            set
            {
                this.inheritScale = value;
                if (this.m_mdl != null)
                {
                    this.m_mdl.setInheritScale(value);
                }
            }
        }
        /// <summary>
        /// A negative value means the spring bone rotation limit is off. Zero or more is the limit
        /// itself. The default -1 therefore starts with the limit disabled.
        /// </summary>
        public float vrmSpringBoneLimit = -1.0f;
        /// <summary>
        /// vrmのSpring Bone 回転制限角度の値を返す
        /// </summary>
        public float VrmSpringBoneLimit
        {
            // Clamped so that callers never see the negative "off" marker. A stored -1 reads back
            // as 0, so check VrmUseSpringBoneLimit to tell "off" apart from "limit 0".
            get
            {
                return System.Math.Max(0.0f, this.vrmSpringBoneLimit);
            }
            set
            {
                this.vrmSpringBoneLimit = value;
                if (this.m_mdl != null)
                {
                    this.m_mdl.setVrmSpringBoneLimit(value);
                }
            }
        }
        /// <summary>
        /// vrmのSpring Bone 回転制限角度を有効か返す
        /// </summary>
        public bool VrmUseSpringBoneLimit
        {
            get
            {
                return (0.0f <= this.vrmSpringBoneLimit);
            }
            // Turning the limit off writes -1. Turning it on writes 0 only if it was off, so an
            // existing positive limit such as 30 is kept. Both paths go through the
            // VrmSpringBoneLimit setter, which forwards the value to m_mdl.
            set
            {
                if (value == false)
                {
                    this.VrmSpringBoneLimit = -1.0f;
                }
                else
                {
                    if (this.VrmUseSpringBoneLimit == false)
                    {
                        this.VrmSpringBoneLimit = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// LODセット
        /// </summary>
        public LODSet LODSet { get; set; }

        /// <summary>
        /// LODが有効か？
        /// </summary>
        public bool UseLOD
        {
            // UseLOD dereferences LODSet directly. The constructor always assigns LODSet, but load
            // replaces its contents by reading a chunk into it.
            get => this.LODSet.Enabled;
            set => this.LODSet.Enabled = value;
        }

        public const float SGB_MONSTER_STAMP_SCALE = 0.5f;

        private string filter = "3D Model|*.fbx;*.vrm";

        /// <summary>
        /// YAML deserialization also goes through this constructor. That is why LODSet is created
        /// here even though it has no model attached yet.
        /// </summary>
        public Model() {
            //SGGでは無効だが、初期化しておかないとYAML汚染が発生するので
            LODSet = new LODSet(null);
        }

        [YamlIgnore]
        public override bool ConvertableToInternalFormat => true;

        /// <summary>
        /// Releases the native model. Anything that uses m_mdl afterwards must recreate it first,
        /// for example through initializingAfterLoading.
        /// </summary>
        public override void onCatalogCleanup()
        {
            if( m_mdl != null ) {
                m_mdl.Dispose();
                m_mdl = null;
            }
        }

        /// <summary>
        /// Copies each slot's material GUID into the native model by index. It does nothing until
        /// m_mdl exists.
        /// </summary>
        public void updateMaterialSet() {
            if (m_mdl != null)
            {
                for (int i = 0; i < m_materialSet.getCount(); ++i)
                {
                    m_mdl.setMaterialGUID(i, m_materialSet.getMaterialGuid(i));
                }
            }
        }

        /// <summary>
        /// Returns the path that import should copy. VRM files and unoptimized FBX files come back
        /// unchanged. MQO and OBJ files, and FBX files when optimize is set, are redirected to a
        /// fixed temp.fbx that the converter hook must fill. A null result means the caller has to
        /// abort.
        /// </summary>
        static private string tryConvert(string srcpath, bool optimize, float scale) {
            string ext = Path.GetExtension(srcpath).ToUpper();
            string newpath = srcpath;

            if (ext == ".VRM")
            {
                return newpath;
            }

            if (ext == ".FBX" && errchecker != null)
            {
                errorHandle = errchecker.Invoke( srcpath );
            }
            if( !optimize ) {
                scale = 1.0f;
            }

            // Because && binds tighter than ||, MQO and OBJ always take the temp path, while FBX
            // takes it only when optimize is true.
            if (ext == ".MQO" || ext == ".OBJ" || ext == ".FBX" && optimize) {
                if (!Directory.Exists(Util.TempDir)) {
                    Directory.CreateDirectory(Util.TempDir);
                }
                newpath = Util.TempDir + Path.DirectorySeparatorChar + "temp.fbx";
            }

            // A path differs from the source only for the redirected cases. The temp file is
            // shared, so two conversions must not overlap.
            if (newpath != srcpath) {
                string workingPath = srcpath;

                if (newpath != null) {
                    if (converter == null || converter( ref workingPath, ref ext, newpath, scale )) {
                        newpath = null;
                    }
                }
            }

            return newpath;
        }

        /// <summary>
        /// Opens the file with a temporary ModelData and returns its largest bounding size. For
        /// example, a size of (2, 5, 3) gives 5.
        /// </summary>
        static public float getSize(string srcpath) {
            float scale;

            using (ModelData importer = new ModelData(srcpath)) {
                Vector3 size = importer.getSize();
                scale = Math.Max( size.x, Math.Max( size.y, size.z ) );
            }
            return scale;
        }

        /// <summary>
        /// VRM files keep their extension. Everything else gets a .fbx name, because the file that
        /// import copies to this path is either the FBX source itself or the converter's temp.fbx.
        /// </summary>
        public static string makeCreatePath(string srcpath, bool overwrite = false )
        {
            if (Path.GetExtension(srcpath).ToUpper() == ".VRM")
            {
                return makeCreateFilePath (typeof (Model), srcpath, overwrite);
            }
            else
            {
                return makeCreateFilePath (typeof (Model), Path.ChangeExtension (srcpath, ".fbx"), overwrite);
            }
        }

        /// <summary>
        /// Import order matters. First the source is converted and copied to createpath. Then m_mdl
        /// is built with this model's GUID and settings. Then the file is reopened as a separate
        /// importer to read its material list and VRM textures. Each material becomes a catalog
        /// Material whose GUID is written into both m_materialSet and m_mdl at the same index. The
        /// Model itself is added to the catalog last. The method returns null without creating
        /// anything when conversion fails or errorHandle is set.
        /// </summary>
        static public Model import(string srcpath, string createpath, bool optimize, float scale, bool newTexture) {
            // errorHandle を初期化
            Model.errorHandle = 0;

            // モデルをインポート可能な状態に変換する
            string conv = Model.tryConvert(srcpath, optimize, scale);
            if (conv == null)
            {
                // モデルの変換ができない場合はインポートできないので中断
                return null;
            }
            if (errorHandle != 0)
            {
                // エラーがある場合はエラー表示済みのインポートしないので中断
                return null;
            }

            // モデルが存在するディレクトリを調べる
            string srcdir = Path.GetDirectoryName(srcpath);
            string basename = Path.GetFileNameWithoutExtension(srcpath);
            string createdir = Path.GetDirectoryName(createpath);

            // テクスチャの出力先ディレクトリを作る
            Directory.CreateDirectory(createdir);

            // ファイルコピー
            File.Copy(conv, createpath, true);

            // Textures extracted or copied for this model go into a "texture" subfolder next to
            // the copied model file.
            string textureCreatePath = createdir + Path.DirectorySeparatorChar + "texture";

            Model addmd = new Model();
            addmd.importPath = srcpath;
            addmd.setPath(createpath);
            addmd.name = Path.GetFileName(createdir);
            addmd.optimize = optimize;
            addmd.convScale = scale;
            string defpath = Path.ChangeExtension(srcpath, ".def");

            // The model is bound to its GUID and to the default settings before any material GUIDs
            // are assigned to it. LODSet.Initialize also needs this ModelData.
            addmd.m_mdl = new ModelData(createpath, addmd.guId, addmd.vertexCompressMode);
            addmd.m_mdl.setVrmSpringBoneLimit(addmd.vrmSpringBoneLimit);
            addmd.m_mdl.setInheritScale(addmd.inheritScale);
            addmd.LODSet.Initialize(addmd.m_mdl);

            // This second ModelData, opened without a GUID, is only used for reading material and
            // texture information. It is disposed before the method returns, while m_mdl is kept.
            ModelData importer = new ModelData(createpath);
            vrmTextureImport(importer, srcpath, textureCreatePath, newTexture);

            // The loop walks material indices upward until getMaterialInfo returns null, so
            // materials must be numbered without gaps starting from 0.
            int materialIndex = 0;
            List<string> materialNameMap = new List<string>();
            while (true)
            {
                // A source whose file name ends in "_col" is treated as collision geometry. Slot 0
                // gets the shared collision material and no other material is read.
                if( basename.EndsWith("_col") ) {
                    System.Guid col = Material.CollisionId;
                    addmd.m_materialSet.setMaterial(materialIndex, col, true);
                    addmd.m_mdl.setMaterialGUID(materialIndex, col);
                    break;
                }

                MaterialInfo mi = importer.getMaterialInfo(materialIndex);
                if (mi == null)
                {
                    break;
                }

                materialNameMap.Add(mi.getName());

                // A .def file next to the source overrides the model's own material data. It only
                // applies when it has a section for this material's name; otherwise
                // importMaterialByDef returns null and the fallback runs.
                string text = null;
                if (File.Exists(defpath))
                {
                    text = Model.importMaterialByDef(basename, defpath, mi.getName(), srcdir, textureCreatePath);
                }
                if (text == null)
                {
                    if (importer.isVrm() == false)
                    {
                        text = createMaterialFromMaterialInfo(basename, mi, srcdir, textureCreatePath, newTexture);
                    }
                    else
                    {
                        text = vrmCreateMaterialFromMaterialInfo(importer, materialIndex, srcpath, textureCreatePath, newTexture);
                    }
                }

                // Each material remembers the model's material name so that re-import can match it
                // again. Its display name takes the form basename(material). For example,
                // robot.fbx with material Body gives "robot(Body)", which reImportCore can also
                // parse back.
                Material mt = new Material();
                mt.m_modelMaterialName = mi.getName();
                addmd.m_materialSet.setMaterial(materialIndex, mt.guId, true);
                addmd.m_mdl.setMaterialGUID(materialIndex, mt.guId);
                mt.name = basename + "(" + mi.getName() + ")";
                mt.setText(text);
                mt.postLoad();
                Catalog.sInstance.addItem(mt, Catalog.OVERWRITE_RULES.NEVER);

                ++materialIndex;
            }
            // For genuine VRM sources, three FBX variants are written next to the source file with
            // the suffixes .humanoid, .mixamo and .x100. The last uses normal bones at scale 100.
            if (Path.GetExtension(srcpath).ToUpper() == ".VRM" && importer.isVrm() == true)
            {
                // 引数だけでは、manimation, x0.3 の情報もないので出力できていない。
                ModelDataWrap md = importer.GetModelData();
                ModelDataToFbx exporter = new ModelDataToFbx();
                exporter.Export(md, srcpath + ".humanoid", ExportType.HumanoidBones, 1.0f);
                exporter.Export(md, srcpath + ".mixamo", ExportType.MixamoBones, 1.0f);
                exporter.Export(md, srcpath + ".x100", ExportType.Normal, 100.0f);
            }
            // The material loop exits only through a break, so the importer is disposed on every
            // normal path.
            importer.Dispose();

            Catalog.sInstance.addItem(addmd, Catalog.OVERWRITE_RULES.NEVER);

            return addmd;
        }

        /// <summary>
        /// Only the file-name part of dt is used. The model's own folder is tried first, then every
        /// subfolder at any depth, and the first match in enumeration order wins. Example: dt
        /// "C:\old\tex\wood.png" with srcdir "D:\m" tries "D:\m\wood.png" first, then
        /// "D:\m\&lt;sub&gt;\wood.png" in each subfolder.
        /// </summary>
        internal static string findTexturePath(string srcdir, string dt)
        {
            IEnumerable<string> alldirs = Directory.EnumerateDirectories(srcdir, "*", SearchOption.AllDirectories);   // 全フォルダ列挙
            string texpath = srcdir + Path.DirectorySeparatorChar + Path.GetFileName(dt);

            // モデルと同じフォルダにファイルがあったらそれを使用する。
            if (File.Exists(texpath))
            {
                return texpath;
            }

            // モデルと同じフォルダになかったらサブフォルダも検索してみる
            foreach (var dir in alldirs)
            {
                texpath = dir + Path.DirectorySeparatorChar + Path.GetFileName(dt);
                if (File.Exists(texpath))
                {
                    return texpath;
                }
            }

            // ダメでした。
            return null;
        }

        /// <summary>
        /// Returns the catalog texture that was previously imported from the same file, or imports
        /// a new one. When newTexture is true it re-imports and reloads even if a match exists. It
        /// returns null when the file cannot be found or the import fails.
        /// </summary>
        private static Texture tryImportTexture(string dt, string srcdir, string textureCreatePath, bool newTexture)
        {
            string texpath = findTexturePath(srcdir, dt);
            if (texpath != null)
            {
                Texture tex = null;
                // Every texture whose importPath matches is visited and the last match wins, so
                // duplicates resolve to whichever comes last in enumeration.
                Catalog.sInstance.enumItems<Texture>((t) =>
                {
                    if (t.importPath == texpath)
                    {
                        tex = t;
                    }
                });

                // The non-short-circuit | evaluates both operands. The result is the same as ||:
                // import when nothing matched or when a refresh is forced.
                if (tex == null | newTexture)
                {
                    Directory.CreateDirectory(textureCreatePath);
                    string createpath = textureCreatePath + Path.DirectorySeparatorChar + Path.GetFileName(dt);
                    tex = Texture.import(texpath, createpath, Texture.Shape._2D); // テクスチャが途中で参照されているのにここで作ってしまうのはやむなし

                    if( tex == null ) {
                        return null;
                    }
                    if( newTexture ) {
                        tex.reload();
                    }
                }

                return tex;

            }
            return null;

        }

        private static string createMaterialFromMaterialInfo(string basename, MaterialInfo mi, string srcdir, string textureCreatePath, bool newTexture)
        {
            // This is also the result when only a diffuse name exists but its import fails,
            // because text is replaced only inside the successful branch. The single-map text has
            // no trailing newline, unlike the other shaders.
            string text = "shader map_notex";
            string diffuseTextureName = mi.getDiffuseTextureName();
            string normalTextureName = mi.getNormalTextureName();
            string specularTextureName = mi.getSpecularTextureName();

            if ((diffuseTextureName != null) && (normalTextureName != null) && (specularTextureName != null))
            {

                Texture Albedo = tryImportTexture(diffuseTextureName, srcdir, textureCreatePath, newTexture);
                Texture Normal = tryImportTexture(normalTextureName, srcdir, textureCreatePath, newTexture);
                Texture RoughnessMetallic = tryImportTexture(specularTextureName, srcdir, textureCreatePath, newTexture);

                text = "shader a_n_rm\n";

                if (Albedo != null)
                {
                    Albedo.m_srgb = true;
                    Albedo.applyToEntity();
                    text += "AMap " + Albedo.guId.ToString("N") + " " + Path.GetFileName(diffuseTextureName) + "\n";
                }
                if (Normal != null)
                {
                    text += "NMap " + Normal.guId.ToString("N") + " " + Path.GetFileName(normalTextureName) + "\n";
                }
                if (RoughnessMetallic != null)
                {
                    text += "RMMap " + RoughnessMetallic.guId.ToString("N") + " " + Path.GetFileName(specularTextureName) + "\n";
                }
            }
            else if ((diffuseTextureName != null) && (normalTextureName != null))
            {

                Texture Albedo = tryImportTexture(diffuseTextureName, srcdir, textureCreatePath, newTexture);
                Texture Normal = tryImportTexture(normalTextureName, srcdir, textureCreatePath, newTexture);

                text = "shader a_n\n";

                if (Albedo != null)
                {
                    Albedo.m_srgb = true;
                    Albedo.applyToEntity();
                    text += "AMap " + Albedo.guId.ToString("N") + " " + Path.GetFileName(diffuseTextureName) + "\n";
                }
                if (Normal != null)
                {
                    text += "NMap " + Normal.guId.ToString("N") + " " + Path.GetFileName(normalTextureName) + "\n";
                }
            }
            else if (diffuseTextureName != null)
            {

                Texture tex = tryImportTexture(diffuseTextureName, srcdir, textureCreatePath, newTexture);
                if (tex != null)
                {
                    tex.m_srgb = true;
                    tex.applyToEntity();

                    text = "shader map\nDifMap " + tex.guId.ToString("N") + " " + Path.GetFileName(diffuseTextureName);
                }
            }

            return text;
        }

        /// <summary>
        /// A .def file is plain text split into sections. A "mtl &lt;name&gt;" line opens a section
        /// and every following line belongs to it until the next "mtl", "anim" or "preview" line.
        /// Lines before the first section are ignored. The section that matches _mtlname is then
        /// rewritten so that each texture file token is replaced by its imported texture's GUID.
        /// The method returns null when the name has no section, or when two sections share a name,
        /// in which case it also reports a native error.
        /// </summary>
        private static string importMaterialByDef(string basename, string defpath, string _mtlname, string srcdir, string textureCreatePath)
        {
            // labelname => def content
            Dictionary<string, string> mtllist = new Dictionary<string, string>();
            string wrkmtlname = "";
            // The reader is not disposed here, so the .def file stays open until the reader is
            // collected.
            StreamReader sr = new StreamReader(defpath);
            while (sr.EndOfStream == false)
            {
                string line = sr.ReadLine();
                string[] str = line.Split(' ');
                if (0 < str.Length)
                {
                    if (str[0] == "mtl")
                    {
                        // A name may contain spaces. With more than two tokens, everything after
                        // "mtl " is taken, trimmed at the start. Example: "mtl Body Skin" gives
                        // "Body Skin", and "mtl Body" gives "Body".
                        wrkmtlname = (2 < str.Length) ? line.Substring(4).TrimStart() : str[1];
                        if (mtllist.ContainsKey(wrkmtlname))
                        {
                            SharpZalvabex.Entry.setGfxFileError(SharpZalvabex.Entry.GfxFileError.DefHasSameMaterialName, defpath);
                            return null;
                        }
                        mtllist.Add(wrkmtlname, "");
                    }
                    else if (str[0] == "anim" || str[0] == "preview")
                    {
                        wrkmtlname = "";
                    }
                    else if (string.IsNullOrEmpty(wrkmtlname) == false)
                    {
                        // Section bodies are gathered with newline endings so that the second pass
                        // can read them back line by line.
                        mtllist[wrkmtlname] += line + "\n";
                    }
                }
            }

            if (mtllist.ContainsKey(_mtlname))
            {
                string defContent = mtllist[_mtlname];
                string convdefstr = "";
                StringReader defContentReader = new StringReader(defContent);
                // Once a line matching "shader map" has been seen, every texture imported
                // afterwards in this section is forced to sRGB.
                bool isMapShader = false;

                SharpZalvabexGfx.Shader shader = null;
                string shaderName = null;
                while (true)
                {
                    string line = defContentReader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    if (isMapShader == false && Regex.IsMatch(line, @"\s*shader\s+map\s*$") == true)
                    {
                        isMapShader = true;
                    }

                    string[] str = line.Split(' ');
                    bool found = false;
                    // The shader named on a "shader" line stays active for the lines that follow.
                    // Later texture keys are checked against it to decide whether they are sRGB.
                    if( str[0] == "shader" && str.Length >= 2 ) {
                        shaderName = str[1];
                        shader = SharpZalvabexGfx.Shader.findByName(str[1]);
                    }

                    bool forceToSrgb = false;
                    if (shaderName == "map_terrain" && _mtlname == "Terrain_mat")
                    {
                        // default_dif.bmp が RGB が合うように SRGB テクスチャになっているはずの
                        // テクスチャを Linear 扱いにすると色が濃く見えるので
                        // プロジェクトファイルのテクスチャを SRGB テクスチャに補正する
                        // SBG の default_dif.bmp を比較したところ diffusemap のみ SRGB が必要になっている
                        // そのため terrain のみの diffusemap は強制的に SRGB フラグを立てる
                        if (str[0] == "DifMap")
                        {
                            forceToSrgb = true;
                        }
                    }


                    // Every token containing .BMP or .PNG, case-insensitively, counts as a texture
                    // reference, so one line can produce several output lines. Once a texture
                    // token is found, the original line is no longer copied. That line is dropped
                    // when the file cannot be located or the texture import fails.
                    foreach (var dt in str)
                    {
                        if (dt.ToUpper().Contains(".BMP") || dt.ToUpper().Contains(".PNG"))
                        {
                            found = true;

                            string texpath = findTexturePath(srcdir, dt);
                            if (texpath != null)
                            {
                                Texture tex = null;
                                Catalog.sInstance.enumItems<Texture>((t) =>
                                {
                                    if (t.importPath == texpath)
                                    {
                                        tex = t;
                                    }
                                });

                                // An existing catalog texture with the same importPath is reused
                                // as it is, without changing its tags or sRGB flag. Only a freshly
                                // imported texture gets TAG_3D and an sRGB decision.
                                if (tex == null)
                                {
                                    Directory.CreateDirectory(textureCreatePath);
                                    // A relative subfolder in the token is kept under the texture
                                    // folder. If it would escape that folder, it is flattened to
                                    // the file name. Example: "sub\a.png" becomes
                                    // "texture\sub\a.png", while "..\a.png" becomes
                                    // "texture\a.png".
                                    string createpath = textureCreatePath + Path.DirectorySeparatorChar + dt;
                                    if (!isInsideDirectory(textureCreatePath, createpath))
                                    {
                                        createpath = textureCreatePath + Path.DirectorySeparatorChar + Path.GetFileName(dt);
                                    }
                                    tex = Texture.import(texpath, createpath, Texture.Shape._2D); // テクスチャが途中で参照されているのにここで作ってしまうのはやむなし
                                    if (tex == null)
                                    {
                                        continue;
                                    }
                                    tex.tags = TAG_3D;
                                    // sRGB is chosen in this order: a map shader or the terrain
                                    // diffuse override first, then the active shader's rule for
                                    // this key. When no shader has been resolved, the imported
                                    // texture's default is left as it is.
                                    if (isMapShader == true || forceToSrgb == true)
                                    {
                                        tex.m_srgb = true;
                                        tex.applyToEntity();
                                    }
                                    else if (shader != null)
                                    {
                                        tex.m_srgb = shader.isSrgbTexture(str[0]);
                                        tex.applyToEntity();
                                    }
                                }

                                // Written as "<key> <32-hex GUID> <token>", the form that the
                                // other def readers in this class expect.
                                convdefstr += str[0] + " " + tex.guId.ToString("N") + " " + dt + "\n";
                            }
                        }
                    }
                    if (found == false)
                    {
                        convdefstr += line + "\n";
                    }
                }
                return convdefstr;
            }
            return null;
        }

        /// <summary>
        /// Updates only the stored source path; it does not re-import. A null result from
        /// checkReImportPath leaves the path unchanged.
        /// </summary>
        public override void ChangeReImportPath()
        {
            string filePath = Model.checkReImportPath(this.importPath, filter, true);
            if (filePath == null)
            {
                return;
            }
            this.importPath = filePath;
        }

        private static void vrmTextureImport(ModelData modelData, string srcdir, string textureCreatePath, bool newTexture)
        {
            if (modelData.isVrm() == false)
            {
                return;
            }

            int texnum = modelData.vrmGetTextureNum();

            for (int i = 0; i < texnum; ++i)
            {
                string vrmTextureName = modelData.vrmGetTextureName(i);
                if (string.IsNullOrEmpty(vrmTextureName) == true)
                {
                    continue;
                }
                // This is only a lookup key stored in importPath. It does not have to exist on
                // disk.
                string texpath = srcdir + Path.DirectorySeparatorChar + vrmTextureName;
                Texture tex = null;
                Catalog.sInstance.enumItems<Texture>((t) =>
                {
                    if (t.importPath == texpath)
                    {
                        tex = t;
                    }
                });

                // As in tryImportTexture, extraction happens when no texture has this key yet or
                // when a refresh is forced.
                if (tex == null | newTexture)
                {
                    Directory.CreateDirectory(textureCreatePath);
                    string createpath = textureCreatePath + Path.DirectorySeparatorChar + vrmTextureName;
                    if (!isInsideDirectory(textureCreatePath, createpath))
                    {
                        createpath = textureCreatePath + Path.DirectorySeparatorChar + Path.GetFileName(vrmTextureName);
                    }
                    string ext = Path.GetExtension(vrmTextureName).ToUpper();
                    // HDR, PNG and BMP data are written out as they are. Other embedded formats
                    // are decoded with System.Drawing and saved as PNG, with the file extension
                    // changed to .png to match.
                    if (ext == ".HDR" || ext == ".PNG" || ext == ".BMP")
                    {
                        modelData.vrmStoreTextureToFile (i, createpath);
                    }
                    else
                    {
                        createpath = Path.ChangeExtension (createpath, "png");
                        using (MemoryStream ms = new MemoryStream (modelData.vrmGetImageArray (i)))
                        {
                            using( System.Drawing.Image img = Image.FromStream( ms ) ) {
                                img.Save( createpath, ImageFormat.Png );
                            }
                        }
                    }
                    // A catalog item already registered at the extracted file path is reused.
                    // Otherwise a 2D Texture is created there and its native texture is bound to
                    // the new GUID before the item is added.
                    tex = Catalog.sInstance.getItemFromPath(createpath, true) as Texture;
                    if (tex == null)
                    {
                        tex = new Texture ();
                        tex.shape = Texture.Shape._2D;
                        tex.name = Path.GetFileNameWithoutExtension( createpath );
                        tex.setPath (createpath);
                        tex.attachTexture (new SharpZalvabexGfx.Texture (tex.path, tex.guId, (int) tex.shape, tex.Srgb,
                                                                    tex.m_genmipmap, (SharpZalvabexGfx.TEXTUREUSAGE) tex.usage, tex.Compress,
                                                                    (SharpZalvabexGfx.PREMULTIPLIEDTYPE)tex.Premultiplied));
                        tex.setTextureGuid (tex.guId);
                        Catalog.sInstance.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                    // The key is set even on reused textures, so later imports of the same VRM
                    // find them through enumItems.
                    tex.importPath = texpath;
                    if (newTexture)
                    {
                        tex.reload();
                    }
                }
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively, after adding exactly one trailing separator to
        /// the base. Example: with base "C:\p\texture", the path "C:\p\texture\a.png" passes,
        /// "C:\p\texture2\a.png" fails, and "C:\p\texture\..\a.png" resolves to "C:\p\a.png" and
        /// fails.
        /// </summary>
        private static bool isInsideDirectory(string baseDir, string path)
        {
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starts from the material definition text that the VRM loader generates and replaces each
        /// known texture key's file name with "&lt;GUID&gt; &lt;name&gt;", using textures that
        /// vrmTextureImport has already registered. LitMap and ShadeMap are set to sRGB. The
        /// normal, emission, MC, rim, outline-weight and animation-mask maps are set to linear.
        /// </summary>
        private static string vrmCreateMaterialFromMaterialInfo(ModelData modelData, int materialIndex, string srcdir, string textureCreatePath, bool newTexture)
        {
            if (modelData.getMaterialInfo (materialIndex) == null)
            {
                return null;
            }

            string text = modelData.vrmGetMaterialDef (materialIndex);
            Func<string, Texture> funcFindTexture = ( fileName ) =>
            {
                string texpath = srcdir + Path.DirectorySeparatorChar + fileName;
                Texture res = null;
                Catalog.sInstance.enumItems<Texture>((tex) =>
                {
                    if (tex.importPath == texpath)
                    {
                        res = tex;
                    }
                });
                return res;
            };
            // When no texture is registered under the key, the name is returned unchanged and the
            // line becomes "<key> <name>" without a GUID.
            Func<string, bool, string> funcConvExtract = (name, isSRGB) =>
            {
                Texture tex = funcFindTexture (name);
                if (tex != null)
                {
                    tex.m_srgb = isSRGB;
                    tex.applyToEntity();
                    name = tex.guId.ToString ("N") + " " + name;
                }
                return name;
            };

            // Trims and collapses whitespace before splitting. A blank or all-space line gives
            // null. Example: "  LitMap   body.png " gives ["LitMap", "body.png"].
            Func<string, string[]> funcSplitSplaceString = (str) =>
            {
                str = str.TrimStart (' ').TrimEnd (' ');
                str = Regex.Replace (str, @"\s+", " ");
                string[] strArray = str.Split (' ');
                if (strArray.Length == 1 && string.IsNullOrEmpty (strArray [0])) {
                    return null;
                }
                return strArray;
            };

            // def 内で指定されている vrm テクスチャ add id 内の GUID 0 の書き換えを行う
            string[] lines = text.Split('\n');

            text = "";
            foreach (string line in lines)
            {
                // Only recognized keys are rebuilt, from the first two tokens, so extra tokens on
                // those lines are dropped. All other lines are copied unchanged. Every output line
                // ends in "\n", including the empty piece after a final newline.
                string resultLine = line;
                string[] strArray = funcSplitSplaceString (line);
                if (strArray != null && 2 <= strArray.Length)
                {
                    if (strArray [0] == "LitMap" ||
                        strArray [0] == "ShadeMap")
                    {
                        resultLine = strArray [0] + " " + funcConvExtract (strArray [1], true);
                    }
                    else if (strArray [0] == "NormalMap" ||
                        strArray [0] == "EmiMap" ||
                        strArray [0] == "MCMap" ||
                        strArray [0] == "RimMap" ||
                        strArray [0] == "outlineWeight" ||
                        strArray [0] == "AnimMaskMap")
                    {
                        resultLine = strArray [0] + " " + funcConvExtract (strArray [1], false);
                    }
                }
                text += resultLine + "\n";
            }
            return text;
        }

        /// <summary>
        /// Uses the interactive path, which shows the options dialog, keeps the current settings as
        /// defaults and does not force a material rebuild.
        /// </summary>
        public override void reImport() {
            string filePath = Model.checkReImportPath(this.importPath, filter, false);
            if( filePath == null) {
                return;
            }
            this.importPath = filePath;

            this.reImportCore(false);
        }
        /// <summary>
        /// Applies the caller's options first and then re-imports without a dialog. UpdateMaterial
        /// decides whether the materials are regenerated.
        /// </summary>
        public void reImport(ModelReImport.ReImportOption inOption)
        {
            string filePath = Model.checkReImportPath(this.importPath, filter, false);
            if (filePath == null)
            {
                return;
            }
            this.importPath = filePath;

            this.convScale = inOption.Scale;
            this.optimize = inOption.Optimize;
            this.fitCollision = inOption.Fit;
            this.syncStampMaterial = inOption.SyncStampMaterial;

            this.reImportCore(inOption.UpdateMaterial, true);
        }

        /// <summary>
        /// Re-imports from importPath into the existing path. Materials are matched back to the
        /// existing Material items so that their GUIDs, and every stamp that uses them, survive.
        /// After that, each stamp that references this model is resynced, the internal-format file
        /// is rebuilt when possible, and m_mdl is reconstructed. The sync and rebuild after the
        /// dialog block also run when the dialog is cancelled.
        /// </summary>
        private void reImportCore(bool initializeUpdateMaterial, bool noUI = false)
        {
            Catalog catalog = Catalog.sInstance;

            ModelReImport modelreimport = new ModelReImport();
            modelreimport.init(this.optimize, this.convScale, this.fitCollision, initializeUpdateMaterial);
            // With noUI the dialog is never shown, but the settings are still read back from the
            // initialized dialog object below.
            if (noUI || modelreimport.ShowDialog() == DialogResult.OK)
            {
                this.convScale = modelreimport.getScale();
                this.optimize = modelreimport.isOptimize();
                this.fitCollision = modelreimport.getFitStampCollision();
                this.syncStampMaterial = modelreimport.getSyncStampMaterial();

                // When this is true, materials that already exist are regenerated from the source
                // as well, and their textures are re-imported and reloaded.
                bool forceUpdateMaterial = modelreimport.forceUpdateMaterial();

                string conv = tryConvert(importPath, optimize, convScale);
                if (conv == null)
                {
                    return;
                }

                string srcdir = Path.GetDirectoryName(importPath);
                string basename = Path.GetFileNameWithoutExtension(importPath);
                // The copy overwrites the project file. A null from tryConvert returns before this
                // point, which also skips the sync, rebuild and dialog disposal further down.
                File.Copy(conv, path, true);
                string textureCreatePath = Path.GetDirectoryName(path) + Path.DirectorySeparatorChar + "texture";

                string defpath = Path.ChangeExtension(importPath, ".def");

                // マテリアルリストはそのままインポートしたマテリアルを引き継いだ状態で作っておく。
                List<Material> loadedMaterials = new List<Material>();
                // Existing materials are captured before the set is cleared, because they are the
                // only link back to the GUIDs that stamps already reference.
                for (int i = 0; i < m_materialSet.getCount(); ++i) {
                    Material loadedMaterial = m_materialSet.getMaterial(i);
                    if (loadedMaterial != null) {
                        loadedMaterials.Add(loadedMaterial);
                    }
                }

                // Both the managed set and the native GUID table are emptied, so slots for
                // materials that no longer exist do not survive.
                m_materialSet.clear();
                this.m_mdl.clearMaterialGUID();

                // テクスチャインポートと置き換え
                ModelData modelData = new ModelData(path);
                // Here the forced-update flag is also what makes already registered VRM textures
                // extract and reload again.
                vrmTextureImport(modelData, importPath, textureCreatePath, forceUpdateMaterial);

                // まずはFBXからマテリアルを作成
                int materialIndex = 0;
                while (true)
                {
                    MaterialInfo mi = modelData.getMaterialInfo(materialIndex);
                    if (mi == null)
                    {
                        break;
                    }

                    string modelMaterialName = mi.getName();
                    string text = null;
                    Material material = null;
                    bool appendThishMaterial = false;

                    // Matching goes in this order: first by stored model material name, then by
                    // the same slot index. Example: if "Body" was renamed "Skin" but is still in
                    // slot 0, it reuses the slot-0 material.
                    foreach (var loadedMaterial in loadedMaterials) {
                        if (loadedMaterial.m_modelMaterialName == modelMaterialName) {
                            material = loadedMaterial;
                            break;
                        }
                    }
                    if (material == null && materialIndex < loadedMaterials.Count) {
                        material = loadedMaterials[materialIndex];
                    }

                    // Text is regenerated only for a slot without a match, or when an update is
                    // forced. A matched material otherwise keeps its text and only gets the
                    // postLoad below.
                    if (material == null || forceUpdateMaterial) {
                        if (File.Exists(defpath))
                        {
                            text = Model.importMaterialByDef(basename, defpath, modelMaterialName, srcdir, textureCreatePath);
                        }
                        if (text == null)
                        {
                            if (modelData.isVrm() == false)
                            {
                                text = createMaterialFromMaterialInfo(basename, mi, srcdir, textureCreatePath, forceUpdateMaterial);
                            }
                            else
                            {
                                text = vrmCreateMaterialFromMaterialInfo(modelData, materialIndex, importPath, textureCreatePath, forceUpdateMaterial);
                            }
                        }
                        // This is the last attempt to match, done only while regenerating. It
                        // parses the display name in the form basename(material). Example:
                        // "robot(Skin)" splits into ["robot", "Skin", ""], so item 1 is compared.
                        if (material == null)
                        {
                            // 文字列が変更された可能性があるので、読み込んだマテリアル名を総当りで探すしかないのだ。
                            // GUIDが変わっていないこともあるから、GUIDが一致しているかどうかを確認しておかないとおかしなことになるのだ。
                            foreach (var loadedMaterial in loadedMaterials) {
                                string[] splitMaterialName = loadedMaterial.name.Split(new char[] { '(', ')' });
                                if (2 <= splitMaterialName.Length && splitMaterialName[1] == modelMaterialName) {
                                    material = loadedMaterial;
                                    break;
                                }
                            }
                        }
                        if (material == null) {
                            material = new Material();
                            material.m_modelMaterialName = modelMaterialName;
                            appendThishMaterial = true;
                        }

                        material.setText(text);
                    }

                    // The managed set and the native model must receive the same GUID at the same
                    // index, or the renderer and the editor would disagree about slots.
                    m_materialSet.setMaterial(materialIndex, material.guId, true);
                    m_mdl.setMaterialGUID(materialIndex, material.guId);

                    // テクスチャや上位マテリアルの更新により中間ファイルが古くなるのでマテリアルを作り直し
                    material.postLoad();

                    // Only materials created during this pass are named and added. Reused ones
                    // keep their existing names and catalog entries.
                    if (appendThishMaterial) {
                        material.name = basename + "(" + modelMaterialName + ")";
                        catalog.addItem(material, Catalog.OVERWRITE_RULES.NEVER);
                    }

                    ++materialIndex;
                }

                // 以降 this.m_materialSet には新しく set されなくなる前提
                this.LODSet.Normalize(this.m_mdl.getLODLevelCount());

                // 参照しているモデルをリロード
                catalog.enumItems<GfxResourceBase>((gfx) =>
                {
                    // Every stamp built on this model is updated. Collision fitting skips stamps
                    // whose own collision is a mesh, and syncStampMaterial decides whether stamp
                    // materials are overwritten.
                    if (gfx.gfxResourceId.getGuid() == this.guId)
                    {
                        if (this.fitCollision)
                        {
                            // スタンプはそのまま、配置モデルは変換
                            if (gfx.useInternalCollision == false || gfx.internalCollision.shape != CollisionInfo.Shape.Mesh)
                            {
                                gfx.fitCollision(this);
                            }
                        }
                        gfx.materialSet.syncModel(this, this.syncStampMaterial);
                        gfx.LODSet.Normalize(this.m_mdl.getLODLevelCount());
                    }
                });

                modelData.Dispose();

                invalidateThumbnail(null);
                updateSetuppedThumbnail();
            }

            // This sync runs whether or not the dialog was accepted. It passes false, so stamp
            // material overrides are left in place.
            catalog.enumItems<GfxResourceBase>((gfx) =>
            {
                if (gfx.gfxResourceId.getGuid() == this.guId)
                {
                    gfx.materialSet.syncModel(this, false);
                }
            });

            if (SharpZalvabexBase.Asset.isInternalFormatCreatable())
            {
                SharpZalvabexBase.Asset.createInternalFormatFile(m_mdl, SharpZalvabexPlatform.Target.PC);
            }

            // The native model is rebuilt last, after the file copy and the material GUIDs are
            // final.
            m_mdl.reconstruct();

            modelreimport.Dispose();
        }

        public override void reload()
        {
            // reImportやマテリアル変更からの遷移はreImportCoreで更新するので、ここを通る場合は
            // 他アセットの変更で更新した場合なので、ここではテクスチャ本体の変更のみ拾える。
            // 他アセットはテクスチャへの参照を行っていないので、
            // テクスチャが変更された場合にできることは、テクスチャの絵が変わっただけで
            // テクスチャのアサインUIはそのまま。

            invalidateThumbnail(null);
            updateSetuppedThumbnail();
            // The native model is rebuilt before the base class reload runs.
            this.m_mdl.reconstruct();
            base.reload();
        }

        /// <summary>
        /// Writes a standalone copy made of name.fbx, a .def file and a "texture" folder. The .def
        /// is first saved from the native model and then rewritten so that texture lines refer to
        /// plain file names instead of catalog GUIDs.
        /// </summary>
        public override void export(string dstpath)
        {
            if (!Directory.Exists(dstpath))
            {
                Directory.CreateDirectory(dstpath);
            }

            string fbxpath = dstpath + Path.DirectorySeparatorChar + name + ".fbx";
            File.Copy(path, fbxpath, true);

            // saveDefFile runs between load and unload, so the native data is only resident for
            // the time it takes to write the file.
            this.m_mdl.load();
            this.m_mdl.saveDefFile(Path.ChangeExtension(fbxpath, ".def"));
            this.m_mdl.unload();

            string texpath = dstpath + Path.DirectorySeparatorChar + "texture";
            Directory.CreateDirectory(texpath);

            StreamReader defReader = new StreamReader(Path.ChangeExtension(fbxpath, ".def"));
            string newdef = "";

            if (defReader != null)
            {
                string defstr;
                while ((defstr = defReader.ReadLine()) != null)
                {
                    bool found = false;
                    string[] str = defstr.Split(' ');
                    // Only lines whose third token names a BMP or PNG are treated as texture
                    // references. The second token must parse as a GUID; Guid's constructor throws
                    // otherwise. Example: "AMap 0123...cdef wood.png" becomes "AMap wood.png", and
                    // the texture's file is copied into the texture folder.
                    if (2 < str.Length)
                    {
                        var lastItem = str[2].ToUpper();
                        if (lastItem.Contains(".BMP") || lastItem.Contains(".PNG"))
                        {
                            // The reference is rewritten even when the GUID is no longer in the
                            // catalog. In that case only the file copy is skipped.
                            Guid guid = new Guid(str[1]);
                            Texture tex = Catalog.sInstance.getItemFromGuid(guid) as Texture;
                            if (tex != null)
                            {
                                File.Copy(tex.path, texpath + Path.DirectorySeparatorChar + Path.GetFileName(tex.path), true);
                            }
                            found = true;
                            newdef += str[0] + " " + str[2] + "\n";
                        }
                    }
                    if (found == false)
                    {
                        newdef += defstr + "\n";
                    }
                }
            }
            defReader.Dispose();

            // The rewritten text replaces the .def file that was just read. The reader is disposed
            // above, before the file is opened for writing.
            StreamWriter sw = new StreamWriter(Path.ChangeExtension(fbxpath, ".def"));
            sw.Write(newdef);
            sw.Dispose();
        }

        /// <summary>
        /// Reads the fields in the order that save writes them. The fields from importPath onward
        /// are optional and are read one step at a time while the stream has data left. Older files
        /// therefore keep their defaults for whatever they lack, such as VRM limit -1 or
        /// inheritScale false.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            RomItem.readChunk(reader, m_materialSet);
            m_isShield = reader.ReadBoolean();

            // A clipboard load builds the native model without this item's GUID and then disposes
            // it again at the end, leaving no live native model behind.
            Guid modelGuid = sClipboardLoad ? Guid.Empty : guId;

            // 古いデータには以降の項目が無いので、ストリームの終端を確認しながら読む
            if (!Util.isEndOfStream(reader))
            {
                // These three fields were added together, so the reader assumes that once
                // importPath is present, optimize and convScale follow it.
                importPath = reader.ReadString();
                optimize = reader.ReadBoolean();
                convScale = reader.ReadSingle();
                if (!Util.isEndOfStream(reader))
                {
                    VertexCompressMode = reader.ReadBoolean();
                    if (!Util.isEndOfStream(reader))
                    {
                        vrmSpringBoneLimit = reader.ReadSingle();
                        if (!Util.isEndOfStream(reader))
                        {
                            RomItem.readChunk(reader, this.LODSet);
                            // A stored hash of 0 is treated as LOD data written before file hashes
                            // existed, and such data turns LOD on.
                            if (this.LODSet.ModelFileHash == 0)
                            {
                                this.LODSet.Enabled = true;
                            }
                            if (!Util.isEndOfStream(reader))
                            {
                                inheritScale = reader.ReadBoolean();
                            }
                        }
                    }
                }
            }

            // Without resource attachment, only the managed fields are restored and no native
            // model is touched.
            if (!sAttachResource)
            {
                return;
            }

            // An existing native model is refreshed through reload. Otherwise it is created from
            // path. In both cases the settings and material GUIDs are pushed in afterwards.
            if (m_mdl != null)
            {
                reload();
            }
            else
            {
                m_mdl = new ModelData(path, modelGuid, vertexCompressMode);
            }
            m_mdl.setVrmSpringBoneLimit(vrmSpringBoneLimit);
            m_mdl.setInheritScale(inheritScale);
            for (int idx = 0; idx < m_materialSet.getCount(); ++idx)
            {
                Guid guid = m_materialSet.getMaterialGuid(idx);
                m_mdl.setMaterialGUID(idx, guid);
            }

            if (modelGuid == Guid.Empty)
            {
                onCatalogCleanup();
            }
        }

        /// <summary>
        /// Derives a change-detection value from the model file's size and last write time. 0 is
        /// reserved to mean the file is missing, so a zero XOR is mapped to 1. Example: a length of
        /// 1000 with a tick count of 1000 gives 0, which returns 1.
        /// </summary>
        internal ulong ComputeModelFileHash()
        {
            if (!File.Exists(path))
            {
                return 0;
            }

            FileInfo fileInfo = new FileInfo(path);
            ulong hash = (ulong)(fileInfo.Length ^ fileInfo.LastWriteTimeUtc.Ticks);
            if (hash != 0)
            {
                return hash;
            }
            return 1;
        }

        /// <summary>
        /// The write order here is the format that load reads. Any field added later must be
        /// appended at the end and read back under a further end-of-stream check.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            RomItem.writeChunk(writer, m_materialSet);
            writer.Write(m_isShield);
            writer.Write(importPath);
            writer.Write(optimize);
            writer.Write(convScale);
            writer.Write(VertexCompressMode);
            writer.Write(vrmSpringBoneLimit);
            RomItem.writeChunk(writer, this.LODSet);
            writer.Write(inheritScale);
        }

        /// <summary>
        /// Material references are written only when the caller asks for child GUIDs. Otherwise
        /// just the base item's GUIDs are recorded.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
            if (!inIncludeChildUseRomGUID)
            {
                return;
            }

            foreach (ResourceHolder holder in m_materialSet.list)
            {
                holder.saveUsedGUID(writer);
            }
        }

        /// <summary>
        /// The native model made here has no GUID and no vertex compression, and none of this
        /// item's settings or materials are applied to it.
        /// </summary>
        public void createInternalUseModel(string path)
        {
            m_mdl = new ModelData(path, Guid.Empty, false);
        }

        /// <summary>
        /// Builds a new Model, and optionally its textures and materials, from a legacy file in
        /// place. The file is loaded inside a forced raw-asset section, which is always closed by
        /// the finally block. The textures and materials are added to the catalog only after that
        /// section has closed. The Model stores a path relative to the res folder, along with the
        /// times and motion set that convertToResourceAll reads.
        /// </summary>
        public static Model convert(string path, bool genMaterial, Option option)
        {
            Model model = new Model();
            ModelData modelData = new ModelData(path, model.guId, model.vertexCompressMode);
            modelData.setVrmSpringBoneLimit(model.vrmSpringBoneLimit);
            modelData.setInheritScale(model.inheritScale);

            // Must stay paired with the end call below. The finally block ends the section even
            // when loading or texture conversion throws.
            SharpZalvabexBase.Asset.beginForceRawAssetFileSection();
            List<Texture> textures = new List<Texture>();
            List<Material> materials = new List<Material>();
            float startTime, endTime;
            try
            {
                modelData.load();
                startTime = modelData.getStartTime();
                endTime = modelData.getEndTime();
                model.m_previewOffset = modelData.getPreviewOffset();
                model.m_previewAngle = modelData.getPreviewAngle();
                if (genMaterial)
                {
                    Texture.convertModelTexture(Catalog.sInstance, Path.GetFileNameWithoutExtension(path), modelData, textures, materials, model.m_materialSet, Path.GetDirectoryName(path));
                }
                modelData.unload();
            }
            finally
            {
                SharpZalvabexBase.Asset.endForceRawAssetFileSection();
            }

            foreach (var tex in textures)
            {
                if (option != null)
                {
                    tex.option = option;
                }
                Catalog.sInstance.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
            }
            foreach (var mtl in materials)
            {
                if (option != null)
                {
                    mtl.option = option;
                }
                Catalog.sInstance.addItem(mtl, Catalog.OVERWRITE_RULES.NEVER);
            }

            // res フォルダからの相対パスにする
            int resIndex = path.IndexOf("\\res\\") + 1;
            // The path is cut at the first "\res\". Example: "C:\proj\res\model\a.fbx" finds it at
            // index 7, so the stored path is "res\model\a.fbx". Without a match, the index is -1 +
            // 1 = 0 and the full path is kept.
            model.setPath(path.Substring(resIndex));
            model.name = Path.GetFileNameWithoutExtension(path);
            model.m_mdl = modelData;
            Catalog.sInstance.addItem(model, Catalog.OVERWRITE_RULES.NEVER);

            // Both motion sets are built, but a .def-based set takes precedence over one built
            // from a motion folder.
            MotionSet defMotionSet = MotionSet.createFromDefFine(path, model.guId);
            MotionSet folderMotionSet = MotionSet.createFromMotionFolder(path);
            if (defMotionSet != null)
            {
                model.motionSetForConvert = defMotionSet.guId;
            }
            else if (folderMotionSet != null)
            {
                model.motionSetForConvert = folderMotionSet.guId;
            }
            else
            {
                model.motionSetForConvert = Guid.Empty;
            }
            model.startTimeForConvert = startTime;
            model.endTimeForConvert = endTime;

            return model;
        }

        /// <summary>
        /// Adds one Y-axis control capsule attached to the node "_root", with the fixed position
        /// and size shown here.
        /// </summary>
        private static void addCharacterCapsuleRigidBody(PhysicsSetup res)
        {
            CollisionInfo capsule = new CollisionInfo();
            capsule.type = CollisionInfo.Type.Control;
            capsule.shape = CollisionInfo.Shape.Capsule;
            capsule.name = "control";
            capsule.attachnode = "_root";
            capsule.axis = CollisionInfo.CapsuleAxis.Y;
            capsule.position = new Microsoft.Xna.Framework.Vector3(0f, 0.62f, 0f);
            capsule.rotate = new Microsoft.Xna.Framework.Vector3(0f, 0f, 0f);
            capsule.size = new Microsoft.Xna.Framework.Vector3(0.25f, 1.25f, 0f);
            res.list.Add(capsule);
        }

        /// <summary>
        /// Legacy characters get their own physics item named after them, containing only the
        /// control capsule, and it is added to the catalog before the caller links it.
        /// </summary>
        private static PhysicsSetup createLegacyCharacterRigidBody(string name, Catalog catalog)
        {
            PhysicsSetup physics = new PhysicsSetup();
            physics.name = name;
            addCharacterCapsuleRigidBody(physics);
            catalog.addItem(physics, Catalog.OVERWRITE_RULES.NEVER);
            return physics;
        }

        /// <summary>
        /// Sizes a Y-axis capsule from the monster image in world units of pixels divided by
        /// resolution. The radius is half the width, and it is clamped so the capsule is never
        /// wider than it is tall. Example: a 200x100 image at resolution 100 gives radius 1 and
        /// height 1. Since 1 &lt; 2, the radius becomes 0.5, and the capsule is centered at y 0.5.
        /// </summary>
        private static void setupMonsterStampCollision(GfxResourceBase gb, SliceAnimationSet sa, string imagePath)
        {
            int width, height;
            using (System.Drawing.Image img = System.Drawing.Image.FromFile(imagePath))
            {
                width = img.Width;
                height = img.Height;
            }

            float resolution = (float)sa.Resolution;
            float radius = width / resolution / 2f;
            float capsuleHeight = height / resolution;
            if (capsuleHeight < radius * 2f)
            {
                radius = capsuleHeight / 2f;
            }

            gb.useInternalCollision = true;
            gb.internalCollision.shape = CollisionInfo.Shape.Capsule;
            gb.internalCollision.axis = CollisionInfo.CapsuleAxis.Y;
            gb.internalCollision.size = new Microsoft.Xna.Framework.Vector3(radius, capsuleHeight, 0f);
            gb.internalCollision.position = new Microsoft.Xna.Framework.Vector3(0f, capsuleHeight * 0.5f, 0f);
        }

        /// <summary>
        /// The legacy item's category is preferred, then the fallback. With neither, the stamp is
        /// left where it is. Otherwise the stamp is placed under the folder for that category.
        /// </summary>
        private static void inheritStampCategory(Catalog catalog, ResourceItem src, GfxResourceBase gb, string fallbackCategory = null)
        {
            if (gb == null)
            {
                return;
            }

            string category = (src != null && !string.IsNullOrEmpty(src.category)) ? src.category : fallbackCategory;
            if (string.IsNullOrEmpty(category))
            {
                return;
            }

            gb.category = category;
            catalog.findOrCreateFolderByCategory(4392, category).AddChild(gb, false);
        }

        /// <summary>
        /// Binds the texture to the legacy file and GUID, then makes the managed item take over the
        /// legacy GUID so existing references resolve to the texture. sRGB is always off.
        /// applyToEntity runs only when clamping is requested.
        /// </summary>
        private static void attachLegacyTexture(Texture tex, string srcPath, Guid srcGuid, int shape, bool clamp)
        {
            tex.attachTexture(new SharpZalvabexGfx.Texture(srcPath, srcGuid, shape, false, tex.m_genmipmap,
                                                      (SharpZalvabexGfx.TEXTUREUSAGE)tex.usage, tex.Compress,
                                                      (SharpZalvabexGfx.PREMULTIPLIEDTYPE)tex.Premultiplied));
            tex.m_srgb = false;
            if (clamp)
            {
                tex.wrapU = Texture.Wrap.Clamp;
                tex.wrapV = Texture.Wrap.Clamp;
                tex.wrapW = Texture.Wrap.Clamp;
                tex.applyToEntity();
            }
            tex.getTexture().setGuid(srcGuid);
            tex.guId = srcGuid;
        }

        /// <summary>
        /// Converts every user-sourced legacy item into the newer resource types. Map objects,
        /// items, characters, map backgrounds and monsters become stamps backed by new Model,
        /// Particle or slice-animation resources. Reflections, LUTs, windows, icons, effects,
        /// sprites and battle backgrounds become textures. In each case the new item takes over the
        /// legacy GUID, so existing references keep resolving. Face items stay in place and only
        /// gain texture references. The catalog is saved once if any item was converted.
        /// </summary>
        public static void convertToResourceAll(Catalog catalog)
        {
            bool created = false;
            bool converted = false;

            // Cleared on every run, then refilled with each user map object that has a collision
            // map.
            MapObject.sStackHeightSource.Clear();
            foreach (MapObject mapObject in catalog.getFilteredItemList(typeof(MapObject), true))
            {
                if (mapObject.source == ResourceSource.RES_USER)
                {
                    if (mapObject.collisionMap != null)
                    {
                        MapObject.sStackHeightSource[mapObject.guId] = mapObject;
                    }
                    converted = true;

                    // Each map object becomes a model plus a stamp plus a new physics item. The
                    // legacy item is deleted only after the stamp has copied the model's
                    // materials, and the stamp then takes over its GUID.
                    Model model = convert(mapObject.path, true, mapObject.option);
                    model.option = mapObject.option;
                    GfxResourceBase gfx = new GfxResourceBase();
                    gfx.gfxResourceId.setGuid(model.guId);
                    gfx.motionResourceId.setGuid(model.motionSetForConvert);

                    PhysicsSetup physics = new PhysicsSetup();
                    physics.name = mapObject.name + "_physics";
                    physics.option = mapObject.option;
                    gfx.physicsId.setResource(physics);
                    catalog.addItem(physics, Catalog.OVERWRITE_RULES.NEVER);

                    // The mesh collider is looked up first under its stored name next to the
                    // source, then at getColPath(). If neither file exists, the physics item stays
                    // empty.
                    if (mapObject.useMeshCollider)
                    {
                        string colPath = Path.GetDirectoryName(mapObject.path) + Path.DirectorySeparatorChar + mapObject.meshColliderName + ".fbx";
                        if (File.Exists(colPath))
                        {
                            CollisionInfo col = new CollisionInfo();
                            col.shape = CollisionInfo.Shape.Mesh;
                            Model colModel = convert(colPath, false, mapObject.option);
                            colModel.option = mapObject.option;
                            col.mesh.setGuid(colModel.guId);
                            col.type = CollisionInfo.Type.Control;
                            physics.list.Add(col);
                        }
                        else
                        {
                            colPath = mapObject.getColPath();
                            if (File.Exists(colPath))
                            {
                                CollisionInfo col = new CollisionInfo();
                                col.shape = CollisionInfo.Shape.Mesh;
                                Model colModel = convert(colPath, false, mapObject.option);
                                colModel.option = mapObject.option;
                                col.type = CollisionInfo.Type.Control;
                                col.mesh.setGuid(colModel.guId);
                                physics.list.Add(col);
                            }
                        }
                    }
                    else
                    {
                        // 高さマップからボックスコリジョンを作る
                        int halfSize = mapObject.heightMapHalfSize;
                        // Adds one box per height-map cell with positive height, laid out over x
                        // and z from -halfSize to halfSize-1. Example: halfSize 2 puts cell x 0 at
                        // -2. A normal cell of height 3 is centered at y 1.5 with size y 1.5. A
                        // roof cell of height 3 is centered at y 2.75 with size y 0.25.
                        for (int x = 0; x < halfSize * 2; ++x)
                        {
                            for (int z = 0; z < halfSize * 2; ++z)
                            {
                                int height = mapObject.collisionMap[x, z].height;
                                if (height > 0)
                                {
                                    CollisionInfo col = new CollisionInfo();
                                    if (!mapObject.collisionMap[x, z].isRoof)
                                    {
                                        col.position = new Microsoft.Xna.Framework.Vector3(x - halfSize, height * 0.5f, z - halfSize);
                                        col.shape = CollisionInfo.Shape.Box;
                                        col.size = new Microsoft.Xna.Framework.Vector3(0.5f, height * 0.5f, 0.5f);
                                    }
                                    else
                                    {
                                        col.position = new Microsoft.Xna.Framework.Vector3(x - halfSize, height - 0.25f, z - halfSize);
                                        col.shape = CollisionInfo.Shape.Box;
                                        col.size = new Microsoft.Xna.Framework.Vector3(0.5f, 0.25f, 0.5f);
                                    }
                                    col.type = CollisionInfo.Type.Control;
                                    physics.list.Add(col);
                                }
                            }
                        }
                    }

                    gfx.materialSet.copyFrom(model.m_materialSet);
                    catalog.deleteItem(mapObject);
                    gfx.name = mapObject.name;
                    gfx.guId = mapObject.guId;
                    gfx.option = mapObject.option;
                    catalog.addItem(gfx, Catalog.OVERWRITE_RULES.NEVER);
                    inheritStampCategory(catalog, mapObject, gfx);
                }
            }

            // Only FBX files and PTCL or EFK particles are converted. An item of any other type
            // has no GUID on its stamp and is left in the catalog unchanged.
            foreach (Item item in catalog.getFilteredItemList(typeof(Item), true))
            {
                if (item.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    string ext = Path.GetExtension(item.path).ToUpper();
                    GfxResourceBase gfx = new GfxResourceBase();
                    if (ext == ".FBX")
                    {
                        Model model = convert(item.path, true, item.option);
                        model.option = item.option;
                        model.m_isShield = item.isShield;
                        gfx.gfxResourceId.setGuid(model.guId);
                        gfx.motionResourceId.setGuid(model.motionSetForConvert);
                        gfx.materialSet.copyFrom(model.m_materialSet);
                    }
                    else if (ext == ".PTCL" || ext == ".EFK")
                    {
                        Particle particle = Particle.convert(item.path, item.option);
                        particle.option = item.option;
                        gfx.gfxResourceId.setGuid(particle.guId);
                    }

                    if (gfx.gfxResourceId.getGuid() != Guid.Empty)
                    {
                        catalog.deleteItem(item);
                        gfx.name = item.name;
                        gfx.guId = item.guId;
                        gfx.option = item.option;
                        catalog.addItem(gfx, Catalog.OVERWRITE_RULES.NEVER);
                        inheritStampCategory(catalog, item, gfx, "SGB_Item");
                    }
                }
            }

            // Unlike items, characters are always deleted and replaced, even when their display
            // type matches none of the three branches. A physics capsule is attached every time.
            foreach (Character character in catalog.getFilteredItemList(typeof(Character), true))
            {
                if (character.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    GfxResourceBase gfx = new GfxResourceBase();
                    if (character.getDisplayType() == Character2DAnimSet.DisplayType.MODEL)
                    {
                        Model model = convert(character.path, true, character.option);
                        model.option = character.option;
                        gfx.gfxResourceId.setGuid(model.guId);
                        gfx.motionResourceId.setGuid(model.motionSetForConvert);
                        gfx.materialSet.copyFrom(model.m_materialSet);
                    }
                    else if (character.getDisplayType() == Character2DAnimSet.DisplayType.PARTICLE)
                    {
                        Particle particle = Particle.convert(character.path, character.option);
                        particle.option = character.option;
                        gfx.gfxResourceId.setGuid(particle.guId);
                    }
                    else if (character.getDisplayType() == Character2DAnimSet.DisplayType.SPRITE)
                    {
                        SliceAnimationSet animSet = SliceAnimationSet.convert(character);
                        gfx.gfxResourceId.setGuid(animSet.guId);
                    }

                    catalog.deleteItem(character);
                    gfx.name = character.name;
                    gfx.guId = character.guId;
                    gfx.option = character.option;
                    gfx.physicsId.setResource(createLegacyCharacterRigidBody(character.name + "_physics", catalog));
                    catalog.addItem(gfx, Catalog.OVERWRITE_RULES.NEVER);
                    inheritStampCategory(catalog, character, gfx, "SGB_Character");
                }
            }

            foreach (MapBackground background in catalog.getFilteredItemList(typeof(MapBackground), true))
            {
                if (background.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Model model = convert(background.path, true, background.option);
                    model.option = background.option;
                    GfxResourceBase gfx = new GfxResourceBase();
                    gfx.gfxResourceId.setGuid(model.guId);
                    gfx.motionResourceId.setGuid(model.motionSetForConvert);
                    gfx.materialSet.copyFrom(model.m_materialSet);
                    catalog.deleteItem(background);
                    gfx.name = background.name;
                    gfx.guId = background.guId;
                    gfx.option = background.option;
                    catalog.addItem(gfx, Catalog.OVERWRITE_RULES.NEVER);
                    inheritStampCategory(catalog, background, gfx, "SGB_MapBackground");
                }
            }

            // A monster image becomes a 2D texture in a one-item slice animation. The stamp is
            // named after the image file, not the monster, and gets an image-sized capsule
            // collision.
            foreach (Monster monster in catalog.getFilteredItemList(typeof(Monster), true))
            {
                if (monster.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(monster.path, catalog, true, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out created);

                    SliceAnimationSet animSet = new SliceAnimationSet();
                    SliceAnimationSet.Item animItem = new SliceAnimationSet.Item();
                    animItem.animationType = SliceAnimationSet.Item.AnimationType.ANIMTYPE_SINGLE;
                    animItem.speed = 1000;
                    animItem.name = "default";
                    animItem.texture.setResource(tex);
                    animSet.items.Add(animItem);
                    animSet.Scale = 50f;
                    animSet.name = monster.name;
                    animSet.option = monster.option;
                    catalog.addItem(animSet, Catalog.OVERWRITE_RULES.NEVER);
                    catalog.deleteItem(monster);

                    GfxResourceBase gfx = new GfxResourceBase();
                    gfx.guId = monster.guId;
                    gfx.name = Path.GetFileNameWithoutExtension(monster.path);
                    gfx.gfxResourceId.setResource(animSet);
                    gfx.option = animSet.option;
                    setupMonsterStampCollision(gfx, animSet, monster.path);
                    catalog.addItem(gfx, Catalog.OVERWRITE_RULES.NEVER);
                    inheritStampCategory(catalog, monster, gfx, "SGB_Monster");
                }
            }

            // Reflections, LUTs, windows, icons, effects, sprites and battle backgrounds all
            // follow this pattern. The legacy item is deleted every time, but the replacement
            // texture is configured and added only when createTextureResource reports that it
            // created a new one.
            foreach (Reflection reflection in catalog.getFilteredItemList(typeof(Reflection), true))
            {
                if (reflection.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(reflection.path, catalog, false, false, Texture.Shape._Cube, Texture.Usage.Default, Texture.Slice.NoSlice, out created);
                    catalog.deleteItem(reflection);
                    if (created)
                    {
                        attachLegacyTexture(tex, reflection.path, reflection.guId, 1, false);
                        tex.option = reflection.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            foreach (Lut lut in catalog.getFilteredItemList(typeof(Lut), true))
            {
                if (lut.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(lut.path, catalog, false, false, Texture.Shape._3D, Texture.Usage.Default, Texture.Slice.NoSlice, out created);
                    catalog.deleteItem(lut);
                    if (created)
                    {
                        attachLegacyTexture(tex, lut.path, lut.guId, 2, true);
                        tex.option = lut.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            // Faces are not deleted. Each of the four face image paths gets its own texture, and
            // the face's texture slots are pointed at them.
            foreach (Face face in catalog.getFilteredItemList(typeof(Face), true))
            {
                if (face.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    for (int faceIndex = 0; faceIndex < 4; ++faceIndex)
                    {
                        Texture tex = Texture.createTextureResource(face.getFacePath((Face.FaceType)faceIndex), catalog, false, true, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out created);
                        tex.option = face.option;
                        face.textures[faceIndex].setGuid(tex.guId);
                    }
                }
            }

            foreach (Window window in catalog.getFilteredItemList(typeof(Window), true))
            {
                if (window.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(window.path, catalog, false, false, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.Window, out created);
                    catalog.deleteItem(window);
                    if (created)
                    {
                        attachLegacyTexture(tex, window.path, window.guId, 0, true);
                        tex.top = window.top;
                        tex.bottom = window.bottom;
                        tex.left = window.left;
                        tex.right = window.right;
                        tex.fillType = window.fillType;
                        tex.option = window.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            // Icons are converted into pixel-sliced textures with both slice parameters set to 32.
            foreach (Icon icon in catalog.getFilteredItemList(typeof(Icon), true))
            {
                if (icon.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(icon.path, catalog, false, false, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.PixelSlice, out created);
                    catalog.deleteItem(icon);
                    if (created)
                    {
                        attachLegacyTexture(tex, icon.path, icon.guId, 0, true);
                        tex.slice = Texture.Slice.PixelSlice;
                        tex.hsliceParam = 32;
                        tex.vsliceParam = 32;
                        tex.option = icon.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            // Effects keep their legacy grid layout, with xDiv and yDiv becoming the count-slice
            // parameters.
            foreach (EffectSource effect in catalog.getFilteredItemList(typeof(EffectSource), true))
            {
                if (effect.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(effect.path, catalog, false, false, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.CountSlice, out created);
                    catalog.deleteItem(effect);
                    if (created)
                    {
                        attachLegacyTexture(tex, effect.path, effect.guId, 0, true);
                        tex.slice = Texture.Slice.CountSlice;
                        tex.hsliceParam = effect.xDiv;
                        tex.vsliceParam = effect.yDiv;
                        tex.option = effect.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            foreach (Sprite sprite in catalog.getFilteredItemList(typeof(Sprite), true))
            {
                if (sprite.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(sprite.path, catalog, false, false, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out created);
                    catalog.deleteItem(sprite);
                    if (created)
                    {
                        attachLegacyTexture(tex, sprite.path, sprite.guId, 0, true);
                        tex.origin = sprite.origin;
                        tex.option = sprite.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            foreach (BattleBackground battleBackground in catalog.getFilteredItemList(typeof(BattleBackground), true))
            {
                if (battleBackground.source == ResourceSource.RES_USER)
                {
                    converted = true;
                    Texture tex = Texture.createTextureResource(battleBackground.path, catalog, false, false, Texture.Shape._2D, Texture.Usage._2D, Texture.Slice.NoSlice, out created);
                    catalog.deleteItem(battleBackground);
                    if (created)
                    {
                        attachLegacyTexture(tex, battleBackground.path, battleBackground.guId, 0, true);
                        tex.option = battleBackground.option;
                        catalog.addItem(tex, Catalog.OVERWRITE_RULES.NEVER);
                    }
                }
            }

            // The catalog is saved only if at least one user item of any kind was found.
            if (converted)
            {
                catalog.save(Catalog.FileType.RBR, false, false, true, "");
            }
        }

        // 文字列のリストの形式のテキストをロードする
        public List<string> loadDefFile(string defFileName)
        {
            // Leading and trailing spaces are trimmed, and then any run of whitespace, tabs
            // included, is collapsed to one space. Example: "  AMap   abc  x.png " becomes "AMap
            // abc x.png".
            List<string> defList = new List<string>();
            using (StreamReader sr = new StreamReader(defFileName))
            {
                string tmpStr = null;
                while ((tmpStr = sr.ReadLine()) != null)
                {
                    // 左右の空白を削除
                    tmpStr = tmpStr.TrimStart (' ').TrimEnd (' ');
                    // 途中に連続する空白は1つにする
                    tmpStr = Regex.Replace (tmpStr, @"\s+", " ");
                    defList.Add(tmpStr);
                }
            }
            return defList;
        }
        // def から texture ファイルリストを GUID 情報を削除しながら作成する
        public List<string> getTexListFromDef(List<string> defList, bool isRemoveGuid=false)
        {
            List<string> texList = new List<string>();
            for (int index = 0; index < defList.Count; ++index)
            {
                // 1行ごとの処理
                string tmpStr = defList[index];
                if (Regex.IsMatch(tmpStr, @"\.png$", RegexOptions.IgnoreCase) ||
                    Regex.IsMatch(tmpStr, @"\.bmp$", RegexOptions.IgnoreCase))
                {
                    string[] tmpToken = tmpStr.Split(' ');
                    if (3 <= tmpToken.Length)
                    {
                        // The second token must be a GUID. Guid's constructor throws on any other
                        // text.
                        Guid guid = new Guid(tmpToken[1]);
                        Texture tex = Catalog.sInstance.getItemFromGuid(guid) as Texture;
                        if (tex != null)
                        {
                            texList.Add (tex.path);
                            if (isRemoveGuid == true)
                            {
                                tmpStr = tmpToken[0] + " " + tmpToken[2];
                                defList[index] = tmpStr;
                            }
                        }
                    }
                }
            }
            return texList;
        }

        // Def ファイルを解析して texture ファイル名リストを GUID 情報を削除しながら作成する
        public void getTextureAndDef(List<string> outDefList, List<string> outTexList, string workFileName)
        {
            // Does nothing without a native model or a work file name. Otherwise the .def is
            // written beside the work file, parsed with GUIDs stripped and then deleted. The
            // results are appended, so callers must clear the lists themselves.
            if (m_mdl == null)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(workFileName) == true)
            {
                return;
            }
            string workDir = Path.GetDirectoryName(workFileName);
            if (Directory.Exists(workDir) == false)
            {
                Directory.CreateDirectory(workDir);
            }
            // Only the extension is replaced, so any existing file with the work file's name and a
            // .def extension is overwritten and then deleted.
            string defFileNmae = Path.ChangeExtension(workFileName, ".def");
            m_mdl.saveDefFile(defFileNmae);
            List<string> defList = loadDefFile(defFileNmae);
            List<string> texList = getTexListFromDef(defList,true);

            outDefList.AddRange(defList);
            outTexList.AddRange(texList);

            // 作業ファイルを削除
            if (File.Exists (defFileNmae) == true)
            {
                File.Delete (defFileNmae);
            }
        }

        /// <summary>
        /// Creates a fresh native model on every call and pushes the GUID, settings and every
        /// material GUID into it. Callers that want a clean rebuild clear the material cache first,
        /// as initializeZalvabexGfx does.
        /// </summary>
        public override bool initializingAfterLoading()
        {
            bool ret = base.initializingAfterLoading();
            this.m_mdl = new ModelData(path, guId, vertexCompressMode);
            this.m_mdl.setVrmSpringBoneLimit(vrmSpringBoneLimit);
            this.m_mdl.setInheritScale(this.inheritScale);
            for( int idx=0; idx< this.m_materialSet.getCount(); ++idx) {
                Guid guid = this.m_materialSet.getMaterialGuid(idx);
                this.m_mdl.setMaterialGUID(idx, guid);
            }

            return ret;
        }

        public override void initializeZalvabexGfx()
        {
            m_materialSet.clearCache();
            this.initializingAfterLoading();
        }

        public override List<ResourceHolder> GetResourceHolderList()
        {
            return m_materialSet.list;
        }

        /// <summary>
        /// Clears the material cache after the GUID remap so the set does not keep resolving to
        /// entries cached under the old GUIDs.
        /// </summary>
        public override void ChangeId(Dictionary<System.Guid, RomItem> inChangeIdDic)
        {
            base.ChangeId(inChangeIdDic);

            this.m_materialSet.clearCache();
        }

        /// <summary>
        /// Keeps the native model pointing at the renamed file. Nothing happens if it has not been
        /// created.
        /// </summary>
        protected override void afterRenamePath(string inNewPath)
        {
            if (this.m_mdl != null)
            {
                this.m_mdl.renamePath(inNewPath);
            }
        }

        /// <summary>
        /// Resolves path against the given folder by temporarily changing the current directory,
        /// then restores the directory. Any failure is swallowed. The inner catch makes sure a
        /// renamePath error still restores the directory.
        /// </summary>
        public override void setNativeResourcePath(string inFolderPath)
        {
            try
            {
                string oldCurrentDir = Directory.GetCurrentDirectory();

                Util.SetCurrentDirectory(inFolderPath);

                try
                {
                    this.m_mdl.renamePath(Path.GetFullPath(path));
                }
                catch (Exception) { }

                Util.SetCurrentDirectory(oldCurrentDir);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The model counts as broken when its source file is missing, unless it belongs to a
        /// system DLC and the file exists under the project folder. It also counts as broken when
        /// any material in its set reports an error.
        /// </summary>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            //ファイルなければエラー
            if (!FileUtil.Exists(SourcePath))
            {
                //非公開でDLCだったら、ここでSGG内をみてあげる
                if (Catalog.isSystemId(this.dlcGuid))
                {
                    try
                    {
                        if (FileUtil.Exists(System.IO.Path.Combine(Catalog.sInstance.ProjectDir, SourcePath)))
                        {
                            return false;
                        }
                    }
                    catch (System.Exception)
                    {
                        //MakeFullPath()でエラーがでたら、無視して
                        //エラー扱いにしとく
                    }
                }
                return true;
            }

            //マテリアルを順にチェックしておかしなものがあれば、エラー
            if (this.m_materialSet.IsError(inCheckDispOnly))
                return true;

            return false;
        }

        /// <summary>
        /// Sets the conversion options first, because reImportCore reads optimize and convScale
        /// when it calls tryConvert.
        /// </summary>
        public void overwriteImport(string newPath, bool inOptimize, float inScale)
        {
            this.optimize = inOptimize;
            this.convScale = inScale;
            this.overwriteImport(newPath);
        }

        /// <summary>
        /// 強制的にReImportする
        /// </summary>
        /// <param name="newPath"></param>
        public void overwriteImport(string newPath)
        {
            // Re-imports from the new path without a dialog and with forced material regeneration.
            // The stored import path is changed even if the conversion then fails.
            importPath = newPath;
            reImportCore(true, true);
        }

        /// <summary>
        /// 再インポートオプションのウィンドウを表示する
        /// </summary>
        /// <returns></returns>
        internal ModelReImport.ReImportOption ShowModelReImport()
        {
            // The dialog is seeded with the current settings and does not force material updates.
            // It returns null on cancel and the chosen options on OK, without applying them.
            ModelReImport modelreimport = new ModelReImport();
            modelreimport.init(this.optimize, this.convScale, this.fitCollision, false);
            if (modelreimport.ShowDialog() != DialogResult.OK)
            {
                return null;
            }
            return modelreimport.Option;
        }
    }
}
