/*
 * Stores a formula as a name, a GUID and an expression text, and declares the keywords that the
 * text may use. SplitWord breaks a dotted reference into an object (a for the user, b for the
 * target), an optional aggregate or rounding function and a status key. CreateDefaultFormula
 * builds the default item with the fixed DefaultId. Persistence adds only Text after the base
 * data, and Equals compares the GUID, Name and Text.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace Mellero.Common.Rom
{
    public class Formula : RomItem
    {
        public enum SpecifyType
        {
            None = 0,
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

        /// <summary>
        /// Traces: "a.atk" gives User, None, "atk"; "b.max.spd" gives Target, Max, "spd"; "c.atk"
        /// returns false. With more than three parts, only the second part picks the function, and
        /// the last part is the key.
        /// </summary>
        public static bool SplitWord(string inWord, ref SpecifyType refObjectType, ref SpecifyType refFuncType, ref string refStatusKey)
        {
            string[] words = inWord.Split('.');
            int sz = words.Length;

            // オブジェクトの指定
            switch (words[0])
            {
                case UserSpecifyKey:
                    refObjectType = SpecifyType.User;
                    break;
                case TargetSpecifyKey:
                    refObjectType = SpecifyType.Target;
                    break;
                default:
                    // On false, the ref values may already be partly written: refObjectType is set
                    // before an unknown function name is rejected, and refStatusKey stays
                    // unchanged.
                    return false;
            }

            // 二種類の指定の場合
            if (sz > 2)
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
            {
                // Two-part references (or a single part) reset refFuncType to None, so a value
                // from an earlier call does not carry over.
                refFuncType = SpecifyType.None;
            }

            refStatusKey = words[sz - 1];

            return true;
        }

        /// <summary>
        /// Uses new to hide a base member of the same name; DefaultTagName therefore is "#default".
        /// </summary>
        public static new string DefaultName = "default";
        public static new string DefaultTagName = "#" + DefaultName;
        public static Guid DefaultId = new Guid("{BF0B76E7-43A9-4937-A01F-812DB5FF0FB2}");

        /// <summary>
        /// Uses the keys declared below: b./a. for target and user, max as the function and pefcnt
        /// as the failed-escape count.
        /// </summary>
        public const string DEFAULT_ESCAPEPERCENT_FORMULA = "(1.5 - floor(b.max.spd / max(a.max.spd, 1))) * 100 + pefcnt * 15";

        public string Text { get; set; } = "";



        /// <summary>
        /// Count and rate keywords that a formula text can refer to; SplitWord does not handle
        /// these.
        /// </summary>
        public const string PlayerCountExtendKey = "playercnt";
        public const string PlayerAbleToActCountExtendKey = "playerableactcnt";
        public const string EnemyCountExtendKey = "enemycnt";
        public const string EnemyAbleToActCountExtendKey = "enemyableactcnt";
        public const string UserCountExtendKey = "usercnt";
        public const string UserAbleToActCountExtendKey = "userableactcnt";
        public const string TargetCountExtendKey = "targetcnt";
        public const string TargetAbleToActCountExtendKey = "targetableactcnt";
        public const string PlayerEscapeFailedCountExtendKey = "pefcnt";
        public const string MultiWeaponAdjustValueExtendKey = "mwm";
        public const string CriticalKey = "critical";
        public const string GuardRateKey = "guard";
        public const string ChargeRateKey = "charge";
        /// <summary>
        /// The object prefixes that SplitWord accepts as the first part of a reference.
        /// </summary>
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


        /// <summary>
        /// デフォルトのダメージ計算式を生成する。
        /// </summary>
        public static Formula CreateDefaultFormula()
        {
            Formula result = new Formula();
            result.guId = DefaultId;
            // The fixed DefaultId makes every call return an item that Equals treats as the same
            // as any other default with the same Name and Text.
            result.Name = DefaultName;
            result.Text = "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)";
            return result;
        }

        /// <summary>
        /// セーブの書き込みメソッド。
        /// </summary>
        /// <param name="writer"></param>
        public override void save(BinaryWriter writer)
        {
            // Only Text is added to the base data, so the name and GUID round-trip through
            // RomItem.
            base.save(writer);
            writer.Write(Text);
        }

        /// <summary>
        /// ロードの読み取りメソッド。
        /// </summary>
        /// <param name="reader"></param>
        public override void load(BinaryReader reader)
        {
            base.load(reader);
            this.Text = reader.ReadString();
        }

        public override bool Equals(object obj)
        {
            // Reference check first, so comparing an item with itself returns true without reading
            // any fields.
            if (this == (object)obj)
            {
                return true;
            }
            Formula other = obj as Formula;
            // Anything that is not a Formula, including null, ends up as false.
            if (other != null)
            {
                if (other.guId != guId) { 
                    return false;
                }
                if (other.Name != Name)
                {
                    return false;
                }
                if (other.Text != Text)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
