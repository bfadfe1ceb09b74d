/*
 * Holds a named formula text and the fixed words the formula syntax uses. SplitWord parses a
 * dotted status reference into a subject, an optional function and a status key. A formula string
 * beginning with '#' refers to another formula by name: ReplaceTagName rewrites one such
 * reference, and ReplaceTagNameAll and IsTagNameUsed both run over every formula-holding field in
 * a catalog through ForEachFormulaField, which writes each field back with the callback's result.
 * save and load add Text after the base fields, and Equals compares id, name and text.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Rom
{
    public class Formula : RomItem
    {
        public String Text
        {
            get;
            set;
        } = "";

        public const string DEFAULT_ESCAPEPERCENT_FORMULA = @"(1.5 - floor(b.max.spd / max(a.max.spd, 1))) * 100 + pefcnt * 15";

        #region タグ名(デフォルト)
        public static string DefaultName = "default";
        /// <summary>
        /// Gives "#default", the form a formula field uses to refer to the default formula by name.
        /// </summary>
        public static string DefaultTagName = "#" + DefaultName;
        public static Guid DefaultId = new Guid("{BF0B76E7-43A9-4937-A01F-812DB5FF0FB2}");
        #endregion

        #region ステータスキー (重複不可)
        public const string PlayerCountExtendKey  = "playercnt";
        public const string PlayerAbleToActCountExtendKey = "playerableactcnt";
        public const string EnemyCountExtendKey   = "enemycnt";
        public const string EnemyAbleToActCountExtendKey = "enemyableactcnt";
        public const string UserCountExtendKey    = "usercnt";
        public const string UserAbleToActCountExtendKey = "userableactcnt";
        public const string TargetCountExtendKey  = "targetcnt";
        public const string TargetAbleToActCountExtendKey = "targetableactcnt";
        public const string PlayerEscapeFailedCountExtendKey = "pefcnt";
        public const string MultiWeaponAdjustValueExtendKey = "mwm";
        public const string CriticalKey   = "critical";
        public const string GuardRateKey   = "guard";
        public const string ChargeRateKey = "charge";
        #endregion

        #region ステータスキー指定の仕様
        /* 指定方法は、<UserSpecifyKey | TargetSpecifyKey>.<Min | Max | Sum | Avg | あるいはなし>.<ステータスキー>
         * つまり、以下のいずれかの形になる。
         *   a.atk
         *   b.atk
         *   a.max.atk
         *   a.min.atk
         *   a.sum.atk
         *   b.sum.atk
         *   a.avg.atk
         *   b.avg.atk
         */
        #endregion

        #region パース用固定ワード
        public const string UserSpecifyKey = "a";
        public const string TargetSpecifyKey = "b";

        public const string MinSpecifyKey = "min";
        public const string MaxSpecifyKey = "max";
        public const string SumSpecifyKey = "sum";
        public const string AvgSpecifyKey = "avg";

        public const string ClampSpecifyKey = "clamp";
        public const string RoundSpecifyKey = "round";
        public const string CeilSpecifyKey = "ceil";
        public const string FloorSpecifyKey = "floor";
        #endregion

        public enum SpecifyType
        {
            None,
            User,
            Target,
            Min,
            Max,
            Sum,
            Avg,
            Round,
            Ceil,
            Floor,
        }

        #region ステータスキー指定ユーティリティ
        /// <summary>
        /// Returns false when the first word is not a subject key or a middle word is not a known
        /// function. Examples: "a.atk" gives User, None, "atk"; "b.max.spd" gives Target, Max,
        /// "spd"; "a.foo.atk" gives false.
        /// </summary>
        public static bool SplitWord(string inWord,
            ref SpecifyType refObjectType, ref SpecifyType refFuncType, ref string refStatusKey)
        {
            var words = inWord.Split('.');
            int count = words.Length;

            // refObjectType is set here even if a later check returns false, so callers should
            // ignore the ref values on false.
            switch (words[0])
            {
                case UserSpecifyKey:
                    refObjectType = SpecifyType.User;
                    break;
                case TargetSpecifyKey:
                    refObjectType = SpecifyType.Target;
                    break;
                default:
                    return false;
            }

            // Only words[1] is checked as a function; with four or more parts, the words between
            // it and the last are skipped, and a single word becomes its own status key.
            if (2 < count)
            {
                switch (words[1])
                {
                    case MinSpecifyKey:
                        refFuncType = SpecifyType.Min;
                        break;
                    case MaxSpecifyKey:
                        refFuncType = SpecifyType.Max;
                        break;
                    case SumSpecifyKey:
                        refFuncType = SpecifyType.Sum;
                        break;
                    case AvgSpecifyKey:
                        refFuncType = SpecifyType.Avg;
                        break;

                    case RoundSpecifyKey:
                        refFuncType = SpecifyType.Round;
                        break;

                    case CeilSpecifyKey:
                        refFuncType = SpecifyType.Ceil;
                        break;

                    case FloorSpecifyKey:
                        refFuncType = SpecifyType.Floor;
                        break;

                    default:
                        return false;
                }
            }
            else
                refFuncType = SpecifyType.None;

            // The status key is always the last word, whatever the part count.
            refStatusKey = words[count - 1];

            return true;
        }
        #endregion

        public static Formula CreateDefaultFormula()
        {
            return new Formula
            {
                guId = DefaultId,
                Name = DefaultName,
                Text = "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)"
            };
        }

        /// <summary>
        /// Only strings starting with '#' are changed; the name after '#' is trimmed before lookup.
        /// Example: "# old " with old mapped to new gives "#new", while null, empty or unmatched
        /// strings come back unchanged.
        /// </summary>
        public static string ReplaceTagName(string inFormula, Dictionary<string, string> inRenameDic)
        {
            if (string.IsNullOrEmpty(inFormula) || inFormula[0] != '#')
            {
                return inFormula;
            }

            string replace;
            if (!inRenameDic.TryGetValue(inFormula.Substring(1).Trim(), out replace))
            {
                return inFormula;
            }

            return '#' + replace;
        }

        public static void ReplaceTagNameAll(Catalog inCatalog, Dictionary<string, string> inRenameDic)
        {
            // An empty map would leave every field unchanged, so the catalog walk is skipped.
            if (inRenameDic.Count == 0)
            {
                return;
            }

            ForEachFormulaField(inCatalog, x => ReplaceTagName(x, inRenameDic));
        }

        /// <summary>
        /// Matches the trimmed name after '#' exactly and case-sensitively. The callback returns
        /// each value as it was, so the walk writes every field back unchanged.
        /// </summary>
        public static bool IsTagNameUsed(Catalog inCatalog, string inName)
        {
            bool used = false;

            ForEachFormulaField(inCatalog, x =>
            {
                if (!string.IsNullOrEmpty(x) && x[0] == '#' && x.Substring(1).Trim() == inName)
                {
                    used = true;
                }

                return x;
            });

            return used;
        }

        /// <summary>
        /// Visits the escape formula, the game settings formula list, cast formulas, item weapon
        /// and effect formulas, skill friend and enemy effect formulas, condition effect formulas
        /// and battle heal script commands. Each field is replaced by inProcess's return value.
        /// </summary>
        private static void ForEachFormulaField(Catalog inCatalog, Func<string, string> inProcess)
        {
            // 逃走率計算
            GameSettings gameSettings = inCatalog.getGameSettings(true);
            gameSettings.RawEscapePercentFormula = inProcess(gameSettings.RawEscapePercentFormula);

            // 特殊計算式
            foreach (Formula iter in gameSettings.FormulaList)
            {
                iter.Text = inProcess(iter.Text);
            }

            // キャスト
            foreach (Cast item in inCatalog.getFilteredItemList(typeof(Cast), true))
            {
                item.RawFormula = inProcess(item.RawFormula);
            }

            // アイテム
            foreach (NItem item in inCatalog.getFilteredItemList(typeof(NItem), true))
            {
                if (item.weapon != null)
                {
                    item.weapon.OldFormula = inProcess(item.weapon.OldFormula);
                }

                if (item.EffectParamSettings != null)
                {
                    item.EffectParamSettings.ProcessRawFormula(inProcess);
                }
            }

            // スキル
            foreach (NSkill item in inCatalog.getFilteredItemList(typeof(NSkill), true))
            {
                if (item.FriendEffectParamSettings != null)
                {
                    item.FriendEffectParamSettings.ProcessRawFormula(inProcess);
                }
                if (item.EnemyEffectParamSettings != null)
                {
                    item.EnemyEffectParamSettings.ProcessRawFormula(inProcess);
                }
            }

            // 状態
            foreach (Condition item in inCatalog.getFilteredItemList(typeof(Condition), true))
            {
                if (item.EffectParamSettings != null)
                {
                    item.EffectParamSettings.ProcessRawFormula(inProcess);
                }
            }

            // スクリプト（バトル回復コマンドの数式）
            foreach (Script item in inCatalog.getFilteredItemList(typeof(Script), true))
            {
                foreach (Script.Command command in item.commands)
                {
                    if (command.type == Script.Command.FuncType.BTL_HEAL)
                    {
                        // A negative index means the command's attributes do not hold a formula
                        // field.
                        int formulaIdx = GetBattleHealFormulaAttrIndex(command);
                        if (0 <= formulaIdx)
                        {
                            // The value is only processed when the attribute at that index is a
                            // StringAttr.
                            if (command.attrList[formulaIdx] is Script.StringAttr attr)
                            {
                                attr.value = inProcess(attr.value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the attribute list to find the formula slot: attribute 5 must equal 2, and
        /// attribute 7, when present and in 0..2, shifts the slot by one. Example: 12 attributes,
        /// attr[5] = 2, attr[7] = 1 gives index 11; attr[7] = 5 gives 10.
        /// </summary>
        private static int GetBattleHealFormulaAttrIndex(Script.Command inCommand)
        {
            var attrList = inCommand.attrList;

            int i = 4;
            // Fewer than seven attributes gives -1 before anything is read.
            if (attrList.Count <= i + 2)
            {
                return -1;
            }

            ++i;
            // Reads attribute 5 and leaves i at 6; any value other than 2 gives -1.
            if (attrList[i++].GetInt() != 2)
            {
                return -1;
            }

            ++i;

            // Skips attribute 6, then reads attribute 7 when it exists.
            if (i < attrList.Count)
            {
                int recoveryCalcType = attrList[i++].GetInt();
                if (0 <= recoveryCalcType && recoveryCalcType <= 2)
                {
                    ++i;
                }
            }

            i += 2;

            // Returns -1 when the computed slot lies past the end of the list.
            if (attrList.Count <= i)
            {
                return -1;
            }

            return i;
        }

        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(Text);
        }

        public override void load(BinaryReader reader)
        {
            base.load(reader);

            Text = reader.ReadString();
        }

        /// <summary>
        /// Two different Formula instances are equal when id, Name and Text all match; anything
        /// that is not a Formula is never equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            Formula formula = obj as Formula;
            if (formula != null)
            {
                if (formula.guId != this.guId)
                {
                    return false;
                }
                if (formula.Name != this.Name)
                {
                    return false;
                }
                if (formula.Text != this.Text)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
