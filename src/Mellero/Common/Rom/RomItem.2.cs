/*
 * Abstract base for catalog items. It holds an item's identity (guid, name, tags, category), a
 * lazily built thumbnail with completion callbacks, and a binary format whose layout depends on
 * the global Catalog.sRomVersion. save and load mirror each other: guid and name come first, and
 * from version 23 tags and category follow. writeChunk and readChunk frame nested items with an
 * int32 length, so a short or failing load still leaves the outer stream aligned. Copying,
 * cloning, duplicating and equality checks all work by saving to memory and loading or comparing
 * the bytes. Thumbnail requests share mThumbnail, the pending counter updatecall and the callback
 * list notifylist.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System;
using System.Linq;
using System.Text;
using Mellero.Common.Rom;
using Mellero.Common.Resource;
using YamlDotNet.Serialization;

namespace Mellero.Common.Rom
{
    public abstract class RomItem : IChunk, IDisposable
    {
        /// <summary>
        /// Set to a new random guid in the constructor. The shared empty placeholder uses
        /// Guid.Empty instead.
        /// </summary>
        public Guid guId;
        [Localizable]
        public string name;
        /// <summary>
        /// Separator that getCategory places between folder display names.
        /// </summary>
        public const char CATEGORY_SPLITTER = '\\';
        /// <summary>
        /// Both fields default to an empty string because save writes them directly, and
        /// BinaryWriter.Write(string) rejects null.
        /// </summary>
        public string tags = "";
        public string category = "";

        /// <summary>
        /// Bitmap owned by this item. It is disposed before it is replaced in the retry and force
        /// paths, and again in Dispose.
        /// </summary>
        private Bitmap mThumbnail = null;
        /// <summary>
        /// The size is static, so it applies to every item's new thumbnail bitmap.
        /// </summary>
        public static int thumbnailWidth = 128;
        public static int thumbnailHeight = 128;
        /// <summary>
        /// Number of thumbnail creation requests still waiting for myNotify. When it drops back to
        /// zero, the queued callbacks run.
        /// </summary>
        private int updatecall = 0;
        /// <summary>
        /// Multicast delegate that collects callers' callbacks until the pending creation work
        /// finishes.
        /// </summary>
        private THUMBNAILMAKERNOTIFY notifylist = null;


        /// <summary>
        /// Value RefCount returns for item types that do not count references.
        /// </summary>
        public const int UnknownRefCount = -2000;

        /// <summary>
        /// Shared placeholder that ClearId maps cleared guids to.
        /// </summary>
        private static EmptyRomItem emptyRom = new EmptyRomItem();

        private class EmptyRomItem : RomItem
        {
            public EmptyRomItem()
            {
                guId = Guid.Empty;
            }
        }

        /// <summary>
        /// Wraps any T that has public members named save and load, found by reflection. When T
        /// lacks one of them, the null-conditional call skips it, so save writes nothing or load
        /// reads nothing.
        /// </summary>
        public class GenericChunk<T> : IChunk where T : new()
        {
            private System.Reflection.MethodInfo saveMethod;
            private System.Reflection.MethodInfo loadMethod;

            public GenericChunk(T value)
            {
                Value = value;
                saveMethod = typeof(T).GetMethod("save");
                loadMethod = typeof(T).GetMethod("load");
            }

            public GenericChunk() : this(new T())
            {
            }

            public T Value { get; set; }

            public virtual void save(BinaryWriter writer)
            {
                saveMethod?.Invoke(Value, new[] { writer });
            }

            public virtual void load(BinaryReader reader)
            {
                loadMethod?.Invoke(Value, new[] { reader });
            }

            /// <summary>
            /// Copies Value into a new T by saving and loading it in memory. If T has no save or
            /// load method, the result is simply a default-constructed T.
            /// </summary>
            public T Clone()
            {
                var ret = new T();
                using (var stream = new MemoryStream())
                using (var writer = new BinaryWriter(stream))
                {
                    saveMethod?.Invoke(Value, new[] { writer });
                    stream.Seek(0, SeekOrigin.Begin);

                    using (var reader = new BinaryReader(stream))
                    {
                        loadMethod?.Invoke(ret, new[] { reader });
                    }
                }

                return ret;
            }

            /// <summary>
            /// Saves this wrapper and b to separate memory streams. Returns true when
            /// Util.compareBinary reports the two byte sequences are not equal.
            /// </summary>
            public bool CheckDiff(RomItem b)
            {
                var a = this;
                using (var streama = new MemoryStream())
                using (var wrtiera = new BinaryWriter(streama))
                using (var streamb = new MemoryStream())
                using (var wrtieb = new BinaryWriter(streamb))
                {
                    a.save(wrtiera);
                    b.save(wrtieb);

                    return Mellero.Common.Util.compareBinary(streama, streamb, true) != 0;
                }
            }
        }


        /// <summary>
        /// A chunk that writes and reads nothing. Through writeChunk with a plain writer it becomes
        /// a frame of length 0.
        /// </summary>
        public class DummyChunk : IChunk
        {
            public void save(BinaryWriter writer)
            {
            }

            public void load(BinaryReader reader)
            {
            }

            public static readonly DummyChunk Instance = new DummyChunk();
        }

        /// <summary>
        /// サムネイル
        /// </summary>
        [YamlIgnore]
        public Bitmap Thumbnail
        {
            get { return mThumbnail; }
        }

        public enum ThumbnailStatusType
        {
            /// <summary>
            /// サムネイルが存在しない
            /// </summary>
            Empty,
            /// <summary>
            /// サムネイル作成中
            /// </summary>
            Creating,
            /// <summary>
            /// サムネイル作成済み
            /// </summary>
            Created,
            /// <summary>
            /// サムネイルの作成に失敗した
            /// </summary>
            Failed,
        };
        /// <summary>
        /// サムネイルの状態
        /// </summary>
        [YamlIgnore]
        public ThumbnailStatusType ThumbnailStatus { get; set; } = ThumbnailStatusType.Empty;

        /// <summary>
        /// Static hook that draws thumbnails. It receives the bitmap by ref, the item, the force
        /// flag and myNotify as its completion callback. When it is null, updateThumbnail does
        /// nothing and new bitmaps stay blank.
        /// </summary>
        public static CREATETHUMBNAIL createThumbnailFunction = null;

        /// <summary>
        /// 名前
        /// </summary>
        [YamlIgnore]
        public string Name
        {
            get { return name; }
            // Assigning the field directly, as load does, bypasses onNameChanged. Only this setter
            // fires the hook.
            set
            {
                name = value;
                onNameChanged();
            }
        }

        public virtual int RefCount
        {
            get { return UnknownRefCount; }
        }

        public virtual bool UseRefCount
        {
            get { return false; }
        }

        /// <summary>
        /// 親フォルダ
        /// </summary>
        [YamlIgnore]
        public Folder Parent { get; set; } = null;

        /// <summary>
        /// Walks up from Parent but stops before the root folder, the one with no parent, putting
        /// each display name in front. Example: for an item in root\A\B, the loop sees B and then
        /// A, so rval becomes "\B" and then "\A\B", and the method returns "A\B". An item with no
        /// parent, or placed directly in the root, gets "".
        /// </summary>
        public string getCategory(string locale = null)
        {
            string rval = "";
            for (Folder parent = this.Parent; parent != null && parent.Parent != null; parent = parent.Parent)
            {
                rval = CATEGORY_SPLITTER + parent.GetDisplayName(locale) + rval;
            }

            if (rval.Length < 1)
            {
                return "";
            }
            else
            {
                return rval.Substring(1);
            }
        }

        public RomItem()
        {
            guId = System.Guid.NewGuid();
        }

        // update call数をデクリメントして０なら登録されたファンクションをコールする
        private void myNotify()
        {
            // Called once per creation request, balancing the increment made in updateThumbnail.
            // Exceptions from listeners are swallowed so the list is still cleared after it runs.
            updatecall--;
            if (updatecall == 0 && notifylist != null)
            {
                try
                {
                    notifylist();
                }
                catch (Exception)
                {
                }
                notifylist = null;
            }
        }

        /// <summary>
        /// サムネールを取得する
        /// </summary>
        /// <param name="notify">サムネール作成完了通知ファンクション</param>
        /// <param name="setNotify">notifyがセットされたかの情報</param>
        /// <returns></returns>
        public Bitmap getThumbnail(THUMBNAILMAKERNOTIFY notify, out bool setNotify)
        {
            // A failed attempt is reset here, so the code below treats the item as having no
            // thumbnail and starts a new build.
            if (ThumbnailStatus == ThumbnailStatusType.Failed)//前回の作成が失敗している場合は再トライのためにサムネイルをクリア
            {
                ThumbnailStatus = ThumbnailStatusType.Empty;
                mThumbnail?.Dispose();
                mThumbnail = null;
            }

            // A blank bitmap is allocated first so the caller gets a non-null image at once. The
            // creator then draws into it through the ref parameter.
            if (mThumbnail == null)
            {
                ThumbnailStatus = ThumbnailStatusType.Empty;
                mThumbnail = new Bitmap(thumbnailWidth, thumbnailHeight);
                updateThumbnail(false, notify);
                notifylist += notify;
                setNotify = true;
            }
            else if (updatecall > 0)
            {
                notifylist += notify;
                setNotify = true;
            }
            else
            {
                // The bitmap exists and no work is pending. The caller gets the finished image and
                // no callback is queued.
                setNotify = false;
            }

            return mThumbnail;
        }

        /// <summary>
        /// サムネールを取得する
        /// </summary>
        /// <param name="notify">サムネール作成完了通知ファンクション</param>
        /// <returns></returns>
        public Bitmap getThumbnail(THUMBNAILMAKERNOTIFY notify)
        {
            bool setNotify;
            return getThumbnail(notify, out setNotify);
        }

        /// <summary>
        /// Returns the current bitmap without starting any work, so it can be null.
        /// </summary>
        public Bitmap getThumbnail()
        {
            return mThumbnail;
        }

        /// <summary>
        /// Drops the reference and resets the status, so the next getThumbnail(notify) allocates
        /// and builds a new bitmap.
        /// </summary>
        public void invalidateThumbnail()
        {
            ThumbnailStatus = ThumbnailStatusType.Empty;
            mThumbnail = null;
        }

        public void invalidateThumbnail(THUMBNAILMAKERNOTIFY notify)
        {
            // Regenerates with force only when a bitmap already exists. The callback is queued
            // only if some request is pending.
            if (mThumbnail != null)
            {
                updateThumbnail(true, notify);
            }
            if (updatecall > 0)
            {
                notifylist += notify;
            }
        }

        public void forceInvalidateThumbnail(THUMBNAILMAKERNOTIFY notify)
        {
            // Always replaces the bitmap with a fresh blank one and forces a rebuild. A null
            // notify is not added to the queue.
            mThumbnail?.Dispose();
            mThumbnail = new Bitmap(thumbnailWidth, thumbnailHeight);
            updateThumbnail(true, notify);
            if (notify != null)
            {
                notifylist += notify;
            }
        }

        private void updateThumbnail(bool force, THUMBNAILMAKERNOTIFY notify)
        {
            if (createThumbnailFunction != null)
            {
                // The counter is raised before the hook runs, so a completion that calls myNotify
                // synchronously still finds a count to decrement.
                updatecall++;
                createThumbnailFunction(ref mThumbnail, this, force, myNotify);
            }
        }

        /// <summary>
        /// セーブ
        /// </summary>
        /// <param name="writer"></param>
        public virtual void save(System.IO.BinaryWriter writer)
        {
            // Any writer that is not a DiffCheckWriter counts as None, meaning every field is
            // written as is.
            DiffCheckWriter.DiffCheckType type = (writer as DiffCheckWriter)?.Type ?? DiffCheckWriter.DiffCheckType.None;


            // Layout: 16 guid bytes, then the name as a length-prefixed string, then tags and
            // category from version 23 on.
            writer.Write(guId.ToByteArray());
            if (name == null)
            {
                // The normalized name is stored back on the item, not just written, because
                // BinaryWriter.Write(string) rejects null.
                name = "";
            }
            // With ExcludingName, two items that differ only in name produce the same bytes.
            writer.Write((type == DiffCheckWriter.DiffCheckType.ExcludingName) ? "" : name);

            // load reads fields under the same version test, so Catalog.sRomVersion must hold the
            // same value on both sides.
            if (Catalog.sRomVersion >= 23)
            {
                writer.Write(tags);// カテゴリ（タグ）
                // Tags are always written, but the category is written only for None. Both
                // ExcludingName and All blank it.
                writer.Write((type == DiffCheckWriter.DiffCheckType.None) ? category : "");
            }
        }

        public virtual void load(BinaryReader reader)
        {
            // Files before version 6 stored the name ahead of the guid.
            if (Catalog.sRomVersion < 6)
            {
                name = reader.ReadString();
                guId = Util.readGuid(reader);
            }
            else
            {
                guId = Util.readGuid(reader);
                // Records the guid of the item now being read on the static
                // BinaryReaderWrapper.currentGuid.
                BinaryReaderWrapper.currentGuid = guId;
                name = reader.ReadString();
            }

            if (Catalog.sRomVersion >= 23)
            {
                tags = reader.ReadString();
                category = reader.ReadString();
            }
        }


        /// <summary>
        /// 使用中のGUIDをセーブする
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="inIncludeChildUseRomGUID"></param>
        public virtual void saveUsedGUID(BinaryWriter writer,bool inIncludeChildUseRomGUID)
        {
            // With a CheckProcessedRomBinaryWriter, the first call records this item and saves it,
            // and later calls for the same item on that writer return without writing. Any other
            // writer saves every time.
            var checkWriter = writer as CheckProcessedRomBinaryWriter;

            if (checkWriter != null)// BinaryWriterの派生かどうかでセーブの方法を変える
            {// 派生の場合はすでに保存処理が呼ばれたかどうかを確認する
                 if (checkWriter.ProcessedRomList.Contains(this))
                {// 呼ばれてる場合ここに来る
                    return;
                }

                checkWriter.ProcessedRomList.Add(this);
            }
            save(writer);
        }

        /// <summary>
        /// 使用中のGUIDをセーブする
        /// </summary>
        /// <param name="writer"></param>
        public void saveUsedGUID(BinaryWriter writer)
        {
            // Checks the list before delegating, then calls the virtual overload with true.
            var checkWriter = writer as CheckProcessedRomBinaryWriter;

            // BinaryWriterの派生かどうかでセーブの方法を変える
            if (checkWriter != null)
            {
                // 派生の場合はすでに保存処理が呼ばれたかどうかを確認する
                // 呼ばれてる場合ここに来る
                if (checkWriter.ProcessedRomList.Contains(this))
                {
                    return;
                }
            }
            saveUsedGUID(writer, true);
        }

        /// <summary>
        /// ロード後の初期化処理
        /// </summary>
        /// <returns>初期化に成功したらtrue</returns>
        public virtual bool initializingAfterLoading()
        {
            // Records this item's guid on the static BinaryReaderWrapper.currentGuid.
            BinaryReaderWrapper.currentGuid = guId;

            return true;
        }

        /// <summary>
        /// 再インポート
        /// </summary>
        public static bool reImport(List<RomItem> inRomList)
        {
            // An empty list counts as success. A cancelled option dialog returns false and
            // re-imports nothing.
            if (inRomList.Count == 0)
            {
                return true;
            }

            var nodes = inRomList;
            var tip = nodes[0] as Model;

            // The first item decides the path. If it is a Model, options are asked for once and
            // applied to every Model in the list, and items of other types are skipped. Otherwise
            // each item's virtual reImport runs.
            if (tip != null)
            {
                var option = tip.ShowModelReImport();

                // 選択がキャンセルされた
                if (option == null)
                {
                    return false;
                }

                foreach (var node in nodes)
                {
                    var mdl = node as Model;
                    mdl?.reImport(option);
                }
            }
            else
            {
                foreach (var node in nodes)
                {
                    node.reImport();
                }
            }

            return true;
        }

        public virtual void reImport()
        {
        }

        public virtual void export(string path)
        {
        }

        public virtual void onCatalogCleanup()
        {
        }

        public virtual void onNameChanged()
        {
        }

        public void copyFrom(RomItem src)
        {
            // A null source leaves this item unchanged. Both the save and the load run under the
            // current Catalog.sRomVersion.
            if (src != null)
            {
                MemoryStream stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                src.save(writer);
                stream.Seek(0, SeekOrigin.Begin);
                var reader = new BinaryReader(stream);
                load(reader);
                stream.Close();
            }
        }

        /// <summary>
        /// ファイルにオブジェクトを書き出す
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="rom"></param>
        public static void writeChunk(System.IO.BinaryWriter writer, IChunk rom)
        {
            // Only a writer of exactly type BinaryWriter, or one that implements IBinaryModifier,
            // gets a length-prefixed frame. Any other derived writer receives the raw save output
            // with no prefix.
            if (writer.GetType() == typeof(BinaryWriter) || writer is IBinaryModifier)
            {
                MemoryStream stream = new MemoryStream();
                // A DiffCheckWriter is recreated with the same Type. Any other writer type is
                // created through Activator with a (Stream) constructor. Either way the inner
                // writer starts its own ProcessedRomList.
                var lwriter = (writer as DiffCheckWriter) != null
                    ? new DiffCheckWriter(stream, (writer as DiffCheckWriter).Type)
                            : Activator.CreateInstance(writer.GetType(), new object[] { stream })
                                as BinaryWriter;
                if (rom != null)
                {
                    rom.save(lwriter);
                }
                // A null item gives a frame of length 0. Example: 10 saved bytes are written as a
                // 4-byte int 10 followed by those 10 bytes, 14 bytes in all.
                writer.Write((int)stream.Length);
                // GetBuffer can be longer than the data, so only Length bytes are copied.
                writer.Write(stream.GetBuffer(), 0, (int)stream.Length);
                lwriter.Close();
            }
            else
            {
                if (rom != null)
                {
                    rom.save(writer);
                }
            }
        }

        /// <summary>
        /// ファイルからオブジェクトを読み出し
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="rom"></param>
        public static void readChunk(System.IO.BinaryReader reader, IChunk rom)
        {
            // チャンクの後にデータが無ければ読み込みに失敗したと諦める
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            int chunkLen = reader.ReadInt32();
            long currentPtr = reader.BaseStream.Position;
            // If the declared length exceeds the remaining bytes, the method seeks past the chunk
            // anyway and leaves rom unloaded.
            if (chunkLen > reader.BaseStream.Length - currentPtr)//サイズが足りないと諦める
            {
                reader.BaseStream.Seek(currentPtr + chunkLen, System.IO.SeekOrigin.Begin);
                return;
            }
            MemoryStream mstream = new MemoryStream();
            // The chunk is copied into its own stream so load cannot read past the chunk's end.
            byte[] chunk = reader.ReadBytes(chunkLen);
            mstream.Write(chunk, 0, chunkLen);

            mstream.Position = 0;
            BinaryReaderWrapper br = new BinaryReaderWrapper(mstream, Encoding.UTF8);
            // The bias is the absolute offset of the chunk's data in the outermost stream. Nested
            // chunks add their parent's bias. Example: an outer chunk's data starts at 100 and an
            // inner chunk's data starts at 20 within it, giving an inner bias of 120.
            br.currentOffsetBias = currentPtr;

            var parentBr = reader as BinaryReaderWrapper;
            if (parentBr != null)
            {
                br.currentOffsetBias += parentBr.currentOffsetBias;
            }

            // チャンク読み込み
            // 再帰呼び出し
            try
            {
                // A zero-length chunk skips load entirely.
                if (!Util.isEndOfStream(br))
                {
                    rom?.load(br);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            br.Close();

            // The reader always lands at the chunk's end, whatever load consumed, which keeps the
            // outer stream aligned.
            reader.BaseStream.Seek(currentPtr + chunkLen, System.IO.SeekOrigin.Begin);

        }

        /// <summary>
        /// Reads the int32 length and moves past the chunk without checking the remaining size.
        /// </summary>
        public static void skipChunk(System.IO.BinaryReader reader)
        {
            // チャンクの後にデータが無ければ読み込みに失敗したと諦める
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            int chunkLen = reader.ReadInt32();
            long currentPtr = reader.BaseStream.Position;
            reader.BaseStream.Seek(currentPtr + chunkLen, System.IO.SeekOrigin.Begin);
        }

        internal virtual bool isOptionMatched(string option)
        {
            return false;
        }

        public virtual void CheckRecourceConsistency(Catalog inCatalog)
        {
        }

        public static T Clone<T>(RomItem inSrc) where T : new()
        {
            // The global version is set to 74 for the copy so save and load use the same layout.
            // It is then restored.
            int backup = Catalog.sRomVersion;
            Catalog.sRomVersion = 74;
            T ret = new T();
            (ret as RomItem).copyFrom(inSrc);
            Catalog.sRomVersion = backup;
            return ret;
        }

        /// <summary>
        /// Frames both chunks with plain writers, so each has a length prefix. Returns true when
        /// the two memory buffers hold the same bytes.
        /// </summary>
        public static bool equalChunk(IChunk a, IChunk b)
        {
            using (var orig = new MemoryStream())
            using (var next = new MemoryStream())
            using (BinaryWriter labinary = new BinaryWriter(orig))
            using (BinaryWriter lbbinary = new BinaryWriter(next))
            {
                RomItem.writeChunk(labinary, a);
                RomItem.writeChunk(lbbinary, b);

                return orig.GetBuffer().SequenceEqual(next.GetBuffer());
            }
        }

        /// <summary>
        /// Hook that receives a map from old guids to replacement items.
        /// </summary>
        public virtual void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
        }
        /// <summary>
        /// Maps each listed guid to the empty placeholder and hands the map to ChangeId. Repeated
        /// guids collapse into a single entry.
        /// </summary>
        public void ClearId(List<RomItem> inClearRomItemList)
        {
            var changeIdDic = new Dictionary<Guid, RomItem>(inClearRomItemList.Count);

            foreach (var romItem in inClearRomItemList)
            {
                changeIdDic[romItem.guId] = RomItem.emptyRom;
            }
            ChangeId(changeIdDic);
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            // disposedValue ensures the bitmap is released and the status reset only once, whether
            // Dispose or the finalizer runs first.
            if (!disposedValue)
            {
                if (mThumbnail != null)
                    mThumbnail.Dispose();
                mThumbnail = null;
                ThumbnailStatus = ThumbnailStatusType.Empty;
                disposedValue = true;
            }
        }

        ~RomItem()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposedValue = false;

        /// <summary>
        /// Adjusts the pending request count, clamped at zero. It does not run the queued callbacks
        /// itself.
        /// </summary>
        public void AddUpdatecall(int count)
        {
            updatecall += count;
            if (updatecall < 0)
            {
                updatecall = 0;
            }
        }
        #endregion
        /// <summary>
        /// ディープコピー
        /// </summary>
        /// <param name="rom"></param>
        /// <returns></returns>
        public static IChunk duplicate(IChunk rom)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                rom.save(writer);
                var ret = Activator.CreateInstance(rom.GetType()) as IChunk;
                stream.Seek(0, SeekOrigin.Begin);
                ret.load(reader);
                return ret;
            }
        }
    }

}
