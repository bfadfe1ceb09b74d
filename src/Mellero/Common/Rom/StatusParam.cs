/*
 * Keeps a growth setting for each status id together with the per-level value chart built from it,
 * and answers level lookups against those charts. Entries are added in three places: lazily in
 * GetGrowthParam, by the binary load, and as defaults in Normalize. Each of them builds its chart
 * through Party.InitializeGrowthParamList with a lower bound that depends on the cast flag. Save
 * and load share one layout in which a chart is stored only when its growth rate is zero; any
 * other chart is rebuilt from its growth values on load. ReInitialize later resizes the charts to
 * a new maximum level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.GameData;
using Mellero.Common.Rom;

namespace Mellero.Common.Rom
{
    public class StatusParam : IChunk
    {
        /// <summary>
        /// Each value pairs the GrowthParam with its chart, where index 0 holds the level 1 value;
        /// GetParam and the save layout both rely on that pairing.
        /// </summary>
        public Dictionary<Guid, Tuple<GrowthParam, List<int>>> ParamDic { get; set; } = new Dictionary<Guid, Tuple<GrowthParam, List<int>>>();

        /// <summary>
        /// Fixed at construction; when set, new or rebuilt charts floor at small values (0, or 1
        /// for max HP) instead of -999999.
        /// </summary>
        private bool cast;

        public StatusParam(bool inCast = false)
        {
            cast = inCast;
        }

        public void Clear()
        {
            ParamDic.Clear();
        }

        /// <summary>
        /// Returns the list stored in the dictionary itself, so a caller that edits it changes the
        /// entry; an unknown id gives null.
        /// </summary>
        private List<int> GetParamList(Guid inId)
        {
            if (!ParamDic.ContainsKey(inId))
            {
                return null;
            }
            else
            {
                return ParamDic[inId].Item2;
            }
        }

        public List<int> GetParamList(StatusParamInfo inInfo)
        {
            if (inInfo != null)
            {
                return GetParamList(inInfo.guId);
            }
            else
            {
                return null;
            }
        }

        public int GetParam(Guid inId, int inLevel)
        {
            var chart = GetParamList(inId);
            // A missing entry and an empty chart both end up as 0 here, so the lookup below never
            // indexes an empty list.
            var maxValue = chart?.Count ?? 0;
            if (maxValue == 0)
            {
                return 0;
            }
            else
            {
                // The level is clamped to 1..Count and then made zero-based: with 99 entries,
                // level 0 reads index 0 and level 150 reads index 98.
                return chart[Math.Min(maxValue, Math.Max(1, inLevel)) - 1];
            }
        }

        public int GetParam(StatusParamInfo inInfo, int inLevel)
        {
            return inInfo == null ? 0 : GetParam(inInfo.guId, inLevel);
        }

        /// <summary>
        /// A null settings object or a null info both come back as null through the overload above.
        /// </summary>
        public List<int> GetParamList(Catalog inCatalog, string inKey)
        {
            var gameSettings = inCatalog.getGameSettings();
            if (gameSettings == null)
            {
                return null;
            }
            else
            {
                return GetParamList(gameSettings.GetCastStatusParamInfo(inKey));
            }
        }

        public List<int> GetParamList(Catalog inCatalog, int inNo)
        {
            var gameSettings = inCatalog.getGameSettings();
            if (gameSettings == null)
            {
                return null;
            }
            else
            {
                return GetParamList(gameSettings.GetCastStatusParamInfo(inNo));
            }
        }

        /// <summary>
        /// These lookups call getGameSettings(true), and a null settings object or info turns into
        /// a result of 0.
        /// </summary>
        public int GetParam(Catalog inCatalog, string inKey, int inLevel)
        {
            return GetParam(inCatalog.getGameSettings(true)?.GetCastStatusParamInfo(inKey), inLevel);
        }

        public int GetParam(Catalog inCatalog, int inNo, int inLevel)
        {
            return GetParam(inCatalog.getGameSettings(true)?.GetCastStatusParamInfo(inNo), inLevel);
        }

        /// <summary>
        /// Asking for the growth of a status that has no entry yet adds one to ParamDic, with its
        /// chart floored at inInfo.GetMin(cast).
        /// </summary>
        public GrowthParam GetGrowthParam(StatusParamInfo inInfo)
        {
            if (!ParamDic.ContainsKey(inInfo.guId))
            {
                var growthParam = new GrowthParam();
                var chart = new List<int>();
                Party.InitializeGrowthParamList(growthParam, inInfo.GetMin(cast), chart, Hero.MAX_LEVEL);
                ParamDic.Add(inInfo.guId, new Tuple<GrowthParam, List<int>>(growthParam, chart));
            }

            return ParamDic[inInfo.guId].Item1;
        }

        public void save(BinaryWriter writer)
        {
            // Layout: entry count, then for each entry 16 Guid bytes, start, growth and
            // growthRate, and for a zero rate the chart length and its values; load reads exactly
            // this order.
            writer.Write(ParamDic.Count);
            foreach (var pair in ParamDic)
            {
                writer.Write(pair.Key.ToByteArray());

                var growth = pair.Value.Item1;
                writer.Write(growth.start);
                writer.Write(growth.growth);
                writer.Write(growth.growthRate);

                // Only zero-rate entries carry their chart, because load regenerates every other
                // chart from start, growth and growthRate.
                if (growth.growthRate == 0)
                {
                    var chart = pair.Value.Item2;
                    writer.Write(chart.Count);
                    foreach (var value in chart)
                    {
                        writer.Write(value);
                    }
                }
            }
        }

        public void load(BinaryReader reader)
        {
            // Existing entries are dropped first, so a load replaces the dictionary instead of
            // merging into it.
            Clear();
            // Settings are used only to find the max HP status id for the cast floors below.
            var gameSettings = Catalog.sInstance?.getGameSettings(true);
            int num = reader.ReadInt32();
            for (int n = 0; n < num; n++)
            {
                var id = Util.readGuid(reader);
                var growth = new GrowthParam();
                growth.start = reader.ReadInt32();
                growth.growth = reader.ReadSingle();
                growth.growthRate = reader.ReadSingle();
                List<int> chart;
                if (growth.growthRate == 0)
                {
                    var chartLength = reader.ReadInt32();
                    chart = new List<int>(chartLength);
                    for (int i = 0; i < chartLength; i++)
                    {
                        chart.Add(reader.ReadInt32());
                    }
                }
                else
                {
                    chart = new List<int>();
                    var minValue = -999999;
                    if (cast)
                    {
                        // For cast, the max HP status floors at 1 and every other status at 0;
                        // non-cast keeps -999999.
                        minValue = id == (gameSettings != null ? gameSettings.maxHPStatusID : Guid.Empty) ? 1 : 0;
                    }
                    Party.InitializeGrowthParamList(growth, minValue, chart, Hero.MAX_LEVEL);
                }
                // A Guid that appears twice in the stream makes Dictionary.Add throw.
                ParamDic.Add(id, new Tuple<GrowthParam, List<int>>(growth, chart));
            }
        }

        /// <summary>
        /// 各パラメーターを正規化して足りていないパラメーターのデフォルト値を設定
        /// 多すぎる場合は破棄
        /// </summary>
        public void Normalize(Guid[] inIds, string[] inKeys, bool inIsJob)
        {
            #region 多すぎるパラメーターを削除

            // Keys are copied to an array first, because removing from ParamDic while enumerating
            // its Keys would throw.
            foreach (var id in ParamDic.Keys.ToArray())
            {
                if (!inIds.Contains(id))
                {
                    ParamDic.Remove(id);
                }
            }
            #endregion

            #region 足りていない場合はデフォルト値を設定

            // inKeys is indexed in step with inIds, so it must be at least as long; entries that
            // already exist are left untouched and only missing ids get defaults.
            for (int i = 0; i < inIds.Length; i++)
            {
                var id = inIds[i];
                if (!ParamDic.ContainsKey(id))
                {
                    GrowthParam growth;
                    var minValue = cast ? 0 : -999999;
                    // The key's position in GameSettings.StatusKeys picks the default curve; a key
                    // that is not found gives -1 and falls through to the default branch.
                    var index = Array.IndexOf(GameSettings.StatusKeys, inKeys[i]);
                    switch (index)
                    {
                        case 0: // hp
                            growth = new GrowthParam(30, 5.0f, 1.01f);
                            if (cast)
                            {
                                minValue = 1;
                            }
                            break;
                        case 1: // mp
                        case 2: // str
                        case 3: // mgc
                        case 4: // agi
                        case 5: // luc
                            growth = new GrowthParam();
                            break;
                        case 6: // exp
                            // Job data starts the exp curve at 0, all other data at 95.
                            growth = new GrowthParam(inIsJob ? 0 : 95, 0.0f, 1.01f);
                            break;
                        default:
                            growth = new GrowthParam(0, 0.0f, 1.01f);
                            break;
                    }

                    var chart = new List<int>();
                    Party.InitializeGrowthParamList(growth, minValue, chart, Hero.MAX_LEVEL);
                    ParamDic.Add(id, new Tuple<GrowthParam, List<int>>(growth, chart));
                }
            }
            #endregion
        }

        /// <summary>
        /// 指定された最大レベルに合わせて、レベルに関わるパラメーターを再初期化
        /// （※レベル自体は再初期化しない）
        /// </summary>
        public void ReInitialize(int inMaxLevel)
        {
            // Settings supply the max HP id used for the cast floors below.
            var gameSettings = Catalog.sInstance.getGameSettings(true);

            foreach (var id in ParamDic.Keys.ToArray())
            {
                // ものすごく短い成長曲線では、常に長さ99が維持されている保証はない
                var growth = ParamDic[id].Item1;
                // Charts that already have inMaxLevel entries are skipped, so a second call with
                // the same level changes nothing.
                if (ParamDic[id].Item2.Count != inMaxLevel)
                {
                    // 足りない部分を計算しなおして追加
                    var chart = ParamDic[id].Item2;
                    // Custom curves are not recomputed from their growth values; they are
                    // stretched by repeating the last value or cut short.
                    if (growth.growthRate == GrowthParam.CustomGrowthRate)
                    {
                        // 手動編集された成長曲線では、現状は直線として強引に再計算
                        if (chart.Count < inMaxLevel)
                        {
                            // growthは0なので、growthを足していくだけだと、作成時間の短い敵などでエラー発生
                            var preValue = chart[chart.Count - 1];
                            // Example: a chart with 60 entries and inMaxLevel 99 gets 39 copies of
                            // its level 60 value.
                            while (chart.Count < inMaxLevel)
                            {
                                chart.Add(preValue);
                            }
                        }
                        else
                        {
                            // Example: a chart with 120 entries and inMaxLevel 99 loses the 21
                            // entries from index 99 on.
                            chart.RemoveRange(inMaxLevel, chart.Count - inMaxLevel);
                        }
                    }
                    else
                    {
                        // Same floors as load: -999999, or with cast 1 for max HP and 0 for the
                        // rest.
                        var minValue = -999999;
                        if (cast)
                        {
                            minValue = id == gameSettings.maxHPStatusID ? 1 : 0;
                        }
                        // Any other curve is rebuilt from its growth values at the new length.
                        Party.InitializeGrowthParamList(growth, minValue, chart, inMaxLevel);
                    }
                }
            }
        }
    }
}
