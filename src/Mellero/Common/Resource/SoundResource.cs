/*
 * Describes an audio resource backed by an .ogg or .wav copy in the resource folder. It holds a
 * usage category, loop flag, volume, import path and 3D playback settings, and setPath derives the
 * sound type from the file extension. Fields follow the base ResourceItem data, and load checks
 * for end of stream before each group so older records keep defaults. Import copies the file,
 * registers a new catalog item when none exists for the path, and guesses the usage from the
 * clip's length. Re-import and overwrite copy a new source over the existing path and reload only
 * when the copy succeeds.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SharpZalvabexAudio;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class SoundResource : ResourceItem
    {
        /// <summary>
        /// Unknown is -1; BGM, BGS and SE take 0, 1 and 2 implicitly, and those numbers are what
        /// the record stores.
        /// </summary>
        public enum UsageType
        {
            Unknown = -1,
            BGM,
            BGS,
            SE
        }

        public SoundType soundType;

        public UsageType usage;
        /// <summary>
        /// Casts without validation, so an integer outside the enum is kept as is.
        /// </summary>
        public int Usage
        {
            get { return (int)usage; }
            set { usage = (UsageType)value; }
        }

        public bool isLoop = false;
        public bool IsLoop
        {
            get { return isLoop; }
            set { isLoop = value; }
        }

        /// <summary>
        /// Starts at 100; nothing in this class clamps it.
        /// </summary>
        public int volume = 100;
        public int Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public string importPath = "";

        public override string ImportPath
        {
            get { return importPath; }
            set { importPath = value; }
        }

        /// <summary>
        /// 3D playback settings written at the end of the record, with these defaults when an older
        /// record lacks them.
        /// </summary>
        public SurroundMode SurroundMode { get; set; } = SurroundMode.Binaural;

        public VolumeRollOffType VolumeRollOffType { get; set; } = VolumeRollOffType.Linear;

        public float MinimumDistance { get; set; } = 1;

        public float MaximumDistance { get; set; } = 30;

        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            return !FileUtil.Exists(SourcePath);
        }

        /// <summary>
        /// ToLower makes ".OGG" match as well; every other extension, or none, is treated as WAV.
        /// </summary>
        public override void setPath(string path)
        {
            base.setPath(path);

            string ext = System.IO.Path.GetExtension(path).ToLower();
            if (ext == ".ogg")
            {
                soundType = SoundType.SOUND_OGG;
            }
            else
            {
                soundType = SoundType.SOUND_WAV;
            }
        }

        /// <summary>
        /// The two zero integers hold their slots so the positions that load expects for volume and
        /// later fields stay the same.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(isLoop);
            writer.Write(0); // v0.7まではSourcePath用だったが使用していない
            writer.Write(0); // v0.7まではpath用だったが使用していない
            writer.Write(this.volume);

            writer.Write(this.Usage);

            writer.Write(importPath);

            // v0.7
            // 3Dサウンドの設定。
            writer.Write((int)SurroundMode);
            writer.Write((int)VolumeRollOffType);
            writer.Write(MinimumDistance);
            writer.Write(MaximumDistance);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            // 後から追加した項目は、null, empty check を必ず行うこと!
            if (Util.isEndOfStream(reader)) return;
            isLoop = reader.ReadBoolean();

            // The two placeholders and volume are read under one check, so a record that ends
            // partway through them fails to read instead of stopping.
            if (Util.isEndOfStream(reader)) return;
            reader.ReadInt32(); // v0.7まではSourcePath用だったが使用していない
            reader.ReadInt32(); // v0.7まではpath用だったが使用していない
            this.volume = reader.ReadInt32();

            if (Util.isEndOfStream(reader)) return;
            usage = (UsageType)reader.ReadInt32();

            if (Util.isEndOfStream(reader)) return;
            importPath = reader.ReadString();

            // All four 3D fields are read as one group after a single check.
            if (Util.isEndOfStream(reader)) return;
            SurroundMode = (SurroundMode)reader.ReadInt32();
            VolumeRollOffType = (VolumeRollOffType)reader.ReadInt32();
            MinimumDistance = reader.ReadSingle();
            MaximumDistance = reader.ReadSingle();
        }

        public static string makeCreatePath(string srcpath, bool overwrite = false)
        {
            return makeCreateFilePath(typeof(SoundResource), srcpath, overwrite);
        }

        /// <summary>
        /// Duration in 100-ns ticks is 10,000,000 times the waveform length divided by channels and
        /// sample rate. Example: 882,000 samples, 2 channels, 44,100 Hz gives 100,000,000 ticks =
        /// 10 s, which is not under the limit, so usage is BGM. Any exception, such as a failed
        /// load or a zero channel count or rate, sets SE.
        /// </summary>
        public void SetInitialValues(bool inIsLoop)
        {
            isLoop = inIsLoop;

            try
            {
                var sound = Sound.load(path);

                //about wav file load error, should handle by exception
                var waveform = sound.getWaveform();
                var spanTime = new TimeSpan(10000000L * waveform.Length / sound.getChannelCount() / (long)sound.getSamplingRate());
                if (spanTime.TotalSeconds < AutoJudgementUsageSeconds)
                {
                    usage = UsageType.SE;
                }
                else
                {
                    usage = UsageType.BGM;
                }

                sound.Release();
            }
            catch (Exception)
            {
                usage = UsageType.SE;
            }
        }

        /// <summary>
        /// Length limit in seconds: clips shorter than this are classed as SE, the rest as BGM.
        /// </summary>
        static int AutoJudgementUsageSeconds = 10;

        /// <summary>
        /// Fixed GUID for the shared sentinel item below, which carries a localized name and no
        /// file path.
        /// </summary>
        public static Guid notChangeItemId = new Guid("{7E2A356B-E1E7-4327-A6ED-D561BF567E2F}");
        public static readonly SoundResource NOT_CHANGE_ITEM = new SoundResource()
        {
            name = Properties.Resources.str_noChange,
            guId = notChangeItemId,
        };

        /// <summary>
        /// SetInitialValues runs only for a newly created item, so importing again onto an existing
        /// path keeps its usage, loop flag and volume, and updates only importPath.
        /// </summary>
        public static SoundResource import(string srcpath, string createpath, bool inIsLoop)
        {
            // ボイスリソースフォルダを取得しておく
            string voiceResourceFolderName = Util.getDefaultResourceFolderName("", typeof(SoundResource));

            // サウンドファイルをコピーする
            File.Copy(srcpath, createpath, true);

            SoundResource sound = Catalog.sInstance.getItemFromPath(createpath, true) as SoundResource;
            if (sound == null)
            {
                sound = new SoundResource();
                sound.name = Path.GetFileNameWithoutExtension(createpath);
                sound.setPath(createpath);
                Catalog.sInstance.addItem(sound, Catalog.OVERWRITE_RULES.NEVER);
                sound.SetInitialValues(inIsLoop);
            }

            sound.importPath = srcpath;

            return sound;
        }

        /// <summary>
        /// Case-insensitive check through ToUpper accepts only .ogg and .wav; other extensions and
        /// copy exceptions both return false.
        /// </summary>
        internal static bool CopySoundFile(string inSrcFilePath, ref string inDstFilePath)
        {
            try
            {
                string ext = Path.GetExtension(inSrcFilePath).ToUpper();
                if (ext == ".OGG" || ext == ".WAV")
                {
                    File.Copy(inSrcFilePath, inDstFilePath, true);
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                // do nothing.
            }
            return false;
        }

        #region filter
        private string filter = "File|*.ogg;*.wav";
        #endregion

        public override void ChangeReImportPath()
        {
            var newPath = checkReImportPath(importPath, filter, true);
            if (newPath == null)
            {
                return;
            }

            importPath = newPath;
        }

        /// <summary>
        /// The copy goes onto the current path without calling setPath, so soundType still follows
        /// that path's extension.
        /// </summary>
        public void overwriteImport(string newPath)
        {
            try
            {
                if (!CopySoundFile(newPath, ref path))
                {
                    return;
                }

                importPath = newPath;

                reload();
            }
            catch (Exception)
            {
                // do nothing.
            }
        }

        /// <summary>
        /// Passes false where ChangeReImportPath passes true; a null path or a failed copy leaves
        /// the item unchanged and skips reload.
        /// </summary>
        public override void reImport()
        {
            try
            {
                var newPath = checkReImportPath(importPath, filter, false);
                if (newPath == null) { return; }
                if (!CopySoundFile(newPath, ref path)) { return; }

                importPath = newPath;

                reload();
            }
            catch (Exception)
            {
                // do nothing.
            }
        }

    }
}
