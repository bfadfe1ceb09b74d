/*
 * Describes a particle effect resource held in the catalog. It covers its binary record (prewarm
 * delay, battle and light settings, reimport source path, environment flag, emitter-control flag
 * and scale), the effect file it points to, and the texture files that file references. References
 * come from `texture` lines in .ptcl text files or from name tables in the binary header of other
 * effect files. They are cached in fileNameList until a reimport clears it. Import, reload, export
 * and copy all go through importReferenceFiles, so referenced files are placed relative to the
 * effect file's folder. Reimport compares path lists before and after, deletes files no catalog
 * item still lists, and prunes the folders it emptied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using Mellero.Common;
using Mellero.Common.Rom;
using Mellero.Common.GameData;
using Microsoft.Xna.Framework;
using SharpZalvabexMath;
using SharpZalvabexGfx;
using YamlDotNet.Serialization;
using System.Runtime.ExceptionServices;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// パーティクル
    /// </summary>
    public class Particle : ResourceItem
    {
        /// <summary>
        /// 発動遅延時間
        /// </summary>
        public float prewarm = 0;

        /// <summary>
        /// バトルの環境パーティクルとして使用するか(SF3.0以前用)
        /// </summary>
        public bool useEnvEffect = false;

        /// <summary>
        /// 参照ファイルパスリスト（遅延実行用に使用）
        /// </summary>
        List<string> fileNameList = null;

        /// <summary>
        /// バトル設定
        /// </summary>
        public ParticleBattleSetting btlSetting = new ParticleBattleSetting();
        /// <summary>
        /// ライト設定
        /// </summary>
        public ParticleLightSetting lgtSetting = new ParticleLightSetting();
        /// <summary>
        /// 再インポート元ファイルのフルパス
        /// </summary>

        public string importPath = "";

        #region プロパティ
        /// <summary>
        /// 再インポート元ファイルのフルパス
        /// </summary>
        public override string ImportPath
        {
            // ImportPath and the importPath field share one storage, and the field is what load,
            // save, reImportCore and reload read and write.
            get { return importPath; }
            set { importPath = value; }
        }

        /// <summary>
        /// 発動遅延時間
        /// </summary>
        [YamlIgnore]
        public float Prewarm
        {
            // Prewarm only wraps the prewarm field, which load and save handle directly; the
            // property itself is marked YamlIgnore.
            get { return this.prewarm; }
            set { this.prewarm = value; }
        }

        /// <summary>
        /// バトルの環境パーティクルとして使用するか
        /// </summary>
        [YamlIgnore]
        public bool UseEnvEffect
        {
            // UseEnvEffect wraps useEnvEffect, which is stored right after importPath in the
            // binary record.
            get { return this.useEnvEffect; }
            set { this.useEnvEffect = value; }
        }

        /// <summary>
        /// エミッター制御を使用するか
        /// </summary>
        public bool UseEmitterControl { get; set; }

        /// <summary>
        /// バトル時のSE
        /// </summary>
        [YamlIgnore]
        public System.Guid BattleSettingSE
        {
            // The Battle* properties read and write members of the shared btlSetting instance, so
            // edits through them show up in the chunk that save writes.
            get { return this.btlSetting.se; }
            set { this.btlSetting.se = value; }
        }

        /// <summary>
        /// バトル時のSE再生タイミング
        /// </summary>
        [YamlIgnore]
        public float BattleSettingSoundTiming
        {
            get { return this.btlSetting.soundTiming; }
            set { this.btlSetting.soundTiming = value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生時間
        /// </summary>
        [YamlIgnore]
        public float BattleSettingTime
        {
            get { return this.btlSetting.time; }
            set { this.btlSetting.time = value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生開始
        /// </summary>
        [YamlIgnore]
        public int BattleSettingStart
        {
            // Start, end and direction are exposed as int and cast to and from
            // ParticleBattleSetting.TargetType. The setter does no range check, so any int is
            // stored as an enum value even when no named member matches it.
            get { return (int)this.btlSetting.start; }
            set { this.btlSetting.start = (ParticleBattleSetting.TargetType)value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生位置オフセットX
        /// </summary>
        [YamlIgnore]
        public float BattleSettingStartOffsetX
        {
            // Each offset property edits a single component of btlSetting.startOffset and leaves
            // the other two as they were.
            get { return this.btlSetting.startOffset.X; }
            set { this.btlSetting.startOffset.X = value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生位置オフセットY
        /// </summary>
        [YamlIgnore]
        public float BattleSettingStartOffsetY
        {
            get { return this.btlSetting.startOffset.Y; }
            set { this.btlSetting.startOffset.Y = value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生位置オフセットZ
        /// </summary>
        [YamlIgnore]
        public float BattleSettingStartOffsetZ
        {
            get { return this.btlSetting.startOffset.Z; }
            set { this.btlSetting.startOffset.Z = value; }
        }

        /// <summary>
        /// バトル時のエフェクト再生終了
        /// </summary>
        [YamlIgnore]
        public int BattleSettingEnd
        {
            get { return (int)this.btlSetting.end; }
            set { this.btlSetting.end = (ParticleBattleSetting.TargetType)value; }
        }

        /// <summary>
        /// バトル時の方向（退場）
        /// </summary>
        [YamlIgnore]
        public int BattleSettingDirection
        {
            get { return (int)this.btlSetting.direction; }
            set { this.btlSetting.direction = (ParticleBattleSetting.TargetType)value; }
        }

        /// <summary>
        /// バトル時の生成タイプ
        /// </summary>
        [YamlIgnore]
        public int BattleSettingGeneration
        {
            // The generation type uses the same int-to-enum cast, here to
            // ParticleBattleSetting.GenerateType.
            get { return (int)this.btlSetting.genType; }
            set { this.btlSetting.genType = (ParticleBattleSetting.GenerateType)value; }
        }

        /// <summary>
        /// バトル時のパーティクルチェイン時のチェイン先のエフェクトGUID
        /// </summary>
        [YamlIgnore]
        public Guid BattleSettingChainTarget
        {
            // The chain target is kept as a raw Guid. ChangeId does not remap it; only the SE GUID
            // is remapped there.
            get { return this.btlSetting.chainTarget; }
            set { this.btlSetting.chainTarget = value; }
        }

        /// <summary>
        /// バトル時のパーティクルチェインの再生タイミング
        /// </summary>
        [YamlIgnore]
        public float BattleSettingChainTiming
        {
            get { return this.btlSetting.chainTiming; }
            set { this.btlSetting.chainTiming = value; }
        }

        /// <summary>
        /// 画面を揺らす強度
        /// </summary>
        [YamlIgnore]
        public int BattleSettingShakeForce
        {
            get { return this.btlSetting.shakeForce; }
            set { this.btlSetting.shakeForce = value; }
        }

        /// <summary>
        /// 画面を揺らすタイミング
        /// </summary>
        [YamlIgnore]
        public float BattleSettingShakeTiming
        {
            get { return this.btlSetting.shakeTiming; }
            set { this.btlSetting.shakeTiming = value; }
        }

        /// <summary>
        /// 画面を揺らす時間
        /// </summary>
        [YamlIgnore]
        public float BattleSettingShakeLength
        {
            get { return this.btlSetting.shakeLength; }
            set { this.btlSetting.shakeLength = value; }
        }

        /// <summary>
        /// ダメージタイミング
        /// </summary>
        [YamlIgnore]
        public float BattleSettingDamageTiming
        {
            get { return this.btlSetting.damageTiming; }
            set { this.btlSetting.damageTiming = value; }
        }

        /// <summary>
        /// ガードタイミング
        /// </summary>
        [YamlIgnore]
        public float BattleSettingGuardTiming
        {
            get { return this.btlSetting.guardTiming; }
            set { this.btlSetting.guardTiming = value; }
        }

        /// <summary>
        /// ライトの再生位置X
        /// </summary>
        [YamlIgnore]
        public float LightPosX
        {
            // The Light* properties edit the shared lgtSetting instance, which save writes as its
            // own chunk after useEnvEffect.
            get { return this.lgtSetting.pos.X; }
            set { this.lgtSetting.pos.X = value; }
        }

        /// <summary>
        /// ライトの再生位置Y
        /// </summary>
        [YamlIgnore]
        public float LightPosY
        {
            get { return this.lgtSetting.pos.Y; }
            set { this.lgtSetting.pos.Y = value; }
        }

        /// <summary>
        /// ライトの再生位置Z
        /// </summary>
        [YamlIgnore]
        public float LightPosZ
        {
            get { return this.lgtSetting.pos.Z; }
            set { this.lgtSetting.pos.Z = value; }
        }

        /// <summary>
        /// ライトの色
        /// </summary>
        [YamlIgnore]
        public System.Drawing.Color LightColor
        {
            // The color is converted through Util on every get and set: System.Drawing.Color on
            // the property side, the XNA color inside lgtSetting.
            get { return Util.ToDrawingColor(this.lgtSetting.color); }
            set { this.lgtSetting.color = Util.ToXnaColor(value); }
        }

        /// <summary>
        /// ライトの強度
        /// </summary>
        [YamlIgnore]
        public float LightForce
        {
            get { return this.lgtSetting.intensity; }
            set { this.lgtSetting.intensity = value; }
        }

        /// <summary>
        /// ライトの影響範囲
        /// </summary>
        [YamlIgnore]
        public float LightRadius
        {
            get { return this.lgtSetting.radius; }
            set { this.lgtSetting.radius = value; }
        }

        /// <summary>
        /// ライトフェードインタイミング
        /// </summary>
        [YamlIgnore]
        public float LightFadeInStart
        {
            get { return this.lgtSetting.fadeInStart; }
            set { this.lgtSetting.fadeInStart = value; }
        }

        /// <summary>
        /// ライトフェードイン時間
        /// </summary>
        [YamlIgnore]
        public float LightFadeInTime
        {
            get { return this.lgtSetting.fadeIntime; }
            set { this.lgtSetting.fadeIntime = value; }
        }

        /// <summary>
        /// ライトフェードアウトタイミング
        /// </summary>
        [YamlIgnore]
        public float LightFadeOutStart
        {
            get { return this.lgtSetting.fadeOutStart; }
            set { this.lgtSetting.fadeOutStart = value; }
        }

        /// <summary>
        /// ライトフェードアウト時間
        /// </summary>
        [YamlIgnore]
        public float LightFadeOutTime
        {
            get { return this.lgtSetting.fadeOuttime; }
            set { this.lgtSetting.fadeOuttime = value; }
        }

        #endregion

        /// <summary>
        /// Dialog filter passed to checkReImportPath, which offers .ptcl and .efk files when a new
        /// source is picked.
        /// </summary>
        string filter = "particle|*.ptcl;*.efk";
        /// <summary>
        /// エラー発生有無の取得実処理
        /// </summary>
        /// <param name="inCheckDispOnly">表示だけのチェック</param>
        /// <returns></returns>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            // An error means some listed path is non-empty and missing. For a system resource
            // (isSystemId on dlcGuid), a missing path is retried relative to the project
            // directory. Finding it there returns false at once, without checking the remaining
            // paths.
            var systemRes = Catalog.isSystemId(this.dlcGuid);
            foreach (var path in getPathList())
            {
                if (!string.IsNullOrEmpty(path) && !FileUtil.Exists(path))
                {
                    if (systemRes)
                    {
                        // Any exception while building or probing the project-relative path is
                        // swallowed, and that path then falls through to reporting an error.
                        try
                        {
                            if (FileUtil.Exists(Path.Combine(Catalog.sInstance.ProjectDir, path)))
                            {
                                return false;
                            }
                        }
                        catch (Exception) { }
                    }
                    return true;
                }
            }
            // Empty or null entries are skipped, so an item with no files reports no error.
            return false;
        }

        /// <summary>
        /// エフェクトの大きさの倍率
        /// </summary>
        public float Scale { get; set; } = 1f;

        /// <summary>
        /// Nothing runs beyond the base constructor. Field initializers give prewarm 0, Scale 1 and
        /// fresh battle and light settings.
        /// </summary>
        public Particle() : base()
        {
        }

        //データの読み込み
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            // Fields after the base record are read in a fixed order that save must match, and
            // prewarm is always expected.
            prewarm = reader.ReadSingle();//ver2.7～

            // ver2.8以降保存用に情報追加
            if (Util.isEndOfStream(reader)) return;
            // Every later field is guarded by an end-of-stream check. A shorter record stops early
            // and leaves the remaining members at their initial values; for example, a record
            // ending after prewarm keeps default battle and light settings and Scale 1.
            Rom.RomItem.readChunk(reader, btlSetting);

            if (Util.isEndOfStream(reader)) return;
            // ReadString expects the length-prefixed string that BinaryWriter.Write(string)
            // produces in save.
            importPath = reader.ReadString();

            if (Util.isEndOfStream(reader)) return;
            // The load-test registration that follows runs only when the record got at least as
            // far as this flag.
            useEnvEffect = reader.ReadBoolean();

            //ロードテスト用のリソースを更新
            SharpZalvabexGfx.GfxTest.addParticleResourceForLoadTest(path);

            if (Util.isEndOfStream(reader)) return;
            // The light chunk uses the same readChunk framing as the battle chunk.
            Rom.RomItem.readChunk(reader, lgtSetting);

            if (Util.isEndOfStream(reader)) return;
            // The emitter-control flag is read before the final end-of-stream check, so a record
            // ending here keeps Scale at 1.
            UseEmitterControl = reader.ReadBoolean();
            if (Util.isEndOfStream(reader)) return;

            // Scale is the last field in the record and is later passed to
            // ParticleInstance.setScale.
            Scale = reader.ReadSingle();
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);
            // The write order mirrors load exactly: prewarm, battle chunk, importPath,
            // useEnvEffect, light chunk, UseEmitterControl, Scale. Every field is written, so data
            // saved here carries everything load looks for.
            writer.Write(prewarm);//ver2.7～

            // writeChunk pairs with readChunk in load; the two settings objects are framed the
            // same way.
            Rom.RomItem.writeChunk(writer, btlSetting);
            // BinaryWriter.Write(string) length-prefixes the text, which matches reader.ReadString
            // in load.
            writer.Write(importPath);
            writer.Write(useEnvEffect);
            //ロードテスト用のリソースは保存しない
            Rom.RomItem.writeChunk(writer, lgtSetting);
            writer.Write(UseEmitterControl);
            writer.Write(Scale);
        }

        /// <summary>
        /// 使用中のリソースを保存する
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="inIncludeChildUseRomGUID">内部で参照しているリソースを含めるか</param>
        [HandleProcessCorruptedStateExceptions]
        public override void saveUsedGUID(System.IO.BinaryWriter writer, bool inIncludeChildUseRomGUID)
        {
            // Base GUIDs are written first, then this item's SE and texture GUIDs are appended to
            // the same stream.
            base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
            // Everything after the base call sits in a try whose catch swallows all exceptions.
            // With HandleProcessCorruptedStateExceptions on .NET Framework this includes
            // corrupted-state exceptions such as access violations, so a failure only cuts the
            // GUID list short.
            try
            {
                //SE
                if (btlSetting.se != Guid.Empty)
                {
                    // The SE GUID is written as its 16 raw bytes, the same form used for texture
                    // GUIDs below.
                    writer.Write(btlSetting.se.ToByteArray());
                }

                // When the effect file is not on disk, only the SE GUID is recorded.
                if (!File.Exists(path))
                {
                    return;
                }

                // Only .ptcl files contribute texture GUIDs here; other effect formats add nothing
                // beyond the SE.
                if (System.IO.Path.GetExtension(path).ToUpper() == ".PTCL")
                {
                    // sReferenceLoad chooses between scanning the file as text and loading it
                    // through ParticleInstance to walk its material tree.
                    if (sReferenceLoad)
                    {
                        saveUsedTextureGUID(writer, path);
                    }
                    else
                    {
                        saveUsedTextureGUID(writer);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the file line by line, split on single spaces. A line counts only with at least
        /// three parts and a first part exactly "texture". For "texture X Y", X is written as 16
        /// bytes if Guid.TryParse accepts it, and unparsable values are skipped.
        /// </summary>
        private static void saveUsedTextureGUID(BinaryWriter writer, string path)
        {
            if (!File.Exists(path)) return;

            using (var sr = Util.file.getStreamReader(path))
            {
                while (!sr.EndOfStream)
                {
                    string[] line = sr.ReadLine().Split(' ');
                    //先頭の文字列が"texture"なら処理を行う
                    if (line.Length > 2 && line[0] == "texture")
                    {
                        Guid guid;
                        if (Guid.TryParse(line[1], out guid))
                        {
                            writer.Write(guid.ToByteArray());
                        }
                    }
                }
            }
        }

        private void saveUsedTextureGUID(BinaryWriter writer)
        {
            // Loads the effect with display ID 0 and visits each top-level def from getLegacyRoot,
            // releasing the instance afterward. A null root writes nothing.
            var instance = new ParticleInstance(this.path, 0);
            var root = instance.getLegacyRoot();
            if (root != null)
            {
                for (var def = root.getFirstDef(); def != null; def = def.getNextSibling())
                {
                    // Each top-level def starts a depth-first walk that writes material GUIDs for
                    // it and its descendants.
                    saveUsedGUID(writer, def, option);
                }
            }
            instance.Release();
        }
        private void saveUsedGUID(BinaryWriter writer, LegacyParticleDef def, Option option)
        {
            // The material is disposed when the using block ends, which happens only after all
            // children have been visited.
            using (var m = def.getMaterial())
            {
                if (m != null)
                {
                    //マテリアル
                    Material.saveUsedGUID(writer, m);
                }

                //子のエフェクトも登録
                for (var child = def.getFirstChild(); child != null; child = child.getNextSibling())
                {
                    // Children use the same recursion, so defs nested at any depth contribute
                    // their materials.
                    saveUsedGUID(writer, child, option);
                }
            }
        }

        /// <summary>
        /// 関連ファイルリストを返す
        /// </summary>
        /// <returns></returns>
        public override string[] getPathList()
        {
            // Starts from the base list and appends each reference that
            // FileUtil.TryGetReferenceFullPath resolves against the effect file's folder;
            // unresolved references are dropped. IsErrorImp and reImportCore consume this list.
            var datas = base.getPathList();
            var list = getReferenceFilePathList();
            if (list.Count == 0)
            {
                // With no references, the base array is returned unchanged rather than copied.
                return datas;
            }

            // The capacity is the largest possible size, base entries plus every reference.
            var ret = new List<string>(datas.Length + list.Count);
            ret.AddRange(datas);

            string dir = Path.GetDirectoryName(this.path);

            foreach (var fileName in list)
            {
                string getFile;
                if (FileUtil.TryGetReferenceFullPath(dir, fileName, out getFile))
                {
                    ret.Add(getFile);
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// 参照ファイルをコピーする
        /// </summary>
        /// <param name="inSrcBasePath">コピー元ベースパス(プロジェクトファイルがあるパスなど)</param>
        /// <param name="inSrcPath">コピー元(上書きの場合はこちらも)のパス</param>
        /// <param name="inDstPath">コピー先のパス</param>
        /// <param name="inIsOverwrite">上書きするかどうか</param>
        /// <param name="inIsExistFileRename">同じファイル名がある場合はリネームするかどうか</param>
        public void CopyReferenceFiles(string inSrcBasePath, string inSrcPath, string inDstPath,
                                        bool inIsOverwrite, bool inIsExistFileRename)
        {
            // The source effect path is inSrcBasePath joined with inSrcPath, so a rooted inSrcPath
            // makes Path.Combine ignore the base. The destination folder is that of inDstPath, or
            // of this.path when inDstPath is null.
            Particle.importReferenceFiles(Path.Combine(inSrcBasePath, inSrcPath), 
                Path.GetDirectoryName(inDstPath ?? this.path), inIsOverwrite, inIsExistFileRename);
        }

        public override void CopySourceResourceFile(string inSrcPath, string inDstPath = null, bool inIsOverwrite = false, bool inIsExistFileRename = false)
        {
            // The base class copies the main file first, then referenced files are copied with the
            // same overwrite and rename flags.
            base.CopySourceResourceFile(inSrcPath, inDstPath, inIsOverwrite, inIsExistFileRename);
            // Here inSrcPath becomes the base and this.path the relative part of the source effect
            // location.
            this.CopyReferenceFiles(inSrcPath, this.path, inDstPath, inIsOverwrite, inIsExistFileRename);
        }
        /// <summary>
		/// インポート先のパスを作成する
		/// </summary>
		/// <param name="srcpath"></param>
		/// <returns></returns>
		public static string makeCreatePath(string srcpath, bool overwrite = false)
        {
            // Delegates to the shared ResourceItem helper with the Particle type, passing
            // overwrite through.
            return ResourceItem.makeCreateFilePath(typeof(Particle), srcpath, overwrite);
        }

        /// <summary>
        /// パーティクルファイルを名称 createpathへコピー、参照するファイルもコピー
        /// 再登録する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static Particle import(string path, string createpath)
        {
            // The destination folder is created before the copy, and the effect file replaces any
            // existing file at createpath.
            string dir = Path.GetDirectoryName(createpath);
            Directory.CreateDirectory(dir);
            // The copy must happen before the item is built, because setPath and later reference
            // lookups read the file at createpath.
            File.Copy(path, createpath, true);

            //参照ファイルも無条件でコピー
            importReferenceFiles(path, dir);

            // Builds the catalog item after all files are in place.
            var particle = new Particle();
            particle.setPath(createpath);
            // The name comes from the destination folder, not the file. For example, createpath
            // "fx/Fire/a.efk" gives the name "Fire".
            particle.name = Path.GetFileName(dir);
            // importPath remembers the original source so reImport and reload can copy from it
            // again.
            particle.importPath = path;

            // Registered with OVERWRITE_RULES.NEVER and then returned to the caller.
            Catalog.sInstance.addItem(particle, Catalog.OVERWRITE_RULES.NEVER);
            return particle;
        }

        public override void ChangeReImportPath()
        {
            // Asks checkReImportPath for a new source with the last argument true, and only
            // records the answer; no files are copied. A null answer leaves importPath unchanged.
            var newFile = checkReImportPath(importPath, filter, true);
            if (newFile == null) return;

            importPath = newFile;
        }

        public override void reImport()
        {
            // Same lookup with false. A non-null result runs the full copy, reload and cleanup in
            // reImportCore.
            var newFile = checkReImportPath(importPath, filter, false);
            if (newFile == null) return;

            reImportCore(newFile);
        }

        private void reImportCore(string inImportPath)
        {
            // Snapshots the current files as lower-cased full paths, so the later removals match
            // regardless of case or relative form.
            var beforeRemoveFileList = new List<string>();
            foreach (var file in getPathList())
            {
                beforeRemoveFileList.Add(Path.GetFullPath(file).ToLower());
            }

            // importPath is set before the copy, because reload reads it to copy reference files
            // from the new source.
            importPath = inImportPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The new source overwrites the effect file at its existing catalog path, so the
            // item's path does not change.
            File.Copy(importPath, path, true);

            //別途エフェクトが参照しているファイルもコピー
            fileNameList = null;
            // Clearing fileNameList forces getReferenceFilePathList to reparse the new file on the
            // next getPathList call.
            reload();

            // Files the new version still uses are removed from the snapshot, leaving only files
            // the old version alone referenced.
            foreach (var file in getPathList())
            {
                beforeRemoveFileList.Remove(Path.GetFullPath(file).ToLower());
            }

            // When the old and new versions share every file, there is nothing to delete.
            if (beforeRemoveFileList.Count == 0)
            {
                return;
            }

            // A leftover file is also kept if any catalog resource, this one included, lists it.
            // The scan returns as soon as nothing is left to delete.
            foreach (var item in Catalog.sInstance.getFilteredItemList<ResourceItem>())
            {
                foreach (var file in item.getPathList())
                {
                    beforeRemoveFileList.Remove(Path.GetFullPath(file).ToLower());
                    if (beforeRemoveFileList.Count == 0)
                    {
                        return;
                    }
                }
            }

            var checkFolderList = new List<string>();

            // Remaining files are deleted, and each containing folder is collected once for the
            // empty-folder pass.
            foreach (var file in beforeRemoveFileList)
            {
                Util.DeleteFile(file);
                var d = Path.GetDirectoryName(file);
                if (!checkFolderList.Contains(d))
                {
                    checkFolderList.Add(d);
                }
            }

            // The stop folder is the effect file's own folder, lower-cased to match the
            // lower-cased paths collected above.
            var deleteStopDir = Path.GetDirectoryName(Path.GetFullPath(this.path)).ToLower();

            //空になったフォルダ削除
            foreach (var folder in checkFolderList)
            {
                var checkDir = folder;
                // Walks upward from each emptied folder while Util.DeleteFolder(…, false)
                // succeeds. For an effect in .../fx/a, deleting .../fx/a/tex/x.png tries to remove
                // tex, then stops at .../fx/a.
                while (true)
                {
                    // The stop-folder test comes first, so the effect's own folder is never passed
                    // to DeleteFolder.
                    if (deleteStopDir == checkDir || !Util.DeleteFolder(checkDir, false))
                    {
                        break;
                    }
                    checkDir = Path.GetDirectoryName(checkDir);
                }
            }
        }

        public override void reload()
        {
            // preReimport and postReimport for this path bracket the whole reload, including the
            // reference copy and the thumbnail refresh.
            ParticleRoot.preReimport(this.path);
            // Reference files are copied from the import source into the effect's folder on every
            // reload, with overwrite on by default.
            importReferenceFiles(importPath, System.IO.Path.GetDirectoryName(path));
            // The thumbnail is invalidated and then set up again before base.reload runs.
            this.invalidateThumbnail((THUMBNAILMAKERNOTIFY)null);
            this.updateSetuppedThumbnail();
            base.reload();
            ParticleRoot.postReimport(this.path);
        }

        /// <summary>
        /// 再インポート時に使用するパスリスト
        /// </summary>
        /// <returns></returns>
        public override List<string> getRelatedFiles()
        {
            // References are resolved the same way getPathList resolves them, but without the base
            // list.
            var ret = new List<string>();
            string dir = Path.GetDirectoryName(path);

            foreach (var fileName in getReferenceFilePathList())
            {
                string getFile;
                if (FileUtil.TryGetReferenceFullPath(dir, fileName, out getFile))
                {
                    ret.Add(getFile);
                }
            }

            // The effect file is inserted at index 0, so it always comes before its references.
            ret.Insert(0, path);
            return ret;
        }

        /// <summary>
        /// 参照ファイルリストを返す
        /// </summary>
        /// <returns></returns>
        public List<string> getReferenceFilePathList()
        {
            // Lazily caches the reference list: .ptcl files get an empty list, and other files are
            // parsed once. The cache lasts until reImportCore resets it, and callers receive the
            // cached list itself.
            if (fileNameList == null)
            {
                //ptclは無し
                if (System.IO.Path.GetExtension(path).ToUpper() == ".PTCL")
                {
                    fileNameList = new List<string>();
                }
                else if (fileNameList == null)
                {
                    fileNameList = getReferenceFilePathList(path);
                }
            }
            return fileNameList;
        }

        private static List<string> getReferenceFilePathList(string inPath)
        {
            // Parses the reference table of a non-.ptcl effect file. It returns an empty list for
            // .ptcl, an unreadable file or a wrong header.
            var result = new List<string>();

            var ext = System.IO.Path.GetExtension(inPath).ToUpper();
            if (ext == ".PTCL")
            {
                //ptclは無し
                return result;
            }

            // Any read error is swallowed, including a file shorter than the tables it declares,
            // and the names collected so far are returned.
            try
            {
                using (var file = new FileStream(inPath, FileMode.Open,
                                                    FileAccess.Read))
                {
                    using (var reader = new BinaryReader(file))
                    {
                        // The first four bytes must equal the ASCII bytes of that literal, or the
                        // file yields no references.
                        var magic = reader.ReadBytes(4);
                        var expected = System.Text.Encoding.ASCII.GetBytes("SKFE");

                        if (!magic.SequenceEqual(expected))
                        {
                            return result;

                        }

                        // The version number that follows decides which texture tables are
                        // present.
                        var version = reader.ReadInt32();

                        // Each table is an int count followed by that many entries. An entry is an
                        // int length that includes a terminator, then (length - 1) UTF-16 code
                        // units, then a two-byte terminator that is read and discarded.
                        Action<bool> readTexture = delegate (bool inSkip)
                        {
                            var count = reader.ReadInt32();
                            if (count > 0)
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    // For example, length 6 reads 10 bytes of name plus the 2-byte
                                    // terminator.
                                    var length = reader.ReadInt32() - 1;

                                    var nameBuf = reader.ReadBytes(length * 2);
                                    reader.ReadInt16();

                                    var fileName = System.Text.Encoding.Unicode.GetString(nameBuf);
                                    // Both slash kinds are first unified to '/', then replaced
                                    // with the platform separator.
                                    fileName = fileName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);

                                    // With inSkip set, the entries are still read so the stream
                                    // advances, but they are not recorded.
                                    if (!inSkip)
                                    {
                                        // If a file with the bare name sits beside the effect
                                        // file, the bare name is stored instead of the recorded
                                        // path.
                                        string shrtFileName = Path.GetFileName(fileName);
                                        //フルパスの場合にはそのエフェクトファイルと同位置にあるか先頭確認する
                                        if (FileUtil.Exists(Path.Combine(Path.GetDirectoryName(inPath), shrtFileName)))
                                        {
                                            fileName = shrtFileName;
                                        }

                                        //ここに来るということは重複は無い、なのでcontainsのチェック必要無し
                                        result.Add(fileName);
                                    }
                                }
                            }
                        };

                        //１つ目
                        readTexture(false);

                        //2つ目3つ目
                        if (version >= 9)
                        {
                            // Version 9 and later carry two more recorded tables.
                            readTexture(false);
                            readTexture(false);
                        }
                        //4つ目(Ver6ではここは使用されていないようだ)
                        if (version >= 1)
                        {
                            // A table that is read and skipped exists from version 1 on.
                            readTexture(true);
                        }

                        //5つ目
                        if (version >= 6)
                        {
                            // Tables are read in file order, so these checks must stay in
                            // sequence. For example, version 10 reads tables 1 to 3, the skipped
                            // one, then 5, but not 6.
                            readTexture(false);
                        }

                        //6つ目
                        if (version >= 15)
                        {
                            // A sixth recorded table exists only from version 15 on.
                            readTexture(false);
                        }
                    }
                }
            }
            catch (Exception) { }

            return result;
        }

        /// <summary>
        /// インポート時に参照ファイルもインポートする
        /// </summary>
        /// <param name="path">エフェクトファイルのパス</param>
        /// <param name="dstpath">コピー先のパス</param>
        /// <param name="inIsOverwrite">上書きするかどうか</param>
        /// <param name="inIsExistFileRename">同名ファイルがコピー先にあるなら
        /// 名前を変えて、コピーするか</param>
        private static void importReferenceFiles(string path, string dstpath, bool inIsOverwrite = true,
                                                bool inIsExistFileRename = false)
        {
            // Reference names are relative to the source effect file's folder.
            string dir = Path.GetDirectoryName(path);
            // The list is parsed fresh from the source file and not taken from any item's cache.
            var fileNameList = getReferenceFilePathList(path);

            foreach (var fileName in fileNameList)
            {
                string sourceFile = Path.Combine(dir, fileName);
                // A name that starts with a backslash, or has a drive colon at index 1, is
                // flattened to its file name so it lands directly in dstpath. Other names keep
                // their relative subfolders.
                var ownerFileName = fileName[0] == '\\' || fileName[1] == ':'
                    ? Path.GetFileName(fileName) : fileName;
                string targetFile = Path.Combine(dstpath, ownerFileName);

                if (!File.Exists(sourceFile))
                {
                    // When the file is not at its recorded place, the immediate subfolders of the
                    // source folder are searched for the bare name. The first match wins and is
                    // copied flat into dstpath.
                    var dirs = Directory.GetDirectories(dir, "*", SearchOption.TopDirectoryOnly);
                    var searchFileName = Path.GetFileName(fileName);

                    foreach (var d in dirs)
                    {
                        var searchfile = Path.Combine(d, searchFileName);
                        if (File.Exists(searchfile))
                        {
                            sourceFile = searchfile;
                            targetFile = Path.Combine(dstpath, searchFileName);
                            break;
                        }
                    }
                }
                else if (fileName.Contains("..")) // 自動テクスチャのようにコピー元がプロジェクト外？
                {
                    // A name reaching upward with ".." is also flattened, so that part is not
                    // reproduced under dstpath.
                    targetFile = Path.Combine(dstpath, Path.GetFileName(fileName));
                }

                // A file still not found after the search is skipped without error.
                if (File.Exists(sourceFile))
                {
                    // 念のため
                    Directory.CreateDirectory(Path.GetDirectoryName(targetFile));

                    // 違うパスなら
                    if (FileUtil.GetFullPath(sourceFile, true).ToUpper() != FileUtil
                        .GetFullPath(targetFile, true).ToUpper())
                    {
                        // Reached only when source and target differ as upper-cased full paths, so
                        // a file is not copied onto itself. Copy failures are swallowed.
                        try
                        {
                            //ファイルの上書きをしない、かつ、コピー先にファイルがあったら処理しない
                            if (inIsOverwrite || !File.Exists(targetFile))
                            {
                                // With overwrite off, an existing target is left as it is and
                                // File.Copy is not called for it.
                                File.Copy(sourceFile, targetFile, inIsOverwrite);
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>
        /// エクスポートパスを指定して、エクスポートする
        /// </summary>
        public override void export(string path)
        {
            // The parameter path shadows the inherited path member, which is why the source is
            // read as this.path.
            var s = path;
            Directory.CreateDirectory(s);
            // The effect file goes into the export folder under its own file name, replacing any
            // existing file.
            File.Copy(this.path, s + Path.DirectorySeparatorChar + Path.GetFileName(this.path), true);
            // Referenced files follow with overwrite on and the same flattening rules as an
            // import.
            importReferenceFiles(this.path, s);
        }

        public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
            // Base IDs are remapped first, then the .ptcl texture lines and the SE GUID.
            base.ChangeId(inChangeIdDic);

            // Only an existing .ptcl file is rewritten. All lines are read into memory first, then
            // the file is overwritten with the edited lines.
            if (System.IO.Path.GetExtension(path).ToUpper() == ".PTCL" && Util.file.exists(this.path))
            {
                List<string> newFileLineList = new List<string>();
                using (var sr = Util.file.getStreamReader(this.path))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        string[] items = line.Split(' ');
                        //一行目に"texture"が入っていたら入れ替え
                        if (items.Length > 2 && items[0] == "texture")
                        {
                            Guid oldTexGuId;
                            if (Guid.TryParse(items[1], out oldTexGuId))
                            {
                                // A texture GUID is swapped only when the map has it and the
                                // mapped item's guId differs, so mapping a GUID to itself leaves
                                // the line untouched.
                                if (inChangeIdDic.ContainsKey(oldTexGuId) && inChangeIdDic[oldTexGuId].guId != oldTexGuId)
                                {
                                    // Text is replaced in the hyphen-free 32-digit form of each
                                    // GUID, so the line changes only where that form of the old
                                    // GUID appears.
                                    line = line.Replace(oldTexGuId.ToString().Replace("-", ""), inChangeIdDic[oldTexGuId].guId.ToString().Replace("-", ""));
                                }
                            }
                        }
                        newFileLineList.Add(line);
                    }
                }

                // StreamWriter(path) truncates the file and writes with its default encoding,
                // ending every line with WriteLine's newline.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(this.path))
                {
                    foreach (var line in newFileLineList)
                    {
                        sw.WriteLine(line);
                    }
                }
            }

            //SE
            if (inChangeIdDic.ContainsKey(this.btlSetting.se))
            {
                // The SE GUID is remapped whenever the map contains it as a key.
                this.btlSetting.se = inChangeIdDic[this.btlSetting.se].guId;
            }
        }

        public override List<Guid> GetUsedResourceIdList()
        {
            // Adds texture GUIDs from .ptcl "texture" lines using the same three-part rule as the
            // text scan, then the SE GUID when non-empty. Duplicates are not filtered.
            var result = base.GetUsedResourceIdList();

            if (System.IO.Path.GetExtension(path).ToUpper() == ".PTCL")
            {
                // This reads the file without an existence check, unlike ChangeId.
                using (var sr = Util.file.getStreamReader(this.path))
                {
                    while (!sr.EndOfStream)
                    {
                        string[] items = sr.ReadLine().Split(' ');
                        //先頭が"texture"ならGUIDを追加
                        if (items.Length > 2 && items[0] == "texture")
                        {
                            Guid guid;
                            if (Guid.TryParse(items[1], out guid))
                            {
                                result.Add(guid);
                            }
                        }
                    }
                }
            }

            if (this.btlSetting.se != Guid.Empty)
            {
                result.Add(this.btlSetting.se);
            }

            return result;
        }
        private static void addTextureRes(LegacyParticleDef def, Option option)
        {
            // The material is disposed at the end of this block, but the recursion into children
            // runs after it.
            using (var m = def.getMaterial())
            {
                if (m != null)
                {
                    // Only the material's texture under this slot name is considered.
                    string diffuseMap = "DifMap";
                    using (var t = m.getTexture(diffuseMap))
                    {
                        if (t != null)
                        {
                            var p = t.getFilePath();
                            // The stored path starts at the res folder: the index of "\res\" plus
                            // one drops the leading backslash, so "C:\proj\res\tex\a.png" becomes
                            // "res\tex\a.png". When "\res\" is absent, -1 plus one is 0 and the
                            // whole path is kept.
                            int index = p.IndexOf("\\res\\");
                            //先頭の\マークを除くため
                            index += 1;
                            var path = p.Substring(index);

                            Texture tres = new Texture();
                            tres.name = Path.GetFileNameWithoutExtension(p);
                            tres.setPath(path);
                            Texture find = null;
                            // Existing textures are matched by case-insensitive path. The whole
                            // catalog is enumerated, so the last match wins.
                            Catalog.sInstance.enumItems<Texture>((t2) =>
                            {
                                if (t2.path.ToUpper() == tres.path.ToUpper())
                                {
                                    find = t2;
                                }
                            });
                            if (find == null)
                            {
                                // A new catalog Texture takes the loaded texture, and the texture
                                // is stamped with the new GUID so root.save in convert writes it
                                // out.
                                tres.attachTexture(t);
                                t.setGuid(tres.guId);

                                //テクスチャをインポートしたものとしてoptionに登録したものを関連付ける
                                if (option != null)
                                {
                                    // A non-null option is attached to the new texture; a null one
                                    // leaves tres.option untouched.
                                    tres.option = option;
                                }
                                Catalog.sInstance.addItem(tres, Catalog.OVERWRITE_RULES.NEVER);
                            }
                            else
                            {
                                // For an existing catalog texture, its GUID is reused and no new
                                // item is added.
                                t.setGuid(find.guId);
                            }
                        }
                    }
                }
            }

            // Recursion covers children so nested defs register their textures too.
            for (var c = def.getFirstChild(); c != null; c = c.getNextSibling())
            {
                addTextureRes(c, option);
            }
        }

        public static Particle convert(string path, Option option)
        {
            Particle res = new Particle();
            res.setPath(path);
            res.name = Path.GetFileNameWithoutExtension(path);
            Particle find = null;
            // An already-cataloged Particle with exactly the same path (case-sensitive here) is
            // returned instead of a new one.
            Catalog.sInstance.enumItems<Particle>((item) =>
            {
                if (item.path == res.path)
                {
                    find = item;
                }
            });
            if (find != null)
            {
                return find;
            }

            string ext = System.IO.Path.GetExtension(path).ToUpper();

            if (ext == ".PTCL")
            {
                // Only .ptcl files are opened, so their textures get catalog entries and the
                // assigned GUIDs are saved back into the file.
                var instance = new ParticleInstance(path, 0);
                var root = instance.getLegacyRoot();
                if (root != null)
                {
                    for (var def = root.getFirstDef(); def != null; def = def.getNextSibling())
                    {
                        addTextureRes(def, option);
                    }

                    // root.save runs only when a root was found. The instance is released either
                    // way.
                    root.save(); // 新しく追加したテクスチャのIDを書き出す
                }
                instance.Release();
            }

            // The new item is registered after its textures, so those entries exist before the
            // particle does.
            Catalog.sInstance.addItem(res, Catalog.OVERWRITE_RULES.NEVER);
            return res;
        }

        /// <summary>
        /// パーティクルのインスタンスを返す
        /// </summary>
        /// <returns></returns>
        public ParticleInstance getParticleInstance(uint displayID)
        {
            // Each call builds a new instance for the given display ID, applying UseEmitterControl
            // and Scale. Other methods here call Release on such instances when done.
            var instance = new ParticleInstance(path, displayID, UseEmitterControl);
            instance.setScale(Scale);
            return instance;
        }

        public void overwriteImport(string newPath)
        {
            // Runs the reimport copy, reload and cleanup with an explicit source, without going
            // through checkReImportPath.
            reImportCore(newPath);
        }
    }


}
