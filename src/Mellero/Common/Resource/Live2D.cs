/*
 * Represents an imported model3.json model as a catalog resource. It stores display settings,
 * per-motion loop and alias settings, and breath parameter entries, and serializes them after the
 * base ResourceItem data under a version number. import and overwriteImport copy the model file
 * and every file it references into the destination folder. They use a cached list of referenced
 * names that UpdateUsedFileNames fills lazily and ClearUsedFileNames resets. For internal-format
 * conversion, texture files are listed in reference order and each gets a GUID derived from the
 * model GUID and its index; getInternalFormatFilePath, RegisterTextures and ReloadTextures all
 * rely on that same order. Import, re-import and referenced-file lookup do nothing until
 * RegisterRuntime has been called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using System.Text.RegularExpressions;
using YamlDotNet.Serialization;

namespace Mellero.Common.Resource
{
    public class Live2D : ResourceItem
    {
        /// <summary>
        /// Set only by RegisterRuntime and never reset. It gates import, re-import, referenced-file
        /// lookup and texture reload.
        /// </summary>
        private static bool _isEnabled = false;

        /// <summary>
        /// The flag is set before the runtime is initialized with the optional library path.
        /// </summary>
        public static void RegisterRuntime(string dllPath = null)
        {
            _isEnabled = true;
            Live2DInstance.InitializeRuntime(dllPath);
        }

        public static bool IsEnabled()
        {
            return _isEnabled;
        }

        public const float MaxCanvasSize = 16384.0f;
        /// <summary>
        /// Default size limit used by GetOversizeTextureFiles.
        /// </summary>
        public const float MaxTextureSize = 8192.0f;

        public float CanvasScale
        {
            get
            {
                return _canvasScale;
            }

            set
            {
                _canvasScale = value;
            }
        }

        public float DrawScale
        {
            get
            {
                return _drawScale;
            }

            set
            {
                _drawScale = value;
            }
        }

        /// <summary>
        /// Width and height factors of the draw area, stored from data version 5 on.
        /// </summary>
        public float DrawAreaScaleW
        {
            get
            {
                return _DrawAreaScaleW;
            }

            set
            {
                _DrawAreaScaleW = value;
            }
        }

        public float DrawAreaScaleH
        {
            get
            {
                return _DrawAreaScaleH;
            }

            set
            {
                _DrawAreaScaleH = value;
            }
        }

        /// <summary>
        /// Public field behind BillboardType. The int property casts to and from this enum, and
        /// save writes it as Int32.
        /// </summary>
        public SliceAnimationSet.BillboardType _billboardType = SliceAnimationSet.BillboardType.NONE;

        public int BillboardType
        {
            get
            {
                return (int)(_billboardType);
            }

            set
            {
                _billboardType = (SliceAnimationSet.BillboardType)(value);
            }
        }

        private float _drawOffsetX = 0;
        public float DrawOffsetX
        {
            get
            {
                return _drawOffsetX;
            }

            set
            {
                _drawOffsetX = value;
            }
        }

        private float _drawOffsetY = 0;
        public float DrawOffsetY
        {
            get
            {
                return _drawOffsetY;
            }

            set
            {
                _drawOffsetY = value;
            }
        }

        public override string ImportPath
        {
            get
            {
                return _importPath;
            }

            set
            {
                _importPath = value;
            }
        }

        public string ShaderName
        {
            get
            {
                return _shaderName;
            }

            set
            {
                _shaderName = value;
            }
        }

        private int _alphaMode = 0;
        public int AlphaMode
        {
            get
            {
                return _alphaMode;
            }

            set
            {
                _alphaMode = value;
            }
        }

        /// <summary>
        /// The resource counts as in error only when its source file is missing; inCheckDispOnly
        /// does not change the result.
        /// </summary>
        override protected bool IsErrorImp(bool inCheckDispOnly)
        {
            return !FileUtil.Exists(SourcePath);
        }

        /// <summary>
        /// Alias of the base path field. It holds the model file path that referenced files are
        /// resolved against.
        /// </summary>
        private string _modelPath { get { return path; } set { path = value; } }

        /// <summary>
        /// For an instance that load fills from older data, these initial values remain for any
        /// field that the data's version lacks.
        /// </summary>
        private float _canvasScale = 0.1f;
        private float _drawScale = 1f;
        private float _DrawAreaScaleW = 1f;
        private float _DrawAreaScaleH = 1f;

        private string _importPath = "";
        private string _shaderName = "";

        /// <summary>
        /// Holds per-motion settings keyed by motion name: a loop flag and an optional alias. A
        /// missing or empty name reads as false or null, and an empty name is ignored on write.
        /// </summary>
        public class MotionInfo
        {
            // モーション名をキーにループ設定を保持する
            public Dictionary<string, bool> _motionLoopSettings = new Dictionary<string, bool>();
            // モーション名をキーにエイリアス設定を保持する
            public Dictionary<string, string> _motionAliasSettings = new Dictionary<string, string>();

            public bool GetMotionLoop(string motionName)
            {
                if (String.IsNullOrEmpty(motionName))
                {
                    return false;
                }

                bool loopSetting;
                if (!_motionLoopSettings.TryGetValue(motionName, out loopSetting))
                {
                    return false;
                }

                return loopSetting;
            }

            public void SetMotionLoop(string motionName, bool loop)
            {
                if (!String.IsNullOrEmpty(motionName))
                {
                    _motionLoopSettings[motionName] = loop;
                }
            }

            public string GetMotionAlias(string motionName)
            {
                if (String.IsNullOrEmpty(motionName))
                {
                    return null;
                }

                string aliasSetting;
                if (!_motionAliasSettings.TryGetValue(motionName, out aliasSetting))
                {
                    return null;
                }

                return aliasSetting;
            }

            /// <summary>
            /// A blank or whitespace-only alias removes the entry instead of being stored.
            /// </summary>
            public void SetMotionAlias(string motionName, string alias)
            {
                if (!String.IsNullOrEmpty(motionName))
                {
                    if (!String.IsNullOrWhiteSpace(alias))
                    {
                        _motionAliasSettings[motionName] = alias;
                    }
                    else
                    {
                        _motionAliasSettings.Remove(motionName);
                    }
                }
            }

            /// <summary>
            /// Reverse lookup by a linear scan of the alias entries. If several motions share an
            /// alias, the first one the dictionary yields is returned.
            /// </summary>
            public string GetMotionNameByAlias(string alias)
            {
                if (String.IsNullOrEmpty(alias))
                {
                    return null;
                }

                foreach (var kvp in _motionAliasSettings)
                {
                    if (kvp.Value == alias)
                    {
                        return kvp.Key;
                    }
                }

                return null;
            }

            // 引数で指定されたモーション名リストに存在しないモーション情報を削除する
            public bool Cleanup(IEnumerable<string> motions)
            {
                if (motions == null)
                {
                    return false;
                }
                // Keys missing from motions are first copied into lists, because a dictionary
                // cannot be changed while its key collection is being enumerated. Returns true
                // when at least one loop or alias entry was dropped; a null list removes nothing
                // and returns false.
                var loopKeys = _motionLoopSettings.Keys.Except(motions).ToList();
                var aliasKeys = _motionAliasSettings.Keys.Except(motions).ToList();

                foreach (var item in loopKeys)
                {
                    _motionLoopSettings.Remove(item);
                }
                foreach (var item in aliasKeys)
                {
                    _motionAliasSettings.Remove(item);
                }

                return (loopKeys.Count > 0 || aliasKeys.Count > 0);
            }

            /// <summary>
            /// Copies both dictionaries entry by entry, so changes to the clone do not affect this
            /// instance.
            /// </summary>
            public MotionInfo Clone()
            {
                MotionInfo result = new MotionInfo();
                foreach (var entry in _motionLoopSettings)
                {
                    result._motionLoopSettings[entry.Key] = entry.Value;
                }
                foreach (var entry in _motionAliasSettings)
                {
                    result._motionAliasSettings[entry.Key] = entry.Value;
                }
                return result;
            }

            /// <summary>
            /// Layout: version, loop count, name and bool pairs, then alias count and name and
            /// alias string pairs.
            /// </summary>
            public void Save(BinaryWriter writer)
            {
                writer.Write(2);       // version : エイリアスを導入したので version 2 にあげる
                writer.Write(_motionLoopSettings.Count);
                foreach (var entry in _motionLoopSettings)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value);
                }
                writer.Write(_motionAliasSettings.Count);
                foreach (var entry in _motionAliasSettings)
                {
                    writer.Write(entry.Key);
                    writer.Write(entry.Value);
                }
            }

            /// <summary>
            /// Each dictionary is replaced, not merged. If the data holds a name twice, the last
            /// value wins.
            /// </summary>
            public void Load(BinaryReader reader)
            {
                int version = reader.ReadInt32();
                int settingCount = reader.ReadInt32();
                _motionLoopSettings = new Dictionary<string, bool>(settingCount);
                for (int i = 0; i < settingCount; ++i)
                {
                    string name = reader.ReadString();
                    bool loop = reader.ReadBoolean();
                    _motionLoopSettings[name] = loop;
                }

                // Version 1 data has no alias block. The alias dictionary then stays as it was,
                // which is empty for the new MotionInfo that Live2D.load creates.
                if (version >= 2)
                {
                    int aliasCount = reader.ReadInt32();
                    _motionAliasSettings = new Dictionary<string, string>(aliasCount);
                    for (int i = 0; i < aliasCount; ++i)
                    {
                        string name = reader.ReadString();
                        string alias = reader.ReadString();
                        _motionAliasSettings[name] = alias;
                    }
                }
            }
        }

        /// <summary>
        /// Replaced with a new instance when load reads version 3 or later. The wrappers below use
        /// null-conditional access and fall back to false, null or a new empty MotionInfo.
        /// </summary>
        private MotionInfo _motionInfo = new MotionInfo();

        /// <summary>
        /// モーションがループ再生かどうかを取得する
        /// </summary>
        public Boolean GetMotionLoop(string motionName)
        {
            return _motionInfo?.GetMotionLoop(motionName) ?? false;
        }

        /// <summary>
        /// モーションのループ再生情報を設定する
        /// </summary>
        public void SetMotionLoop(string motionName, Boolean loop)
        {
            _motionInfo?.SetMotionLoop(motionName, loop);
        }

        /// <summary>
        /// モーション情報のクローンを取得する
        /// </summary>
        public MotionInfo GetMotionInfo()
        {
            // Callers receive a copy, so edits to it are not stored back into this resource.
            return _motionInfo?.Clone() ?? new MotionInfo();
        }

        /// <summary>
        /// モーションのエイリアスを取得する
        /// </summary>
        public string GetMotionAlias(string motionName)
        {
            return _motionInfo?.GetMotionAlias(motionName);
        }

        /// <summary>
        /// モーションのエイリアスを設定する
        /// </summary>
        public void SetMotionAlias(string motionName, string alias)
        {
            _motionInfo?.SetMotionAlias(motionName, alias);
        }

        /// <summary>
        /// 指定されたモーション名リストに含まれないモーション情報を削除する
        /// </summary>
        public Boolean CleanupMotionInfo(IEnumerable<string> motions)
        {
            return _motionInfo?.Cleanup(motions) ?? false;
        }

        /// <summary>
        /// One oscillating model parameter. Id names the parameter, and Center, Amplitude and
        /// Frequency default to 0, 0.5 and 3.
        /// </summary>
        public class BreathEntry
        {
            public string Id = "";
            public float Amplitude = 0.5f;
            public float Center = 0.0f;
            public float Frequency = 3.0f;

            public BreathEntry Clone()
            {
                return new BreathEntry() { Id = this.Id, Center = this.Center, Amplitude = this.Amplitude, Frequency = this.Frequency };
            }
        }

        /// <summary>
        /// Entries are cloned on every get, set and clone, so no BreathEntry object is ever shared
        /// with a caller.
        /// </summary>
        public class BreathInfo
        {
            private List<BreathEntry> _entries = new List<BreathEntry>();

            public List<BreathEntry> GetEntries()
            {
                return _entries.Select(e => e.Clone()).ToList();
            }

            public void SetEntries(List<BreathEntry> entries)
            {
                _entries = entries.Select(e => e.Clone()).ToList();
            }

            public BreathInfo Clone()
            {
                return new BreathInfo() { _entries = _entries.Select(e => e.Clone()).ToList() };
            }

            /// <summary>
            /// Writes Center before Amplitude, which differs from the field order. Load's object
            /// initializer reads the values in that same listed order.
            /// </summary>
            public void Save(BinaryWriter writer)
            {
                writer.Write(1); // version
                writer.Write(_entries.Count);
                foreach (var entry in _entries)
                {
                    writer.Write(entry.Id);
                    writer.Write(entry.Center);
                    writer.Write(entry.Amplitude);
                    writer.Write(entry.Frequency);
                }
            }

            public void Load(BinaryReader reader)
            {
                int version = reader.ReadInt32();
                int count = reader.ReadInt32();
                _entries = new List<BreathEntry>(count);
                for (int i = 0; i < count; i++)
                {
                    _entries.Add(new BreathEntry()
                    {
                        Id = reader.ReadString(),
                        Center = reader.ReadSingle(),
                        Amplitude = reader.ReadSingle(),
                        Frequency = reader.ReadSingle(),
                    });
                }
            }
        }

        private BreathInfo _breathInfo = new BreathInfo();

        /// <summary>
        /// Stores clones, so the caller's list and entries stay independent of this resource.
        /// </summary>
        public void SetBreathEntries(List<BreathEntry> entries)
        {
            _breathInfo.SetEntries(entries);
        }

        public BreathInfo GetBreathInfo()
        {
            return _breathInfo?.Clone() ?? new BreathInfo();
        }

        /// <summary>
        /// Layout after the base data: version 8, canvas and draw scale, import path, motion info,
        /// billboard type, draw offsets, shader name, draw area scales, breath info and, last,
        /// alpha mode as int.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(8);          // ver 8 : _alphaMode を int 型に変更

            writer.Write(_canvasScale);
            writer.Write(_drawScale);
            writer.Write(_importPath);
            _motionInfo.Save(writer);

            writer.Write((Int32)_billboardType);
            writer.Write(_drawOffsetX);
            writer.Write(_drawOffsetY);
            writer.Write(_shaderName);

            writer.Write(_DrawAreaScaleW);
            writer.Write(_DrawAreaScaleH);

            _breathInfo.Save(writer);

            writer.Write(_alphaMode);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // Each block is read only when the stored version includes it, so older data keeps the
            // field defaults. Versions 5 to 7 store alpha mode as a bool right after the draw area
            // scales, mapped to 1 or 0. Version 8 moves it to the end, after breath info, as an
            // int. Version 6 adds no field here.
            int version = reader.ReadInt32();
            _canvasScale = reader.ReadSingle();
            _drawScale = reader.ReadSingle();
            if (version >= 2)
            {
                _importPath = reader.ReadString();
            }
            if (version >= 3)
            {
                _motionInfo = new MotionInfo();
                _motionInfo.Load(reader);
            }
            if (version >= 4)
            {
                _billboardType = (SliceAnimationSet.BillboardType)reader.ReadInt32();
                _drawOffsetX = reader.ReadSingle();
                _drawOffsetY = reader.ReadSingle();
                _shaderName = reader.ReadString();
            }
            if (version >= 5)
            {
                _DrawAreaScaleW = reader.ReadSingle();
                _DrawAreaScaleH = reader.ReadSingle();

                if( version < 8 )
                {
                    _alphaMode = reader.ReadBoolean() ? 1 : 0;
                }
            }

            if (version >= 7)
            {
                _breathInfo = new BreathInfo();
                _breathInfo.Load(reader);
            }

            if (version >= 8)
            {
                _alphaMode = reader.ReadInt32();
            }
        }

        /// <summary>
        /// File dialog filter passed to checkReImportPath.
        /// </summary>
        private readonly string filter = "Live2D|*.model3.json";
        /// <summary>
        /// GetFileNameWithoutExtension strips only the final .json, so sample.model3.json passes
        /// the base name sample.model3 to makeCreateFilePath, and .json is appended to its result.
        /// </summary>
        public static string makeCreatePath(string srcPath, bool overwrite = false)
        {
            string baseName = Path.GetFileNameWithoutExtension(srcPath);
            return makeCreateFilePath(typeof(Live2D), baseName, overwrite) + ".json";
        }

        /// <summary>
        /// Case-insensitive check that the path ends in .model3.json; null gives false.
        /// </summary>
        public static bool IsLive2DModel(string path)
        {
            return path != null && Regex.IsMatch(path, @"\.model3\.json$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Strips the .model3.json suffix from the file name, so a path ending in
        /// sample.model3.json yields sample. Any other path gives null.
        /// </summary>
        public static string GetModelBaseName(string path)
        {
            if (IsLive2DModel(path))
            {
                string baseName = Path.GetFileName(path);
                if (!string.IsNullOrEmpty(baseName))
                {
                    baseName = Regex.Replace(baseName, @"\.model3\.json$", "", RegexOptions.IgnoreCase);
                    return baseName;
                }
            }
            return null;
        }

        /// <summary>
        /// Fills the cache only while it is null. After that, later calls keep it, whatever path
        /// they pass, until ClearUsedFileNames runs. If the runtime is disabled, the path is not a
        /// model file or the file is missing, the cache stays an empty list and the lookup is not
        /// retried. Otherwise a temporary model instance lists the files it references and is
        /// disposed right after.
        /// </summary>
        private void UpdateUsedFileNames(string path)
        {
            if (_usedFileNames == null)
            {
                _usedFileNames = new List<string>();

                if (!IsEnabled()) return;

                if (!IsLive2DModel(path))
                {
                    return;
                }

                if (FileUtil.Exists(path))
                {
                    using (Live2DInstance inst = new Live2DInstance(path, 1.0f))
                    {
                        _usedFileNames = inst.GetUsedFileNames();
                    }
                }
            }
        }

        private void ClearUsedFileNames()
        {
            _usedFileNames = null;
        }

        /// <summary>
        /// Deletes every file and every subdirectory in the folder, clearing file attributes such
        /// as read-only first because File.Delete refuses read-only files. Any failure is logged
        /// and skipped, and the folder itself remains.
        /// </summary>
        private static void EmptyDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            var files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                try
                {
                    File.SetAttributes(file, FileAttributes.Normal);
                    File.Delete(file);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Failed to delete file: {file} - {e.Message}");

                }
            }
            var dirs = Directory.GetDirectories(path);
            foreach (string dir in dirs)
            {
                try
                {
                    Directory.Delete(dir, true);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Failed to delete dir: {dir} - {e.Message}");

                }
            }
        }

        /// <summary>
        /// The destination folder is created first. Any copy failure is swallowed, including an
        /// existing target when overwrite is false.
        /// </summary>
        private static void FileCopy(string srcPath, string dstPath, bool overwrite)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(dstPath));
            try
            {
                File.Copy(srcPath, dstPath, overwrite);
            }
            catch (Exception)
            {
                // dstPATHのファイルが存在したら上書きしない。
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator, so base
        /// out\b does not match out\bc\x. A referenced name such as ..\x.png resolves outside the
        /// base and fails. An empty base means the current directory, and the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideDirectory(string baseDir, string path)
        {
            string fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The model file is copied first. The cache is then rebuilt from the source path, so
        /// referenced names come from the file being imported rather than from an earlier model.
        /// Each name is resolved against the source folder; missing files and names that land
        /// outside the destination folder are skipped, and the rest overwrite.
        /// </summary>
        private void CopyFiles(string srcPath, string dstPath)
        {
            string srcDir = Path.GetDirectoryName(srcPath);
            string dstDir = Path.GetDirectoryName(dstPath);

            Directory.CreateDirectory(dstDir);

            // モデルファイル
            FileCopy(srcPath, dstPath, true);

            ClearUsedFileNames();
            UpdateUsedFileNames(srcPath);

            // モデルファイルで参照されるファイル
            foreach (var used in _usedFileNames)
            {
                var srcPath2 = Path.Combine(srcDir, used);
                if (File.Exists(srcPath2))
                {
                    var dstPath2 = Path.Combine(dstDir, used);
                    if (!IsInsideDirectory(dstDir, dstPath2))
                    {
                        continue;
                    }
                    FileCopy(srcPath2, dstPath2, true);
                }
            }
        }

        /// <summary>
        /// Both paths must name model files. The whole destination folder is emptied before
        /// copying, so files the new source no longer references do not remain.
        /// </summary>
        public void overwriteImport(string srcPath, string dstPath)
        {
            if (!IsEnabled()) return;

            if (!IsLive2DModel(srcPath))
            {
                return;
            }
            if (!IsLive2DModel(dstPath))
            {
                return;
            }

            // 以前の同名ファイルを削除する。
            EmptyDirectory(Path.GetDirectoryName(dstPath));

            CopyFiles(srcPath, dstPath);
        }

        /// <summary>
        /// Returns null when the runtime is disabled or either path is not a model file. An item
        /// already in the catalog for dstPath is reused as is. Otherwise a new item is named after
        /// the model, keeps srcPath for re-import, takes defaults from the source model and is
        /// added without overwriting. Files are copied in both cases.
        /// </summary>
        public static Live2D import(string srcPath, string dstPath)
        {
            if (!IsEnabled()) return null;

            if (!IsLive2DModel(srcPath))
            {
                return null;
            }

            if (!IsLive2DModel(dstPath))
            {
                return null;
            }

            Live2D item = null;

            // 同名データが登録済みかチェック
            item = Catalog.sInstance.getItemFromPath(dstPath, true) as Live2D;

            // 登録されていなかったら作る
            if (item == null)
            {
                item = new Live2D();

                item.setPath(dstPath);

                // nameにベース名を入れておく。
                item.name = GetModelBaseName(dstPath);

                // 読み込みパスを保存
                item._importPath = srcPath;

                // 読み込んで基本パラメタを決める.
                item.ApplyModelDefaults(srcPath);

                Catalog.sInstance.addItem(item, Catalog.OVERWRITE_RULES.NEVER);
            }

            // ファイルコピー
            item?.CopyFiles(srcPath, dstPath);

            return item;
        }

        /// <summary>
        /// Returns the referenced names, as the model lists them, of existing files whose size can
        /// be read and is at or above limit in width or height. Files whose size cannot be read are
        /// skipped.
        /// </summary>
        public static List<string> GetOversizeTextureFiles(string srcModelPath, int limit = (int)MaxTextureSize)
        {
            List<string> result = new List<string>();

            if (!IsLive2DModel(srcModelPath))
            {
                return result;
            }

            string srcDir = Path.GetDirectoryName(srcModelPath);

            List<string> usedFileNames;
            using (Live2DInstance inst = new Live2DInstance(srcModelPath, 1.0f))
            {
                usedFileNames = inst.GetUsedFileNames();
            }

            // モデルファイルで参照されるファイル
            if (usedFileNames != null)
            {
                foreach (var used in usedFileNames)
                {
                    var srcPath2 = Path.Combine(srcDir, used);
                    // テクスチャサイズ
                    if (File.Exists(srcPath2))
                    {
                        int w, h;
                        bool ret = Misc.GetImageSize(srcPath2, out w, out h);
                        if (ret)
                        {
                            // With the default limit of 8192, a texture exactly 8192 pixels wide
                            // or high is reported.
                            if (w >= limit || h >= limit)
                            {
                                result.Add(used);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only a non-null answer from checkReImportPath replaces the stored import path. Nothing
        /// is copied here.
        /// </summary>
        public override void ChangeReImportPath()
        {
            if (!IsEnabled()) return;

            string reImportPath = checkReImportPath(_importPath, filter, true);
            if (reImportPath == null)
            {
                return;
            }

            _importPath = reImportPath;
        }

        /// <summary>
        /// After a new path is accepted, the destination folder is emptied and refilled from it,
        /// textures are reloaded under their derived GUIDs, and then the thumbnail is invalidated.
        /// </summary>
        public override void reImport()
        {
            if (!IsEnabled())
                return;

            string reImportPath = checkReImportPath(_importPath, filter, false);
            if (reImportPath == null)
            {
                return;
            }

            _importPath = reImportPath;

            overwriteImport(_importPath, _modelPath);

            //再インポートのタイミングで、インポートしたテクスチャを差し替える
            ReloadTextures();

            // サムネイル再生成
            invalidateThumbnail();
        }

        /// <summary>
        /// Cache of the file names the model references, relative to the model's folder. Null means
        /// not yet loaded.
        /// </summary>
        private List<string> _usedFileNames = null;
        /// <summary>
        /// Base paths plus each referenced file resolved against the model's folder.
        /// </summary>
        public override string[] getPathList()
        {
            UpdateUsedFileNames(_modelPath);

            string srcDir = Path.GetDirectoryName(_modelPath);
            List<string> paths = new List<string>(base.getPathList());
            if (_usedFileNames != null)
            {
                foreach (var used in _usedFileNames)
                {
                    paths.Add(Path.Combine(srcDir, used));
                }
            }
            return paths.ToArray();
        }

        /// <summary>
        /// After the base copy, referenced files are copied from the source model's folder to the
        /// destination's folder. The model path is read before the base call runs. Nothing is
        /// copied when both folders match ignoring case. Otherwise missing sources, targets outside
        /// the destination folder and existing targets without inIsOverwrite are skipped.
        /// </summary>
        public override void CopySourceResourceFile(string srcPath, string dstPath = null, bool inIsOverwrite = false, bool inIsExistFileRename = false)
        {
            var source = _modelPath;

            base.CopySourceResourceFile(srcPath, dstPath, inIsOverwrite, inIsExistFileRename);

            if (!IsEnabled()) return;

            // パスを結合
            var src = Path.Combine(srcPath, source);
            // With no dstPath, the model's own relative path is the destination.
            var dst = dstPath == null ? source : dstPath;

            // フォルダを取得
            string srcDir = Path.GetDirectoryName(FileUtil.GetFullPath(src, true));
            string dstDir = Path.GetDirectoryName(FileUtil.GetFullPath(dst, true));

            // フォルダが一致する場合は、ファイルのコピー処理は行わない
            if (srcDir.ToUpper() == dstDir.ToUpper())
            {
                return;
            }

            // 使用ファイルリストを取得
            UpdateUsedFileNames(src);

            // モデルファイルで参照されるファイル
            foreach (var used in _usedFileNames)
            {
                var srcPath2 = Path.Combine(srcDir, used);

                // ファイルが存在しない場合コピー処理は行わない
                if (!File.Exists(srcPath2))
                {
                    continue;
                }

                var dstPath2 = Path.Combine(dstDir, used);

                // コピー先フォルダの外を指す場合はコピーしない
                if (!IsInsideDirectory(dstDir, dstPath2))
                {
                    continue;
                }

                // ファイルが存在する且つ上書き時出ない場合、ファイルは上書きしない
                if (!inIsOverwrite && File.Exists(dstPath2))
                {
                    continue;
                }

                // ファイルのコピー
                FileCopy(srcPath2, dstPath2, inIsOverwrite);
            }
        }

        /// <summary>
        /// An empty modelPath falls back to the resource path; a missing file changes nothing.
        /// </summary>
        private void ApplyModelDefaults(string modelPath)
        {
            if (string.IsNullOrEmpty(modelPath))
            {
                modelPath = path;
            }
            if (FileUtil.Exists(modelPath))
            {
                using (Live2DInstance inst = new Live2DInstance(modelPath, 1.0f))
                {
                    inst.LoadModel();

                    // Breath パラメータが未登録なら自動追加する。
                    var breathEntries = _breathInfo.GetEntries();
                    // An existing ParamBreath entry is kept, so these defaults never replace
                    // values already set.
                    var hasBreathEntry = breathEntries.Any(e => e.Id == "ParamBreath");
                    if (!hasBreathEntry)
                    {
                        // The new entry is centred on the parameter's range and swings over half
                        // of it. For Min -1 and Max 1, Center is 0 and Amplitude is 1; for Min 0
                        // and Max 1, Center is 0.5 and Amplitude is 0.5.
                        var paramBreath = inst.GetParameterList().FirstOrDefault(param => param.Id == "ParamBreath");
                        if (paramBreath != null)
                        {
                            var breathEntry = new BreathEntry
                            {
                                Id = "ParamBreath",
                                Center = (paramBreath.Max + paramBreath.Min) / 2.0f,
                                Amplitude = (paramBreath.Max - paramBreath.Min) / 2.0f,
                                Frequency = 3.0f,
                            };
                            breathEntries.Add(breathEntry);
                            _breathInfo.SetEntries(breathEntries);
                        }
                    }

                    // 現在の CanvasScale を初期値として、エンジン経由で上限に収まるよう補正する。
                    float scale = CanvasScale;
                    // CanvasScale is updated, with the value written back, only when the clamp
                    // call returns true.
                    if (inst.ClampCanvasScale(ref scale))
                    {
                        CanvasScale = scale;
                    }
                }
            }
        }

        // モデル GUID の末尾 2 バイトに (textureIndex + 1) & 0xFFFF を LE で書き込む。
        private static Guid DeriveTextureGuid(Guid modelGuid, int textureIndex)
        {
            // Bytes 14 and 15 are the last two bytes of the GUID and print in order at the end of
            // its N string. Texture index 0 writes 1 and 0, so the string ends in 0100. Index 300
            // writes 301 as 0x2D then 0x01. Index 65535 wraps to 0 and 0.
            var bytes = modelGuid.ToByteArray();
            bytes[14] = (byte)(((textureIndex + 1) >> 0) & 0xFF);
            bytes[15] = (byte)(((textureIndex + 1) >> 8) & 0xFF);
            return new Guid(bytes);
        }

        /// <summary>
        /// Public entry point to the same derivation for callers outside the class.
        /// </summary>
        public static Guid DeriveTextureGuidPublic(Guid modelGuid, int textureIndex)
        {
            return DeriveTextureGuid(modelGuid, textureIndex);
        }

        // 使用ファイルのうち画像ファイルを順序通りに列挙する。
        private IEnumerable<string> GetTextureFileNamesInOrder()
        {
            // Because this is an iterator, the cache is filled when enumeration starts, not when
            // the method is called.
            UpdateUsedFileNames(_modelPath);
            if (_usedFileNames == null) yield break;
            foreach (var fn in _usedFileNames)
            {
                // 拡張子で識別。対象は PNG / JPEG。
                var ext = Path.GetExtension(fn);
                // Only the extension decides. Names are yielded in the order the model lists them,
                // and that order fixes each texture's index.
                if (string.Equals(ext, ".png",  StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(ext, ".jpg",  StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
                {
                    yield return fn;
                }
            }
        }

        /// <summary>
        /// Excluded from YAML serialization; this resource always reports that it can be converted.
        /// </summary>
        [YamlIgnore]
        public override bool ConvertableToInternalFormat
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Order matters: textures first in index order, then the model file, then every other
        /// referenced file. Images are skipped in the last loop, so none appears twice.
        /// </summary>
        public override System.Collections.Generic.List<string> getRelatedFiles()
        {
            var result = new System.Collections.Generic.List<string>();
            string srcDir = Path.GetDirectoryName(_modelPath);

            // テクスチャをテクスチャ index 順で並べる。
            foreach (var fn in GetTextureFileNamesInOrder())
            {
                result.Add(Path.Combine(srcDir, fn));
            }

            // モデルファイルを追加
            result.Add(_modelPath);

            // 画像以外の参照ファイルを追加
            UpdateUsedFileNames(_modelPath);
            if (_usedFileNames != null)
            {
                foreach (var used in _usedFileNames)
                {
                    var ext = Path.GetExtension(used);
                    if (string.Equals(ext, ".png",  StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(ext, ".jpg",  StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(ext, ".jpeg", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    result.Add(Path.Combine(srcDir, used));
                }
            }

            return result;
        }

        public override Dictionary<string, string> getInternalFormatFilePath()
        {
            var dicFilePath = new Dictionary<string, string>();
            // Without a model GUID no texture GUIDs can be derived, so the map stays empty.
            if (guId == Guid.Empty) return dicFilePath;

            string srcDir = Path.GetDirectoryName(_modelPath);

            // getRelatedFiles と同じ順序でテクスチャの GUID を割り当てる。
            int texIndex = 0;
            foreach (var fn in GetTextureFileNamesInOrder())
            {
                var srcPath = Path.Combine(srcDir, fn);
                var texGuid = DeriveTextureGuid(guId, texIndex);
                var guidStr = texGuid.ToString("N").ToLower();
                // Maps each texture source path to a relative target under library\assets\pc. The
                // subfolder is named by the first two hex characters of the lowercase GUID, and
                // the file is named guid.kast.
                dicFilePath[srcPath] = $".\\library\\assets\\pc\\{guidStr.Substring(0, 2)}\\{guidStr}.kast";
                ++texIndex;
            }

            return dicFilePath;
        }

        public override void ConvertInternalFormatPreProcess()
        {
            // Asset レジストリへテクスチャ GUID を登録する。
            RegisterTextures();
        }

        /// <summary>
        /// テクスチャの GUID を Asset レジストリへ登録する。
        /// getInternalFormatFilePath と同じ GUID 派生アルゴリズムを使う。
        /// </summary>
        public void RegisterTextures()
        {
            if (guId == Guid.Empty) return;

            // Reuses the map and recovers each GUID from the target file name. Backslashes become
            // the platform separator so the file name is found on any OS. Only names that parse in
            // N format are registered, as straight alpha with repeat wrapping on both axes.
            var dic = getInternalFormatFilePath();
            foreach (var kv in dic)
            {
                Guid texGuid;
                if (Guid.TryParseExact(Path.GetFileNameWithoutExtension(kv.Value.Replace('\\', Path.DirectorySeparatorChar)), "N", out texGuid))
                {
                    Asset.registerUncatalogedTexture(kv.Key, texGuid, PREMULTIPLIEDTYPE.kStraight, WRAPTYPE.kREPEAT, WRAPTYPE.kREPEAT);
                }
            }
        }

        /// <summary>
        /// モデルが参照するテクスチャを読み込み直す。
        /// getInternalFormatFilePath と同じ GUID 派生アルゴリズムを使う。
        /// </summary>
        public void ReloadTextures()
        {
            // Uses the same index order and GUID derivation as registration, so each reload
            // targets the GUID its texture was registered under. A disabled runtime or an empty
            // GUID does nothing.
            if (!IsEnabled()) return;

            if (guId == Guid.Empty) return;

            string srcDir = Path.GetDirectoryName(_modelPath);

            int texIndex = 0;
            foreach (var fn in GetTextureFileNamesInOrder())
            {
                var srcPath = Path.Combine(srcDir, fn);
                var texGuid = DeriveTextureGuid(guId, texIndex);
                Asset.reloadUncatalogedTexture(srcPath, texGuid);
                ++texIndex;
            }
        }
    }
}
