/*
 * Keeps level-of-detail switch thresholds for a model, one float per LOD level, along with an
 * enabled flag and a hash of the model file they were built for. Thresholds are seeded as halving
 * values, resized to the model's LOD level count, and pushed into a ModelInstance by
 * ApplyLODThreshold. RefreshLodFromFile compares the stored hash with a fresh one and re-reads the
 * model's level count only when the hash has changed. That read, like Initialize(ModelData), runs
 * between BeginForceRawAssetFileSection and EndForceRawAssetFileSection, which must be called as a
 * pair. save and load use the same field order, with the hash written last.
 */
using System;
using System.Collections.Generic;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using System.IO;
using System.Linq;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    public class LODSet : IChunk
    {
        public const float MIN_THRESHOLD = 0;
        public const float MAX_THRESHOLD = 10.0f;

        public bool Enabled { get; set; } = true;

        public ulong ModelFileHash { get; set; }

        /// <summary>
        /// Index i holds the threshold for LOD level i. The list is private, so copying between
        /// sets goes through CopyThresholdList.
        /// </summary>
        private List<float> ThresholdList { get; set; } = new List<float>();
        public int ThresholdCount
        {
            get
            {
                return ThresholdList.Count;
            }
        }

        /// <summary>
        /// Passing an existing set copies its flag, hash and thresholds into this set's own list.
        /// Null leaves the defaults: enabled, hash 0 and no thresholds.
        /// </summary>
        public LODSet(LODSet inLODSet = null)
        {
            if (inLODSet != null)
            {
                Enabled = inLODSet.Enabled;
                ModelFileHash = inLODSet.ModelFileHash;
                CopyThresholdList(inLODSet);
            }
        }

        /// <summary>
        /// Appends cnt thresholds that start at 1, halve at each level and end at 0. For cnt 4 the
        /// list gains 1, 0.5, 0.25 and 0; for cnt 1 it gains only 0; cnt 0 adds nothing.
        /// </summary>
        public void Initialize(int cnt)
        {
            if (cnt == 0)
            {
                return;
            }

            float middle = 1.0f; // モデルのサイズ。リトルのゲームぐらいならたぶん1で500mぐらいのサイズ
            for (int i = 0; i < cnt - 1; ++i)
            {
                ThresholdList.Add(middle);
                middle = middle / 2;
            }
            ThresholdList.Add(0);
        }

        /// <summary>
        /// The LOD level count is read while the raw asset section is open, and the section is
        /// closed before Enabled is set.
        /// </summary>
        internal void Initialize(ModelData inMd)
        {
            ModelInstance mi = BeginForceRawAssetFileSection(inMd);
            Initialize(inMd.getLODLevelCount());
            EndForceRawAssetFileSection(mi);
            Enabled = true;
        }

        /// <summary>
        /// Fits a non-empty list to cnt entries by cutting the tail or padding with 0, keeping the
        /// values that remain; an empty list is seeded by Initialize instead. Starting from [1,
        /// 0.5, 0.25, 0], cnt 2 gives [1, 0.5] and cnt 6 gives [1, 0.5, 0.25, 0, 0, 0].
        /// </summary>
        public void Normalize(int cnt)
        {
            int threshold_cnt = ThresholdCount;
            if (threshold_cnt > 0)
            {
                int over = threshold_cnt - cnt;

                if (over > 0)
                {
                    // 余分な分削除する。
                    ThresholdList.RemoveRange(cnt, over);
                }
                else if (over < 0)
                {
                    // 足りない分は足す。
                    for (int i = 0; i < -over; ++i)
                    {
                        ThresholdList.Add(0);
                    }
                }
            }
            else
            {
                Initialize(cnt);
            }
        }

        /// <summary>
        /// Takes the hash and thresholds from the model's own set and forces Enabled on, whatever
        /// the source's flag is.
        /// </summary>
        public void Initialize(Model inModel)
        {
            ModelFileHash = inModel.LODSet.ModelFileHash;
            CopyThresholdList(inModel.LODSet);
            Enabled = true;
        }

        /// <summary>
        /// A model with no data returns at once, and an unchanged hash also returns at once. A
        /// non-zero new hash resizes the thresholds to the file's LOD level count via Normalize. A
        /// zero hash skips the resize but is still stored, so a later non-zero hash counts as a
        /// change.
        /// </summary>
        public void RefreshLodFromFile(Model inModel)
        {
            if (inModel.m_mdl == null)
            {
                return;
            }

            ulong hash = inModel.ComputeModelFileHash();

            if (hash == ModelFileHash)
            {
                // 変更なし
                return;
            }

            if (hash != 0)
            {
                // モデルファイルが存在する場合は、元データから読み込む。
                ModelInstance mi = BeginForceRawAssetFileSection(inModel.m_mdl);
                Normalize(inModel.m_mdl.getLODLevelCount());
                EndForceRawAssetFileSection(mi);
            }

            ModelFileHash = hash;
        }

        // csharpCheck-suppress useUsingStatement
        private ModelInstance BeginForceRawAssetFileSection(ModelData inMd)
        {
            // プレビュー用に raw アセットファイルを登録する
            Asset.beginForceRawAssetFileSection();
            // The instance is created after the section opens and must be passed to
            // EndForceRawAssetFileSection.
            return new ModelInstance(inMd, null, Guid.Empty);
        }

        // csharpCheck-suppress useUsingStatement
        private void EndForceRawAssetFileSection(ModelInstance mi)
        {
            // プレビュー用に登録した raw アセットファイルの登録を解除する
            mi.Dispose();
            // The instance is disposed before the section ends.
            Asset.endForceRawAssetFileSection();
            GfxDriver.flushTextureTrashBox(); // 画像の解放がないので休憩時間に捨ててる
        }

        /// <summary>
        /// An index out of range returns 0. ApplyLODThreshold relies on this when the model has
        /// more LOD levels than there are stored thresholds.
        /// </summary>
        public float GetThreshold(int inIndex)
        {
            // 過度な判定処理（指定するインデックスが必ず存在することを前提とする）
            if (ThresholdList != null && inIndex >= 0 && inIndex < ThresholdList.Count)
            {
                return ThresholdList[inIndex];
            }
            return 0;
        }

        /// <summary>
        /// Grows the list with 0 entries until inIndex exists, then writes the value. With two
        /// entries a and b, SetThreshold(4, 0.1f) leaves [a, b, 0, 0, 0.1].
        /// </summary>
        public void SetThreshold(int inIndex, float inThreshold)
        {
            if (ThresholdList == null)
            {
                ThresholdList = new List<float>(inIndex + 1);
                for (int i = 0; i < inIndex + 1; ++i)
                {
                    ThresholdList.Add(0);
                }
            }
            else if (inIndex >= ThresholdList.Count)
            {
                for (int i = ThresholdList.Count; i < inIndex + 1; ++i)
                {
                    ThresholdList.Add(0);
                }
            }
            ThresholdList[inIndex] = inThreshold;
        }

        /// <summary>
        /// Layout: Enabled as bool, the threshold count as int, each threshold as float, then the
        /// hash as ulong.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(Enabled);

            writer.Write(ThresholdList.Count);
            foreach (var item in ThresholdList)
            {
                writer.Write(item);
            }

            writer.Write(ModelFileHash);
        }

        public void load(BinaryReader reader)
        {
            Enabled = reader.ReadBoolean();

            var cnt = reader.ReadInt32();
            ThresholdList = new List<float>(cnt);
            for (int i = 0; i < cnt; ++i)
            {
                ThresholdList.Add(reader.ReadSingle());
            }

            // Data written without a trailing hash ends here, and ModelFileHash keeps its previous
            // value.
            if (Util.isEndOfStream(reader))
            {
                // model3, atlasのハッシュ値を足したデータでない場合、ロードしない
                return;
            }

            ModelFileHash = reader.ReadUInt64();
        }

        /// <summary>
        /// Every LOD level the model reports gets a value. With inLOD0Only every level is set to 0,
        /// while the use-LOD flag still comes from Enabled.
        /// </summary>
        public void ApplyLODThreshold(ModelInstance inMi, ModelData inMd, bool inLOD0Only = false)
        {
            if (inMi == null || inMd == null)
            {
                return;
            }

            inMi.setUseLOD(Enabled);

            int cnt = inMd.getLODLevelCount();
            for (int i = 0; i < cnt; i++)
            {
                inMi.setLODThreshold(i, inLOD0Only ? 0 : GetThreshold(i));
            }
        }

        /// <summary>
        /// The target list is cleared and refilled, so the two sets never share one list.
        /// </summary>
        public void CopyThresholdList(LODSet inLODSet)
        {
            ThresholdList.Clear();
            ThresholdList.AddRange(inLODSet.ThresholdList);
        }

        /// <summary>
        /// Unlike a newly constructed set, a cleared set is disabled.
        /// </summary>
        public void Clear()
        {
            ModelFileHash = 0;
            Enabled = false;
            ThresholdList.Clear();
        }
    }
}
