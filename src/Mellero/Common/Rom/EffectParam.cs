/*
 * Defines the parameter classes that describe individual effects: abnormal actions, condition
 * changes, battle and map stat changes, damage formulas, drains, messages and tag-based buffs or
 * debuffs. Each class reports its EffectType through the Type property and identifies its target
 * through the inherited Id. Some classes keep their values in indexed parameter slots of the base
 * class through GetIntParam, GetStringParam, GetColorParam, GetBoolParam and SetParam. Others hold
 * plain properties and serialize them by overriding SaveParam and LoadParam, calling the base
 * first and then appending their own fields. Each LoadParam must read fields in the same order and
 * with the same types that SaveParam wrote them. Static CreateEffectParam factories on the
 * abstract battle and map bases choose a concrete class from a status ID and return null for any
 * ID they do not list.
 */
using System.Linq;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// 異常行動エフェクトのコマンド使用禁止のパラメータ
    /// </summary>
    public class CommandDisabledEffectParam : AbnormalActionEffectParamBase
    {
        /// <summary>
        /// コマンド使用禁止対象タグ
        /// </summary>
        public string TargetTags
        {
            get
            {
                // The tag string lives in parameter slot 0. Getter and setter must use the same
                // index, or a saved value would read back from a different slot.
                return this.GetStringParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CommandDisabledEffectParam()
        {
            // The Id is fixed to the inherited CommandDisabledId, so every instance targets the
            // same effect ID and no ID constructor is offered.
            this.Id = CommandDisabledId;
        }
    }

    /// <summary>
    /// 戦闘AI使用パラメータ
    /// </summary>
    public class UseBattleAIEffectParam : AbnormalActionEffectParamBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UseBattleAIEffectParam()
        {
            // As with the command-disabled parameter, the ID is fixed to the inherited
            // UseBattleAIId. This class adds no values of its own beyond what the base stores.
            this.Id = UseBattleAIId;
        }
    }



    /************************************************************
     * StatusEffectParam
     ************************************************************/
#region 状態異常エフェクトパラメータクラス
    public class InvalidConditionEffectParam : DetachConditionEffectParam
        {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type
        {
            get
            {
                // Only the reported type differs from DetachConditionEffectParam. The ID handling
                // and all stored data come unchanged from that base.
                return EffectType.InvalidCondition;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvalidConditionEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InvalidConditionEffectParam(System.Guid inId) : base(inId) { }
    }

    /// <summary>
    /// エフェクトパラメータクラス(状態異常付加・解除タイミング変更)
    /// </summary>
    public class AttachConditionDetachTimingEffectParam : EffectParamBase
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type
        {
            get
            {
                return EffectType.AttachConditionDetachTiming;
            }
        }

        /// <summary>
        /// 状態異常付加・解除タイミング (デフォルトは「条件で解除」)
        /// </summary>
        public Condition.AttachConditionDetachTimingType ChangeType { get; set; } = Condition.AttachConditionDetachTimingType.TermsOnly;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AttachConditionDetachTimingEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inId">状態異常付加・解除タイミング対象となる状態異常のID</param>
        /// <param name="inChangeType">状態異常付加・解除タイミングの種類</param>
        public AttachConditionDetachTimingEffectParam(System.Guid inId, Condition.AttachConditionDetachTimingType inChangeType = Condition.AttachConditionDetachTimingType.TermsOnly)
        {
            // Id names the condition whose attach or detach timing is changed. Here it is set
            // directly, not through a base constructor.
            this.Id = inId;
            // When the caller omits the argument, the value is TermsOnly, which matches the
            // property initializer. The two constructors therefore agree on the default.
            this.ChangeType = inChangeType;
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The enum is written as a 4-byte int after the base data. LoadParam reads it back in
            // the same position, so the two methods must stay paired.
            writer.Write((int)this.ChangeType);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader) {
            base.LoadParam(reader);
            // This read has no end-of-stream guard, so the data must contain the int. The cast
            // does not check that the value is a defined enum member.
            this.ChangeType = (Condition.AttachConditionDetachTimingType)reader.ReadInt32();
        }
    }

    /// <summary>
    /// エフェクトパラメータクラス(装備効果)
    /// </summary>
    public class EquipmentImpactEffectParam : ChangeIntParamEffectParamBase
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type
        {
            get
            {
                return EffectType.EquipmentImpact;
            }
        }

        /// <summary>
        /// 装備効果種別
        /// </summary>
        public Condition.EquipmentEffectType EquipmentEffectType
        {
            get
            {
                // The enum is carried in the inherited integer ChangeParam. The setter stores
                // (int)value and this getter casts it back, so the value is saved and loaded by
                // whatever the base does with ChangeParam.
                return (Condition.EquipmentEffectType)this.ChangeParam;
            }
            set
            {
                this.ChangeParam = (int)value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EquipmentImpactEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public EquipmentImpactEffectParam(System.Guid inId)
        {
            // Only the ID is set. The equipment effect type keeps whatever value ChangeParam has
            // until EquipmentEffectType is assigned.
            this.Id = inId;
        }
    }
    #endregion

    /************************************************************
     * BattleImpactEffectParam
     ************************************************************/
    #region 戦闘時ステータス上昇エフェクトパラメータクラス
    /// <summary>
    /// エフェクトパラメータクラス(戦闘時ステータス上昇)
    /// </summary>
    public abstract class BattleImpactEffectParamBase : ConditionEffectParamBase
    {
        public override EffectType Type
        {
            get
            {
                return EffectType.BattleImpact;
            }
        }

        /// <summary>
        /// ステータス種類
        /// </summary>
        public static System.Guid AttackAddId = new System.Guid("{533BF349-D5B8-4CBB-B5E1-A48C8E34258D}");
        public static System.Guid FirstAttackId = new System.Guid("{146A0E82-C42D-4D90-84D9-F0D179453C57}");
        public static System.Guid CriticalHitId = new System.Guid("{870B8373-07AF-4F16-A5C5-6AB32EC711DB}");
        public static System.Guid CriticalDamagePercentID = new System.Guid("{7EE4DDDC-FFBB-40F6-A342-7C7E87AC9EFF}");
        public static System.Guid CriticalEvasionPercentID = new System.Guid("{91767E2B-974C-46C2-81BB-8B9ACA29E6C9}");
        public static System.Guid MaxDamageId = new System.Guid("{90725D50-743A-412B-BAF0-7E5BA3345903}");
        public static System.Guid RewardRateId = new System.Guid("{A889E360-8A14-43FA-80DF-2043201CC802}");
        public static System.Guid ExpRateId = new System.Guid("{F175D0DC-D43D-4FEE-BAC6-8EFAF86D17BB}");
        public static System.Guid ItemRateId = new System.Guid("{551D2E89-B695-434C-A903-9401A5E9DCDF}");
        public static System.Guid HateRateId = new System.Guid("{B7055D4A-1129-4496-AEA9-3BF443BB62FD}");
        public static System.Guid ReflectionPercentId = new System.Guid("{E03D35DA-E47C-4A66-ABB9-0D5A022B597F}");

        /// <summary>
        /// エフェクトパラメータのインスタンスを取得(ステータスIDから)
        /// </summary>
        /// <param name="inId">ステータスID</param>
        /// <returns>作成したエフェクトパラメータクラスのインスタンス</returns>
        public static BattleImpactEffectParamBase CreateEffectParam(System.Guid inId)
        {
            // The ID decides which concrete class is built, for example: AttackAddId or ExpRateId
            // gives BattleImpactIntParamEffectParam, CriticalHitId gives
            // BattleImpactIntTagsParamEffectParam, and ReflectionPercentId gives
            // BattleImpactReflectionPercentParam. The checks run in this order, and each Contains
            // call builds a fresh array and compares by Guid equality.
            if (new System.Guid[] {
                    AttackAddId, FirstAttackId, MaxDamageId, RewardRateId, ExpRateId, ItemRateId, HateRateId
                }.Contains(inId))
            {
                // The seven IDs in this group carry only an integer change amount in slot 0.
                return new BattleImpactIntParamEffectParam(inId);
            }
                else
            if (new System.Guid[] {
                    CriticalHitId, CriticalDamagePercentID, CriticalEvasionPercentID
                }.Contains(inId))
            {
                // These critical-related IDs add a tag string in slot 1 on top of the integer in
                // slot 0.
                return new BattleImpactIntTagsParamEffectParam(inId);
            }
                else
            if (ReflectionPercentId == inId)
            {
                // The parameterless constructor is used because it assigns ReflectionPercentId to
                // Id itself and sets the other defaults.
                return new BattleImpactReflectionPercentParam();
            }

            // Any ID not listed above, including Guid.Empty, yields null. Callers must check for
            // null before use.
            return null;
        }
    }

    /// <summary>
    /// 戦闘時ステータス上昇エフェクトパラメータクラス(整数値の変動式のみ)
    /// </summary>
    public class BattleImpactIntParamEffectParam : BattleImpactEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public int Param
        {
            get
            {
                // The change amount is kept in slot 0. BattleImpactIntTagsParamEffectParam
                // inherits this property, so it must keep slot 0 free of other data.
                return this.GetIntParam(0);
            }
            set
            {
                // Both the getter and the setter go through slot 0, so the value is serialized
                // along with the base's indexed parameters.
                this.SetParam(0, value);
            }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactIntParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactIntParamEffectParam(System.Guid inId)
        {
            // Only the ID is set. Param keeps whatever slot 0 returns until it is assigned.
            this.Id = inId;
        }
    }

    /// <summary>
    /// 戦闘時ステータス上昇エフェクトパラメータクラス(整数値の変動式 と タグ値)
    /// </summary>
    public class BattleImpactIntTagsParamEffectParam : BattleImpactIntParamEffectParam
    {
        public string TargetTags
        {
            get
            {
                // The tags use slot 1 because the inherited Param already occupies slot 0. Moving
                // either index would break data that was saved before.
                return this.GetStringParam(1);
            }
            set
            {
                this.SetParam(1, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactIntTagsParamEffectParam(System.Guid inId) : base(inId) { }
    }
     /// <summary>
     /// 戦闘時ステータス上昇エフェクトパラメータクラス(反撃発動確率)
     /// </summary>
    public class BattleImpactReflectionPercentParam : BattleImpactEffectParamBase
    {
        /// <summary>
        /// 反撃設定時に使用する味方・敵特攻タグ
        /// (+ が付いている場合は味方特攻、- が付いている場合は敵特攻、そうしないと攻撃手段による反撃)
        /// </summary>
        public string Tags
        {
            get
            {
                // Slots 0 to 3 hold mixed types in this class: tags in 0, percent in 1, target
                // type in 2 and message in 3. Each getter must use the typed accessor that matches
                // its setter.
                return this.GetStringParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// 変化確率
        /// </summary>
        public int Percent
        {
            get
            {
                // The percent is stored as an int in slot 1. The constructor sets it to 100.
                return this.GetIntParam(1);
            }
            set
            {
                this.SetParam(1, value);
            }
        }

        /// <summary>
        /// 反撃時の反撃ターゲットの種類
        /// </summary>
        public ReflectionTargetType ReflectionTarget
        {
            get
            {
                // The enum is stored as an int in slot 2 and cast back here. A slot that has never
                // been set reads as whatever GetIntParam returns, and 0 maps to Source.
                return (ReflectionTargetType)this.GetIntParam(2);
            }
            set
            {
                this.SetParam(2, (int)value);
            }
        }

        /// <summary>
        /// メッセージ
        /// </summary>
        public string Message
        {
            get
            {
                // The message text shares the indexed storage in slot 3, next to the tags and
                // numbers.
                return this.GetStringParam(3);
            }
            set
            {
                this.SetParam(3, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactReflectionPercentParam()
        {
            // The ID is fixed here, which is why CreateEffectParam can use the parameterless
            // constructor for ReflectionPercentId.
            this.Id = ReflectionPercentId;
            // The default percent is 100.
            this.Percent = 100;
            // The enum name Skill is lower-cased and given a leading '#', so the default tag
            // string is "#skill". It has neither the '+' nor the '-' prefix described for Tags.
            this.Tags = "#" + FilterTagProperty.TagTypes.Skill.ToString().ToLower();
        }

        /// <summary>
        /// 反撃時の反撃ターゲットの種類
        /// </summary>
        public enum ReflectionTargetType : int
        {
            /// <summary>
            /// 攻撃を行った対象
            /// </summary>
            Source = 0,

            /// <summary>
            /// ランダム
            /// </summary>
            Random
        }
    }
    #endregion

    /************************************************************
     * BattleImpactExtendEffectParam
     ************************************************************/
    #region 戦闘時ステータス上昇エフェクトパラメータクラス(拡張)
    /// <summary>
    /// エフェクトパラメータクラス(戦闘時ステータス上昇拡張)
    /// </summary>
    public abstract class BattleImpactExtendEffectParamBase : ConditionEffectParamBase
    {
        public override EffectType Type
        {
            get
            {
                return EffectType.BattleImpactExtend;
            }
        }

        /// <summary>
        /// ステータス種類
        /// </summary>
        public static System.Guid TransparentId = new System.Guid("{425EADB8-1556-4159-BD40-9911240E5428}");
        public static System.Guid StampColorId = new System.Guid("{5F9E4A31-54D6-4A50-94E5-A690C5180F09}");

        /// <summary>
        /// エフェクトパラメータのインスタンスを取得(ステータスIDから)
        /// </summary>
        /// <param name="inId">ステータスID</param>
        /// <returns>作成したエフェクトパラメータクラスのインスタンス</returns>
        public static BattleImpactExtendEffectParamBase CreateEffectParam(System.Guid inId)
        {
            // Only the two IDs listed in this class are recognized. Its TransparentId is a
            // separate field with a different value from MapImpactEffectParamBase.TransparentId,
            // so the two cannot be swapped.
            if (inId == StampColorId)
            {
                // A stamp color ID produces a color parameter whose constructor defaults it to
                // white.
                return new BattleImpactColorParamEffectParam(inId);
            }
            else if(inId == TransparentId)
            {
                // A transparent ID produces a bool parameter whose constructor defaults it to
                // true.
                return new BattleImpactBoolParamEffectParam(inId);
            }

            // Any other ID returns null, so callers must handle a missing parameter class.
            return null;
        }
    }

    /// <summary>
    /// 戦闘時ステータス上昇エフェクトパラメータクラス(色)
    /// </summary>
    public class BattleImpactColorParamEffectParam : BattleImpactExtendEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public Microsoft.Xna.Framework.Color Param
        {
            get
            {
                // The color is kept in slot 0 through the base's color accessors, so its stored
                // form is whatever the base uses for colors.
                return this.GetColorParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactColorParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactColorParamEffectParam(System.Guid inId)
        {
            this.Id = inId;
            // A parameter built from an ID starts as white. The parameterless constructor leaves
            // slot 0 unset.
            this.Param = Microsoft.Xna.Framework.Color.White;
        }
    }

    /// <summary>
    /// 戦闘時ステータス上昇エフェクトパラメータクラス(bool値)
    /// </summary>
    public class BattleImpactBoolParamEffectParam : BattleImpactExtendEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public bool Param
        {
            get
            {
                // The flag is kept in slot 0 through the base's bool accessors.
                return this.GetBoolParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactBoolParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public BattleImpactBoolParamEffectParam(System.Guid inId)
        {
            this.Id = inId;
            // A parameter built from an ID starts enabled (true). The parameterless constructor
            // leaves the slot unset.
            this.Param = true;
        }
    }
#endregion
    /************************************************************
     * MapImpactEffectParam
     ************************************************************/
    #region マップ上のキャラクターイベントステータス上昇エフェクトパラメータクラス
    /// <summary>
    /// エフェクトパラメータクラス(マップ上のキャラクターイベントステータス上昇)
    /// </summary>
    public abstract class MapImpactEffectParamBase : ConditionEffectParamBase
    {
        public override EffectType Type
        {
            get
            {
                return EffectType.MapImpact;
            }
        }

        /// <summary>
        /// ステータス種類
        /// </summary>
        public static System.Guid EncountRateId = new System.Guid("{DDB04CC4-B35F-4FE2-8F59-575F13EE252F}");
        public static System.Guid EncountPercentId = new System.Guid("{3192DDE6-8646-485A-975D-FE3FCA7F0707}");
        public static System.Guid WalkSpeedId = new System.Guid("{4FDC31EF-D8BC-4A90-8209-AF3C05E02BD9}");
        public static System.Guid ChangeTrainOrderId = new System.Guid("{16A92714-936B-436C-A8A7-01C00A0AD5B4}");
        public static System.Guid TransparentId = new System.Guid("{F02E4EDD-FCD3-464E-A689-A49A82A45013}");

        /// <summary>
        /// エフェクトパラメータのインスタンスを取得(ステータスIDから)
        /// </summary>
        /// <param name="inId">ステータスID</param>
        /// <returns>作成したエフェクトパラメータクラスのインスタンス</returns>
        public static MapImpactEffectParamBase CreateEffectParam(System.Guid inId)
        {
            // For example, WalkSpeedId returns an int parameter, ChangeTrainOrderId returns a bool
            // parameter, and an unlisted ID returns null. A new fresh array is built for each
            // Contains check.
            if (new System.Guid[] {
                    EncountRateId, EncountPercentId, WalkSpeedId
                }.Contains(inId))
            {
                // Encounter rate, encounter percent and walk speed carry one integer change amount
                // in slot 0.
                return new MapImpactIntParamEffectParam(inId);
            }
            else
            if (new System.Guid[] {
                    ChangeTrainOrderId, TransparentId
                }.Contains(inId))
            {
                // Train-order change and transparency are on/off values, stored through the
                // overridden Enabled property.
                return new MapImpactBoolParamEffectParam(inId);
            }

            // Unknown IDs give null rather than an exception.
            return null;
        }
    }

    /// <summary>
    /// マップ上のキャラクターイベントステータス上昇エフェクトパラメータクラス(整数値の変動式のみ)
    /// </summary>
    public class MapImpactIntParamEffectParam : MapImpactEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public int Param
        {
            get
            {
                // The integer amount uses slot 0, the same layout as the battle int parameter.
                return this.GetIntParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactIntParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactIntParamEffectParam(System.Guid inId)
        {
            // Only the ID is set, and Param stays unassigned until a caller sets it.
            this.Id = inId;
        }
    }

    /// <summary>
    /// マップ上のキャラクターイベントステータス上昇エフェクトパラメータクラス(bool値)
    /// </summary>
    public class MapImpactBoolParamEffectParam : MapImpactEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Enabled is overridden to live in slot 0 of the indexed parameters. The on/off
                // state is therefore saved with those parameters, not through any storage the
                // base's Enabled may use.
                return this.GetBoolParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactBoolParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactBoolParamEffectParam(System.Guid inId) : this()
        {
            // This constructor chains to the parameterless one first, then sets the ID. Enabled is
            // not given a value here.
            this.Id = inId;
        }
    }
    #endregion

    /************************************************************
     * MapImpactExtendEffectParam
     ************************************************************/
    #region マップ上のキャラクターイベントステータス上昇エフェクトパラメータクラス(拡張)
    /// <summary>
    /// エフェクトパラメータクラス(マップ上のキャラクターイベントステータス上昇拡張)
    /// </summary>
    public abstract class MapImpactExtendEffectParamBase : ConditionEffectParamBase
    {
        public override EffectType Type
        {
            get
            {
                return EffectType.MapImpactExtend;
            }
        }

        /// <summary>
        /// ステータス種類
        /// </summary>
        public static System.Guid StampColorId = new System.Guid("{3D3B6FD4-7C3E-49A0-90C2-5C304D2EF51D}");

        /// <summary>
        /// エフェクトパラメータのインスタンスを取得(ステータスIDから)
        /// </summary>
        /// <param name="inId">ステータスID</param>
        /// <returns>作成したエフェクトパラメータクラスのインスタンス</returns>
        public static MapImpactExtendEffectParamBase CreateEffectParam(System.Guid inId)
        {
            // Only StampColorId is recognized. This ID differs from the battle-extend
            // StampColorId, so the map and battle color effects stay distinct.
            if (inId == StampColorId)
            {
                return new MapImpactColorParamEffectParam(inId);
            }

            // Any other ID returns null.
            return null;
        }
    }

    /// <summary>
    /// マップ上のキャラクターイベントステータス上昇エフェクトパラメータクラス(色)
    /// </summary>
    public class MapImpactColorParamEffectParam : MapImpactExtendEffectParamBase
    {
        /// <summary>
        /// 変化量
        /// </summary>
        public Microsoft.Xna.Framework.Color Param
        {
            get
            {
                return this.GetColorParam(0);
            }
            set
            {
                this.SetParam(0, value);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactColorParamEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MapImpactColorParamEffectParam(System.Guid inId)
        {
            this.Id = inId;
            // A color parameter built from an ID starts as white, the same default as the battle
            // color parameter.
            this.Param = Microsoft.Xna.Framework.Color.White;
        }
    }
    #endregion

    /// <summary>
    /// ダメージを与える基本クラス
    /// </summary>
    public abstract class DamageEffectParamBase : EffectParamBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected DamageEffectParamBase()
        {
        }
    }

    /// <summary>
    /// 計算式種類
    /// </summary>
    public abstract class FormulaEffectParamBase : DamageEffectParamBase
    {
        /// <summary>
        /// ターゲットID
        /// </summary>
        public System.Guid TargetId
        {
            get
            {
                // TargetId is another name for the inherited Id. Setting either one changes both.
                return this.Id;
            }
            set
            {
                this.Id = value;
            }
        }

        /// <summary>
        /// This holds the unresolved formula text. It starts as an empty string so that Replace and
        /// the Formula getter never see null unless a caller assigns null.
        /// </summary>
        public string RawFormula { get; set; } = "";

        //! 計算式が空文字ならば0を返す
        private bool EmptyToZero { get; set; } = false;

        /// <summary>
        /// 計算式
        /// </summary>
        public string Formula
        {
            get
            {
                // The formula is resolved on every read through the current game settings from
                // Catalog.sInstance, and the result is not cached. EmptyToZero is passed so that
                // an empty RawFormula can resolve to "0" when that flag is set.
                return Catalog.sInstance.getGameSettings(true).GetFormula(this.RawFormula, EmptyToZero);
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormulaEffectParamBase(bool inEmptyToZero) : base()
        {
            // EmptyToZero is private and is set only here. It is not written by SaveParam, so each
            // derived constructor must pass the value it needs.
            this.EmptyToZero = inEmptyToZero;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FormulaEffectParamBase(System.Guid inId, bool inEmptyToZero) : this(inEmptyToZero)
        {
            // This chains to the flag constructor first, so EmptyToZero is set before the target
            // ID is stored.
            this.TargetId = inId;
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The formula text written here comes from the Formula getter after resolution through
            // the game settings.
            writer.Write(this.Formula);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader) {
            base.LoadParam(reader);
            // The string written by SaveParam is read back into RawFormula. Derived classes that
            // append more data read after this string.
            this.RawFormula = reader.ReadString();
        }

        /// <summary>
        /// 計算式の置き換え
        /// </summary>
        /// <param name="inOldValue">置き換える対象</param>
        /// <param name="inNewValue">新しい値</param>
        public void Replace(string inOldValue, string inNewValue)
        {
            // This uses ordinary string replacement on RawFormula. An empty inOldValue makes
            // String.Replace throw, and a null RawFormula throws before that.
            this.RawFormula = this.RawFormula.Replace(inOldValue, inNewValue);
        }
    }

    /// <summary>
    /// 消費値に対する計算式
    /// </summary>
    public class ConsumptionValueFormulaEffectParam : FormulaEffectParamBase
    {
        /// <summary>
        /// フォーミュラのタイプ
        /// </summary>
        public enum FormulaEffectType : int
        {
            /// <summary>
            /// Unknown (-1) is the property default. It also stays in place when LoadParam reaches
            /// the end of the stream before the type field.
            /// </summary>
            Unknown = -1,
            Damage = 0,
            Heal = 1,
        }

        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type
        {
            get
            {
                return EffectType.ConsumptionValueFormula;
            }
        }

        /// <summary>
        /// 数値を変化させる対象
        /// </summary>
        public FormulaEffectType FormulaType { get; set; } = FormulaEffectType.Unknown;

        /// <summary>
        /// ShowValue defaults to true and is the last field written. Data that ends before it loads
        /// as true.
        /// </summary>
        public bool ShowValue { get; set; } = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConsumptionValueFormulaEffectParam(bool inEmptyToZero) : base(inEmptyToZero)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConsumptionValueFormulaEffectParam(System.Guid inId, FormulaEffectType inFormulaType, bool inEmptyToZero) : base(inId, inEmptyToZero)
        {
            // The base constructor has already set EmptyToZero and TargetId. This only records
            // whether the formula damages or heals.
            this.FormulaType = inFormulaType;
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);

            // The type goes after the base data, which already contains one formula string. The
            // order is: base fields, resolved formula, type, raw formula, ShowValue.
            writer.Write((int)this.FormulaType);
            // RawFormula is written a second time, after the resolved text from the base.
            // LoadParam later overwrites the first string it read with this raw one.
            writer.Write(this.RawFormula);

            writer.Write(this.ShowValue);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // Each field is guarded by an end-of-stream check, so shorter data loads the fields
            // present and leaves the rest at their defaults.
            if (Util.isEndOfStream(reader)) { return; }
            this.FormulaType = (FormulaEffectType)reader.ReadInt32();

            if (Util.isEndOfStream(reader)) { return; }
            // The base LoadParam already stored the first formula string in RawFormula. This
            // second read replaces it with the raw text that was written after FormulaType.
            this.RawFormula = reader.ReadString();

            if (Util.isEndOfStream(reader)) { return; }
            // If the stream ends before this point, ShowValue keeps its default of true.
            this.ShowValue = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// クリティカル付きのFormulaEffectParamクラス
    /// </summary>
    public class CriticalConsumptionValueFormulaEffectParam : ConsumptionValueFormulaEffectParam
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type { get { return EffectType.CriticalConsumptionValueFormula; } }

        /// <summary>
        /// スキルクリティカルを算出するための確率
        /// </summary>
        internal int Percent { get; set; }

        /// <summary>
        /// スキルクリティカルの条件値
        /// </summary>
        internal CheckType CriticalCheckType { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CriticalConsumptionValueFormulaEffectParam() : base(true)
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CriticalConsumptionValueFormulaEffectParam(System.Guid inId, FormulaEffectType inFormulaType) : base(inId, inFormulaType, true)
        {
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);

            // Percent and the check type come after ShowValue, so they occupy the end of the
            // record in this order.
            writer.Write(this.Percent);
            writer.Write((int)this.CriticalCheckType);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // These two reads are not guarded by end-of-stream checks, so the stream must contain
            // both ints after the base data.
            this.Percent = reader.ReadInt32();
            this.CriticalCheckType = (CheckType)reader.ReadInt32();
        }
    }

    /// <summary>
    /// スキルクリティカルの設定
    /// </summary>
    public class SkillCriticalTermsEffectParam : ChangeIntParamEffectParamBase
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type { get { return EffectType.SkillCriticalTerms; } }

        /// <summary>
        /// スキルクリティカルの条件値
        /// </summary>
        public CheckType CriticalCheckType { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SkillCriticalTermsEffectParam()
        {
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The check type follows the inherited integer data as a 4-byte int. LoadParam reads
            // it back in the same place.
            writer.Write((int)this.CriticalCheckType);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // The int is cast back to CheckType. The cast does not check that the value is a
            // defined enum member.
            this.CriticalCheckType = (CheckType)reader.ReadInt32();
        }
    }

    /// <summary>
    /// ダメージ吸収
    /// </summary>
    public class DamageDrainEffectParam : DamageEffectParamBase
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type { get { return EffectType.DamageDrain; } }

        /// <summary>
        /// ターゲットID
        /// </summary>
        public System.Guid TargetId
        {
            get
            {
                // TargetId is an alias for Id, the value the damage is taken from.
                return this.Id;
            }
            set
            {
                this.Id = value;
            }
        }

        public System.Guid RecoveryId { get; set; }
        /// <summary>
        /// Percent is a float that defaults to 100.0f. It is written with Write(float) and read
        /// with ReadSingle.
        /// </summary>
        public float Percent { get; set; } = 100.0f;

        public bool ShowValue { get; set; } = true;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DamageDrainEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DamageDrainEffectParam(System.Guid inId)
        {
            // One ID sets both the source and the recovery target. By default the drained amount
            // goes back into the same value unless RecoveryId is changed.
            this.TargetId = inId;
            // RecoveryId is a plain property and not part of the inherited Id, so it is serialized
            // separately below.
            this.RecoveryId = inId;
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);

            // The GUID is written as its 16-byte array. Util.readGuid in LoadParam must read the
            // same form back.
            writer.Write(this.RecoveryId.ToByteArray());
            writer.Write(this.Percent);
              
            writer.Write(this.ShowValue);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);

            this.RecoveryId = Util.readGuid(reader);
            // RecoveryId and Percent are read without guards, so they must be present. Only
            // ShowValue may be missing.
            this.Percent = reader.ReadSingle();

            // Shorter data that ends after Percent keeps ShowValue at true.
            if (Util.isEndOfStream(reader)) { return; }
            this.ShowValue = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// スキルの属性によるダメージ計算
    /// </summary>
    public class SkillAttributeEffectParam : DamageEffectParamBase
    {
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type { get { return EffectType.SkillAttribute; } }

        /// <summary>
        /// 武器属性ID
        /// </summary>
        public static System.Guid WeaponAttributeId = new System.Guid("{29C4D22F-A055-46C7-9A90-D1926AE8252A}");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SkillAttributeEffectParam()
        {
            // The Id is set to Guid.Empty here. WeaponAttributeId is a separate static ID and is
            // not assigned by this constructor.
            this.Id = System.Guid.Empty;
        }
    }

    /// <summary>
    /// 文字列型のパラメータを変更するエフェクトパラメータクラスの基本クラス
    /// </summary>
    public abstract class ChangeStringParamEffectParamBase : EffectParamBase
    {
        /// <summary>
        /// 対象の値
        /// </summary>
        public string ChangeParam { get; set; } = "";

        protected ChangeStringParamEffectParamBase()
        {
        }


        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The string is written after the base data with BinaryWriter's length-prefixed
            // format. A null ChangeParam would make Write throw.
            writer.Write(this.ChangeParam);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // ReadString gives back the length-prefixed string that SaveParam wrote, so
            // ChangeParam is never null after loading.
            this.ChangeParam = reader.ReadString();
        }
    }

    /// <summary>
    /// 条件文をエフェクトパラメータ
    /// </summary>
    public class MessageParam : ChangeStringParamEffectParamBase
    {
        /// <summary>
        /// 条件文Id
        /// </summary>
        public static System.Guid ConditionForAllyId = new System.Guid("{DDBDC995-9431-46D6-8350-797D6B0E89CF}");
        public static System.Guid ConditionForEnemyId = new System.Guid("{AF56E142-D6CE-4DD8-BE39-7DEB9B4D02E2}");
        public static System.Guid ConditionForContinueId = new System.Guid("{35ED84AF-D394-4621-A971-ECB581922EA4}");
        public static System.Guid ConditionForFinishedId = new System.Guid("{057E993B-001F-4EE3-B01A-5ACD6B2B04E3}");
        public static System.Guid UseDamageSkillId = new System.Guid("{5FFDDC61-E0AD-4A44-979D-07F11E298DBE}");
        public static System.Guid DamageSkillCriticalId = new System.Guid("{1D1F50C6-7382-4336-97B7-65B85DE6D058}");
        /// <summary>
        /// エフェクトの種類
        /// </summary>
        public override EffectType Type
        {
            get
            {
                return EffectType.Message;
            }
        }

        public System.Guid MessageId
        {
            get
            {
                // MessageId is another name for Id. The static IDs above are the values expected
                // here.
                return this.Id;
            }
            set
            {
                this.Id = value;
            }
        }

        public string Message
        {
            get
            {
                // Message aliases ChangeParam, so the text is saved and loaded by
                // ChangeStringParamEffectParamBase.
                return this.ChangeParam;
            }
            set
            {
                this.ChangeParam = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MessageParam() : base()
        {
            // The text is reset to "", the same value as the ChangeParam initializer.
            this.Message = "";
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inMessageId">条件文Id</param>
        public MessageParam(System.Guid inMessageId) : this()
        {
            // Chaining to this() first means the message text is reset before the ID is stored.
            this.MessageId = inMessageId;
        }
    }

    #region タグだけ参照するバフ/デバフの効果
    public abstract class UseTagParamEffectParamBase : EffectParamBase
    {
        /// <summary>
        /// Tags default to "" so that SaveParam can write them without first setting a value.
        /// </summary>
        public string TargetTags { get; set; } = "";

        protected UseTagParamEffectParamBase()
        {
        }

        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The tags follow the base data. Derived classes append their own fields after this
            // string.
            writer.Write(this.TargetTags);
        }

        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // The tags are read without an end-of-stream guard, so the string must be present.
            this.TargetTags = reader.ReadString();
        }
    }

    public abstract class UseTagChangeIntParamEffectParamBase : UseTagParamEffectParamBase
    {
        public int ChangeParam { get; set; }

        protected UseTagChangeIntParamEffectParamBase()
        {
        }

        public override void SaveParam(System.IO.BinaryWriter writer)
        {
            base.SaveParam(writer);
            // The int comes after the tag string. The record order is: base fields, tags, change
            // value.
            writer.Write(this.ChangeParam);
        }

        public override void LoadParam(System.IO.BinaryReader reader)
        {
            base.LoadParam(reader);
            // This read matches the order of SaveParam. Reordering either method would shift every
            // later field.
            this.ChangeParam = reader.ReadInt32();
        }
    }

    /// <summary>
    /// タグを使用して属性の防御の数値を変更
    /// </summary>
    public class UseTagAttributeDefenceChangeEffectParam : UseTagChangeIntParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagAttributeDefenceChange; } }
    }
    
    /// <summary>
    /// タグを使用して状態異常耐性の値を変更
    /// </summary>
    public class UseTagConditionDefenceChangeEffectParam : UseTagChangeIntParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagConditionDefenceChange; } }
    }
    
    /// <summary>
    /// タグを使用して状態異常付加
    /// </summary>
    public class UseTagAttachConditionEffectParam : UseTagParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagAttachCondition; } }
        /// <summary>
        /// No default is given, so a new instance starts at the enum's zero value.
        /// </summary>
        public Condition.AttachConditionTermsType ChangeType { get; set; }

        public override void save(System.IO.BinaryWriter writer) {
            base.save(writer);

            // For AddCondition the value is left out of the data entirely; on load the end-of-stream
            // check leaves ChangeType at that default, as in AttachConditionEffectParam.
            if(ChangeType == Condition.AttachConditionTermsType.AddCondition) {
                return;
            }

            writer.Write((int)ChangeType);
        }

        public override void load(System.IO.BinaryReader reader) {
            base.load(reader);
            // Data written with ChangeType AddCondition ends here, so the read is guarded by the
            // end-of-stream check.
            if(Util.isEndOfStream(reader)) { return; }
            ChangeType = (Condition.AttachConditionTermsType)reader.ReadInt32();
        }
    }

    /// <summary>
    /// タグを使用して状態異常解除
    /// </summary>
    public class UseTagDetachConditionEffectParam : UseTagParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagDetachCondition; } }
    }

    /// <summary>
    /// タグを使用して状態異常付加・解除タイミング変更
    /// </summary>
    public class UseTagAttachConditionDetachTimingEffectParam : UseTagParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagAttachConditionDetachTiming; } }

        /// <summary>
        /// 状態異常付加・解除タイミング
        /// (デフォルトは「条件で解除」)
        /// </summary>
        public Condition.AttachConditionDetachTimingType ChangeType { get; set; } = Condition.AttachConditionDetachTimingType.TermsOnly;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public UseTagAttachConditionDetachTimingEffectParam()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="inId">状態異常付加・解除タイミング対象となる状態異常のID</param>
        public UseTagAttachConditionDetachTimingEffectParam(System.Guid inId)
        {
            this.Id = inId;
        }

        /// <summary>
        /// エフェクトパラメータを保存します。
        /// </summary>
        /// <param name="writer">保存先のBinaryWriter</param>
        public override void SaveParam(System.IO.BinaryWriter writer) {
            base.SaveParam(writer);
            // The timing type is appended after the tag string as a 4-byte int.
            writer.Write((int)this.ChangeType);
        }

        /// <summary>
        /// エフェクトパラメータをロードします。
        /// </summary>
        /// <param name="reader">ロード元のBinaryReader</param>
        public override void LoadParam(System.IO.BinaryReader reader) {
            base.LoadParam(reader);
            // The read is not guarded, so the data must include the int. The default TermsOnly
            // only holds for instances that are never loaded.
            this.ChangeType = (Condition.AttachConditionDetachTimingType)reader.ReadInt32();
        }
    }

    /// <summary>
    /// タグを使用して状態異常無効
    /// </summary>
    public class UseTagInvalidConditionEffectParam : UseTagParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagInvalidCondition; } }
    }

    /// <summary>
    /// タグを使用して装備効果
    /// </summary>
    public class UseTagEquipmentImpactEffectParam : UseTagParamEffectParamBase {
        public override EffectType Type { get { return EffectType.UseTagEquipmentImpact; } }

        public UseTagEquipmentImpactEffectParam(System.Guid inId) {
            // Only the ID is set. TargetTags keeps its "" default until it is assigned.
            this.Id = inId;
        }

        public UseTagEquipmentImpactEffectParam() {
        }
    }
#endregion
}
