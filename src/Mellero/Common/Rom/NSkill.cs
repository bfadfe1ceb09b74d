/*
 * Holds a skill record for a game database. One NSkill owns a shared Option block and two
 * SkillEffect blocks, one for the user's side and one for the opposing side, and exposes their
 * values through many flat wrapper properties for editing. Each SkillEffect keeps flat fields and
 * lists next to an EffectParamSettings object, and its UseOldEffectParam flag decides which of the
 * two the list and attribute getters read. The binary save and load methods write and read fields
 * in one fixed order, and load stops cleanly at end of stream; after that, NSkill.load works out
 * the only-for-down flag. Target and TargetE split one stored combined TargetType into a friend
 * half and an enemy half, and join the two again on set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.Resource;
using YamlDotNet.Serialization.ObjectFactories;
using YamlDotNet.Core.Tokens;
using YamlDotNet.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Persisted skill item. The field initializers build _option and both SkillEffect objects
    /// before any constructor body runs. The SkillEffect constructor calls
    /// Catalog.sInstance.getGameSettings, so Catalog.sInstance must be set before any NSkill is
    /// created, whichever constructor is used.
    /// </summary>
    public class NSkill : RomItem, IDatabaseItem
    {
        public const String USE_ATTACK_MOTION = "%%USE_ATTACK_MOTION";

        /// <summary>
        /// Id of the item this skill was built from. The Skill conversion constructor sets it to
        /// the source id and ChangeId remaps it. saveUsedGUID blanks it while the base class writes
        /// used ids, then puts it back.
        /// </summary>
        public Guid srcGuid = new Guid();
        /// <summary>
        /// Written and read right after the ext chunk. A stream that ends before it leaves this at
        /// true.
        /// </summary>
        public bool usePictBook = true;
        /// <summary>
        /// The parameterless constructor sets this to the skill's own guId at construction time,
        /// and the Skill conversion constructor leaves it Guid.Empty. Like srcGuid, it is blanked
        /// during saveUsedGUID.
        /// </summary>
        public Guid pictBookSkill;
        [Localizable, Obsolete("Please Use flavorTexts[0]")]
        public String description = "";
        /// <summary>
        /// load replaces this whole object with one built from the reader. For catalogs with
        /// sRomVersion below 25, load can also swap its id through Icon.SystemIconReplaceDic.
        /// </summary>
        public Icon.Ref icon = new Icon.Ref();
        /// <summary>
        /// Exposed read-only as EventRef and remapped by ChangeId when its Guid is a key in the
        /// remap dictionary.
        /// </summary>
        public Guid scriptOnNew;
        public Option _option = new Option();
        /// <summary>
        /// The two effects differ only in the EffectParamSettings.TargetType passed here, which
        /// each SkillEffect hands to its own EffectParamSettings.
        /// </summary>
        public SkillEffect _friendEffect = new SkillEffect(EffectParamSettings.TargetType.SkillEffectParamParty);
        public SkillEffect _enemyEffect = new SkillEffect(EffectParamSettings.TargetType.SkillEffectParamEnemy);
        [Localizable(LocalizableTargetKind.IndexedStringCollection, StartIndex = 1)]
        public FlavorTexts flavorTexts;
        /// <summary>
        /// Saved as its own chunk after the two effects. A stream that ends before it leaves the
        /// empty instance from the initializer.
        /// </summary>
        public common.TaggedData ext = new common.TaggedData();
        /// <summary>
        /// Read-only alias for scriptOnNew. There is no setter; change the field directly or go
        /// through ChangeId.
        /// </summary>
        public Guid EventRef
        {
            get
            {
                return scriptOnNew;
            }
        }
        /// <summary>
        /// These wrappers carry YamlIgnore so YamlDotNet skips them. Each one reads or writes the
        /// named field, or a field inside the option or an effect, with no extra logic.
        /// </summary>
        [YamlIgnore]
        public bool UsePictBook { get => usePictBook; set => usePictBook = value; }
        [YamlIgnore]
        public Guid PictBookSkill { get => pictBookSkill; set => pictBookSkill = value; }


        [YamlIgnore]
        public String Description { get => description; set => description = value; }
        [YamlIgnore]
        public Icon.Ref Icon { get => icon; set => icon = value; }
        [YamlIgnore]
        public Option OptionData { get => _option; set => _option = value; }
        [YamlIgnore]
        public SkillEffect FriendEffect { get => _friendEffect; set => _friendEffect = value; }
        [YamlIgnore]
        public SkillEffect EnemyEffect { get => _enemyEffect; set => _enemyEffect = value; }
        /// <summary>
        /// Unlike the Get/Set based wrappers further down, these dereference _friendEffect,
        /// _enemyEffect and _option directly. They throw NullReferenceException if those fields are
        /// null.
        /// </summary>
        [YamlIgnore]
        public Guid FriendEffectEffect { get => _friendEffect.effect; set => _friendEffect.effect = value; }
        [YamlIgnore]
        public Guid EnemyEffectEffect { get => _enemyEffect.effect; set => _enemyEffect.effect = value; }
        [YamlIgnore]
        public string FriendEffectHitpointFormula { get => _friendEffect.hitpointFormula; set => _friendEffect.hitpointFormula = value; }
        [YamlIgnore]
        public string EnemyEffectHitpointFormula { get => _enemyEffect.hitpointFormula; set => _enemyEffect.hitpointFormula = value; }

        [YamlIgnore]
        public string OptionDataMotion { get => _option.Motion; set => _option.Motion = value; }
        [YamlIgnore]
        public Guid OptionDataMotionGuid { get => _option.MotionGuid; set => _option.MotionGuid = value; }

        /// <summary>
        /// Null-guarded read helper. It returns default(T) (0, false, Guid.Empty or null) when
        /// inBase is null and otherwise returns inRet(). Callers pass the same object as inBase
        /// that the lambda reads, so a missing Option or SkillEffect reads as a default value
        /// instead of throwing.
        /// </summary>
        private T Get<C, T>(C inBase, Func<T> inRet) where C : class
        {
            if (inBase == null)
            {
                return default(T);
            }

            return inRet();
        }

        /// <summary>
        /// Null-guarded write helper. It does nothing when inBase is null and otherwise calls
        /// inAct(value). The wrapper lambdas below assign the captured property value rather than
        /// their parameter v; the two hold the same value, so the result is the same.
        /// </summary>
        private void Set<C, T>(C inBase, Action<T> inAct, T value) where C : class
        {
            if (inBase == null)
            {
                return;
            }

            inAct(value);
        }

        /// <summary>
        /// Consumption and usage flags live in the Option block. Through Get/Set they read as 0 or
        /// false, and ignore writes, if _option is null.
        /// </summary>
        [YamlIgnore]
        public int ConsumptionHitpoint { get => Get<Option, int>(_option, ()=> { return _option.consumptionHitpoint; }); set => Set(_option, (v) => { _option.consumptionHitpoint = value; }, value); }
        /// <summary>
        /// Maps a consumption id to the amount this skill uses; GetConsumptionSP matches it against
        /// a cast status param's ConsumptionId. It has no YamlIgnore. It is saved as a count
        /// followed by Guid/int pairs. load adds entries with Dictionary.Add, which throws
        /// ArgumentException on a duplicate key.
        /// </summary>
        public Dictionary<Guid, int> consumptionSPDic { get; set; } = new Dictionary<Guid, int>();
        [YamlIgnore]
        public int ConsumptionMagicpoint { get => Get<Option, int>(_option, ()=> { return _option.consumptionMagicpoint; }); set => Set(_option, (v) => { _option.consumptionMagicpoint = value; }, value); }
        [YamlIgnore]
        public bool AvailableInField { get => Get<Option, bool>(_option, ()=> { return _option.availableInField; }); set => Set(_option, (v) => { _option.availableInField = value; }, value); }
        [YamlIgnore]
        public bool AvailableInBattle { get => Get<Option, bool>(_option, ()=> { return _option.availableInBattle; }); set => Set(_option, (v) => { _option.availableInBattle = value; }, value); }
        [YamlIgnore]
        public bool Drain { get => Get<Option, bool>(_option, ()=> { return _option.drain; }); set => Set(_option, (v) => { _option.drain = value; }, value); }
        [YamlIgnore]
        public bool SelfDestruct { get => Get<Option, bool>(_option, ()=> { return _option.selfDestruct; }); set => Set(_option, (v) => { _option.selfDestruct = value; }, value); }

        /// <summary>
        /// Defaults to true. It is read only after the consumption dictionary, so a stream that
        /// ends before it keeps true.
        /// </summary>
        public bool CanGuard { get; set; } = true;
        /// <summary>
        /// The getter prefers the friend effect's AttributeGuid, falls back to the enemy effect's,
        /// and returns Guid.Empty when both are empty. The setter writes the same Guid to both
        /// effects. ChangeId relies on this pair to remap the attribute once for both sides.
        /// </summary>
        [YamlIgnore]
        public Guid Attribute
        {
            get
            {
                if (_friendEffect.AttributeGuid != Guid.Empty)
                {
                    return _friendEffect.AttributeGuid;
                }
                else if (_enemyEffect.AttributeGuid != Guid.Empty)
                {
                    return _enemyEffect.AttributeGuid;
                }
                else
                {
                    return Guid.Empty;
                }
            }
            set
            {
                _friendEffect.AttributeGuid = value;
                _enemyEffect.AttributeGuid = value;
            }
        }
        /// <summary>
        /// The getter returns the first nonzero hit rate, checking the friend side first. For
        /// example, friend 0 and enemy 80 gives 80, and both 0 gives 0. Both effects start at 100,
        /// so a new skill reads 100. The setter writes the value to every effect that is not null.
        /// </summary>
        [YamlIgnore]
        public int HitRate
        {
            get
            {
                if ((_friendEffect != null) && (_friendEffect.hitRate != 0))
                {
                    return _friendEffect.hitRate;
                }
                else if ((_enemyEffect != null) && (_enemyEffect.hitRate != 0))
                {
                    return _enemyEffect.hitRate;
                }
                else
                {
                    return 0;
                }
            }

            set
            {
                if (_friendEffect != null)
                {
                    _friendEffect.hitRate = value;
                }
                if (_enemyEffect != null)
                {
                    _enemyEffect.hitRate = value;
                }
            }
        }
        /// <summary>
        /// Exposed as an index 0 to 3, not as the stored float. See Option.LightCoeff for how the
        /// index maps to the float.
        /// </summary>
        [YamlIgnore]
        public int LightCoeff
        {
            get => Get<Option, int>(_option, ()=> { return _option.LightCoeff; });
            set => Set(_option, (v) => { _option.LightCoeff = value; }, value);
        }
        [YamlIgnore]
        public Guid CommonExec
        {
            get => Get<Option, Guid>(_option, ()=> { return _option.commonExec; });
            set => Set(_option, (v) => { _option.commonExec = value; }, value);
        }
        [YamlIgnore]
        public bool WaitCommon
        {
            get => Get(_option, () => { return _option.waitCommon; });
            set => Set(_option, (v) => { _option.waitCommon = value; }, value);
        }

        [YamlIgnore]
        public Guid UseBattleCamera
        {
            get => Get(_option, () => { return _option.useBattleCameraGuid; });
            set => Set(_option, (v) => { _option.useBattleCameraGuid = value; }, value);
        }

        [YamlIgnore]
        public Guid ConsumptionItem
        {
            get => Get<Option, Guid>(_option, ()=> { return _option.consumptionItem; });
            set => Set(_option, (v) => { _option.consumptionItem = value; }, value);
        }
        [YamlIgnore]
        public int ConsumptionItemAmount
        {
            get => Get<Option, int>(_option, ()=> { return _option.consumptionItemAmount; });
            set => Set(_option, (v) => { _option.consumptionItemAmount = value; }, value);
        }

        [YamlIgnore]
        public string StandByMotion
        {
            get => Get<Option, string>(_option, ()=> { return _option.standByMotion; });
            set => Set(_option, (v) => { _option.standByMotion = value; }, value);
        }

        /// <summary>
        /// Friend-side numeric wrappers. They route through _friendEffect with Get/Set, so they
        /// read 0 and ignore writes when it is null.
        /// </summary>
        [YamlIgnore]
        public int Hitpoint { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.hitpoint; }); set => Set(_friendEffect, (v) => { _friendEffect.hitpoint = value; }, value); }
        [YamlIgnore]
        public int HitpointPercent { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.hitpointPercent; }); set => Set(_friendEffect, (v) => { _friendEffect.hitpointPercent = value; }, value); }
        [YamlIgnore]
        public int Hitpoint_powerPercent { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.hitpoint_powerPercent; }); set => Set(_friendEffect, (v) => { _friendEffect.hitpoint_powerPercent = value; }, value); }
        [YamlIgnore]
        public int Hitpoint_magicPercent { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.hitpoint_magicPercent; }); set => Set(_friendEffect, (v) => { _friendEffect.hitpoint_magicPercent = value; }, value); }
        [YamlIgnore]
        public int Magicpoint { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.magicpoint; }); set => Set(_friendEffect, (v) => { _friendEffect.magicpoint = value; }, value); }
        [YamlIgnore]
        public int MagicpointPercent { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.magicpointPercent; }); set => Set(_friendEffect, (v) => { _friendEffect.magicpointPercent = value; }, value); }

        /// <summary>
        /// Enemy-side counterparts, marked with the E suffix. They route through _enemyEffect with
        /// the same null handling as the friend-side wrappers.
        /// </summary>
        [YamlIgnore]
        public int HitpointE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.hitpoint; }); set => Set(_enemyEffect, (v) => { _enemyEffect.hitpoint = value; }, value); }
        [YamlIgnore]
        public int HitpointPercentE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.hitpointPercent; }); set => Set(_enemyEffect, (v) => { _enemyEffect.hitpointPercent = value; }, value); }
        [YamlIgnore]
        public int Hitpoint_powerPercentE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.hitpoint_powerPercent; }); set => Set(_enemyEffect, (v) => { _enemyEffect.hitpoint_powerPercent = value; }, value); }
        [YamlIgnore]
        public int Hitpoint_magicPercentE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.hitpoint_magicPercent; }); set => Set(_enemyEffect, (v) => { _enemyEffect.hitpoint_magicPercent = value; }, value); }
        [YamlIgnore]
        public int MagicpointE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.magicpoint; }); set => Set(_enemyEffect, (v) => { _enemyEffect.magicpoint = value; }, value); }
        [YamlIgnore]
        public int MagicpointPercentE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.magicpointPercent; }); set => Set(_enemyEffect, (v) => { _enemyEffect.magicpointPercent = value; }, value); }
        [YamlIgnore]
        public int Power { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.power; }); set => Set(_friendEffect, (v) => { _friendEffect.power = value; }, value); }
        /// <summary>
        /// Status change types are exposed as int and cast to and from Util.StatusChangeType. The
        /// cast does not check that the int is a defined member of the enum.
        /// </summary>
        [YamlIgnore]
        public int PowerStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.powerStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.powerStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int Vitality { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.vitality; }); set => Set(_friendEffect, (v) => { _friendEffect.vitality = value; }, value); }
        [YamlIgnore]
        public int VitalityStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.vitalityStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.vitalityStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int Magic { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.magic; }); set => Set(_friendEffect, (v) => { _friendEffect.magic = value; }, value); }
        [YamlIgnore]
        public int MagicStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.magicStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.magicStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int Speed { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.speed; }); set => Set(_friendEffect, (v) => { _friendEffect.speed = value; }, value); }
        [YamlIgnore]
        public int SpeedStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.speedStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.speedStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int EvasionStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.evasionStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.evasionStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int Evasion { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.evasion; }); set => Set(_friendEffect, (v) => { _friendEffect.evasion = value; }, value); }
        [YamlIgnore]
        public int Dexterity { get => Get<SkillEffect, int>(_friendEffect, ()=> { return _friendEffect.dexterity; }); set => Set(_friendEffect, (v) => { _friendEffect.dexterity = value; }, value); }
        [YamlIgnore]
        public int DexterityStatusChangeType { get => Get<SkillEffect, int>(_friendEffect, ()=> { return (int)_friendEffect.dexterityStatusChangeType; }); set => Set(_friendEffect, (v) => { _friendEffect.dexterityStatusChangeType = (Util.StatusChangeType)value; }, value); }

        /// <summary>
        /// Enemy-side stat and status-change wrappers, in the same layout as the friend-side block
        /// above.
        /// </summary>
        [YamlIgnore]
        public int PowerE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.power; }); set => Set(_enemyEffect, (v) => { _enemyEffect.power = value; }, value); }
        [YamlIgnore]
        public int PowerStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.powerStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.powerStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int VitalityE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.vitality; }); set => Set(_enemyEffect, (v) => { _enemyEffect.vitality = value; }, value); }
        [YamlIgnore]
        public int VitalityStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.vitalityStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.vitalityStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int MagicE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.magic; }); set => Set(_enemyEffect, (v) => { _enemyEffect.magic = value; }, value); }
        [YamlIgnore]
        public int MagicStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.magicStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.magicStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int SpeedE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.speed; }); set => Set(_enemyEffect, (v) => { _enemyEffect.speed = value; }, value); }
        [YamlIgnore]
        public int SpeedStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.speedStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.speedStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int EvasionE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.evasion; }); set => Set(_enemyEffect, (v) => { _enemyEffect.evasion = value; }, value); }
        [YamlIgnore]
        public int EvasionStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.evasionStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.evasionStatusChangeType = (Util.StatusChangeType)value; }, value); }
        [YamlIgnore]
        public int DexterityE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return _enemyEffect.dexterity; }); set => Set(_enemyEffect, (v) => { _enemyEffect.dexterity = value; }, value); }
        [YamlIgnore]
        public int DexterityStatusChangeTypeE { get => Get<SkillEffect, int>(_enemyEffect, ()=> { return (int)_enemyEffect.dexterityStatusChangeType; }); set => Set(_enemyEffect, (v) => { _enemyEffect.dexterityStatusChangeType = (Util.StatusChangeType)value; }, value); }

        /// <summary>
        /// Friend-side half of the single stored Option.target. It is read and written as an int
        /// holding a TargetType value.
        /// </summary>
        [YamlIgnore]
        public int Target
        {
            get
            {
                // Collapses every combined value to its friend part. For example, stored
                // SELF_ENEMY_ALL reads SELF and stored ALL reads PARTY_ALL. Enemy-only values such
                // as ENEMY_ONE fall through to default and read NONE.
                var target = Get<Option, TargetType>(_option, ()=> { return _option.target; });

                switch (target)
                {
                    case TargetType.PARTY_ONE:
                    case TargetType.PARTY_ONE_ENEMY_ALL:
                    case TargetType.ONE:
                        target = TargetType.PARTY_ONE;
                        break;

                    case TargetType.PARTY_ALL:
                    case TargetType.ALL:
                    case TargetType.PARTY_ALL_ENEMY_ONE:
                        target = TargetType.PARTY_ALL;
                        break;
                        
                    case TargetType.PARTY_RESERVE_ALL:
                        target = TargetType.PARTY_RESERVE_ALL;
                        break;

                    case TargetType.OTHER_ONE:
                        target = TargetType.OTHER_ONE;
                        break;

                    case TargetType.SELF:
                    case TargetType.SELF_ENEMY_ONE:
                    case TargetType.SELF_ENEMY_ALL:
                        target = TargetType.SELF;
                        break;

                    case TargetType.OTHERS:
                    case TargetType.OTHERS_ALL:
                    case TargetType.OTHERS_ENEMY_ONE:
                        target = TargetType.OTHERS;
                        break;

                    case TargetType.NONE:
                    default:
                        target = TargetType.NONE;
                        break;
                }

                return (int)target;
            }
            set
            {
                // Any value not listed below, such as ENEMY_ONE passed here, leaves target at
                // NONE, and that NONE is what gets stored.
                TargetType target = TargetType.NONE;

                switch ((TargetType)value)
                {
                    case TargetType.PARTY_ONE:
                        // Reads the current enemy half so it survives the change. For example,
                        // with stored PARTY_ONE_ENEMY_ALL, setting Target to SELF reads TargetE as
                        // ENEMY_ALL and stores SELF_ENEMY_ALL.
                        switch ((TargetType)TargetE)
                        {
                            case TargetType.ENEMY_ONE:
                            target = TargetType.ONE;
                            break;

                            case TargetType.ENEMY_ALL:
                            target = TargetType.PARTY_ONE_ENEMY_ALL;
                            break;

                            default:
                            target = TargetType.PARTY_ONE;
                            break;
                        }

                        break;

                    case TargetType.PARTY_ALL:
                        switch ((TargetType)TargetE)
                        {
                            case TargetType.ENEMY_ONE:
                            target = TargetType.PARTY_ALL_ENEMY_ONE;
                            break;

                            case TargetType.ENEMY_ALL:
                            target = TargetType.ALL;
                            break;

                            default:
                            target = TargetType.PARTY_ALL;
                            break;
                        }

                        break;

                    case TargetType.SELF:
                        switch ((TargetType)TargetE)
                        {
                            case TargetType.ENEMY_ONE:
                            target = TargetType.SELF_ENEMY_ONE;
                            break;

                            case TargetType.ENEMY_ALL:
                            target = TargetType.SELF_ENEMY_ALL;
                            break;

                            default:
                            target = TargetType.SELF;
                            break;
                        }

                        break;

                    case TargetType.OTHERS:
                        switch ((TargetType)TargetE)
                        {
                            case TargetType.ENEMY_ONE:
                            target = TargetType.OTHERS_ENEMY_ONE;
                            break;

                            case TargetType.ENEMY_ALL:
                            target = TargetType.OTHERS_ALL;
                            break;

                            default:
                            target = TargetType.OTHERS;
                            break;
                        }

                        break;
                        
                    // These two friend targets have no combined form, so any enemy half is
                    // dropped. TargetE reads NONE for them afterwards.
                    case TargetType.PARTY_RESERVE_ALL:
                        target = TargetType.PARTY_RESERVE_ALL;
                        break;

                    case TargetType.OTHER_ONE:
                        target = TargetType.OTHER_ONE;
                        break;

                    case TargetType.NONE:
                        // Clearing the friend half keeps only the enemy half. For example, stored
                        // ONE reads TargetE as ENEMY_ONE, so ENEMY_ONE is stored.
                        target = (TargetType)TargetE;
                        break;

                }

                // The stored value is written only when _option exists; Target and TargetE both
                // change this one field.
                Set(_option, (v) => { _option.target = target; }, target);
            }
        }

        [YamlIgnore]
        public bool OnlyForDown
        {
            get => Get<Option, bool>(_option, ()=> { return _option.onlyForDown; });
            set => Set(_option, (v) => { _option.onlyForDown = value; }, value);
        }

        /// <summary>
        /// Enemy-side half of Option.target. It mirrors Target: each property's setter reads the
        /// other's getter, so setting them one after the other in either order keeps both halves.
        /// </summary>
        [YamlIgnore]
        public int TargetE
        {
            get
            {
                // Collapses every combined value to its enemy part. For example, ONE and
                // OTHERS_ENEMY_ONE read ENEMY_ONE, and ALL and OTHERS_ALL read ENEMY_ALL.
                // Friend-only values read NONE.
                var target = Get<Option, TargetType>(_option, ()=> { return _option.target; });

                switch (target)
                {
                    case TargetType.ENEMY_ONE:
                    case TargetType.SELF_ENEMY_ONE:
                    case TargetType.PARTY_ALL_ENEMY_ONE:
                    case TargetType.OTHERS_ENEMY_ONE:
                    case TargetType.ONE:
                        target = TargetType.ENEMY_ONE;
                        break;

                    case TargetType.ENEMY_ALL:
                    case TargetType.ALL:
                    case TargetType.SELF_ENEMY_ALL:
                    case TargetType.OTHERS_ALL:
                    case TargetType.PARTY_ONE_ENEMY_ALL:
                        target = TargetType.ENEMY_ALL;
                        break;

                    case TargetType.NONE:
                    default:
                        target = TargetType.NONE;
                        break;
                }

                return (int)target;
            }
            set
            {
                TargetType target = TargetType.NONE;

                switch ((TargetType)value)
                {
                    case TargetType.ENEMY_ONE:
                        // Joins the new enemy half with the current friend half. For example,
                        // Target PARTY_ALL with ENEMY_ONE gives PARTY_ALL_ENEMY_ONE.
                        switch ((TargetType)Target)
                        {
                            case TargetType.PARTY_ONE:
                            target = TargetType.ONE;
                            break;

                            case TargetType.PARTY_ALL:
                            target = TargetType.PARTY_ALL_ENEMY_ONE;
                            break;

                            case TargetType.SELF:
                            target = TargetType.SELF_ENEMY_ONE;
                            break;

                            case TargetType.OTHERS:
                            target = TargetType.OTHERS_ENEMY_ONE;
                            break;

                            // Friend halves with no combined form, which are NONE, OTHER_ONE and
                            // PARTY_RESERVE_ALL, are replaced by the plain enemy value here.
                            default:
                            target = TargetType.ENEMY_ONE;
                            break;
                        }

                        break;

                    case TargetType.ENEMY_ALL:
                        switch ((TargetType)Target)
                        {
                            case TargetType.PARTY_ONE:
                            target = TargetType.PARTY_ONE_ENEMY_ALL;
                            break;

                            case TargetType.PARTY_ALL:
                            target = TargetType.ALL;
                            break;

                            case TargetType.SELF:
                            target = TargetType.SELF_ENEMY_ALL;
                            break;

                            case TargetType.OTHERS:
                            target = TargetType.OTHERS_ALL;
                            break;

                            default:
                            target = TargetType.ENEMY_ALL;
                            break;
                        }

                        break;

                    // Clearing the enemy half stores only the friend half. For example, stored
                    // SELF_ENEMY_ONE becomes SELF. Any value other than ENEMY_ONE, ENEMY_ALL or
                    // NONE stores NONE.
                    case TargetType.NONE:
                        target = (TargetType)Target;
                        break;
                }

                Set(_option, (v) => { _option.target = target; }, target);
            }
        }

        [YamlIgnore]
        public float Range
        {
            get => Get<Option, float>(_option, () => { return _option.range; });
            set => Set(_option, (v) => { _option.range = value; }, value);
        }

        public static readonly Guid GUID_USE_WEAPONEFFEECT = new Guid("edA33747-b8Ad-4304-9FF0-52542d6f1a8b");

        /// <summary>
        /// Both message properties read through GetMessage, which looks at friend settings first
        /// and then enemy settings. They write through SetMessage, which places these two ids on
        /// the enemy effect only.
        /// </summary>
        [Localizable]
        public String MessageUseDamageSkill
        {
            get => GetMessage(MessageParam.UseDamageSkillId);
            set { SetMessage(MessageParam.UseDamageSkillId, value); }
        }

        [Localizable]
        public String MessageDamageSkillCritical
        {
            get => GetMessage(MessageParam.DamageSkillCriticalId);
            set { SetMessage(MessageParam.DamageSkillCriticalId, value); }
        }
        /// <summary>
        /// Looks up the message param by id in the friend effect's settings, then in the enemy
        /// effect's. It returns the first one found, or "" when neither has it. Whether the param
        /// is enabled is not checked here.
        /// </summary>
        public string GetMessage(Guid inId)
        {
            var param = _friendEffect.EffectParamSettings.GetMessageEffectParam(inId, false) as MessageParam;
            if (param != null)
            {
                return param.Message;
            }
            var param2 = _enemyEffect.EffectParamSettings.GetMessageEffectParam(inId, false) as MessageParam;
            if (param2 != null)
            {
                return param2.Message;
            }
            return "";
        }

        /// <summary>
        /// Creates, updates or removes the message param for inId in the enemy effect's settings.
        /// Setting an empty or null string removes an existing param, and adding a non-empty one
        /// for a missing id appends a new MessageParam.
        /// </summary>
        public void SetMessage(Guid inId, string inMessage)
        {
            SkillEffect effect = null;
            if (inId == MessageParam.UseDamageSkillId)
            {
                effect = _enemyEffect;
            }
            else if (inId == MessageParam.DamageSkillCriticalId)
            {
                effect = _enemyEffect;
            }
            // Returns without change for ids other than the two known ones, because effect stays
            // null and ?? true applies. It also returns when the enemy effect is in legacy mode,
            // so messages are only kept with new-style settings.
            if (effect?.EffectParamSettings.UseOldEffectParam ?? true) return;
            var param = effect.EffectParamSettings.GetMessageEffectParam(inId, false) as MessageParam;
            if (param != null)
            {
                if (string.IsNullOrEmpty(inMessage))
                {
                    effect.EffectParamSettings.EffectParamList.Remove(param);
                }
                else
                {
                    // Updating an existing param also re-enables it, so a disabled message becomes
                    // active again when given text.
                    param.Enabled = true;
                    param.Message = inMessage;
                }
            }
            else if (!string.IsNullOrEmpty(inMessage))
            {
                var newParam = new MessageParam(inId);
                newParam.Message = inMessage;
                effect.EffectParamSettings.EffectParamList.Add(newParam);
            }
        }

        /// <summary>
        /// Usage settings shared by both effects: where the skill can be used, costs, target,
        /// motion, lighting and camera. Its binary layout is fixed by save and load below, which
        /// must stay in the same order.
        /// </summary>
        public class Option : RomItem
        {
            public bool availableInField = true;
            public bool availableInBattle = true;
            public int consumptionHitpoint;
            public int consumptionMagicpoint;
            /// <summary>
            /// The parameterless NSkill constructor sets this to 1. The Skill conversion
            /// constructor copies it from the source, and otherwise it stays 0.
            /// </summary>
            public int group;
            public String motion = "";
            /// <summary>
            /// The single combined target value. NSkill.Target and NSkill.TargetE read and write
            /// its two halves, and friendEffect and enemyEffect use it to decide which effect to
            /// expose.
            /// </summary>
            public TargetType target;
            public bool drain;
            public bool selfDestruct;
            public Guid motionGuid;
            public bool onlyForDown;
            /// <summary>
            /// Stored as a float but edited as an index through LightCoeff. The default 1.0f reads
            /// as index 0.
            /// </summary>
            public float lightCoeff = 1.0f;
            public int consumptionItemAmount = 1;
            public string standByMotion = "";
            public Guid useBattleCameraGuid = Guid.Empty;
            public float range;

            public Guid commonExec;

            public bool waitCommon = false;

            public Guid consumptionItem;

            [YamlIgnore]
            public bool AvailableInField { get => availableInField; set => availableInField = value; }
            [YamlIgnore]
            public bool AvailableInBattle { get => availableInBattle; set => availableInBattle = value; }
            [YamlIgnore]
            public int ConsumptionHitpoint { get => consumptionHitpoint; set => consumptionHitpoint = value; }
            [YamlIgnore]
            public int ConsumptionMagicpoint { get => consumptionMagicpoint; set => consumptionMagicpoint = value; }
            [YamlIgnore]
            public int Group { get => group; set => group = value; }
            [YamlIgnore]
            public TargetType Target { get => target; set => target = value; }
            [YamlIgnore]
            public bool Drain { get => drain; set => drain = value; }
            [YamlIgnore]
            public bool SelfDestruct { get => selfDestruct; set => selfDestruct = value; }
            [YamlIgnore]
            public string Motion { get => motion; set => motion = value; }
            [YamlIgnore]
            public Guid MotionGuid { get => motionGuid; set => motionGuid = value; }
            [YamlIgnore]
            public bool OnlyForDown { get => onlyForDown; set => onlyForDown = value; }
            [YamlIgnore]
            public Guid CommonExec { get => commonExec; set => commonExec = value; }
            /// <summary>
            /// Maps the stored float to an index using exact float equality: 1.0 gives 0, 0.5 gives
            /// 1, 0.25 gives 2 and 0.0 gives 3. Any other stored value, for example 0.3, reads as
            /// 0. Setting an index outside 0 to 3 leaves the float unchanged.
            /// </summary>
            [YamlIgnore]
            public int LightCoeff
            {
                get
                {
                    if (lightCoeff == 1.0f) { return 0; }
                    if (lightCoeff == 0.5f) { return 1; }
                    if (lightCoeff == 0.25f) { return 2; }
                    if (lightCoeff == 0.0f) { return 3; }

                    return 0;
                }
                set
                {
                    switch (value)
                    {
                        case 0: lightCoeff = 1.0f; break;
                        case 1: lightCoeff = 0.5f; break;
                        case 2: lightCoeff = 0.25f; break;
                        case 3: lightCoeff = 0.0f; break;
                        default: break;
                    }
                }
            }
            [YamlIgnore]
            public Guid ConsumptionItem { get => consumptionItem; set => consumptionItem = value; }
            [YamlIgnore]
            public int ConsumptionItemAmount { get => consumptionItemAmount; set => consumptionItemAmount = value; }

            /// <summary>
            /// Writes the fields in a fixed order, with Guids as 16-byte arrays. load reads them
            /// back in exactly this order, so new fields must be appended at the end and given an
            /// end-of-stream check in load.
            /// </summary>
            public override void save(BinaryWriter writer)
            {
                writer.Write(availableInField);
                writer.Write(availableInBattle);
                writer.Write(consumptionHitpoint);
                writer.Write(consumptionMagicpoint);
                writer.Write((Int32)target);
                writer.Write(drain);
                writer.Write(selfDestruct);
                writer.Write(group);
                writer.Write(motion);
                writer.Write(onlyForDown);
                writer.Write(commonExec.ToByteArray());
                writer.Write(motionGuid.ToByteArray());
                writer.Write(lightCoeff);
                writer.Write(consumptionItem.ToByteArray());
                writer.Write(consumptionItemAmount);
                writer.Write(standByMotion);
                writer.Write(range);
                writer.Write(waitCommon);
                writer.Write(useBattleCameraGuid.ToByteArray());
            }

            /// <summary>
            /// Reads in the order save writes. Each isEndOfStream check lets a stream that stops
            /// early load, and any fields not reached keep their initializer defaults, for example
            /// lightCoeff 1.0 and consumptionItemAmount 1.
            /// </summary>
            public override void load(BinaryReader reader)
            {
                availableInField = reader.ReadBoolean();
                availableInBattle = reader.ReadBoolean();
                consumptionHitpoint = reader.ReadInt32();
                consumptionMagicpoint = reader.ReadInt32();
                target = (TargetType)reader.ReadInt32();
                drain = reader.ReadBoolean();
                selfDestruct = reader.ReadBoolean();
                group = reader.ReadInt32();
                motion = reader.ReadString();
                onlyForDown = reader.ReadBoolean();
                commonExec = Util.readGuid(reader);
                motionGuid = Util.readGuid(reader);
                // The three fields after this check are read together with no check between them,
                // so the stream is expected to hold all three or none.
                if (Util.isEndOfStream(reader)) return;
                lightCoeff = reader.ReadSingle();
                consumptionItem = Util.readGuid(reader);
                consumptionItemAmount = reader.ReadInt32();

                if (Util.isEndOfStream(reader)) return;
                standByMotion = reader.ReadString();
                if (Util.isEndOfStream(reader)) return;
                range = reader.ReadSingle();
                if (Util.isEndOfStream(reader)) return;
                waitCommon = reader.ReadBoolean();
                if (Util.isEndOfStream(reader)) return;
                useBattleCameraGuid = Util.readGuid(reader);
            }
        }

        /// <summary>
        /// Read-only access to the same Option instance the wrappers edit. Changes made through it
        /// show up in every wrapper.
        /// </summary>
        public Option option
        {
            get { return _option; }
        }

        /// <summary>
        /// Returns null only when the stored target is purely enemy-side (ENEMY_ONE or ENEMY_ALL).
        /// NONE and every combined target return the friend effect. IsOnlyForDown depends on this
        /// filtering.
        /// </summary>
        public SkillEffect friendEffect
        {
            get
            {
                if((_option.target == TargetType.ENEMY_ONE)
                    || (_option.target == TargetType.ENEMY_ALL)
                    )
                {
                    return null;
                }
                else
                {
                    return _friendEffect;
                }
            }
        }

        /// <summary>
        /// Returns null only for purely friend-side targets: PARTY_ONE, PARTY_ALL, SELF, OTHERS and
        /// OTHER_ONE. Every other value, including NONE, PARTY_RESERVE_ALL and the combined
        /// targets, returns the enemy effect.
        /// </summary>
        public SkillEffect enemyEffect
        {
            get
            {
                switch (_option.target)
                {
                    case TargetType.ENEMY_ONE:
                    case TargetType.ENEMY_ALL:
                        return _enemyEffect;

                    case TargetType.PARTY_ONE:
                    case TargetType.PARTY_ALL:
                    case TargetType.SELF:
                    case TargetType.OTHERS:
                    case TargetType.OTHER_ONE:
                        return null;

                    default:
                        return _enemyEffect;
                }
            }
        }

        /// <summary>
        /// Unfiltered shortcuts. They return the settings of both effects regardless of the target,
        /// unlike friendEffect and enemyEffect.
        /// </summary>
        public EffectParamSettings FriendEffectParamSettings => _friendEffect.EffectParamSettings; 
        public EffectParamSettings EnemyEffectParamSettings => _enemyEffect.EffectParamSettings;
        
        /// <summary>
        /// One side's effect. It keeps flat fields and lists (attribute defence, recovery, assign)
        /// alongside an EffectParamSettings. When UseOldEffectParam is true, the list and attribute
        /// getters use the flat data; otherwise they derive it from EffectParamSettings. The Edit*
        /// properties always return the flat lists.
        /// </summary>
        public class SkillEffect : RomItem
        {
            public Guid effect;
            public int hitpoint;
            public int magicpoint;
            public int hitpointPercent;
            public int magicpointPercent;
            public int hitpoint_powerPercent;
            public int hitpoint_magicPercent;
            public int power;
            public Util.StatusChangeType powerStatusChangeType;
            public int magic;
            public Util.StatusChangeType magicStatusChangeType;
            public int vitality;
            public Util.StatusChangeType vitalityStatusChangeType;
            public int speed;
            public Util.StatusChangeType speedStatusChangeType;
            public int evasion;
            public Util.StatusChangeType evasionStatusChangeType;
            public int dexterity;
            public Util.StatusChangeType dexterityStatusChangeType;
            /// <summary>
            /// Defaults to 100, which is why a new NSkill's HitRate reads 100 from the friend side.
            /// </summary>
            public int hitRate = 100;
            public String hitpointFormula = "";

            /// <summary>
            /// Returns the ChangeParam of the additional-equipment critical-effect param, and only
            /// in new-style mode. In legacy mode, or when that param is absent, it returns
            /// Guid.Empty.
            /// </summary>
            public Guid criticalEffect { get {
                    if (!EffectParamSettings.UseOldEffectParam)
                    {
                        var param = EffectParamSettings.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.CriticalEffectId) as CriticalEffectEffectParam;
                        if (param != null) { return param.ChangeParam; }
                    }
                    return Guid.Empty;
                } }

            //以下、編集のしやすさのために中身を展開して表示する。
            //readとwriteは展開したまま行う。

            #region Attribute
            private Guid attributeGuid = Guid.Empty;
            /// <summary>
            /// Created in the constructor with the effect's target type. load switches it between
            /// legacy and new-style mode depending on how much of the stream is present.
            /// </summary>
            public EffectParamSettings EffectParamSettings { get; set; }
            /// <summary>
            /// In legacy mode the getter returns the flat field. In new-style mode it returns the
            /// Id of the first enabled SkillAttribute param, or Guid.Empty if there is none. The
            /// setter always writes the flat field.
            /// </summary>
            [YamlIgnore]
            public Guid AttributeGuid
            {
                get
                {
                    if (EffectParamSettings.UseOldEffectParam)
                    {
                        return attributeGuid;
                    }
                    return EffectParamSettings.EffectParamList.FirstOrDefault(x => x.Type == EffectParamBase.EffectType.SkillAttribute && x.Enabled)?.Id ?? Guid.Empty;
                }
                set
                {
                    attributeGuid = value;
                }
            }

            /// <summary>
            /// Index form of AttributeGuid, converted through Rom.Attribute.getAttributeIndex and
            /// getAttributeGuid. save writes this index and load reads it back through this setter.
            /// </summary>
            [YamlIgnore]
            public int attribute
            {
                get
                {
                    return Rom.Attribute.getAttributeIndex(AttributeGuid);
                }

                set
                {
                    AttributeGuid = Rom.Attribute.getAttributeGuid(value);
                }
            }
            #endregion attribute

            #region AttrDefence
            /// <summary>
            /// The constructor seeds this with one entry per predefined attribute, each with value
            /// 0, so the attrXdefense lookups find their entries. load replaces the contents with
            /// whatever list the stream holds.
            /// </summary>
            private List<AttributeInfo> attrDefenceList = new List<AttributeInfo>();
            /// <summary>
            /// Returns EffectParamSettings.GetAttributeDefenceList() in new-style mode and the flat
            /// list in legacy mode. The setter always replaces the flat list.
            /// </summary>
            public List<AttributeInfo> AttrDefenceList
            {
                get
                {
                    if (!EffectParamSettings.UseOldEffectParam)
                    {
                        return EffectParamSettings.GetAttributeDefenceList();
                    }
                    return attrDefenceList;
                }
                set
                {
                    attrDefenceList = value;
                }
            }

            /// <summary>
            /// Always the flat list, whatever the mode, so edits made here are saved through save
            /// even while the getter above reads from EffectParamSettings.
            /// </summary>
            public List<AttributeInfo> EditAttrDefenceList
            {
                get
                {
                    return attrDefenceList;
                }
                set
                {
                    attrDefenceList = value;
                }
            }

            /// <summary>
            /// Finds the entry in the flat list for predefined attribute number index. It returns
            /// null when index is outside the predefined array or no entry in the list matches.
            /// </summary>
            private AttributeInfo getAttrDefence(int index)
            {
                if ((index < 0) || (index >= Rom.Attribute.predefinedAttributes.Length))
                {
                    return null;
                }

                return attrDefenceList.Find(attr => attr.attribute == Rom.Attribute.predefinedAttributes[index]);
            }

            /// <summary>
            /// Properties A through H map to predefined attribute indexes 0 through 7. A missing
            /// entry reads as 0, and a write to a missing entry is ignored; no entry is added.
            /// </summary>
            [YamlIgnore]
            public int attrAdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(0);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(0);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrBdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(1);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(1);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrCdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(2);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(2);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrDdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(3);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(3);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrEdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(4);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(4);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrFdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(5);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(5);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrGdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(6);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(6);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }

            [YamlIgnore]
            public int attrHdefense
            {
                get
                {
                    AttributeInfo a = getAttrDefence(7);

                    if (a == null)
                    {
                        return 0;
                    }

                    return a.value;
                }
                set
                {
                    AttributeInfo a = getAttrDefence(7);

                    if (a != null)
                    {
                        a.value = value;
                    }
                }
            }
            #endregion attrDefence

            #region RecoveryList
            /// <summary>
            /// Flat recovery list, seeded in the constructor with one zero-valued entry per
            /// predefined condition. The poison through recovery8 flags read and write it by index.
            /// </summary>
            private List<ConditionInfo> recoverList = new List<ConditionInfo>();
            /// <summary>
            /// Always comes from EffectParamSettings, with no legacy fallback.
            /// </summary>
            public List<ConditionInfo> ConditionDefenceList
            {
                get
                {
                    return EffectParamSettings.GetConditionDefenceList();
                }
            }
            /// <summary>
            /// Returns EffectParamSettings.GetDetachConditionList() in new-style mode and the flat
            /// list in legacy mode. HasDeadCondition iterates whichever this returns.
            /// </summary>
            public List<ConditionInfo> RecoveryList
            {
                get
                {
                    if (!EffectParamSettings.UseOldEffectParam)
                    {
                        return EffectParamSettings.GetDetachConditionList();
                    }
                    return recoverList;
                }
                set
                {
                    recoverList = value;
                }
            }

            public List<ConditionInfo> EditRecoveryList
            {
                get
                {
                    return recoverList;
                }
            }

            /// <summary>
            /// Same lookup as getAttrDefence but over predefined conditions. It returns null for an
            /// out-of-range index or when no entry in the list matches.
            /// </summary>
            private ConditionInfo getRecovery(int index)
            {
                if ((index < 0) || (index >= Condition.predefinedConditions.Length))
                {
                    return null;
                }

                return recoverList.Find(recover => recover.condition == Condition.predefinedConditions[index]);
            }

            /// <summary>
            /// Flags poison through recovery8 map to predefined condition indexes 0 through 7. Any
            /// nonzero value reads true, and a set stores 1 or 0. A missing entry reads false and
            /// ignores writes.
            /// </summary>
            [YamlIgnore]
            internal bool poison
            {
                get
                {
                    ConditionInfo a = getRecovery(0);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(0);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool sleep
            {
                get
                {
                    ConditionInfo a = getRecovery(1);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(1);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool paralysis
            {
                get
                {
                    ConditionInfo a = getRecovery(2);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(2);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool down
            {
                get
                {
                    ConditionInfo a = getRecovery(3);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(3);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool confusion
            {
                get
                {
                    ConditionInfo a = getRecovery(4);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(4);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool fascination
            {
                get
                {
                    ConditionInfo a = getRecovery(5);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(5);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool recovery7
            {
                get
                {
                    ConditionInfo a = getRecovery(6);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(6);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }

            [YamlIgnore]
            internal bool recovery8
            {
                get
                {
                    ConditionInfo a = getRecovery(7);

                    return (a != null && a.value != 0);
                }
                set
                {
                    ConditionInfo a = getRecovery(7);

                    if (a != null)
                    {
                        a.value = (value) ? 1 : 0;
                    }
                }
            }
            #endregion RecoveryList

            /// <summary>
            /// Returns true if any recovery entry with a nonzero value points to a catalog
            /// Condition marked deadCondition whose AttachPercent is 0. It uses Catalog.sInstance
            /// when no catalog is passed. Condition ids the catalog cannot resolve are skipped.
            /// </summary>
            public bool HasDeadCondition(Catalog inCatalog = null)
            {
                if (inCatalog == null)
                {
                    inCatalog = Catalog.sInstance;
                }

                foreach (var recovery in RecoveryList)
                {
                    if (recovery.value != 0)
                    {
                        var cond = inCatalog.getItemFromGuid<Condition>(recovery.condition);

                        if (cond != null)
                        {
                            if (cond.deadCondition)
                            {
                                // A dead condition with a nonzero AttachPercent does not count,
                                // and the loop moves on to later entries.
                                if (cond.AttachPercent == 0)
                                    return true;
                            }
                        }
                    }
                }

                return false;

            }

            #region AssignList
            /// <summary>
            /// Flat assign list. It starts empty, unlike the attribute defence and recovery lists,
            /// and is filled only by load or by callers of EditAssignList.
            /// </summary>
            private List<ConditionInfo> assignList = new List<ConditionInfo>();
            /// <summary>
            /// Returns EffectParamSettings.GetAttachConditionList() in new-style mode and the flat
            /// list in legacy mode. The setter always replaces the flat list.
            /// </summary>
            public List<ConditionInfo> AssignList
            {
                get
                {
                    if (!EffectParamSettings.UseOldEffectParam)
                    {
                        return EffectParamSettings.GetAttachConditionList();
                    }
                    return assignList;
                }
                set
                {
                    assignList = value;
                }
            }

            public List<ConditionInfo> EditAssignList
            {
                get
                {
                    return assignList;
                }
            }
            #endregion AssignList

            #region YamlProperty
            /// <summary>
            /// PascalCase aliases over the fields and the lower-case properties above, hidden from
            /// YamlDotNet. The stat and status-change type ones mirror the int casting used by
            /// NSkill's wrappers.
            /// </summary>
            [YamlIgnore]
            public Guid Effect { get => effect; set => effect = value; }
            [YamlIgnore]
            public int Hitpoint { get => hitpoint; set => hitpoint = value; }
            [YamlIgnore]
            public int Magicpoint { get => magicpoint; set => magicpoint = value; }
            [YamlIgnore]
            public int HitpointPercent { get => hitpointPercent; set => hitpointPercent = value; }
            [YamlIgnore]
            public int MagicpointPercent { get => magicpointPercent; set => magicpointPercent = value; }
            [YamlIgnore]
            public int Hitpoint_powerPercent { get => hitpoint_powerPercent; set => hitpoint_powerPercent = value; }
            [YamlIgnore]
            public int Hitpoint_magicPercent { get => hitpoint_magicPercent; set => hitpoint_magicPercent = value; }
            [YamlIgnore]
            public int Power { get => power; set => power = value; }
            [YamlIgnore]
            public int PowerStatusChangeType { get => (int)powerStatusChangeType; set => powerStatusChangeType = (Util.StatusChangeType)value; }
            [YamlIgnore]
            public int Magic { get => magic; set => magic = value; }
            [YamlIgnore]
            public int MagicStatusChangeType { get => (int)magicStatusChangeType; set => magicStatusChangeType = (Util.StatusChangeType)value; }
            [YamlIgnore]
            public int Vitality { get => vitality; set => vitality = value; }
            [YamlIgnore]
            public int VitalityStatusChangeType { get => (int)vitalityStatusChangeType; set => vitalityStatusChangeType = (Util.StatusChangeType)value; }
            [YamlIgnore]
            public int Speed { get => speed; set => speed = value; }
            [YamlIgnore]
            public int SpeedStatusChangeType { get => (int)speedStatusChangeType; set => speedStatusChangeType = (Util.StatusChangeType)value; }
            [YamlIgnore]
            public int Evasion { get => evasion; set => evasion = value; }
            [YamlIgnore]
            public int EvasionStatusChangeType { get => (int)evasionStatusChangeType; set => evasionStatusChangeType = (Util.StatusChangeType)value; }
            [YamlIgnore]
            public int Dexterity { get => dexterity; set => dexterity = value; }
            [YamlIgnore]
            public int DexterityStatusChangeType { get => (int)dexterityStatusChangeType; set => dexterityStatusChangeType = (Util.StatusChangeType)value; }


            /// <summary>
            /// These forward to the index-based condition and attribute-defence properties, so they
            /// share the rule that a missing list entry reads false or 0 and ignores writes.
            /// </summary>
            [YamlIgnore]
            public bool Poison { get => poison; set => poison = value; }
            [YamlIgnore]
            public bool Sleep { get => sleep; set => sleep = value; }
            [YamlIgnore]
            public bool Paralysis { get => paralysis; set => paralysis = value; }
            [YamlIgnore]
            public bool Confusion { get => confusion; set => confusion = value; }
            [YamlIgnore]
            public bool Fascination { get => fascination; set => fascination = value; }
            [YamlIgnore]
            public bool Down { get => down; set => down = value; }
            [YamlIgnore]
            public bool Recovery7 { get => recovery7; set => recovery7 = value; }
            [YamlIgnore]
            public bool Recovery8 { get => recovery8; set => recovery8 = value; }
            [YamlIgnore]
            public int AttrAdefense { get => attrAdefense; set => attrAdefense = value; }
            [YamlIgnore]
            public int AttrBdefense { get => attrBdefense; set => attrBdefense = value; }
            [YamlIgnore]
            public int AttrCdefense { get => attrCdefense; set => attrCdefense = value; }
            [YamlIgnore]
            public int AttrDdefense { get => attrDdefense; set => attrDdefense = value; }
            [YamlIgnore]
            public int AttrEdefense { get => attrEdefense; set => attrEdefense = value; }
            [YamlIgnore]
            public int AttrFdefense { get => attrFdefense; set => attrFdefense = value; }
            [YamlIgnore]
            public int AttrGdefense { get => attrGdefense; set => attrGdefense = value; }
            [YamlIgnore]
            public int AttrHdefense { get => attrHdefense; set => attrHdefense = value; }
            [YamlIgnore]
            public int Attribute { get => attribute; set => attribute = value; }
            [YamlIgnore]
            public int HitRate { get => hitRate; set => hitRate = value; }
            [YamlIgnore]
            public String HitpointFormula { get => hitpointFormula; set => hitpointFormula = value; }
            #endregion

            /// <summary>
            /// Builds the settings object, then seeds the flat attribute defence and recovery lists
            /// with zero entries, one per predefined item. Because the flat fields are still zero
            /// when it runs, the final InitializeEffectParamSettings call seeds status params with
            /// ChangeParam 0.
            /// </summary>
            public SkillEffect(EffectParamSettings.TargetType inTarget)
            {
                EffectParamSettings = new EffectParamSettings(inTarget, false);
                for (int cnt = 0; cnt < Rom.Attribute.predefinedAttributes.Length; cnt++)
                {
                    var attr = new AttributeInfo();
                    attr.attribute = Rom.Attribute.predefinedAttributes[cnt];
                    attr.value = 0;

                    attrDefenceList.Add(attr);
                }

                for (int cnt = 0; cnt < Condition.predefinedConditions.Length; cnt++)
                {
                    var recover = new ConditionInfo();
                    recover.condition = Condition.predefinedConditions[cnt];
                    recover.value = 0;

                    recoverList.Add(recover);
                }
                InitializeEffectParamSettings(Catalog.sInstance.getGameSettings(false));
            }

            /// <summary>
            /// Rebuilds the settings list as one StatusChangeEffectParam per cast status param in
            /// the game settings, taking values from the matching flat field. For example, with
            /// keys "atk" and "def" and power 10, the first param gets ChangeParam 10 and
            /// powerStatusChangeType. It does nothing if the settings or their list are null.
            /// </summary>
            public void InitializeEffectParamSettings(GameSettings inGameSettings)
            {
                if (inGameSettings?.CastStatusParamInfoList == null) return;
                // Clearing first means every call replaces the whole list, including any
                // non-status params already in it.
                EffectParamSettings.Clear();
                var cnt = 0;
                foreach (var param in inGameSettings.CastStatusParamInfoList)
                {
                    var statusParam = new StatusChangeEffectParam();
                    statusParam.StatusId = param.guId;
                    switch (param.Key)
                    {
                        case "atk":
                            statusParam.ChangeParam = power;
                            statusParam.ChangeType = powerStatusChangeType;
                            break;
                        case "def":
                            statusParam.ChangeParam = vitality;
                            statusParam.ChangeType = vitalityStatusChangeType;
                            break;
                        case "mgc":
                            statusParam.ChangeParam = magic;
                            statusParam.ChangeType = magicStatusChangeType;
                            break;
                        case "spd":
                            statusParam.ChangeParam = speed;
                            statusParam.ChangeType = speedStatusChangeType;
                            break;
                        case "dex":
                            statusParam.ChangeParam = dexterity;
                            statusParam.ChangeType = dexterityStatusChangeType;
                            break;
                        case "rcv":
                            statusParam.ChangeParam = evasion;
                            statusParam.ChangeType = evasionStatusChangeType;
                            break;
                        // These keys, like any unknown key, get ChangeParam 0 and keep the param's
                        // default ChangeType.
                        case "mhp":
                        case "mmp":
                        case "pdrr":
                            statusParam.ChangeParam = 0;
                            break;
                        default:
                            statusParam.ChangeParam = 0;
                            break;
                    }
                    EffectParamSettings.EffectParamList.Add(statusParam);

                    cnt++;
                }
            }


            /// <summary>
            /// Writes the flat data first and the settings chunk last. The condition flags and
            /// attribute-defence values are written through their index lookups, so they reflect
            /// the flat lists, not EffectParamSettings. load must read in this same order.
            /// </summary>
            public override void save(BinaryWriter writer)
            {
                writer.Write(effect.ToByteArray());
                writer.Write(hitpoint);
                writer.Write(magicpoint);
                writer.Write(hitpointPercent);
                writer.Write(magicpointPercent);

                writer.Write(power);
                writer.Write(vitality);
                writer.Write(magic);
                writer.Write(speed);
                writer.Write(dexterity);
                writer.Write(evasion);
                writer.Write(poison);
                writer.Write(sleep);
                writer.Write(paralysis);
                writer.Write(confusion);
                writer.Write(fascination);
                writer.Write(down);
                writer.Write(recovery7);
                writer.Write(recovery8);
                writer.Write(attrAdefense);
                writer.Write(attrBdefense);
                writer.Write(attrCdefense);
                writer.Write(attrDdefense);
                writer.Write(attrEdefense);
                writer.Write(attrFdefense);
                writer.Write(attrGdefense);
                writer.Write(attrHdefense);
                // This is the attribute index derived from AttributeGuid. The raw attributeGuid
                // field is written separately below, and on load it overrides whatever the index
                // set.
                writer.Write(attribute);
                writer.Write(hitRate);
                writer.Write(hitpoint_powerPercent);
                writer.Write(hitpoint_magicPercent);
                writer.Write(hitpointFormula);
                writer.Write(attributeGuid.ToByteArray());

                // The three lists follow as int counts, each followed by that many item records.
                // The flat lists are saved whatever the mode.
                var listCount = attrDefenceList.Count;
                writer.Write(listCount);

                foreach (var attrInfo in attrDefenceList)
                {
                    attrInfo.save(writer);
                }

                listCount = recoverList.Count;
                writer.Write(listCount);

                foreach (var recoverInfo in recoverList)
                {
                    recoverInfo.save(writer);
                }

                listCount = assignList.Count;
                writer.Write(listCount);

                foreach (var assignInfo in assignList)
                {
                    assignInfo.save(writer);
                }

                writer.Write((Int32)powerStatusChangeType);
                writer.Write((Int32)magicStatusChangeType);
                writer.Write((Int32)vitalityStatusChangeType);
                writer.Write((Int32)speedStatusChangeType);
                writer.Write((Int32)evasionStatusChangeType);
                writer.Write((Int32)dexterityStatusChangeType);
                // The settings go last, so load can treat a stream that ends before them as legacy
                // data.
                writeChunk(writer, EffectParamSettings);
            }

            /// <summary>
            /// Starts in legacy mode and switches to new-style only when the settings chunk is
            /// present at the end. A stream that ends after the status change types re-seeds the
            /// settings from the loaded flat fields and stays in legacy mode.
            /// </summary>
            public override void load(BinaryReader reader)
            {
                EffectParamSettings.UseOldEffectParam = true;
                effect = Util.readGuid(reader);
                hitpoint = reader.ReadInt32();
                magicpoint = reader.ReadInt32();
                hitpointPercent = reader.ReadInt32();
                magicpointPercent = reader.ReadInt32();

                power = reader.ReadInt32();
                vitality = reader.ReadInt32();
                magic = reader.ReadInt32();
                speed = reader.ReadInt32();
                dexterity = reader.ReadInt32();
                evasion = reader.ReadInt32();

                // These flag and attribute-defence writes land in the lists seeded by the
                // constructor. The lists read from the stream below then replace those lists
                // completely.
                poison = reader.ReadBoolean();
                sleep = reader.ReadBoolean();
                paralysis = reader.ReadBoolean();
                confusion = reader.ReadBoolean();
                fascination = reader.ReadBoolean();
                down = reader.ReadBoolean();
                recovery7 = reader.ReadBoolean();
                recovery8 = reader.ReadBoolean();

                attrAdefense = reader.ReadInt32();
                attrBdefense = reader.ReadInt32();
                attrCdefense = reader.ReadInt32();
                attrDdefense = reader.ReadInt32();
                attrEdefense = reader.ReadInt32();
                attrFdefense = reader.ReadInt32();
                attrGdefense = reader.ReadInt32();
                attrHdefense = reader.ReadInt32();
                attribute = reader.ReadInt32();

                hitRate = reader.ReadInt32();
                hitpoint_powerPercent = reader.ReadInt32();
                hitpoint_magicPercent = reader.ReadInt32();
                hitpointFormula = reader.ReadString();
                // Overwrites the Guid that the attribute index set just above. The stored Guid is
                // the one that wins.
                attributeGuid = Util.readGuid(reader);

                var listCount = reader.ReadInt32();

                // Cleared before loading, so the list holds exactly the entries from the stream,
                // even when their count differs from the number of predefined attributes.
                attrDefenceList.Clear();
                for (int cnt = 0; cnt < listCount; cnt++)
                {
                    var attrInfo = new AttributeInfo();
                    attrInfo.load(reader);

                    attrDefenceList.Add(attrInfo);
                }

                listCount = reader.ReadInt32();

                recoverList.Clear();
                for (int cnt = 0; cnt < listCount; cnt++)
                {
                    var recover = new ConditionInfo();
                    recover.load(reader);
                    recoverList.Add(recover);
                }

                // A stream that ends here leaves the assign list as it was before load and every
                // status change type at its current value.
                if (Util.isEndOfStream(reader)) return;

                listCount = reader.ReadInt32();

                assignList.Clear();
                for (int cnt = 0; cnt < listCount; cnt++)
                {
                    var assign = new ConditionInfo();
                    assign.load(reader);
                    assignList.Add(assign);
                }

                if (Util.isEndOfStream(reader)) return;
                powerStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                magicStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                vitalityStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                speedStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                evasionStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                dexterityStatusChangeType = (Util.StatusChangeType)reader.ReadInt32();
                if (Util.isEndOfStream(reader))
                {
                    // Runs after all flat fields are read, so the seeded status params carry the
                    // loaded values. For example, power 10 with an "atk" key gives ChangeParam 10.
                    InitializeEffectParamSettings(Catalog.sInstance.getGameSettings(false));
                    return;
                }
                // The settings chunk exists, so from now on the list and attribute getters read
                // from it rather than from the flat data.
                EffectParamSettings.UseOldEffectParam = false;
                readChunk(reader, EffectParamSettings);
            }
        }

        /// <summary>
        /// Starts the skill in group 1 and points its picture-book skill at its own guId, which the
        /// base class has set by this point.
        /// </summary>
        public NSkill()
        {
            _option.group = 1;
            pictBookSkill = guId;
            flavorTexts = new FlavorTexts(this);
        }

        /// <summary>
        /// Writes the base fields, then this class's fields and chunks in a fixed order. load reads
        /// them back in the same order and stops wherever the stream ends, so new fields must be
        /// appended after flavorTexts.
        /// </summary>
        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(srcGuid.ToByteArray());

            writer.Write(description);

            icon.save(writer);

            writer.Write(scriptOnNew.ToByteArray());

            writeChunk(writer, _option);
            writeChunk(writer, _friendEffect);
            writeChunk(writer, _enemyEffect);
            writeChunk(writer, ext);
            writer.Write(usePictBook);
            writer.Write(pictBookSkill.ToByteArray());
            // The consumption dictionary is written as an int count followed by a Guid and an int
            // for each entry.
            writer.Write(consumptionSPDic.Count);
            foreach(var kv in consumptionSPDic)
            {
                writer.Write(kv.Key.ToByteArray());
                writer.Write(kv.Value);
            }
            writer.Write(CanGuard);
            writeChunk(writer, flavorTexts);
        }

        /// <summary>
        /// Temporarily blanks srcGuid and pictBookSkill so the base writer sees Guid.Empty for
        /// them, then restores both values before returning.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUsedGUID)
        {
            var savedSrcGuid = srcGuid;
            var savedPictBookSkill = pictBookSkill;
            srcGuid = pictBookSkill = Guid.Empty;
            base.saveUsedGUID(writer, inIncludeChildUsedGUID);
            srcGuid = savedSrcGuid;
            pictBookSkill = savedPictBookSkill;
        }

        /// <summary>
        /// Reads in save order. After the effects are read, it decides OnlyForDown from their
        /// params, and then reads the optional tail: ext, picture-book data, the SP dictionary,
        /// CanGuard and flavor texts.
        /// </summary>
        public override void load(BinaryReader reader)
        {
            base.load(reader);

            srcGuid = Util.readGuid(reader);
            description = reader.ReadString();
            icon = new Icon.Ref(reader);
            scriptOnNew = Util.readGuid(reader);

            readChunk(reader, _option);
            readChunk(reader, _friendEffect);
            readChunk(reader, _enemyEffect);

            // Stays true only when every param in both effects' lists is a
            // StatusChangeEffectParam, or the lists are empty. In that case OnlyForDown keeps the
            // value read from the option chunk.
            bool noEffectDownscene = true;
            foreach(var p in _friendEffect.EffectParamSettings.EffectParamList)
            {
                if(!(p is StatusChangeEffectParam))
                {
                    noEffectDownscene = false;
                    break;
                }
            }
            if (noEffectDownscene)
            {
                foreach (var p in _enemyEffect.EffectParamSettings.EffectParamList)
                {
                    if (!(p is StatusChangeEffectParam))
                    {
                        noEffectDownscene = false;
                        break;
                    }
                }
            }
            // Once any non-status param exists, OnlyForDown comes only from a friend-side
            // DetachConditionEffectParam with OnlyForDownId, using its ChangeParam. Without such a
            // param it is false.
            if (!noEffectDownscene)
            {
                _option.OnlyForDown = false;
                foreach (var p in _friendEffect.EffectParamSettings.EffectParamList)
                {
                    if (p is DetachConditionEffectParam dp)
                    {
                        if (dp.Id == DetachConditionEffectParam.OnlyForDownId)
                        {
                            _option.OnlyForDown = dp.ChangeParam;
                            break;
                        }
                    }
                }
            }

            // Only catalogs with sRomVersion below 25 remap the icon id. Ids not in
            // SystemIconReplaceDic are kept.
            if (Catalog.sRomVersion < 25)
            {
                if (Mellero.Common.Resource.Icon.SystemIconReplaceDic.ContainsKey(icon.guId))
                {
                    icon.guId = Mellero.Common.Resource.Icon.SystemIconReplaceDic[icon.guId];
                }
            }

            // Each check ends load when the stream runs out, and every later field keeps its
            // constructed default. For example, a stream ending after the effects keeps
            // usePictBook true and CanGuard true.
            if (Util.isEndOfStream(reader)) return;
            readChunk(reader, ext);
            if (Util.isEndOfStream(reader)) return;
            usePictBook = reader.ReadBoolean();
            pictBookSkill = Util.readGuid(reader);
            if (Util.isEndOfStream(reader)) return;
            {
                var count = reader.ReadInt32();
                for(int i = 0; i < count; i++)
                {
                    var guId = Util.readGuid(reader);
                    var sp = reader.ReadInt32();
                    // Entries are added to the existing dictionary without clearing it first.
                    // Dictionary.Add throws ArgumentException if the same Guid appears twice.
                    consumptionSPDic.Add(guId, sp);
                }
            }

            // Runs only when the stream ends exactly after the SP dictionary. A friend list
            // holding a single detach param for predefined condition 3 (the index the down flag
            // uses) gains an OnlyForDownId param, and OnlyForDown is set to true.
            if (Util.isEndOfStream(reader))
            {
                if (_friendEffect.EffectParamSettings.EffectParamList.Count == 1)
                {
                    if (_friendEffect.EffectParamSettings.EffectParamList[0] is DetachConditionEffectParam dp)
                    {
                        if (dp.Id == Condition.predefinedConditions[3])
                        {
                            _friendEffect.EffectParamSettings.EffectParamList.Add(new DetachConditionEffectParam(DetachConditionEffectParam.OnlyForDownId));
                            _option.OnlyForDown = true;
                        }
                    }
                }
                return;
            }
            // CanGuard and flavorTexts are the last two fields and are read only when data remains
            // after the SP dictionary.
            CanGuard = reader.ReadBoolean();

            readChunk(reader, flavorTexts);
        }

        /// <summary>
        /// Converts a Skill into an NSkill. It marks both effects legacy so the copied flat fields
        /// and lists are what the getters read. It does not chain to the parameterless constructor,
        /// so group stays 0 unless copied and pictBookSkill stays Guid.Empty. Option fields not
        /// copied here keep their initializer defaults.
        /// </summary>
        public NSkill(Skill rom)
        {
            _friendEffect.EffectParamSettings.UseOldEffectParam = true;
            _enemyEffect.EffectParamSettings.UseOldEffectParam = true;
            flavorTexts = new FlavorTexts(this);
            srcGuid = rom.guId;
            guId = rom.guId;
            name = rom.name;
            description = rom.description;
            icon = rom.icon;
            // A null source option, friendEffect or enemyEffect leaves the matching block at its
            // constructed defaults, for example hitRate 100 and both usable flags true.
            if (rom.option != null)
            {
                _option.availableInField = rom.option.availableInField;
                _option.availableInBattle = rom.option.availableInBattle;
                _option.consumptionHitpoint = rom.option.consumptionHitpoint;
                _option.consumptionMagicpoint = rom.option.consumptionMagicpoint;
                _option.group = rom.option.group;
                _option.target = rom.option.target;
                _option.drain = rom.option.drain;
                _option.selfDestruct = rom.option.selfDestruct;
                _option.motion = rom.option.motion;
                _option.onlyForDown = rom.option.onlyForDown;
                _option.commonExec = rom.option.commonExec;
            }
            if (rom.friendEffect != null)
            {
                _friendEffect.effect = rom.friendEffect.effect;
                _friendEffect.hitpoint = rom.friendEffect.hitpoint;
                _friendEffect.magicpoint = rom.friendEffect.magicpoint;
                _friendEffect.hitpointPercent = rom.friendEffect.hitpointPercent;
                _friendEffect.magicpointPercent = rom.friendEffect.magicpointPercent;
                _friendEffect.hitpoint_powerPercent = rom.friendEffect.hitpoint_powerPercent;
                _friendEffect.hitpoint_magicPercent = rom.friendEffect.hitpoint_magicPercent;
                _friendEffect.power = rom.friendEffect.power;
                _friendEffect.vitality = rom.friendEffect.vitality;
                _friendEffect.magic = rom.friendEffect.magic;
                _friendEffect.speed = rom.friendEffect.speed;
                _friendEffect.evasion = rom.friendEffect.evasion;
                _friendEffect.dexterity = rom.friendEffect.dexterity;
                // These flag and attribute-defence assignments go through the index lookups, so
                // they write into the flat lists the SkillEffect constructor seeded. The attribute
                // index is turned into a Guid by the attribute setter.
                _friendEffect.poison = rom.friendEffect.poison;
                _friendEffect.sleep = rom.friendEffect.sleep;
                _friendEffect.paralysis = rom.friendEffect.paralysis;
                _friendEffect.confusion = rom.friendEffect.confusion;
                _friendEffect.fascination = rom.friendEffect.fascination;
                _friendEffect.down = rom.friendEffect.down;
                _friendEffect.recovery7 = rom.friendEffect.recovery7;
                _friendEffect.recovery8 = rom.friendEffect.recovery8;
                _friendEffect.attrAdefense = rom.friendEffect.attrAdefense;
                _friendEffect.attrBdefense = rom.friendEffect.attrBdefense;
                _friendEffect.attrCdefense = rom.friendEffect.attrCdefense;
                _friendEffect.attrDdefense = rom.friendEffect.attrDdefense;
                _friendEffect.attrEdefense = rom.friendEffect.attrEdefense;
                _friendEffect.attrFdefense = rom.friendEffect.attrFdefense;
                _friendEffect.attrGdefense = rom.friendEffect.attrGdefense;
                _friendEffect.attrHdefense = rom.friendEffect.attrHdefense;
                _friendEffect.attribute = rom.friendEffect.attribute;
                _friendEffect.hitRate = rom.friendEffect.hitRate;
                _friendEffect.hitpointFormula = rom.friendEffect.hitpointFormula;
            }
            if (rom.enemyEffect != null)
            {
                _enemyEffect.effect = rom.enemyEffect.effect;
                _enemyEffect.hitpoint = rom.enemyEffect.hitpoint;
                _enemyEffect.magicpoint = rom.enemyEffect.magicpoint;
                _enemyEffect.hitpointPercent = rom.enemyEffect.hitpointPercent;
                _enemyEffect.magicpointPercent = rom.enemyEffect.magicpointPercent;
                _enemyEffect.hitpoint_powerPercent = rom.enemyEffect.hitpoint_powerPercent;
                _enemyEffect.hitpoint_magicPercent = rom.enemyEffect.hitpoint_magicPercent;
                _enemyEffect.power = rom.enemyEffect.power;
                _enemyEffect.vitality = rom.enemyEffect.vitality;
                _enemyEffect.magic = rom.enemyEffect.magic;
                _enemyEffect.speed = rom.enemyEffect.speed;
                _enemyEffect.evasion = rom.enemyEffect.evasion;
                _enemyEffect.dexterity = rom.enemyEffect.dexterity;
                _enemyEffect.poison = rom.enemyEffect.poison;
                _enemyEffect.sleep = rom.enemyEffect.sleep;
                _enemyEffect.paralysis = rom.enemyEffect.paralysis;
                _enemyEffect.confusion = rom.enemyEffect.confusion;
                _enemyEffect.fascination = rom.enemyEffect.fascination;
                _enemyEffect.down = rom.enemyEffect.down;
                _enemyEffect.recovery7 = rom.enemyEffect.recovery7;
                _enemyEffect.recovery8 = rom.enemyEffect.recovery8;
                _enemyEffect.attrAdefense = rom.enemyEffect.attrAdefense;
                _enemyEffect.attrBdefense = rom.enemyEffect.attrBdefense;
                _enemyEffect.attrCdefense = rom.enemyEffect.attrCdefense;
                _enemyEffect.attrDdefense = rom.enemyEffect.attrDdefense;
                _enemyEffect.attrEdefense = rom.enemyEffect.attrEdefense;
                _enemyEffect.attrFdefense = rom.enemyEffect.attrFdefense;
                _enemyEffect.attrGdefense = rom.enemyEffect.attrGdefense;
                _enemyEffect.attrHdefense = rom.enemyEffect.attrHdefense;
                _enemyEffect.attribute = rom.enemyEffect.attribute;
                _enemyEffect.hitRate = rom.enemyEffect.hitRate;
                _enemyEffect.hitpointFormula = rom.enemyEffect.hitpointFormula;
            }
        }

        /// <summary>
        /// True only when the target has a friend side (friendEffect not null), that effect has a
        /// dead condition with AttachPercent 0 among its recovery entries, and the option's
        /// onlyForDown flag is set. An enemy-only target always gives false.
        /// </summary>
        public bool IsOnlyForDown(Catalog inCatalog = null)
        {
            return (friendEffect?.HasDeadCondition(inCatalog) ?? false) && option.onlyForDown;
        }

        /// <summary>
        /// 参照を張ってい可能性のある要素のIdを置き換え
        /// </summary>
        /// <param name="inChangeIdDic">Idリマップ(古い変更前のId, RomItem(変更後のId列))</param>
        public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
            // Each Guid reference that appears as a key is replaced by the guId of the mapped
            // item. Keys that are not in the dictionary are left unchanged.
            base.ChangeId(inChangeIdDic);
            if (inChangeIdDic.ContainsKey(srcGuid)) { srcGuid = inChangeIdDic[srcGuid].guId; }
            if (inChangeIdDic.ContainsKey(scriptOnNew)) { scriptOnNew = inChangeIdDic[scriptOnNew].guId; }
            if (inChangeIdDic.ContainsKey(icon.guId)) { icon.guId = inChangeIdDic[icon.guId].guId; }
            if (inChangeIdDic.ContainsKey(FriendEffectEffect)) { FriendEffectEffect = inChangeIdDic[FriendEffectEffect].guId; }
            if (inChangeIdDic.ContainsKey(EnemyEffectEffect)) { EnemyEffectEffect = inChangeIdDic[EnemyEffectEffect].guId; }
            if (inChangeIdDic.ContainsKey(OptionDataMotionGuid)) { OptionDataMotionGuid = inChangeIdDic[OptionDataMotionGuid].guId; }
            // Reads the friend-first Attribute and writes the remapped Guid to both effects
            // through its setter.
            if (inChangeIdDic.ContainsKey(Attribute)) { Attribute = inChangeIdDic[Attribute].guId; }
            if (inChangeIdDic.ContainsKey(CommonExec)) { CommonExec = inChangeIdDic[CommonExec].guId; }
            if (inChangeIdDic.ContainsKey(ConsumptionItem)) { ConsumptionItem = inChangeIdDic[ConsumptionItem].guId; }
            // Iterates a copy of the keys, so entries can be moved while looping. For example, A
            // mapped to B copies the amount to B and removes A; an existing B entry is
            // overwritten.
            foreach(var key in consumptionSPDic.Keys.ToArray())
            {
                if (inChangeIdDic.ContainsKey(key))
                {
                    consumptionSPDic[inChangeIdDic[key].guId] = consumptionSPDic[key];
                    consumptionSPDic.Remove(key);
                }
            }
            // Uses the unfiltered FriendEffect and EnemyEffect, so both settings are remapped
            // whatever the current target.
            FriendEffect.EffectParamSettings.ChangeId(inChangeIdDic);
            EnemyEffect.EffectParamSettings.ChangeId(inChangeIdDic);
        }

        /// <summary>
        /// Asks the game settings for cast status param inNo. It writes the amount into refSP and
        /// returns true only when that param is a skill status, is not null, and its ConsumptionId
        /// is a key in consumptionSPDic. Otherwise refSP is left unchanged.
        /// </summary>
        private bool GetConsumptionSP(int inNo, ref int refSP)
        {
            bool isSkillStatus;
            var param = Catalog.sInstance.getGameSettings(true).GetCastStatusParamInfo(inNo, out isSkillStatus);
            if (isSkillStatus && param != null && consumptionSPDic.ContainsKey(param.ConsumptionId))
            {
                refSP = consumptionSPDic[param.ConsumptionId];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0 when no amount is configured, so 0 is the same whether the amount is missing
        /// or set to 0.
        /// </summary>
        public int GetConsumptionSP(int inNo)
        {
            int sp = 0;
            GetConsumptionSP(inNo, ref sp);
            return sp;
        }

        /// <summary>
        /// Tells a missing amount from a zero one: a missing amount gives "" and a stored 0 gives
        /// "0". For example, consumptionSPDic mapping the param's ConsumptionId to 5 gives "5".
        /// </summary>
        public string GetConsumptionSPText(int inNo)
        {
            int sp = 0;
            if (!GetConsumptionSP(inNo, ref sp)) return "";
            return sp.ToString();
        }

        /// <summary>
        /// Fetches flavor text number index from flavorTexts through Misc.GetFlavorText.
        /// </summary>
        public string GetFlavorText(int index)
        {
            return Misc.GetFlavorText(flavorTexts, index);
        }
    }
}
