/*
 * CastJob holds a character's job, level and experience, with its status values kept in a
 * Guid-keyed StatusValue and copied into plain int fields. AddExp removes the current level's
 * values, derives a new level from the job's experience table, adds that level's values, and
 * collects skills and conditions for each level gained. consistency then caps the values and
 * refreshes the int fields. StatusValue provides arithmetic, clamping against the configured
 * status info, and lookups that map fixed system status IDs to configured entries. Both classes
 * have binary Save and Load methods, and CastJob.Load accepts a stream that ends after exp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mellero.Common.GameData
{
    public class CastJob
    {
        /// <summary>
        /// The job definition. When it is null, AddExp does nothing and Save writes an empty Guid
        /// in its place.
        /// </summary>
        public Mellero.Common.Rom.Job rom;

        /// <summary>
        /// consistency applies this hard cap to hitpoint and magicpoint before capping them at
        /// their current maxima.
        /// </summary>
        public const int MAX_STATUS = 999999;
        public const int MAX_STATUS_PERCENT = 100;

        /// <summary>
        /// A percentage passed through to the level status calculations, which scale each level
        /// value by it.
        /// </summary>
        public int paramPercent;
        public int level;
        public int maxHitpoint;
        public int maxMagicpoint;
        public int hitpoint;
        public int magicpoint;
        public int power;
        public int vitality;
        public int magic;
        public int speed;
        public int recovery;
        public int dexterity;
        public int poisonDamageReductionPercent;
        // 属性防御
        public Dictionary<Guid, int> ElementDefense => elementDefense;
        /// <summary>
        /// Filled only by Load, and only when the job Guid resolves. The property returns this same
        /// dictionary, so callers can change its contents but cannot replace it.
        /// </summary>
        internal Dictionary<Guid, int> elementDefense = new Dictionary<Guid, int>();

        public int exp;
        /// <summary>
        /// A per-instance level cap. AddExp uses the lower of this value and the game-wide
        /// MaxLevel.
        /// </summary>
        public int maxLevel = Hero.MAX_LEVEL;

        /// <summary>
        /// Holds the status values. The int fields above are copies that AddExp and consistency
        /// refresh from it.
        /// </summary>
        public StatusValue statusValue = new StatusValue();

        public void AddExp(int addexp, Catalog catalog, List<Rom.NSkill>skills, List<Rom.Condition> availableConditions)
        {
            var gs = catalog.getGameSettings(true);
            if (!gs.useLevelUpSystem)
            {
                return;
            }

            if (rom == null)
            {
                return;
            }

            // The current level's values are subtracted here and the new level's values are added
            // after the level changes. Only the level-derived part is replaced, so any other
            // amounts in statusValue stay.
            StatusValue lvStatus = StatusValue.GetLevelStatusValue(gs, rom.StatusParam, level, false, paramPercent);
            statusValue.SubStatus(lvStatus);


            int maxLevel = Math.Min(this.maxLevel, gs.MaxLevel);

            // 経験値リストの不整合チェック
            if ((rom.levelUpExpList == null) || (maxLevel < 2))
            {
                exp = 0;
            }
            else
            {
                // Experience is clamped between 0 and the requirement for the top level.
                // levelUpExpList[i - 1] is the experience needed to move past level i. Example:
                // maxLevel 3 and a list starting [10, 30] cap exp at 30.
                exp = Math.Min(Math.Max(exp + addexp, 0), rom.levelUpExpList[maxLevel - 2]);
            }

            var srcLevel = level;

            // The level becomes the first level whose requirement exceeds exp, or maxLevel if none
            // does. Example with the list [10, 30]: exp 25 fails at i = 2 and gives level 2. When
            // the list is null the loop does not run, and the level is unchanged.
            for (int i = 1; rom.levelUpExpList != null && i <= maxLevel; ++i)
            {
                level = i;

                if (exp < rom.levelUpExpList[i - 1])
                {
                    break;
                }
            }

            if (level != srcLevel)
            {
                // Every level in the gained range is processed. Going from 3 to 5 adds the skills
                // and conditions of levels 4 and 5. When the level falls because addexp is
                // negative, this loop adds nothing.
                for (int i = srcLevel + 1; i < level + 1; ++i)
                {
                    skills.AddRange(rom.GetLearnSkillList(catalog, i));
                    availableConditions.AddRange(rom.GetAvailableConditionList(catalog, i, false));
                }
            }

            lvStatus = StatusValue.GetLevelStatusValue(gs, rom.StatusParam, level, false, paramPercent);
            statusValue.AddStatus(lvStatus);
            // These three values are capped at their configured maxima, with the fixed IDs
            // resolved through MinSystemStatus.
            statusValue.MinSystemStatus(gs, gs.recoveryStatusID);
            statusValue.MinSystemStatus(gs, gs.dexterityStatusID);
            statusValue.MinSystemStatus(gs, gs.poisonDamageReductionPercentStatusID);

            // 互換用処理
            maxHitpoint = statusValue.GetSystemStatus(gs, gs.maxHPStatusID);
            maxMagicpoint = statusValue.GetSystemStatus(gs, gs.maxMPStatusID);
            power = statusValue.GetSystemStatus(gs, gs.powerStatusID);
            vitality = statusValue.GetSystemStatus(gs, gs.vitalityStatusID);
            magic = statusValue.GetSystemStatus(gs, gs.magicStatusID);
            speed = statusValue.GetSystemStatus(gs, gs.speedStatusID);
            recovery = statusValue.GetSystemStatus(gs, gs.recoveryStatusID);
            dexterity = statusValue.GetSystemStatus(gs, gs.dexterityStatusID);
            poisonDamageReductionPercent = statusValue.GetSystemStatus(gs, gs.poisonDamageReductionPercentStatusID);
            consistency();
        }

        /// <summary>
        /// ステータスの整合性をとる
        /// </summary>
        public void consistency()
        {
            // The settings come from the global catalog instance, not from a catalog passed in.
            var gs = Catalog.sInstance.getGameSettings(true);
            // Only upper limits are applied here. Missing entries are created as 0, and lower
            // limits are not enforced.
            statusValue.MinAll(gs);

            // 整合用処理
            maxHitpoint = statusValue.GetSystemStatus(gs, gs.maxHPStatusID);
            maxMagicpoint = statusValue.GetSystemStatus(gs, gs.maxMPStatusID);
            power = statusValue.GetSystemStatus(gs, gs.powerStatusID);
            vitality = statusValue.GetSystemStatus(gs, gs.vitalityStatusID);
            magic = statusValue.GetSystemStatus(gs, gs.magicStatusID);
            speed = statusValue.GetSystemStatus(gs, gs.speedStatusID);
            recovery = statusValue.GetSystemStatus(gs, gs.recoveryStatusID);
            dexterity = statusValue.GetSystemStatus(gs, gs.dexterityStatusID);
            poisonDamageReductionPercent = statusValue.GetSystemStatus(gs, gs.poisonDamageReductionPercentStatusID);

            // HP and MP are capped first at MAX_STATUS and then at the recomputed maxima. They are
            // only ever lowered here, never raised.
            hitpoint = Math.Min(hitpoint, MAX_STATUS);
            magicpoint = Math.Min(magicpoint, MAX_STATUS);
            hitpoint = Math.Min(hitpoint, maxHitpoint);
            magicpoint = Math.Min(magicpoint, maxMagicpoint);
        }

        public void Save(BinaryWriter writer)
        {
            // Fields are written in the exact order Load reads them. The Guid is written as 16 raw
            // bytes.
            writer.Write(rom?.guId.ToByteArray() ?? Guid.Empty.ToByteArray());
            writer.Write(level);
            writer.Write(maxHitpoint);
            writer.Write(maxMagicpoint);
            writer.Write(hitpoint);
            writer.Write(magicpoint);
            writer.Write(power);
            writer.Write(vitality);
            writer.Write(magic);
            writer.Write(speed);
            writer.Write(exp);
            writer.Write(recovery);
            writer.Write(dexterity);
            writer.Write(poisonDamageReductionPercent);
        }

        public void Load(Catalog catalog, BinaryReader reader)
        {
            // rom becomes null when the Guid does not resolve or resolves to an item that is not a
            // Job.
            rom = catalog.getItemFromGuid(Util.readGuid(reader)) as Rom.Job;
            level = reader.ReadInt32();
            maxHitpoint = reader.ReadInt32();
            maxMagicpoint = reader.ReadInt32();
            hitpoint = reader.ReadInt32();
            magicpoint = reader.ReadInt32();
            power = reader.ReadInt32();
            vitality = reader.ReadInt32();
            magic = reader.ReadInt32();
            speed = reader.ReadInt32();
            exp = reader.ReadInt32();

            // A stream that ends after exp is still accepted. recovery, dexterity, poison
            // reduction and element defense then keep their previous values.
            if (Util.isEndOfStream(reader))
            {
                return;
            }

            recovery = reader.ReadInt32();
            dexterity = reader.ReadInt32();
            poisonDamageReductionPercent = reader.ReadInt32();

            if (rom != null)
            {
                // Element defense is filled in only when the full layout was read and the job was
                // found.
                Party.InitializeElementDefense(catalog, rom.AttrDefense, elementDefense);
            }
        }

        public int calcStatus(GrowthParam inParam)
        {
            // The status is derived from the growth parameter, the current level and paramPercent.
            return GrowthParam.calcStatus(inParam, level, paramPercent, 0);
        }
        public int calcMaxHitPoint(Rom.Job rom)
        {
            return GrowthParam.calcStatus(rom?.hpParam, level, paramPercent, 0);
        }
        public int calcMaxMagicPoint(Rom.Job rom)
        {
            return GrowthParam.calcStatus(rom?.mpParam, level, paramPercent, 0);
        }

        /// <summary>
        /// 最大HPを計算する
        /// </summary>
        public int calcMaxHitPoint() {
            return calcMaxHitPoint( rom );
        }

        /// <summary>
        /// 最大MPを計算する
        /// </summary>
        public int calcMaxMagicPoint() {
            return calcMaxMagicPoint( rom );
        }
    }

    /// <summary>
    /// StatusValue is a table of Guid-keyed integer statuses. Missing entries read as 0. Values are
    /// clamped using the maximum and the minimum of the configured cast status info.
    /// </summary>
    public class StatusValue
    {
        /// <summary>
        /// Selects which lower limit GetMin returns when clamping. The dictionary constructor
        /// leaves it false.
        /// </summary>
        private bool cast;

        public Dictionary<Guid, int> statusDic = new Dictionary<Guid, int>();

        public StatusValue(bool inCast = false)
        {
            cast = inCast;
        }

        public StatusValue(Dictionary<Guid, int> inStatusValueDic)
        {
            // The passed dictionary is stored without copying, so later changes here also appear
            // in the caller's dictionary.
            statusDic = inStatusValueDic;
        }

        public void SetStatus(Guid inId, int inStatus)
        {
            if(statusDic.ContainsKey(inId))
            {
                statusDic[inId] = inStatus;
            }
            else
            {
                statusDic.Add(inId, inStatus);
            }
        }

        public void SetSystemStatus(Rom.GameSettings inGS, Guid inId, int inStatus)
        {
            var id = inId;
            // When the ID is not a key here, it is treated as a fixed system ID and mapped to its
            // configured Guid. The value is then written under that Guid even if the Guid was not
            // yet present. If nothing matches, the call is ignored.
            if (!statusDic.ContainsKey(id))
            {
                id = SearchSystemStatusId(inGS, id);
                if(id == Guid.Empty)
                {
                    return;
                }
            }
            statusDic[id] = inStatus;
        }

        public int GetStatus(Guid inId)
        {
            if (!statusDic.ContainsKey(inId))
            {
                return 0;
            }

            return statusDic[inId];
        }

        public int GetStatus(Rom.StatusParamInfo inInfo)
        {
            if (inInfo == null)
            {
                return 0;
            }

            return GetStatus(inInfo.guId);
        }

        public int GetStatus(Rom.GameSettings inGS, string inKey)
        {
            return GetStatus(inGS.GetCastStatusParamInfo(inKey));
        }

        public int GetStatus(Rom.GameSettings inGS, int inNo)
        {
            return GetStatus(inGS.GetCastStatusParamInfo(inNo));
        }

        public int GetSystemStatus(Rom.GameSettings inGS, Guid inId)
        {
            // A direct key wins first. Otherwise the fixed system ID is resolved, and an
            // unresolved or missing entry reads as 0.
            if(statusDic.ContainsKey(inId))
            {
                return statusDic[inId];
            }

            var id = SearchSystemStatusId(inGS, inId);
            if (!statusDic.ContainsKey(id))
            {
                return 0;
            }

            return statusDic[id];
        }

        public void Min(Guid inId, int inStatus)
        {
            // A missing entry is created as 0 before the cap is applied. So Min(id, 5) on a
            // missing ID stores 0, and Min(id, -3) stores -3.
            if (!statusDic.ContainsKey(inId))
            {
                statusDic[inId] = 0;
            }

            statusDic[inId] = Math.Min(statusDic[inId], inStatus);
        }

        public void Max(Guid inId, int inStatus)
        {
            if (!statusDic.ContainsKey(inId))
            {
                statusDic[inId] = 0;
            }

            statusDic[inId] = Math.Max(statusDic[inId], inStatus);
        }

        public void ClearStatus()
        {
            statusDic.Clear();
        }

        /// <summary>
        /// Resets the table and computes a level value for every configured status, adding that
        /// status's amount from inAddValueDic when present. A null or missing entry adds 0.
        /// </summary>
        public void InitializeStatus(Rom.GameSettings inGS, Rom.StatusParam inStatusParam, int inLevel, int inParamPercent = 100, Dictionary<Guid, int> inAddValueDic = null)
        {
            ClearStatus();
            foreach (var info in inGS.CastStatusParamInfoList)
            {
                statusDic.Add(info.guId, CalcLevelStatus(inGS, info.guId, inStatusParam, inLevel, cast, inParamPercent, inAddValueDic?.ContainsKey(info.guId) == true ? inAddValueDic[info.guId] : 0));
            }
        }

        public void InitializeStatus(Dictionary<Guid, int> inStatusDic)
        {
            ClearStatus();
            foreach (var key in inStatusDic.Keys)
            {
                statusDic.Add(key, inStatusDic[key]);
            }
        }

        public bool InitializeEnhancementEffectStatus(Dictionary<Guid, int> inStatusDic, bool inBuff)
        {
            bool result = false;
            // For each key with a non-zero input, the stored value is replaced when the input's
            // magnitude is at least the current magnitude. The sign is flipped for a debuff.
            // Example: current -5 with input 8 as a buff gives 8, while input 3 leaves -5. Keys
            // are added as 0 even when their input is 0. The method returns true if any key was
            // replaced.
            foreach (var key in inStatusDic.Keys)
            {
                if (!statusDic.ContainsKey(key))
                {
                    statusDic.Add(key, 0);
                }

                if(inStatusDic[key] != 0)
                {
                    if (Math.Abs(inStatusDic[key]) >= Math.Abs(statusDic[key]))
                    {
                        statusDic[key] = inBuff ? inStatusDic[key] : -inStatusDic[key];
                        result = true;
                    }
                }
            }
            return result;
        }

        public void InitializeStatus(StatusValue inStatusValue)
        {
            InitializeStatus(inStatusValue.statusDic);
        }

        public static int CalcLevelStatus(Rom.GameSettings inGS, Guid inId, Rom.StatusParam inStatusParam, int inLevel, bool inCast = true, int inParamPercent = 100, int inAddValue = 0)
        {
            if (inStatusParam == null)
            {
                return 0;
            }
            var info = inGS.GetCastStatusParamInfo(inId);
            if (info == null)
            {
                return 0;
            }
            // The raw level value is clamped to the configured range, scaled by the percentage
            // with truncating integer division, raised by inAddValue, and clamped again. Example:
            // raw 250, max 200, min 0, 50 percent and add 30 gives 200, then 100, then 130.
            return Math.Max(Math.Min(Math.Max(Math.Min(inStatusParam.GetParam(inId, inLevel), info.Max), info.GetMin(inCast)) * inParamPercent / 100 + inAddValue, info.Max), info.GetMin(inCast));
        }

        public void AddStatus(Guid inId, int inValue)
        {
            if (statusDic.ContainsKey(inId))
            {
                statusDic[inId] += inValue;
            }
            else
            {
                statusDic.Add(inId, inValue);
            }
        }

        public void SubStatus(Guid inId, int inValue)
        {
            if (statusDic.ContainsKey(inId))
            {
                statusDic[inId] -= inValue;
            }
            else
            {
                // A missing key is stored as the negated amount, so subtracting from an empty
                // table yields negative values.
                statusDic.Add(inId, -inValue);
            }
        }

        public void AddSystemStatus(Rom.GameSettings inGS, Guid inId, int inValue)
        {
            SetSystemStatus(inGS, inId, GetSystemStatus(inGS, inId) + inValue);
        }

        public void AddStatus(Dictionary<Guid, int> inStatusDic)
        {
            foreach (var key in inStatusDic.Keys)
            {
                AddStatus(key, inStatusDic[key]);
            }
        }

        public void SubStatus(Dictionary<Guid, int> inStatusDic)
        {
            foreach (var key in inStatusDic.Keys)
            {
                if (statusDic.ContainsKey(key))
                {
                    statusDic[key] -= inStatusDic[key];
                }
                else
                {
                    statusDic.Add(key, -inStatusDic[key]);
                }
            }
        }

        public void AddStatus(StatusValue inStatus)
        {
            foreach (var key in inStatus.statusDic.Keys)
            {
                AddStatus(key, inStatus.GetStatus(key));
            }
        }

        public void SubStatus(StatusValue inStatus)
        {
            if(inStatus == null)
            {
                return;
            }

            foreach (var key in inStatus.statusDic.Keys)
            {
                SubStatus(key, inStatus.GetStatus(key));
            }
        }

        public void AddStatusAll(int inValue)
        {
            // The keys are copied first so that values can be reassigned inside the loop.
            foreach (var key in statusDic.Keys.ToArray())
            {
                statusDic[key] += inValue;
            }
        }

        public void MulStatusAll(float inValue)
        {
            foreach (var key in statusDic.Keys.ToArray())
            {
                // The cast truncates toward zero: 7 times 0.5 gives 3, and -7 times 0.5 gives -3.
                statusDic[key] = (int)(statusDic[key] * inValue);
            }
        }

        public int GetCalcEffectSystemStatus(Rom.GameSettings inGS, Guid inId, Rom.EffectParamSettings inEffectParamSettings)
        {
            var id = inId;
            // An effect parameter is looked up for the given ID first and then for its resolved
            // system ID. The result is 0 when neither has a parameter. Otherwise the current value
            // is passed through Util.CalcStatusChangeValue.
            var param = inEffectParamSettings.GetStatusChangeEffectParam(id);
            if (param == null)
            {
                id = SearchSystemStatusId(inGS, id);
                if (id == Guid.Empty)
                {
                    return 0;
                }
                param = inEffectParamSettings.GetStatusChangeEffectParam(id);
                if (param == null)
                {
                    return 0;
                }
            }
            return Util.CalcStatusChangeValue(GetSystemStatus(inGS, id), param.ChangeParam, param.ChangeType);
        }

        public int GetCalcEffectStatus(Guid inId, Rom.EffectParamSettings inEffectParamSettings)
        {
            var param = inEffectParamSettings.GetStatusChangeEffectParam(inId);
            if(param != null)
            {
                return Util.CalcStatusChangeValue(GetStatus(inId), param.ChangeParam, param.ChangeType);
            }
            return 0;
        }

        public Dictionary<Guid, int> GetCalcEffectStatuses(Rom.EffectParamSettings inEffectParamSettings)
        {
            // Only statuses that have an effect parameter appear in the result. The others are
            // left out rather than set to 0.
            var newStatusDic = new Dictionary<Guid, int>(statusDic.Count);
            foreach (var key in statusDic.Keys)
            {
                var param = inEffectParamSettings.GetStatusChangeEffectParam(key);
                if (param != null)
                {
                    newStatusDic.Add(key, Util.CalcStatusChangeValue(statusDic[key], param.ChangeParam, param.ChangeType));
                }
            }
            return newStatusDic;
        }

        public static Dictionary<Guid, int> GetLevelStatusDic(Rom.GameSettings inGS, Rom.StatusParam inStatusParam, int inLevel, bool inCast = true, int inParamPercent = 100)
        {
            // The keys come from the StatusParam rather than the game settings, and inStatusParam
            // must not be null here. A key with no configured info gets 0 from CalcLevelStatus.
            Dictionary<Guid, int> newStatusDic = new Dictionary<Guid, int>(inStatusParam.ParamDic.Count);

            foreach (var key in inStatusParam.ParamDic.Keys)
            {
                newStatusDic.Add(key, CalcLevelStatus(inGS, key, inStatusParam, inLevel, inCast, inParamPercent));
            }
            return newStatusDic;
        }

        public static StatusValue GetLevelStatusValue(Rom.GameSettings inGS, Rom.StatusParam inStatusParam, int inLevel, bool inCast = true, int inParamPercent = 100)
        {
            return new StatusValue(GetLevelStatusDic(inGS, inStatusParam, inLevel, inCast, inParamPercent));
        }

        private static Guid SearchSystemStatusId(Rom.GameSettings inGS, Guid inId)
        {
            // StatusIDs and StatusKeys are read as parallel arrays. A match at position i takes
            // StatusKeys[i] and returns the first configured info with that key, or Guid.Empty
            // when there is no match.
            for (int i = 0; i < Rom.GameSettings.StatusIDs.Length; ++i)
            {
                if (inId == Rom.GameSettings.StatusIDs[i])
                {
                    var key = Rom.GameSettings.StatusKeys[i];
                    foreach (var info in inGS.CastStatusParamInfoList)
                    {
                        if (info.Key == key)
                        {
                            return info.guId;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        public void MinMaxAll(Rom.GameSettings inGS)
        {
            foreach (var info in inGS.CastStatusParamInfoList)
            {
                if (!statusDic.ContainsKey(info.guId))
                {
                    statusDic[info.guId] = 0;
                }
                // Every configured status ends up inside its range. Missing entries are created as
                // 0 and then clamped.
                statusDic[info.guId] = Math.Max(Math.Min(statusDic[info.guId], info.Max), info.GetMin(cast));
            }
        }

        public void MinAll(Rom.GameSettings inGS)
        {
            foreach (var info in inGS.CastStatusParamInfoList)
            {
                // Only upper limits are applied, through Min, which creates a missing entry as 0.
                Min(info.guId, info.Max);
            }
        }

        public void MaxAll(Rom.GameSettings inGS)
        {
            foreach (var info in inGS.CastStatusParamInfoList)
            {
                // Only lower limits are applied, using the minimum selected by cast. A missing
                // entry is created as 0 first.
                Max(info.guId, info.GetMin(cast));
            }
        }

        public void MinMaxSystemStatus(Rom.GameSettings inGS, Guid inId)
        {
            var id = inId;

            // The ID is resolved the same way as in SetSystemStatus. The call is ignored when the
            // ID is unresolved or has no configured info.
            if (!statusDic.ContainsKey(id))
            {
                id = SearchSystemStatusId(inGS, id);
                if (id == Guid.Empty)
                {
                    return;
                }
            }

            var info = inGS.GetCastStatusParamInfo(id);
            if (info == null)
            {
                return;
            }

            statusDic[id] = Math.Max(Math.Min(statusDic[id], info.Max), info.GetMin(cast));
        }

        public void MinSystemStatus(Rom.GameSettings inGS, Guid inId)
        {
            var id = inId;

            if (!statusDic.ContainsKey(id))
            {
                id = SearchSystemStatusId(inGS, id);
                if (id == Guid.Empty)
                {
                    return;
                }
            }

            var info = inGS.GetCastStatusParamInfo(id);
            if (info == null)
            {
                return;
            }

            statusDic[id] = Math.Min(statusDic[id], info.Max);
        }

        public void MaxSystemStatus(Rom.GameSettings inGS, Guid inId)
        {
            var id = inId;

            if (!statusDic.ContainsKey(id))
            {
                id = SearchSystemStatusId(inGS, id);
                if (id == Guid.Empty)
                {
                    return;
                }
            }

            var info = inGS.GetCastStatusParamInfo(id);
            if (info == null)
            {
                return;
            }

            statusDic[id] = Math.Max(statusDic[id], info.GetMin(cast));
        }

        public int CalcPercentStatus(Guid inId, StatusValue inPercentStatusValue)
        {
            if (!statusDic.ContainsKey(inId) || !inPercentStatusValue.statusDic.ContainsKey(inId))
            {
                return 0;
            }
            // Both tables must hold the ID, otherwise the result is 0. Integer division truncates:
            // 150 at 30 gives 45, and 7 at 50 gives 3.
            return statusDic[inId] * inPercentStatusValue.statusDic[inId] / 100;
        }

        public int CalcPercentSystemStatus(Rom.GameSettings inGS, Guid inId, StatusValue inPercentStatusValue)
        {
            var id = inId;
            // Resolution checks only this table's keys, and the percent table must then hold the
            // resolved ID.
            if (!statusDic.ContainsKey(id))
            {
                id = SearchSystemStatusId(inGS, id);
                if (id == Guid.Empty)
                {
                    return 0;
                }
            }

            return CalcPercentStatus(id, inPercentStatusValue);
        }

        public void Save(BinaryWriter inWriter)
        {
            // Writes the entry count, then each entry as a 16-byte Guid followed by its int value.
            inWriter.Write(statusDic.Count);
            foreach (var pair in statusDic)
            {
                inWriter.Write(pair.Key.ToByteArray());
                inWriter.Write(pair.Value);
            }
        }

        public void Load(BinaryReader inReader)
        {
            // Existing entries are cleared first, so the result holds only what was read. A Guid
            // repeated in the stream makes Dictionary.Add throw.
            ClearStatus();
            var count = inReader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var id = Util.readGuid(inReader);
                statusDic.Add(id, inReader.ReadInt32());
            }
        }
    }
}
