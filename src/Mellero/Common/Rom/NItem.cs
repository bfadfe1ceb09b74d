using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Mellero.Common.Resource;
using YamlDotNet.Serialization;

#if UNITY_5_3_OR_NEWER
using UnityEngine;
#endif

namespace Mellero.Common.Rom
{
    public class NItem : RomItem, IDatabaseItem
    {
        public const int MAX_LEVEL = 9999;
        public const int MIN_LEVEL = 1;
        public const string DEFAULT_FORMULA = "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)";

        public System.Guid srcGuid;
        public ItemType srcItemType;

        [YamlIgnore]
        public bool UsePictBook
        {
            get { return usePictBook; }
            set { usePictBook = value; }
        }
        public bool usePictBook = true;

        public System.Guid pictBookItem;
        [YamlIgnore]
        public System.Guid PictBookItem
        {
            get { return pictBookItem; }
            set { pictBookItem = value; }
        }

        [Localizable]
        [Obsolete("Please Use flavorTexts[0]")]
        public string description = "";
        [YamlIgnore]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        public int level = 1;
        public int price = 1;
        [YamlIgnore]
        public int Price
        {
            get { return price; }
            set { price = value; }
        }
        private EquipPos _equipType;
        public Resource.Icon.Ref icon;
        [YamlIgnore]
        public Resource.Icon.Ref Icon
        {
            get { return icon; }
            set { icon = value; }
        }
        public System.Guid model;
        [YamlIgnore]
        public System.Guid Model
        {
            get { return model; }
            set { model = value; }
        }
        public int maxNum = 99;
        [YamlIgnore]
        public int MaxNum
        {
            get { return maxNum; }
            set { maxNum = value; }
        }
        public System.Guid scriptOnNew;
        public bool useCatcher; // 捕獲器として使用可能か
        [YamlIgnore]
        public bool UseCatcher
        {
            get { return useCatcher; }
            set { useCatcher = value; }
        }
        public int catcherHPRate = 10; // 捕獲器として使用時のHP基準値
        [YamlIgnore]
        public int CatcherHPRate
        {
            get { return catcherHPRate; }
            set { catcherHPRate = value; }
        }
        public int catcherMaxLevel;
        [YamlIgnore]
        public int CatcherMaxLevel
        {
            get { return catcherMaxLevel; }
            set { catcherMaxLevel = value; }
        }
        public int usage = 0;
        [YamlIgnore]
        public bool Consumption
        {
            get { return (usage & 0x1) == 0x1; }
            set
            {
                if(value)   usage = usage | 0x1;
                else        usage = usage & ~0x1;
            }
        }
        [YamlIgnore]
        public bool UsageWeapon
        {
            get { return (usage & 0x2) == 0x2; }
            set
            {
                if (value) usage = usage | 0x2;
                else usage = usage & ~0x2;
            }
        }
        [YamlIgnore]
        public bool UsageArmor
        {
            get { return (usage & 0x4) == 0x4; }
            set
            {
                if (value) usage = usage | 0x4;
                else usage = usage & ~0x4;
            }
        }
        [YamlIgnore]
        public Expendable ExpendableData
        {
            get { return _expendable; }
            set { _expendable = value; }
        }
        [YamlIgnore]
        public ExpendableWithSkill ExpendableWithSkillData
        {
            get { return _expendableWithSkill; }
            set { _expendableWithSkill = value; }
        }
        [YamlIgnore]
        public Equipable EquipableData
        {
            get { return _equipable; }
            set { _equipable = value; }
        }
        [YamlIgnore]
        public Weapon WeaponData
        {
            get { return _weapon; }
            set { _weapon = value; }
        }
        [YamlIgnore]
        public string WeaponDataFormula
        {
            get { return _weapon.formula; }
            set { _weapon.formula = value; }
        }
        [YamlIgnore]
        public System.Guid WeaponDataEffect
        {
            get { return _weapon.Effect; }
            set { _weapon.Effect = value; }
        }
        [YamlIgnore]
        public System.Guid ExpendableDataEffect
        {
            get { return _expendable.Effect; }
            set { _expendable.Effect = value; }
        }
        [YamlIgnore]
        public string WeaponDataMotion
        {
            get { return _weapon.Motion; }
            set { _weapon.Motion = value; }
        }
        [YamlIgnore]
        public System.Guid WeaponDataMotionGuid
        {
            get { return _weapon.MotionGuid; }
            set { _weapon.MotionGuid = value; }
        }
        [YamlIgnore]
        public int WeaponMoveForward
        {
            get { return (int)_weapon.moveForward; }
            set { _weapon.moveForward = (Weapon.MoveForwardType)value; }
        }
        [YamlIgnore]
        public bool Expendable_AvailableInField
        {
            get { return (ExpendableWithSkill_Skill != System.Guid.Empty) ? ExpendableWithSkill_AvailableInField : (_expendable != null) ? _expendable.availableInField : false; }
            set { if (_expendable != null) _expendable.availableInField = value; }
        }
        [YamlIgnore]
        public bool Expendable_AvailableInBattle
        {
            get { return (ExpendableWithSkill_Skill != System.Guid.Empty) ? ExpendableWithSkill_AvailableInBattle : (_expendable != null) ? _expendable.availableInBattle : false; }
            set { if (_expendable != null) _expendable.availableInBattle = value; }
        }
        [YamlIgnore]
        public System.Guid Expendable_CommonExec
        {
            get { return (_expendable != null) ? _expendable.commonExec : System.Guid.Empty; }
            set { if (_expendable != null) _expendable.commonExec = value; }
        }
        [YamlIgnore]
        public bool ExpendableWithSkill_AvailableInField
        {
            get { return (_expendableWithSkill != null) ? _expendableWithSkill.availableInField : false; }
            set { if (_expendableWithSkill != null) _expendableWithSkill.availableInField = value; }
        }
        [YamlIgnore]
        public bool ExpendableWithSkill_AvailableInBattle
        {
            get { return (_expendableWithSkill != null) ? _expendableWithSkill.availableInBattle : false; }
            set { if (_expendableWithSkill != null) _expendableWithSkill.availableInBattle = value; }
        }
        [YamlIgnore]
        public System.Guid ExpendableWithSkill_Skill
        {
            get { return (_expendableWithSkill != null) ? _expendableWithSkill.skill : System.Guid.Empty; }
            set { if (_expendableWithSkill != null) _expendableWithSkill.skill = value; }
        }
        private T Get<C, T>(C inBase, Func<T> inRet) where C : class
        {
            if (inBase == null) return default(T);
            return inRet();
        }
        private int GetFromEquipOrExp(Func<int> inRetForExp, Func<int> inRetForEquip)
        {
            if (Consumption && _expendable != null) return inRetForExp();
            if (_equipable != null) return inRetForEquip();
            return 0;
        }
        private void SetToEquipAndExp(Action<int> inActForExp, Action<int> inActForEquip, int value)
        {
            if (_expendable != null) inActForExp(value);
            if (_equipable != null) inActForEquip(value);
        }
        private void Set<C, T>(C inBase, Action<T> inAct, T value) where C : class
        {
            if (inBase == null) return;
            inAct(value);
        }
        [YamlIgnore]
        public int Hitpoint
        {
            get { return Get(_expendable, () => (_expendable.hitpoint)); }
            set { Set(_expendable, (v) => { _expendable.hitpoint = value; }, value ); }
        }
        [YamlIgnore]
        public int HitpointPercent
        {
            get { return Get(_expendable, () => (_expendable.hitpointPercent)); }
            set { Set(_expendable, (v) => { _expendable.hitpointPercent = value; }, value ); }
        }
        [YamlIgnore]
        public int Magicpoint
        {
            get { return Get(_expendable, () => (_expendable.magicpoint)); }
            set { Set(_expendable, (v) => { _expendable.magicpoint = value; }, value ); }
        }
        [YamlIgnore]
        public int MagicpointPercent
        {
            get { return Get(_expendable, () => (_expendable.magicpointPercent)); }
            set { Set(_expendable, (v) => { _expendable.magicpointPercent = value; }, value ); }
        }

        [YamlIgnore]
        public int Magic
        {
            get { return GetFromEquipOrExp(() => (_expendable.magic), () => (_equipable.magic)); }
            set { SetToEquipAndExp((v) => { _expendable.magic = value; }, (v) => { _equipable.magic = value; }, value ); }
        }
        [YamlIgnore]
        public int Speed
        {
            get { return GetFromEquipOrExp(() => (_expendable.speed), () => (_equipable.speed) ); }
            set { SetToEquipAndExp((v) => { _expendable.speed = value; }, (v) => { _equipable.speed = value; }, value ); }
        }
        [YamlIgnore]
        public int Evasion
        {
            get { return Get(_equipable, () => (_equipable.evasion)); }
            set { Set(_equipable, (v) => { _equipable.evasion = value; }, value ); }
        }
        [YamlIgnore]
        public int Dexterity
        {
            get { return Get(_equipable, () => (_equipable.dexterity)); }
            set { Set(_equipable, (v) => { _equipable.dexterity = value; }, value ); }
        }
        [YamlIgnore]
        public int MaxHitpoint
        {
            get { return GetFromEquipOrExp(() => (_expendable.maxHitpoint), () => (_equipable.hitpoint)); }
            set { SetToEquipAndExp((v) => { _expendable.maxHitpoint = value; }, (v) => { _equipable.hitpoint = value; }, value ); }
        }
        [YamlIgnore]
        public int MaxMagicpoint
        {
            get { return GetFromEquipOrExp(() => (_expendable.maxMagitpoint), () => (_equipable.magicpoint)); }
            set { SetToEquipAndExp((v) => { _expendable.maxMagitpoint = value; }, (v) => { _equipable.magicpoint = value; }, value ); }
        }
        [YamlIgnore]
        public int Attack
        {
            get
            {
                if (UsageWeapon && _weapon != null) return _weapon.Attack;
                if (Consumption && _expendable != null) return _expendable.power;
                if (_equipable != null) return _equipable.power;
                return 0;
            }
            set
            {
                if (_weapon != null) _weapon.attack = value;
                if (_expendable != null) _expendable.power = value;
                if (_equipable != null) _equipable.power = value;
            }
        }
        [YamlIgnore]
        public System.Guid AttackAttribute
        {
            get { return Get<Weapon, System.Guid>(_weapon, () => (_weapon.AttributeGuid)); }
            set { Set<Weapon, System.Guid>(_weapon, (v) => { _weapon.AttributeGuid = value; }, value); }
        }
        public static System.Guid WeaponAttrAttackID = new System.Guid("{B6955763-55E7-492A-9E45-83971E24AAEB}");
        public static System.Guid MoveForwardID = new System.Guid("{D57C2B04-E544-4236-B3A8-9A62E8F24D82}");
        public static System.Guid EquipTypeID = new System.Guid("{74378736-15F4-4703-A021-E83CC7D71D80}");
        public static System.Guid CriticalID = new System.Guid("{6A6C0833-5528-49E0-9346-F2422411E688}");
        public static System.Guid MaxDamageID = new System.Guid("{DD30B1A3-6B7E-47DC-9356-5D18B39DF97F}");
        public static System.Guid EquipWeaponID = new System.Guid("{ED122570-AFD4-4477-94C0-FCD2F51EACAF}");
        public static System.Guid EquipArmID = new System.Guid("{B9740D9A-C28B-4077-86B1-D991808B90D0}");
        public static System.Guid EquipHeadID = new System.Guid("{74EAF8CA-F2AE-4DAF-A7C7-01B11A6E2116}");
        public static System.Guid EquipBodyID = new System.Guid("{A08344BE-056F-42D5-B9D2-E57E7F5DBC20}");
        public static System.Guid EquipAccessory1ID = new System.Guid("{68684E45-D3EF-4C22-B1E1-28052374B913}");
        public static System.Guid EquipAccessory2ID = new System.Guid("{1119640F-8B3E-4714-912B-77523A936C91}");

        #region PageLevels v2.7以下の独自パラメータ
        [YamlIgnore]
        public int AttrAttack
        {
            get { return Get<Weapon, int>(_weapon, () => (_weapon.attrAttack)); }
            set { Set<Weapon, int>(_weapon, (v) => { _weapon.attrAttack = value; }, value); }
        }
        public float range = 1f; // 距離
        [YamlIgnore]
        public float Range
        {
            get { return range; }
            set { range = value; }
        }
        public bool useEnhance;
        [YamlIgnore]
        public bool UseEnhance
        {
            get { return useEnhance; }
            set { useEnhance = value; }
        }
        [YamlIgnore]
        public int Critical
        {
            get { return Get<Equipable, int>(_equipable, () => (_equipable.critical)); }
            set { Set<Equipable, int>(_equipable, (v) => { _equipable.critical = value; }, value); }
        }
        [YamlIgnore]
        public int MaxDamage
        {
            get { return Get<Equipable, int>(_equipable, () => (_equipable.maxDamage)); }
            set { Set<Equipable, int>(_equipable, (v) => { _equipable.maxDamage = value; }, value); }
        }
        [YamlIgnore]
        public int Defense
        {
            get { return GetFromEquipOrExp(() => (_expendable.vitality), () => (_equipable.defense)); }
            set { SetToEquipAndExp((v) => { _expendable.vitality = value; }, (v) => { _equipable.defense = value; }, value); }
        }
        #endregion

        public string prefix = "";
        public string suffix = "";
        public bool useBaseName = true;
        [YamlIgnore]
        public int EquipType
        {
            get { return (int)equipType; }
            set { equipType = (EquipPos)value; }
        }
        [YamlIgnore]
        public bool IsSellable
        {
            get { return price > 0; }
        }
        [YamlIgnore]
        public bool IsExpandable
        {
            get { return Expendable_AvailableInBattle || Expendable_AvailableInField; }
        }
        [YamlIgnore]
        public bool IsExpandableWithSkill
        {
            get { return _expendableWithSkill != null && _expendableWithSkill.skill != System.Guid.Empty; }
        }
        [YamlIgnore]
        public bool IsWeapon
        {
            get { return UsageWeapon; }
        }
        [YamlIgnore]
        public bool IsArmor
        {
            get { return UsageArmor; }
        }
        [YamlIgnore]
        public bool IsDamage { get; set; } = false;

        public EquipPos equipType {
            get
            {
                if (EffectParamSettings.UseOldEffectParam) return _equipType;
                EffectParamBase ins = null;
                return (!GetAdditionalEquipmentEffectParam(EquipTypeID, ref ins) || (ins as EquipTypeEffectParam) == null) ? NItem.EquipPos.NONE: (ins as EquipTypeEffectParam).EquipPos;
            }

            set { _equipType = value; }
        }
        public enum BasicParamType
        {
            Level,
            Price,
            WeaponAttrAttack,
            WeaponCritical,
            EquipableMaxDamage,
            ChangeParamHitpoint,
            ChangeParamHitpointPercent,
            ChangeParamMagicpoint,
            ChangeParamMagicpointPercent,
        };

        public enum EquipPos
        {
            NONE = 0,
            SHIELD = 1,
            HEAD = 2,
            ARMOR = 3,
            ACCESSORY = 4,
            LEGS = 5,
        }

        public EffectParamSettings EffectParamSettings { get; set; } = new EffectParamSettings(EffectParamSettings.TargetType.ItemEffectParam, false);

        public System.Guid EventRef
        {
            get { return scriptOnNew; }
        }

        public Common.common.TaggedData ext = new Common.common.TaggedData();

        public NItem baseItem;

        /// <summary>
        /// Used when creating new instance.
        /// </summary>
        public NItem()
        {
            _expendable = new Expendable(this);
            _expendableWithSkill = new ExpendableWithSkill(this);
            _equipable = new Equipable(this);
            _weapon = new Weapon(this);
            icon = new Resource.Icon.Ref();
            pictBookItem = guId;
            InitializeEffectParamSettings(Common.Catalog.sInstance.getGameSettings(false));
            flavorTexts = new FlavorTexts(this);
        }

        public void InitializeEffectParamSettings(GameSettings inGameSettings)
        {
            if (inGameSettings == null || inGameSettings.CastStatusParamInfoList == null)
                return;

            EffectParamSettings.Clear();
            int i = 0;
            foreach (StatusParamInfo info in inGameSettings.CastStatusParamInfoList)
            {
                var param = new StatusChangeEffectParam();
                param.StatusId = info.guId;

                switch (info.Key)
                {
                    case "mhp":
                        param.ChangeParam = MaxHitpoint;
                        break;
                    case "mmp":
                        param.ChangeParam = MaxMagicpoint;
                        break;
                    case "atk":
                        param.ChangeParam = Attack;
                        break;
                    case "def":
                        param.ChangeParam = Defense;
                        break;
                    case "mgc":
                        param.ChangeParam = Magic;
                        break;
                    case "spd":
                        param.ChangeParam = Speed;
                        break;
                    case "dex":
                        param.ChangeParam = Dexterity;
                        break;
                    case "rcv":
                        param.ChangeParam = Evasion;
                        break;
                    case "pdrr":
                        // Physical Damage Reduction Rate
                        param.ChangeParam = 0;
                        break;
                    default:
                        param.ChangeParam = 0;
                        break;
                }

                EffectParamSettings.EffectParamList.Add(param);
                ++i;
            }
        }

        public NItem CreateEnhancedItem()
        {
            // 強化したものは一つの新しいアイテムとして扱う
            NItem ret = RomItem.Clone<NItem>(this);
            ret.guId = System.Guid.NewGuid();
            ret.baseItem = this;
            var l = ret.EffectParamSettings.EffectParamList;
            for(int i = l.Count -1; i >= 0; --i)
            {
                if (!l[i].Enabled)
                {
                    l.RemoveAt(i);
                }
            }
            return ret;
        }

        [Localizable(LocalizableTargetKind.IndexedStringCollection, StartIndex = 1)]
        public FlavorTexts flavorTexts;

        public override void save(BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(srcGuid.ToByteArray());
            writer.Write(description);
            writer.Write(price);
            icon.save(writer);
            writer.Write(model.ToByteArray());
            writer.Write(maxNum);
            writer.Write((int)equipType);
            writer.Write(scriptOnNew.ToByteArray());
            writeChunk(writer, _expendable);
            writeChunk(writer, _expendableWithSkill);
            writeChunk(writer, _equipable);
            writeChunk(writer, _weapon);
            writer.Write((int)srcItemType);
            writer.Write(usage);

            writer.Write(useCatcher);
            writer.Write(catcherHPRate);
            writer.Write(catcherMaxLevel);

            writer.Write(range);
            writer.Write(useEnhance);

            writeChunk(writer, ext);
            writer.Write(usePictBook);
            writer.Write(pictBookItem.ToByteArray());
            writeChunk(writer, EffectParamSettings);
            writer.Write(IsDamage);

            writeChunk(writer, flavorTexts);
        }

        /// <summary>
        /// 依存guidをwriterに保存する
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUsedGUID)
        {
            System.Guid savedSrcGuid = srcGuid;
            System.Guid savedPictBookItem = pictBookItem;
            srcGuid = pictBookItem = Guid.Empty;
            base.saveUsedGUID(writer, inIncludeChildUsedGUID);
            srcGuid = savedSrcGuid;
            pictBookItem = savedPictBookItem;
        }

        public override void load(BinaryReader reader)
        {
            EffectParamSettings.UseOldEffectParam = true;
            base.load(reader);
            srcGuid = Util.readGuid(reader);
            description = reader.ReadString();
            price = reader.ReadInt32();
            icon = new Resource.Icon.Ref(reader);
            model = Util.readGuid(reader);
            maxNum = reader.ReadInt32();
            equipType = (EquipPos)reader.ReadInt32();
            scriptOnNew = Util.readGuid(reader);

            readChunk(reader, _expendable);
            readChunk(reader, _expendableWithSkill);
            readChunk(reader, _equipable);
            readChunk(reader, _weapon);
            srcItemType = (ItemType)reader.ReadInt32();
            usage = reader.ReadInt32();
            IsDamage = IsWeapon;

            useCatcher = reader.ReadBoolean();
            catcherHPRate = reader.ReadInt32();
            catcherMaxLevel = reader.ReadInt32();

            // SystemIconの値を特定のバージョン以下互換性のないものに変更するので値を書き換え
            if (Catalog.sRomVersion < 25 && Resource.Icon.SystemIconReplaceDic.ContainsKey(icon.guId)) icon.guId = Resource.Icon.SystemIconReplaceDic[icon.guId];

            if (Util.isEndOfStream(reader)) return;
            int read = reader.ReadInt32();
            if(0 <= read && read <= 99)
            {
                range = read;
            }
            else
            {
                reader.BaseStream.Position -= 4;
                range = reader.ReadSingle();
            }
            if (Util.isEndOfStream(reader)) return;
            useEnhance = reader.ReadBoolean();
            if (Util.isEndOfStream(reader)) return;
            readChunk(reader, ext);
            if (Util.isEndOfStream(reader)) return;
            usePictBook = reader.ReadBoolean();
            pictBookItem = Util.readGuid(reader);
            if (Util.isEndOfStream(reader))
            {
                InitializeEffectParamSettings(Catalog.sInstance.getGameSettings(false));
                return;
            }
            EffectParamSettings.UseOldEffectParam = false;
            readChunk(reader, EffectParamSettings);
            if (Util.isEndOfStream(reader)) return;
            IsDamage = reader.ReadBoolean();
            readChunk(reader, flavorTexts);
        }

        public NItem(Item rom)
        {
            _expendable = new Expendable(this);
            _expendableWithSkill = new ExpendableWithSkill(this);
            _equipable = new Equipable(this);
            _weapon = new Weapon(this);
            EffectParamSettings.UseOldEffectParam = true;
            flavorTexts = new FlavorTexts(this);
            srcGuid = rom.guId;
            guId = rom.guId;
            srcItemType = rom.type;
			name = rom.name;
            description = rom.description;
            price = rom.price;
            icon = rom.icon;
            model = rom.model;
            maxNum = rom.maxNum;
            usage = 0;

            equipType = NItem.EquipPos.NONE;
            switch (rom.type)
            {
                case ItemType.EXPENDABLE:
                case ItemType.EXPENDABLE_WITH_SKILL:
                    Consumption = true;
                    break;
                case ItemType.WEAPON:
                    UsageWeapon = true;
                    IsDamage = true;
                    break;
                case ItemType.SHIELD:
                    UsageArmor = true;
                    equipType = NItem.EquipPos.SHIELD;
                    break;
                case ItemType.HEAD:
                    UsageArmor = true;
                    equipType = NItem.EquipPos.HEAD;
                    break;
                case ItemType.ARMOR:
                    UsageArmor = true;
                    equipType = NItem.EquipPos.ARMOR;
                    break;
                case ItemType.ACCESSORY:
                    UsageArmor = true;
                    equipType = NItem.EquipPos.ACCESSORY;
                    break;
            }

            if (rom.expendable != null)
            {
                _weapon.effect = rom.expendable.effect;
                _expendable.effect = rom.expendable.effect;
                _expendable.hitpoint = rom.expendable.hitpoint;
                _expendable.magicpoint = rom.expendable.magicpoint;
                _expendable.hitpointPercent = rom.expendable.hitpointPercent;
                _expendable.magicpointPercent = rom.expendable.magicpointPercent;
                _expendable.maxHitpoint = rom.expendable.maxHitpoint;
                _expendable.maxMagitpoint = rom.expendable.maxMagitpoint;
                _expendable.power = rom.expendable.power;
                _expendable.vitality = rom.expendable.vitality;
                _expendable.magic = rom.expendable.magic;
                _expendable.speed = rom.expendable.speed;
                _expendable.recoveryPoison = rom.expendable.recoveryPoison;
                _expendable.recoverySleep = rom.expendable.recoverySleep;
                _expendable.recoveryParalysis = rom.expendable.recoveryParalysis;
                _expendable.recoveryConfusion = rom.expendable.recoveryConfusion;
                _expendable.recoveryFascination = rom.expendable.recoveryFascination;
                _expendable.recoveryDown = rom.expendable.recoveryDown;
                _expendable.recovery7 = rom.expendable.recovery7;
                _expendable.recovery8 = rom.expendable.recovery8;
                _expendable.availableInField = rom.expendable.availableInField;
                _expendable.availableInBattle = rom.expendable.availableInBattle;
                _expendable.commonExec = rom.expendable.commonExec;
            }

            if(rom.expendableWithSkill != null)
            {
                _expendableWithSkill.skill = rom.expendableWithSkill.skill;
                _expendableWithSkill.availableInField = rom.expendableWithSkill.availableInField;
                _expendableWithSkill.availableInBattle = rom.expendableWithSkill.availableInBattle;
            }
            
            if (rom.equipable != null)
            {
                _equipable.defense = rom.equipable.defense;
                _equipable.weight = rom.equipable.weight;
                _equipable.hitpoint = rom.equipable.hitpoint;
                _equipable.magicpoint = rom.equipable.magicpoint;
                _equipable.power = rom.equipable.power;
                _equipable.vitality = rom.equipable.vitality;
                _equipable.magic = rom.equipable.magic;
                _equipable.speed = rom.equipable.speed;
                _equipable.evasion = rom.equipable.evasion;
                _equipable.dexterity = rom.equipable.dexterity;
                _equipable.attrADefense = rom.equipable.attrADefense;
                _equipable.attrBDefense = rom.equipable.attrBDefense;
                _equipable.attrCDefense = rom.equipable.attrCDefense;
                _equipable.attrDDefense = rom.equipable.attrDDefense;
                _equipable.attrEDefense = rom.equipable.attrEDefense;
                _equipable.attrFDefense = rom.equipable.attrFDefense;
                _equipable.attrGDefense = rom.equipable.attrGDefense;
                _equipable.attrHDefense = rom.equipable.attrHDefense;
                _equipable.poisonResistant = rom.equipable.poisonResistant;
                _equipable.sleepResistant = rom.equipable.sleepResistant;
                _equipable.paralysisResistant = rom.equipable.paralysisResistant;
                _equipable.confusionResistant = rom.equipable.confusionResistant;
                _equipable.fascinationResistant = rom.equipable.fascinationResistant;
                _equipable.deathResistant = rom.equipable.deathResistant;
                _equipable.resistant7 = rom.equipable.resistant7;
                _equipable.resistant8 = rom.equipable.resistant8;
                _equipable.magicCostPercent = rom.equipable.magicCostPercent;
                _equipable.cannotRemove = rom.equipable.cannotRemove;
                _equipable.critical = rom.equipable.critical;
            }
            
            if(rom.weapon != null)
            {
                _weapon.effect = rom.weapon.effect;
                _expendable.effect = rom.weapon.effect;
                _weapon.attack = rom.weapon.attack;
                _weapon.attribute = rom.weapon.attribute;
                _weapon.attrAttack = rom.weapon.attrAttack;
                _weapon.motion = rom.weapon.motion;
                _weapon.formula = rom.weapon.formula;
            }
        }

        public Expendable _expendable;
        public Expendable expendable
        {
            get { return _expendable; }
        }
        public ExpendableWithSkill _expendableWithSkill;
        public ExpendableWithSkill expendableWithSkill
        {
            get { return _expendableWithSkill; }
        }

        public Equipable _equipable;
        public Equipable equipable
        {
            get { return _equipable; }
        }

        public Weapon _weapon;
        public Weapon weapon
        {
            get { return _weapon; }
        }

        public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
            // 子クラスにもオーバライド追加のこと
            base.ChangeId(inChangeIdDic);
            if (inChangeIdDic.ContainsKey(srcGuid))
            {
                srcGuid = inChangeIdDic[srcGuid].guId;
            }
            if (inChangeIdDic.ContainsKey(icon.guId))
            {
                icon.guId = inChangeIdDic[icon.guId].guId;
            }
            if (inChangeIdDic.ContainsKey(model))
            {
                model = inChangeIdDic[model].guId;
            }
            if (inChangeIdDic.ContainsKey(scriptOnNew))
            {
                scriptOnNew = inChangeIdDic[scriptOnNew].guId;
            }
            if (inChangeIdDic.ContainsKey(WeaponDataEffect))
            {
                WeaponDataEffect = inChangeIdDic[WeaponDataEffect].guId;
            }
            if (inChangeIdDic.ContainsKey(WeaponDataMotionGuid))
            {
                WeaponDataMotionGuid = inChangeIdDic[WeaponDataMotionGuid].guId;
            }
            if (inChangeIdDic.ContainsKey(Expendable_CommonExec))
            {
                Expendable_CommonExec = inChangeIdDic[Expendable_CommonExec].guId;
            }
            if (inChangeIdDic.ContainsKey(ExpendableWithSkill_Skill))
            {
                ExpendableWithSkill_Skill = inChangeIdDic[ExpendableWithSkill_Skill].guId;
            }

            // 属性
            if (inChangeIdDic.ContainsKey(AttackAttribute))
            {
                AttackAttribute = inChangeIdDic[AttackAttribute].guId;
            }
            foreach (AttributeInfo atrInfo in _equipable.AttrDefenceList)
            {
                if (inChangeIdDic.ContainsKey(atrInfo.attribute))
                {
                    atrInfo.attribute = inChangeIdDic[atrInfo.attribute].guId;
                }
            }
            // 状態異常
            foreach (ConditionInfo cond in _equipable.ResistantList)
            {
                if (inChangeIdDic.ContainsKey(cond.condition))
                {
                    cond.condition = inChangeIdDic[cond.condition].guId;
                }
            }


            EffectParamSettings.ChangeId(inChangeIdDic);
        }

        public Event getSourceEvent(Catalog catalog)
        {
            Event ret = catalog.getItemFromGuid(scriptOnNew, false) as Event;
            if (ret == null)
            {
                ret = EventUtil.createEvent(this, catalog, Script.Trigger.GETITEM);
                scriptOnNew = ret.guId;
            }
            ret.ParentGuid = this.guId;

            return ret;
        }

        public void ChangeName(string inPrefix, string inSuffix, bool inUseBaseName)
        {
            prefix = inPrefix;
            suffix = inSuffix;
            useBaseName = inUseBaseName;
            if (useEnhance)
            {
                var baseName = (useBaseName && baseItem != null) ? baseItem.Name : "";
                name = prefix + baseName + suffix;
            }
        }

        public List<int> GetCanEnhancedBaseParamList()
        {
            List<int> ret = new List<int>()
            {
                (Consumption) ? 1 : 0,
                (UsageWeapon) ? 1 : 0,
                (UsageArmor) ? 1 : 0,
                (int)equipType,
                level,
                price,
                (int)(range * 100),
            };
            return ret;
        }
        public List<int> GetCanEnhancedWeaponParamList()
        {
            // リストの順番は別途設定、順不同です。
            List<int> ret = new List<int>() {
                AttrAttack,
            };
            return ret;
        }
        public List<int> GetCanEnhancedEquipableParamList()
        {
            List<int> ret = new List<int>() {
                Critical,
                MaxDamage,
            };
            return ret;
        }
        public List<int> GetCanEnhancedExpendableParamList()
        {
            // リストの順番は別途設定、順不同です。
            List<int> ret = new List<int>();

            if (EffectParamSettings.UseOldEffectParam)
            {
                ret.Add(Hitpoint);
                ret.Add(HitpointPercent);
                ret.Add(Magicpoint);
                ret.Add(MagicpointPercent);
            }
            else
            {
                ret.Add(0);
                ret.Add(0);
                ret.Add(0);
                ret.Add(0);
                // 初期化されていないときがある？ので、初期化
                // どれとり得るパラメータがあるか
                List<bool> recv = new List<bool>(ret.Count);
                for (int i = 0; i < ret.Count; i++)
                {
                    recv.Add(false);
                }
                GameSettings gameSettings = Common.Catalog.sInstance.getGameSettings(true);
                StatusParamInfo mmpInfo = gameSettings.GetCastStatusParamInfo("mmp");
                foreach (ConsumptionStatusValueChangeEffectParam cons in EffectParamSettings.GetConsumptionStatusValueChangeEffectParamList())
                {
                    // 該当する項目を探す
                    int idx = -1;
                    if (cons.StatusId == gameSettings.hpStatusID)
                    {
                        if (cons.ChangeType == Util.StatusChangeType.Direct)
                            idx = 0;
                        else if (cons.ChangeType == Util.StatusChangeType.Percent)
                            idx = 1;
                    }
                    else if (mmpInfo != null && mmpInfo.Consumption && cons.StatusId == mmpInfo.ConsumptionId)
                    {
                        if (cons.ChangeType == Util.StatusChangeType.Direct)
                            idx = 2;
                        else if (cons.ChangeType == Util.StatusChangeType.Percent)
                            idx = 3;
                    }
                    // 該当項目
                    if (0 <= idx && idx < recv.Count && !recv[idx])
                    {
                        ret[idx] = cons.ChangeParam;
                        recv[idx] = true;
                    }
                }
            }
            return ret;
        }
        public List<int> GetCanEnhancedChangeParamList()
        {
            List<int> ret = new List<int>() {
                MaxHitpoint,
                MaxMagicpoint,
                Attack,
                Defense,
                Magic,
                Speed,
                Evasion,
                Dexterity,
            };
            return ret;
        }
        public List<int> GetCanEnhancedAllParamList()
        {
            var ret = new List<int>(GetCanEnhancedBaseParamList());
            // リストの順番は別途設定、順不同です。
            ret.AddRange(GetCanEnhancedWeaponParamList());
            ret.AddRange(GetCanEnhancedEquipableParamList());
            ret.AddRange(GetCanEnhancedExpendableParamList());
            ret.AddRange(GetCanEnhancedChangeParamList());
            ret.Add((UseEnhance) ? 1 : 0);

            return ret;
        }

        private void SetCanEnhancedBaseParamList(List<int> inParamList)
        {
            // リストの順番は別途設定、順不同です。
            int idx = 0;
            foreach (var i in inParamList)
            {
                switch (idx)
                {
                    case (int)EnhancedBaseParamType.consumption:
                    case (int)EnhancedBaseParamType.useWeapon:
                    case (int)EnhancedBaseParamType.useEquip:
                    case (int)EnhancedBaseParamType.equipPos:
                        // 改造不能
                        break;
                    case (int)EnhancedBaseParamType.level:
                        level = i;
                        break;
                    case (int)EnhancedBaseParamType.price:
                        price = i;
                        break;
                    case (int)EnhancedBaseParamType.range:
                        range = i / 100f;
                        break;
                }
                ++idx;
            }
        }

        private void SetCanEnhancedWeaponParamList(List<int> inParamList)
        {
            // リストの順番は別途設定、順不同です。
            for (int idx = 0; idx < inParamList.Count; idx++)
            {
                var i = inParamList[idx];
                switch (idx)
                {
                    case (int)EnhancedWeaponParamType.attackAttrDamage:
                        if (EffectParamSettings.UseOldEffectParam)
                            AttrAttack = i;
                        else
                        {
                            EffectParamBase ins = null;
                            GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.WeaponAttributeID, ref ins);
                            if (ins == null)
                            {
                                if (i == 0) continue;
                                ins = AdditionalEquipmentEffectParamBase.CreateEffectParam(AdditionalEquipmentEffectParamBase.WeaponAttributeID);
                                if (ins == null) continue;
                                EffectParamSettings.EffectParamList.Add(ins);
                            }
                            (ins as WeaponAttributeEffectParam).ChangeParam = i;
                        }
                        break;
                    default:
                        // 改造不能
                        break;
                }
            }
        }

        private void SetCanEnhancedEquipableParamList(List<int> inParamList)
        {
            for (int idx = 0; idx < inParamList.Count; idx++)
            {
                var i = inParamList[idx];
                Guid guid;
                switch (idx)
                {
                    case 0:
                        guid = NItem.CriticalID;
                        break;
                    case 1:
                        guid = NItem.MaxDamageID;
                        break;
                    default:
                        continue;
                }
                if (EffectParamSettings.UseOldEffectParam)
                {
                    if (idx == 0) Critical = i;
                    else MaxDamage = i;
                }
                else
                {
                    EffectParamBase ins = null;
                    GetAdditionalEquipmentEffectParam(guid, ref ins);
                    if (ins == null)
                    {
                        if (i == 0) continue;
                        ins = AdditionalEquipmentEffectParamBase.CreateEffectParam(guid);
                        if (ins == null) continue;
                        EffectParamSettings.EffectParamList.Add(ins);
                    }
                    (ins as AdditionalEquipmentIntParamEffectParamBase).ChangeParam = inParamList[idx];
                }
            }

        }

        private void SetCanEnhancedExpendableParamList(List<int> inParamList)
        {
            // リストの順番は別途設定、順不同です。
            GameSettings gameSettings = Common.Catalog.sInstance.getGameSettings(true);
            for (int idx = 0; idx < inParamList.Count; idx++)
            {
                string statusKey = string.Empty;
                bool isPercent = false;
                var i = inParamList[idx];
                switch (idx)
                {
                    case (int)EnhancedExpendableParamType.hitpoint:
                        Hitpoint = i;
                        statusKey = "mhp";
                        break;
                    case (int)EnhancedExpendableParamType.hitpointPercent:
                        HitpointPercent = i;
                        statusKey = "mhp";
                        isPercent = true;
                        break;
                    case (int)EnhancedExpendableParamType.magicpoint:
                        Magicpoint = i;
                        statusKey = "mmp";
                        break;
                    case (int)EnhancedExpendableParamType.magicpointPercent:
                        MagicpointPercent = i;
                        statusKey = "mmp";
                        isPercent = true;
                        break;
                    default:
                        continue;
                }
                var info = gameSettings.GetCastStatusParamInfo(statusKey);
                if (info != null)
                {
                    Util.StatusChangeType statusChangeType = (isPercent) ? Util.StatusChangeType.Percent : Util.StatusChangeType.Direct;
                    var statusEffect = EffectParamSettings.GetConsumptionStatusChangeEffectParam(info.ConsumptionId, statusChangeType);
                    if (statusEffect == null)
                    {
                        if (i == 0) continue;
                        statusEffect = new ConsumptionStatusValueChangeEffectParam(info.ConsumptionId, info.guId);
                        statusEffect.ChangeType = statusChangeType;
                        EffectParamSettings.EffectParamList.Add(statusEffect);
                    }
                    statusEffect.ChangeParam = i;
                }
            }
        }

        private void SetCanEnhancedChangeParamList(List<int> inParamList)
        {
            // リストの順番は別途設定、順不同です。
            GameSettings gameSettings = Common.Catalog.sInstance.getGameSettings(true);
            for (int idx = 0; idx < inParamList.Count; idx++)
            {
                string statusKey = string.Empty;
                var i = inParamList[idx];
                switch (idx)
                {
                    case (int)EnhancedChangeType.maxHitpoint:
                        MaxHitpoint = i;
                        statusKey = "mhp";
                        break;
                    case (int)EnhancedChangeType.maxMagicpoint:
                        MaxMagicpoint = i;
                        statusKey = "mmp";
                        break;
                    case (int)EnhancedChangeType.attack:
                        Attack = i;
                        statusKey = "atk";
                        break;
                    case (int)EnhancedChangeType.defense:
                        Defense = i;
                        statusKey = "def";
                        break;
                    case (int)EnhancedChangeType.magic:
                        Magic = i;
                        statusKey = "mgc";
                        break;
                    case (int)EnhancedChangeType.speed:
                        Speed = i;
                        statusKey = "spd";
                        break;
                    case (int)EnhancedChangeType.evasion:
                        Evasion = i;
                        statusKey = "rcv";
                        break;
                    case (int)EnhancedChangeType.dexterity:
                        Dexterity = i;
                        statusKey = "dex";
                        break;
                    default:
                        continue;
                }
                var info = gameSettings.GetCastStatusParamInfo(statusKey);
                if (info != null)
                {
                    var statusEffect = EffectParamSettings.GetStatusChangeEffectParam(info.guId);
                    if (statusEffect == null)
                    {
                        if (i == 0) continue;
                        statusEffect = new StatusChangeEffectParam(info.guId);
                        EffectParamSettings.EffectParamList.Add(statusEffect);
                    }
                    statusEffect.ChangeParam = i;
                }
            }
        }

        public void Enhance(int inCategoryIdx, int inParamIdx, bool inIsAdd, int inValue)
        {
            int value = inValue;
            List<int> enhancedParams;
            int attrAttackParamNum = 0;
            switch (inCategoryIdx)
            {
                case (int)EnhancedCategoryType.basic:
                    enhancedParams = GetCanEnhancedBaseParamList();
                    inParamIdx += (int)EnhancedBaseParamType.level;
                    if (inParamIdx == (int)EnhancedBaseParamType.range)
                    {
                        value *= 100;
                    }
                    break;
                case (int)EnhancedCategoryType.weapon:
                    enhancedParams = GetCanEnhancedWeaponParamList();
                    attrAttackParamNum = enhancedParams.Count;
                    enhancedParams.AddRange(GetCanEnhancedEquipableParamList());
                    break;
                case (int)EnhancedCategoryType.expendable:
                    enhancedParams = GetCanEnhancedExpendableParamList();
                    break;
                case (int)EnhancedCategoryType.change:
                    enhancedParams = GetCanEnhancedChangeParamList();
                    break;
                default:
                    // 強化対象が無効
                    return;
            }

            if (inParamIdx < 0 || enhancedParams.Count <= inParamIdx)
            {
                // 強化対象が無効
                return;
            }

            if (!inIsAdd)
            {
                value *= -1;
            }

            enhancedParams[inParamIdx] += value;

            switch (inCategoryIdx)
            {
                case (int)EnhancedCategoryType.basic:
                    SetCanEnhancedBaseParamList(enhancedParams);
                    break;
                case (int)EnhancedCategoryType.weapon:
                    SetCanEnhancedWeaponParamList(enhancedParams);
                    for (int i = 0; i < attrAttackParamNum; i++)
                        enhancedParams.RemoveAt(0);
                    SetCanEnhancedEquipableParamList(enhancedParams);
                    break;
                case (int)EnhancedCategoryType.expendable:
                    SetCanEnhancedExpendableParamList(enhancedParams);
                    break;
                case (int)EnhancedCategoryType.change:
                    SetCanEnhancedChangeParamList(enhancedParams);
                    break;
            }
        }

        public void AdvancedEnhance(Guid inId, double inValue, bool inUsePercent, int inOperation)
        {
            var statusParamInfos = Catalog.sInstance.getGameSettings(true).CastStatusParamInfoList;
            StatusParamInfo statusParamInfo = null;
            foreach (var e in statusParamInfos)
            {
                if (e.guId == inId || e.ConsumptionId == inId || e.ConsumptionPercentId == inId)
                {
                    statusParamInfo = e;
                    break;
                }
            }
            if (statusParamInfo == null)
                return;
            if (statusParamInfo.guId == inId)
            {
                // 実値
                // HPなど特殊なものは AdvancedEnhance(int inTargetIdx, double inValue, bool inUsePercent, int inOperation)が存在する
                var statusEffect = EffectParamSettings.GetStatusChangeEffectParam(statusParamInfo.guId);
                int current = statusEffect != null ? statusEffect.ChangeParam : 0;
                int value = (int)Math.Max(Math.Min(inUsePercent ? current * inValue / 100 : inValue, 999999d), -999999d);
                if (statusEffect == null)
                {
                    if (value == 0)
                        return;
                    statusEffect = new StatusChangeEffectParam(statusParamInfo.guId);
                    EffectParamSettings.EffectParamList.Add(statusEffect);
                }
                switch (inOperation)
                {
                    case (int)EnhancedSameParamOperation.add:
                        statusEffect.ChangeParam = Math.Max(Math.Min(statusEffect.ChangeParam + value, 999999), -999999);
                        break;
                    case (int)EnhancedSameParamOperation.overwrite:
                        statusEffect.ChangeParam = value;
                        break;
                    default:
                        break;
                }

                switch (statusParamInfo.Key)
                {
                    case "mhp":
                        MaxHitpoint = statusEffect.ChangeParam;
                        break;
                    case "mmp":
                        MaxMagicpoint = statusEffect.ChangeParam;
                        break;
                    case "atk":
                        Attack = statusEffect.ChangeParam;
                        break;
                    case "def":
                        Defense = statusEffect.ChangeParam;
                        break;
                    case "mgc":
                        Magic = statusEffect.ChangeParam;
                        break;
                    case "spd":
                        Speed = statusEffect.ChangeParam;
                        break;
                    case "dex":
                        Dexterity = statusEffect.ChangeParam;
                        break;
                    case "rcv":
                        Evasion = statusEffect.ChangeParam;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // 消費値
                ConsumptionStatusValueChangeEffectParam consumptionStatusValueChangeEffectParam = EffectParamSettings.GetConsumptionStatusChangeEffectParam(statusParamInfo.ConsumptionId, (statusParamInfo.ConsumptionId == inId) ? Util.StatusChangeType.Direct : Util.StatusChangeType.Percent);
                int current = consumptionStatusValueChangeEffectParam != null ? consumptionStatusValueChangeEffectParam.ChangeParam : 0;
                int value = (int)Math.Max(Math.Min(inUsePercent ? current * inValue / 100 : inValue, 999999d), -999999d);
                Util.StatusChangeType statusChangeType = (statusParamInfo.ConsumptionId == inId) ? Util.StatusChangeType.Direct : Util.StatusChangeType.Percent;
                if (consumptionStatusValueChangeEffectParam == null)
                {
                    if (value == 0)
                        return;
                    consumptionStatusValueChangeEffectParam = new ConsumptionStatusValueChangeEffectParam(statusParamInfo.ConsumptionId, statusParamInfo.guId);
                    consumptionStatusValueChangeEffectParam.ChangeType = statusChangeType;
                    EffectParamSettings.EffectParamList.Add(consumptionStatusValueChangeEffectParam);
                }
                switch (inOperation)
                {
                    case (int)EnhancedSameParamOperation.add:
                        consumptionStatusValueChangeEffectParam.ChangeParam = Math.Max(Math.Min(consumptionStatusValueChangeEffectParam.ChangeParam + value, 999999), -999999);
                        break;
                    case (int)EnhancedSameParamOperation.overwrite:
                        consumptionStatusValueChangeEffectParam.ChangeParam = value;
                        break;
                    default:
                        break;
                }
            }
        }

        public void AdvancedEnhance(int inTargetIdx, double inValue, bool inUsePercent, int inOperation)
        {
            List<int> paramList = new List<int>();
            int targetIndex = inTargetIdx;
            switch ((BasicParamType)inTargetIdx)
            {
                case BasicParamType.Level:
                case BasicParamType.Price:
                    paramList = GetCanEnhancedBaseParamList();
                    targetIndex += (int)EnhancedBaseParamType.level; // 基礎パラメータなので、レベル、値段、射程のみ
                    break;
                case BasicParamType.WeaponAttrAttack:
                    paramList = GetCanEnhancedWeaponParamList();
                    targetIndex -= (int)BasicParamType.WeaponAttrAttack; // 武器パラメータ
                    break;
                case BasicParamType.WeaponCritical:
                case BasicParamType.EquipableMaxDamage:
                    paramList = GetCanEnhancedEquipableParamList();
                    targetIndex -= (int)BasicParamType.WeaponCritical; // 装備パラメータ
                    break;
                case BasicParamType.ChangeParamHitpoint:
                case BasicParamType.ChangeParamHitpointPercent:
                case BasicParamType.ChangeParamMagicpoint:
                case BasicParamType.ChangeParamMagicpointPercent:
                    paramList = GetCanEnhancedExpendableParamList();
                    targetIndex -= (int)BasicParamType.ChangeParamHitpoint;
                    break;
            }
            double newValue = (inUsePercent) ? paramList[targetIndex] * inValue / 100 : inValue;
            double org = paramList[targetIndex];
            switch (inOperation)
            {
                case (int)EnhancedSameParamOperation.add:
                    org += newValue;
                    break;
                case (int)EnhancedSameParamOperation.overwrite:
                    org = newValue;
                    break;
                default:
                    break;
            }
            // bounding processing
            int min = 0, max = 0;
            switch ((BasicParamType)inTargetIdx)
            {
                case BasicParamType.Level:
                    min = MIN_LEVEL; max = MAX_LEVEL;
                    break;
                case BasicParamType.Price:
                    min = 0; max = 9999999;
                    break;
                case BasicParamType.WeaponAttrAttack:
                    min = 0; max = 999999;
                    break;
                case BasicParamType.WeaponCritical:
                    min = -100; max = -min;
                    break;
                case BasicParamType.EquipableMaxDamage:
                    min = -999999; max = 999999;
                    break;
                case BasicParamType.ChangeParamHitpoint:
                case BasicParamType.ChangeParamMagicpoint:
                    min = 0; max = 999999;
                    break;
                case BasicParamType.ChangeParamHitpointPercent:
                case BasicParamType.ChangeParamMagicpointPercent:
                    min = 0; max = 100;
                    break;
            }
            paramList[targetIndex] = (int)Math.Max(Math.Min((double)org, (double)max), (double)min);

            switch ((BasicParamType)inTargetIdx)
            {
                case BasicParamType.Level:
                case BasicParamType.Price:
                    SetCanEnhancedBaseParamList(paramList);
                    break;
                case BasicParamType.WeaponAttrAttack:
                    SetCanEnhancedWeaponParamList(paramList);
                    break;
                case BasicParamType.WeaponCritical:
                case BasicParamType.EquipableMaxDamage:
                    SetCanEnhancedEquipableParamList(paramList);
                    break;
                case BasicParamType.ChangeParamHitpoint:
                case BasicParamType.ChangeParamHitpointPercent:
                case BasicParamType.ChangeParamMagicpoint:
                case BasicParamType.ChangeParamMagicpointPercent:
                    SetCanEnhancedExpendableParamList(paramList);
                    break;
            }
        }

        private List<int> GetEnhancedDiffParamList(List<int> inSrcParamList, List<int> inEnhancedParamList)
        {
            if (inSrcParamList == null) return inEnhancedParamList;
            List<int> ret = new List<int>(inEnhancedParamList.Count);

            for (int i = 0; i < inSrcParamList.Count; i++)
            {
                ret.Add(inEnhancedParamList[i] - inSrcParamList[i]);
            }

            return ret;
        }

        internal List<int> GetEnhancedDiffBaseParamList()
        {
            return GetEnhancedDiffParamList(baseItem?.GetCanEnhancedBaseParamList(), GetCanEnhancedBaseParamList());
        }
        internal List<int> GetEnhancedDiffWeaponParamList()
        {
            return GetEnhancedDiffParamList(baseItem?.GetCanEnhancedWeaponParamList(), GetCanEnhancedWeaponParamList());
        }
        internal List<int> GetEnhancedDiffEquipableParamList()
        {
            return GetEnhancedDiffParamList(baseItem?.GetCanEnhancedEquipableParamList(), GetCanEnhancedEquipableParamList());
        }
        internal List<int> GetEnhancedDiffExpendableParamList()
        {
            return GetEnhancedDiffParamList(baseItem?.GetCanEnhancedExpendableParamList(), GetCanEnhancedExpendableParamList());
        }
        internal List<int> GetEnhancedDiffChangeParamList()
        {
            return GetEnhancedDiffParamList(baseItem?.GetCanEnhancedChangeParamList(), GetCanEnhancedChangeParamList());
        }
        internal List<int> GetEnhancedDiffAllParamList()
        {
            var ret = new List<int>();
            ret.AddRange(GetEnhancedDiffBaseParamList());
            ret.AddRange(GetEnhancedDiffWeaponParamList());
            ret.AddRange(GetEnhancedDiffEquipableParamList());
            ret.AddRange(GetEnhancedDiffExpendableParamList());
            ret.AddRange(GetEnhancedDiffChangeParamList());

            return ret;
        }

        private List<StatusChangeEffectParam> GetEnhancedDiffStatusChangeEffectParamList()
        {
            List<StatusChangeEffectParam> ret = new List<StatusChangeEffectParam>();

            foreach (StatusParamInfo info in Catalog.sInstance.getGameSettings(true).CastStatusParamInfoList)
            {
                var self = EffectParamSettings.GetStatusChangeEffectParam(info.guId);
                if (self == null)
                    continue;
                var org = baseItem?.EffectParamSettings.GetStatusChangeEffectParam(info.guId);
                int orgValue = (org != null) ? org.ChangeParam : 0;
                if ((self?.ChangeParam ?? 0) == orgValue)
                    continue;
                ret.Add(self);
            }
            return ret;
        }

        private List<ConsumptionStatusValueChangeEffectParam> GetEnhancedDiffConsumptionStatusValueChangeEffectParamList()
        {
            Util.StatusChangeType[] statusChangeTypes = new[] {
                Util.StatusChangeType.Direct,
                Util.StatusChangeType.Percent,
            };
            List<ConsumptionStatusValueChangeEffectParam> ret = new List<ConsumptionStatusValueChangeEffectParam>();
            // ListView 順に取得
            foreach (StatusParamInfo info in Catalog.sInstance.getGameSettings(true).CastStatusParamInfoList)
            {
                foreach (var statusChangeType in statusChangeTypes)
                {
                    var self = EffectParamSettings.GetConsumptionStatusChangeEffectParam(info.ConsumptionId, statusChangeType);
                    if (self != null)
                    {
                        var org = baseItem?.EffectParamSettings.GetConsumptionStatusChangeEffectParam(info.guId, statusChangeType);
                        int orgValue = (org != null) ? org.ChangeParam : 0;
                        if ((self?.ChangeParam ?? 0) == orgValue)
                            continue;
                        ret.Add(self);
                    }
                }
            }
            return ret;
        }

        internal void saveEnhancedParam(BinaryWriter inWriter)
        {
            inWriter.Write(prefix);
            inWriter.Write(suffix);
            inWriter.Write(useBaseName);
            var diffList = new List<List<int>>()
            {
                GetEnhancedDiffBaseParamList(),
                GetEnhancedDiffWeaponParamList(),
                GetEnhancedDiffEquipableParamList(),
                GetEnhancedDiffExpendableParamList(),
                GetEnhancedDiffChangeParamList(),
            };

            foreach (var p in diffList)
            {
                // 0の連続した値を省略
                for (int i = p.Count - 1; i >= 0 && p[i] == 0; --i)
                    p.RemoveAt(i);

                inWriter.Write(p.Count);
                foreach (var e in p)
                {
                    inWriter.Write(e);
                }
            }
            inWriter.Write(guId.ToByteArray());
            var diff_StatusChangeEffectParamList = GetEnhancedDiffStatusChangeEffectParamList();
            inWriter.Write(diff_StatusChangeEffectParamList.Count);
            foreach (var d in diff_StatusChangeEffectParamList)
            {
                inWriter.Write(d.StatusId.ToByteArray());
                inWriter.Write(d.ChangeParam);
            }
            var diff_ConsumptionStatusValueChangeEffectParamList = GetEnhancedDiffConsumptionStatusValueChangeEffectParamList();
            inWriter.Write(diff_ConsumptionStatusValueChangeEffectParamList.Count);
            foreach (var d in diff_ConsumptionStatusValueChangeEffectParamList)
            {
                inWriter.Write(d.StatusId.ToByteArray());
                inWriter.Write((int)d.ChangeType);
                inWriter.Write(d.ChangeParam);
            }
        }
        internal void loadEnhancedParam(BinaryReader inReader)
        {
            string prefix = inReader.ReadString();
            string suffix = inReader.ReadString();
            ChangeName(prefix, suffix, inReader.ReadBoolean());
            for (int i = 0; i < 5; i++)
            {
                int num = inReader.ReadInt32();
                List<int> ep;
                switch (i)
                {
                    case 0:
                        ep = GetCanEnhancedBaseParamList();
                        break;
                    case 1:
                        ep = GetCanEnhancedWeaponParamList();
                        break;
                    case 2:
                        ep = GetCanEnhancedEquipableParamList();
                        break;
                    case 3:
                        ep = GetCanEnhancedExpendableParamList();
                        break;
                    case 4:
                        ep = GetCanEnhancedChangeParamList();
                        break;
                    default:
                        continue; // あり得ない
                }
                for (int j = 0; j < num && j < ep.Count; j++)
                {
                    ep[j] += inReader.ReadInt32();
                }
                switch (i)
                {
                    case 0:
                        SetCanEnhancedBaseParamList(ep);
                        break;
                    case 1:
                        SetCanEnhancedWeaponParamList(ep);
                        break;
                    case 2:
                        SetCanEnhancedEquipableParamList(ep);
                        break;
                    case 3:
                        SetCanEnhancedExpendableParamList(ep);
                        break;
                    case 4:
                        SetCanEnhancedChangeParamList(ep);
                        break;
                }
            }

            if (Util.isEndOfStream(inReader)) return;
            guId = Util.readGuid(inReader);
            if (Util.isEndOfStream(inReader)) return;
            int statusChangeEffectParamCount = inReader.ReadInt32();
            for (int i = 0; i < statusChangeEffectParamCount; ++i)
            {
                var statusId = Util.readGuid(inReader);
                var changeParam = inReader.ReadInt32();
                var statusEffect = EffectParamSettings.GetStatusChangeEffectParam(statusId);
                if (statusEffect == null)
                {
                    statusEffect = new StatusChangeEffectParam();
                    statusEffect.StatusId = statusId;
                    EffectParamSettings.EffectParamList.Add(statusEffect);
                }
                statusEffect.ChangeParam = changeParam;
            }
            if (Util.isEndOfStream(inReader)) return;
            GameSettings gameSettings = Common.Catalog.sInstance.getGameSettings(true);
            int consumptionStatusValueChangeEffectParamCount = inReader.ReadInt32();
            for (int i = 0; i < consumptionStatusValueChangeEffectParamCount; ++i)
            {
                var statusId = Util.readGuid(inReader);
                var changeType = (Util.StatusChangeType)inReader.ReadInt32();
                var changeParam = inReader.ReadInt32();
                var statusEffect = EffectParamSettings.GetConsumptionStatusChangeEffectParam(statusId, changeType);
                if (statusEffect == null)
                {
                    statusEffect = new ConsumptionStatusValueChangeEffectParam(statusId, gameSettings.GetCastStatusParamInfo(statusId, false)?.guId ?? System.Guid.Empty);
                    statusEffect.ChangeType = changeType;
                    EffectParamSettings.EffectParamList.Add(statusEffect);
                }
                statusEffect.ChangeParam = changeParam;
            }
        }

        private bool GetAdditionalEquipmentEffectParam(System.Guid inId, ref EffectParamBase refEffectParam)
        {
            if (EffectParamSettings.UseOldEffectParam)
                return false;
            refEffectParam = EffectParamSettings.GetAdditionalEquipmentEffectParam(inId);
            return true;
        }

        private bool GetReferenceIdEffectParam(short inSignature, ref ReferenceIdEffectParam refEffectParam)
        {
            if (EffectParamSettings.UseOldEffectParam)
                return false;
            refEffectParam = EffectParamSettings.GetReferenceIdEffectParam(inSignature);
            return true;
        }
        public EquipParamInfo.EquipType GetEquipPos()
        {
            if (IsWeapon)
                return EquipParamInfo.EquipType.Weapon;

            switch (equipType)
            {
                case NItem.EquipPos.SHIELD: return EquipParamInfo.EquipType.Shield;
                case NItem.EquipPos.HEAD: return EquipParamInfo.EquipType.Head;
                case NItem.EquipPos.ARMOR: return EquipParamInfo.EquipType.Body;
                case NItem.EquipPos.LEGS: return EquipParamInfo.EquipType.Legs;
                case NItem.EquipPos.ACCESSORY: return EquipParamInfo.EquipType.Accessory;
                default: break;
            }
            return EquipParamInfo.EquipType.None;
        }
        public int GetEquipParamIndex()
        {
            return Common.Catalog.sInstance.getGameSettings(true).GetEquipParamIndex(GetEquipPos());
        }
        public string GetCategoryName(GameSettings.Glossary glossary)
        {
            if (IsWeapon)
                return glossary.weapon;

            if (IsArmor)
            {
                switch (equipType)
                {
                    case NItem.EquipPos.ARMOR: return glossary.armor;
                    case NItem.EquipPos.SHIELD: return glossary.shield;
                    case NItem.EquipPos.HEAD: return glossary.head;
                    case NItem.EquipPos.ACCESSORY: return glossary.accessory;
                    case NItem.EquipPos.LEGS: return glossary.legs;
                    default: break;
                }
                return glossary.weapon;
            }
            return "";
        }

        public bool IsMatchSystemTags(FilterTagProperty filteringProperty)
        {
            switch (filteringProperty.TagType)
            {
                case FilterTagProperty.TagTypes.Consumables:
                    if (Consumption == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.Weapons:
                    if (IsWeapon == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.Armors:
                    if (IsArmor == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.ArmArmors:
                    if ((IsArmor && equipType == NItem.EquipPos.SHIELD) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.HeadGears:
                    if ((IsArmor && equipType == NItem.EquipPos.HEAD) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.BodyArmors:
                    if ((IsArmor && equipType == NItem.EquipPos.ARMOR) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.LegArmors:
                    if ((IsArmor && equipType == NItem.EquipPos.LEGS) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.Accessories:
                    if ((IsArmor && equipType == NItem.EquipPos.ACCESSORY) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.AvailableInMaps:
                    if ((IsExpandable && expendable.availableInField && !IsExpandableWithSkill || // 移動スキルとしての使用か
                         IsExpandableWithSkill && expendableWithSkill.availableInField) // それともスキルを持った消費アイテムか
                        == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.AvailableInBattles:
                    if ((IsExpandable && expendable.availableInBattle && !IsExpandableWithSkill || //戦闘スキルとしての使用か
                         IsExpandableWithSkill && expendableWithSkill.availableInBattle) // それともスキルを持った消費アイテムか
                        == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.NotForSell:
                    if ((price == 0) == filteringProperty.IsMinusTag)
                        return false;
                    break;
                case FilterTagProperty.TagTypes.Enhanceable:
                    if (UseEnhance == filteringProperty.IsMinusTag)
                        return false;
                    break;
            }
            return true;
        }

        public string GetFlavorText(int index)
        {
            return Misc.GetFlavorText(flavorTexts, index);
        }

        public class Expendable : RomItem
        {
            private NItem parent;
            public Guid effect;
            public int hitpoint;
            public int magicpoint;
            public int hitpointPercent;
            public int magicpointPercent;
            public int maxHitpoint;
            public int maxMagitpoint;
            public int power;
            public int vitality;
            public int magic;
            public int speed;
            public bool availableInField;
            public bool availableInBattle;
            private Guid _commonExec;
            public Guid commonExec
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _commonExec;
                    ReferenceIdEffectParam ins = null;
                    if (parent.GetReferenceIdEffectParam(1792, ref ins))
                    {
                        return ins?.Id ?? System.Guid.Empty;
                    }
                    return System.Guid.Empty;
                }
                set { _commonExec = value; }
            }

            // リカバリ系
            private List<ConditionInfo> recoverList = new List<ConditionInfo>();
            public List<ConditionInfo> RecoveryList
            {
                get { return (parent.EffectParamSettings.UseOldEffectParam) ? recoverList : parent.EffectParamSettings.GetDetachConditionList(); }
                set { recoverList = value; }
            }
            public List<ConditionInfo> EditRecoveryList
            {
                get { return recoverList; }
            }
            private ConditionInfo getRecovery(int index)
            {
                if (index < 0 || Condition.predefinedConditions.Length <= index)
                    return null;
                return recoverList.Find(recover => recover.condition == Condition.predefinedConditions[index]);
            }
            [YamlIgnore]
            public bool recoveryPoison
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.PoisonIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.PoisonIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recoverySleep
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.SleepIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.SleepIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recoveryParalysis
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.ParalysisIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.ParalysisIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recoveryDown
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.DownIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.DownIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recoveryConfusion
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.ConfusionIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.ConfusionIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recoveryFascination
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.FascinationIndex); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.FascinationIndex); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recovery7
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.Predefined7Index); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.Predefined7Index); if (r != null) r.value = (value) ? 1 : 0; }
            }
            [YamlIgnore]
            public bool recovery8
            {
                get { var r = getRecovery((int)Condition.PredefinedConditionsIndex.Predefined8Index); return (r != null) ? r.value != 0 : false; }
                set { var r = getRecovery((int)Condition.PredefinedConditionsIndex.Predefined8Index); if (r != null) r.value = (value) ? 1 : 0; }
            }

            [YamlIgnore]
            public Guid Effect
            {
                get { return effect; }
                set { effect = value; }
            }
            [YamlIgnore]
            public int Hitpoint
            {
                get { return hitpoint; }
                set { hitpoint = value; }
            }
            [YamlIgnore]
            public int Magicpoint
            {
                get { return magicpoint; }
                set { magicpoint = value; }
            }
            [YamlIgnore]
            public int HitpointPercent
            {
                get { return hitpointPercent; }
                set { hitpointPercent = value; }
            }
            [YamlIgnore]
            public int MagicpointPercent
            {
                get { return magicpointPercent; }
                set { magicpointPercent = value; }
            }
            [YamlIgnore]
            public int MaxHitpoint
            {
                get { return maxHitpoint; }
                set { maxHitpoint = value; }
            }
            [YamlIgnore]
            public int MaxMagitpoint
            {
                get { return maxMagitpoint; }
                set { maxMagitpoint = value; }
            }
            [YamlIgnore]
            public int Power
            {
                get { return power; }
                set { power = value; }
            }
            [YamlIgnore]
            public int Vitality
            {
                get { return vitality; }
                set { vitality = value; }
            }
            [YamlIgnore]
            public int Magic
            {
                get { return magic; }
                set { magic = value; }
            }
            [YamlIgnore]
            public int Speed
            {
                get { return speed; }
                set { speed = value; }
            }
            [YamlIgnore]
            public bool RecoveryPoison
            {
                get { return recoveryPoison; }
                set { recoveryPoison = value; }
            }
            [YamlIgnore]
            public bool RecoverySleep
            {
                get { return recoverySleep; }
                set { recoverySleep = value; }
            }
            [YamlIgnore]
            public bool RecoveryParalysis
            {
                get { return recoveryParalysis; }
                set { recoveryParalysis = value; }
            }
            [YamlIgnore]
            public bool RecoveryConfusion
            {
                get { return recoveryConfusion; }
                set { recoveryConfusion = value; }
            }
            [YamlIgnore]
            public bool RecoveryFascination
            {
                get { return recoveryFascination; }
                set { recoveryFascination = value; }
            }
            [YamlIgnore]
            public bool RecoveryDown
            {
                get { return recoveryDown; }
                set { recoveryDown = value; }
            }
            [YamlIgnore]
            public bool Recovery7
            {
                get { return recovery7; }
                set { recovery7 = value; }
            }
            [YamlIgnore]
            public bool Recovery8
            {
                get { return recovery8; }
                set { recovery8 = value; }
            }
            [YamlIgnore]
            public bool AvailableInField
            {
                get { return availableInField; }
                set { availableInField = value; }
            }
            [YamlIgnore]
            public bool AvailableInBattle
            {
                get { return availableInBattle; }
                set { availableInBattle = value; }
            }
            [YamlIgnore]
            public Guid CommonExec
            {
                get { return commonExec; }
                set { commonExec = value; }
            }

            public bool HasRecoveryDeadCondition(Catalog inCatalog)
            {
                foreach (ConditionInfo info in RecoveryList)
                {
                    var cond = inCatalog.getItemFromGuid<Condition>(info.condition);
                    if (cond != null && cond.deadCondition && info.value != 0)
                        return true;
                }
                return false;
            }

            public Expendable(NItem inParent)
            {
                parent = inParent;
                for (int i = 0; i < Condition.predefinedConditions.Length; i++)
                {
                    ConditionInfo info = new ConditionInfo();
                    info.condition = Condition.predefinedConditions[i];
                    info.value = 0;
                    recoverList.Add(info);
                }
            }

            public override void save(BinaryWriter writer)
            {
                writer.Write(effect.ToByteArray());
                writer.Write(hitpoint);
                writer.Write(magicpoint);
                writer.Write(hitpointPercent);
                writer.Write(magicpointPercent);
                writer.Write(maxHitpoint);
                writer.Write(maxMagitpoint);
                writer.Write(power);
                writer.Write(vitality);
                writer.Write(speed);
                writer.Write(recoveryPoison);
                writer.Write(recoverySleep);
                writer.Write(recoveryParalysis);
                writer.Write(recoveryConfusion);
                writer.Write(recoveryFascination);
                writer.Write(availableInField);
                writer.Write(availableInBattle);
                writer.Write(recoveryDown);
                writer.Write(recovery7);
                writer.Write(recovery8);
                writer.Write(magic);
                writer.Write(commonExec.ToByteArray());
                int c = recoverList.Count;
                writer.Write(c);
                foreach (ConditionInfo info in recoverList)
                {
                    info.save(writer);
                }
            }

            public bool isEmptyEffect()
            {
                if (hitpoint == 0
                    && magicpoint == 0
                    && hitpointPercent == 0
                    && magicpointPercent == 0
                    && maxHitpoint == 0
                    && maxMagitpoint == 0
                    && power == 0
                    && vitality == 0
                    && magic == 0
                    && speed == 0
                    && recoveryPoison == false
                    && recoverySleep == false
                    && recoveryParalysis == false
                    && recoveryConfusion == false
                    && recoveryFascination == false
                    && recoveryDown == false
                    && recovery7 == false
                    && recovery8 == false
                    && parent.EffectParamSettings.GetAttachConditionList().Count == 0
                    && parent.EffectParamSettings.GetConsumptionStatusValueChangeEffectParamList().Count == 0
                    && parent.EffectParamSettings.GetDetachConditionList().Count == 0
                    )
                    return true;
                return false;
            }

            public override void load(BinaryReader reader)
            {
                effect = Util.readGuid(reader);
                hitpoint = reader.ReadInt32();
                magicpoint = reader.ReadInt32();
                hitpointPercent = reader.ReadInt32();
                magicpointPercent = reader.ReadInt32();
                maxHitpoint = reader.ReadInt32();
                maxMagitpoint = reader.ReadInt32();
                power = reader.ReadInt32();
                vitality = reader.ReadInt32();
                speed = reader.ReadInt32();
                recoveryPoison = reader.ReadBoolean();
                recoverySleep = reader.ReadBoolean();
                recoveryParalysis = reader.ReadBoolean();
                recoveryConfusion = reader.ReadBoolean();
                recoveryFascination = reader.ReadBoolean();
                availableInField = reader.ReadBoolean();
                availableInBattle = reader.ReadBoolean();
                recoveryDown = reader.ReadBoolean();
                recovery7 = reader.ReadBoolean();
                recovery8 = reader.ReadBoolean();
                magic = reader.ReadInt32();
                commonExec = Util.readGuid(reader);
                int c = reader.ReadInt32();
                recoverList.Clear();
                for (int i = 0; i < c; i++)
                {
                    ConditionInfo info = new ConditionInfo();
                    info.load(reader);
                    recoverList.Add(info);
                }
            }
        }

        public class ExpendableWithSkill : RomItem
        {
            private NItem parent;
            private Guid _skill;
            public bool availableInField;
            public bool availableInBattle;

            public Guid skill
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _skill;
                    ReferenceIdEffectParam ins = null;
                    if (parent.GetReferenceIdEffectParam(3328, ref ins))
                    {
                        return ins?.Id ?? System.Guid.Empty;
                    }
                    return System.Guid.Empty;
                }
                set { _skill = value; }
            }
            [YamlIgnore]
            public Guid Skill
            {
                get { return skill; }
                set { skill = value; }
            }
            [YamlIgnore]
            public bool AvailableInField
            {
                get { return availableInField; }
                set { availableInField = value; }
            }
            [YamlIgnore]
            public bool AvailableInBattle
            {
                get { return availableInBattle; }
                set { availableInBattle = value; }
            }

            public ExpendableWithSkill(NItem inParent)
            {
                parent = inParent;
            }

            public override void save(BinaryWriter writer)
            {
                writer.Write(availableInField);
                writer.Write(availableInBattle);
                writer.Write(skill.ToByteArray());
            }

            public override void load(BinaryReader reader)
            {
                availableInField = reader.ReadBoolean();
                availableInBattle = reader.ReadBoolean();
                skill = Util.readGuid(reader);
            }
        }

        public class Equipable : RomItem
        {
            private NItem parent;
            public int defense;
            public int weight;
            public int hitpoint;
            public int magicpoint;
            public int power;
            public int vitality;
            public int magic;
            public int speed;
            public int evasion;
            public int dexterity;

            #region Pagelevels v2.17以前の独自パラメータ
            private List<AttributeInfo> attrDefenceList = new List<AttributeInfo>();
            private List<ConditionInfo> resistantList = new List<ConditionInfo>();
            public int _critical;
            public int _maxDamage;

            public int critical
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _critical;

                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(NItem.CriticalID, ref ins)) ? (ins as CriticalEffectParam)?.ChangeParam ?? 0 : 0;
                }
                set { _critical = value; }
            }
            
            public int criticalDamagePercent
            {
                get
                {
                    return parent.EffectParamSettings.GetEffectParam(BattleImpactEffectParamBase.CriticalDamagePercentID, EffectParamSettings.GetTag(BattleCommand.CommandType.ATTACK));
                }
            }

            public int CriticalEvasionPercent
            {
                get
                {
                    return parent.EffectParamSettings.GetEffectParam(BattleImpactEffectParamBase.CriticalEvasionPercentID, EffectParamSettings.GetTag(BattleCommand.CommandType.ATTACK));
                }
            }

            public int maxDamage
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _maxDamage;

                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(NItem.MaxDamageID, ref ins)) ? (ins as MaxDamageEffectParam)?.ChangeParam ?? 0 : 0;
                }
                set { _maxDamage = value; }
            }
            public List<AttributeInfo> AttrDefenceList
            {
                get { return (parent.EffectParamSettings.UseOldEffectParam) ? attrDefenceList : parent.EffectParamSettings.GetAttributeDefenceList(); }
                set { attrDefenceList = value; }
            }
            public List<AttributeInfo> EditAttrDefenceList
            {
                get { return attrDefenceList; }
                set { attrDefenceList = value; }
            }

            private AttributeInfo getAttrDefence(int index)
            {
                if (index < 0 || Attribute.predefinedAttributes.Length <= index)
                    return null;
                return attrDefenceList.Find(attr => attr.attribute == Attribute.predefinedAttributes[index]);
            }
            [YamlIgnore]
            public int attrADefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.FireIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.FireIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrBDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.IceIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.IceIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrCDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.ShokkIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.ShokkIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrDDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.HolyIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.HolyIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrEDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.DarkIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.DarkIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrFDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.EarthIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.EarthIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrGDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.WindowsIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.WindowsIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int attrHDefense { get { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.WaterIndex); return (r != null) ? r.value : 0; } set { var r = getAttrDefence((int)Attribute.PredefinedAttributesIndex.WaterIndex); if (r != null) r.value = value; } }
            public List<ConditionInfo> ResistantList
            {
                get { return (parent.EffectParamSettings.UseOldEffectParam) ? resistantList : parent.EffectParamSettings.GetConditionDefenceList(); }
                set { resistantList = value; }
            }
            public List<ConditionInfo> EditResistantList
            {
                get { return resistantList; }
                set { resistantList = value; }
            }
            private ConditionInfo getResistant(int index)
            {
                if (index < 0 || Condition.predefinedConditions.Length <= index)
                    return null;
                return resistantList.Find(resistant => resistant.condition == Condition.predefinedConditions[index]);
            }
            [YamlIgnore]
            public int poisonResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.PoisonIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.PoisonIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int sleepResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.SleepIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.SleepIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int paralysisResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.ParalysisIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.ParalysisIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int deathResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.DownIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.DownIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int confusionResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.ConfusionIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.ConfusionIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int fascinationResistant { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.FascinationIndex); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.FascinationIndex); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int resistant7 { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.Predefined7Index); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.Predefined7Index); if (r != null) r.value = value; } }
            [YamlIgnore]
            public int resistant8 { get { var r = getResistant((int)Condition.PredefinedConditionsIndex.Predefined8Index); return (r != null) ? r.value : 0; } set { var r = getResistant((int)Condition.PredefinedConditionsIndex.Predefined8Index); if (r != null) r.value = value; } }
            #endregion
            [YamlIgnore]
            public int Defense
            {
                get { return defense; }
                set { defense = value; }
            }
            [YamlIgnore]
            public int Weight
            {
                get { return weight; }
                set { weight = value; }
            }
            [YamlIgnore]
            public int Hitpoint
            {
                get { return hitpoint; }
                set { hitpoint = value; }
            }
            [YamlIgnore]
            public int Magicpoint
            {
                get { return magicpoint; }
                set { magicpoint = value; }
            }
            [YamlIgnore]
            public int Power
            {
                get { return power; }
                set { power = value; }
            }
            [YamlIgnore]
            public int Vitality
            {
                get { return vitality; }
                set { vitality = value; }
            }
            [YamlIgnore]
            public int Magic
            {
                get { return magic; }
                set { magic = value; }
            }
            [YamlIgnore]
            public int Speed
            {
                get { return speed; }
                set { speed = value; }
            }
            [YamlIgnore]
            public int Evasion
            {
                get { return evasion; }
                set { evasion = value; }
            }
            [YamlIgnore]
            public int Dexterity
            {
                get { return dexterity; }
                set { dexterity = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrADefense
            {
                get { return attrADefense; }
                set { attrADefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrBDefense
            {
                get { return attrBDefense; }
                set { attrBDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrCDefense
            {
                get { return attrCDefense; }
                set { attrCDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrDDefense
            {
                get { return attrDDefense; }
                set { attrDDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrEDefense
            {
                get { return attrEDefense; }
                set { attrEDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrFDefense
            {
                get { return attrFDefense; }
                set { attrFDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrGDefense
            {
                get { return attrGDefense; }
                set { attrGDefense = value; }
            }
            [YamlIgnore]
            [Obsolete("SGB compatibility only; not read by current battle logic. Use EditAttrDefenceList instead.")]
            public int AttrHDefense
            {
                get { return attrHDefense; }
                set { attrHDefense = value; }
            }
            [YamlIgnore]
            public int PoisonResistant
            {
                get { return poisonResistant; }
                set { poisonResistant = value; }
            }
            [YamlIgnore]
            public int SleepResistant
            {
                get { return sleepResistant; }
                set { sleepResistant = value; }
            }
            [YamlIgnore]
            public int ParalysisResistant
            {
                get { return paralysisResistant; }
                set { paralysisResistant = value; }
            }
            [YamlIgnore]
            public int ConfusionResistant
            {
                get { return confusionResistant; }
                set { confusionResistant = value; }
            }
            [YamlIgnore]
            public int FascinationResistant
            {
                get { return fascinationResistant; }
                set { fascinationResistant = value; }
            }
            [YamlIgnore]
            public int DeathResistant
            {
                get { return deathResistant; }
                set { deathResistant = value; }
            }
            [YamlIgnore]
            public int Resistant7
            {
                get { return resistant7; }
                set { resistant7 = value; }
            }
            [YamlIgnore]
            public int Resistant8
            {
                get { return resistant8; }
                set { resistant8 = value; }
            }
            public int magicCostPercent;
            public bool cannotRemove;
            [YamlIgnore]
            public int MagicCostPercent
            {
                get { return magicCostPercent; }
                set { magicCostPercent = value; }
            }
            [YamlIgnore]
            public bool CannotRemove
            {
                get { return cannotRemove; }
                set { cannotRemove = value; }
            }
            [YamlIgnore]
            public int Critical
            {
                get { return critical; }
                set { critical = value; }
            }
            [YamlIgnore]
            public int MaxDamage
            {
                get { return maxDamage; }
                set { maxDamage = value; }
            }

            public Equipable(NItem inParent)
            {
                parent = inParent;
                for (int i = 0; i < Attribute.predefinedAttributes.Length; i++)
                {
                    AttributeInfo info = new AttributeInfo();
                    info.attribute = Attribute.predefinedAttributes[i];
                    info.value = 0;
                    attrDefenceList.Add(info);
                }

                for (int i = 0; i < Condition.predefinedConditions.Length; i++)
                {
                    ConditionInfo info = new ConditionInfo();
                    info.condition = Condition.predefinedConditions[i];
                    info.value = 0;
                    resistantList.Add(info);
                }

            }

            public override void save(BinaryWriter writer)
            {
                writer.Write(defense);
                writer.Write(weight);
                writer.Write(hitpoint);
                writer.Write(magicpoint);
                writer.Write(power);
                writer.Write(vitality);
                writer.Write(magic);
                writer.Write(speed);
                writer.Write(evasion);
                writer.Write(dexterity);
                writer.Write(attrADefense);
                writer.Write(attrBDefense);
                writer.Write(attrCDefense);
                writer.Write(attrDDefense);
                writer.Write(attrEDefense);
                writer.Write(attrFDefense);
                writer.Write(attrGDefense);
                writer.Write(attrHDefense);
                writer.Write(poisonResistant);
                writer.Write(sleepResistant);
                writer.Write(paralysisResistant);
                writer.Write(confusionResistant);
                writer.Write(fascinationResistant);
                writer.Write(deathResistant);
                writer.Write(resistant7);
                writer.Write(resistant8);

                writer.Write(magicCostPercent);
                writer.Write(cannotRemove);

                writer.Write(critical);

                int c = attrDefenceList.Count;
                writer.Write(c);
                foreach (AttributeInfo info in attrDefenceList)
                {
                    info.save(writer);
                }
                c = resistantList.Count;
                writer.Write(c);
                foreach (ConditionInfo info in resistantList)
                {
                    info.save(writer);
                }

                writer.Write(maxDamage);
            }

            public override void load(BinaryReader reader)
            {
                defense = reader.ReadInt32();
                weight = reader.ReadInt32();
                hitpoint = reader.ReadInt32();
                magicpoint = reader.ReadInt32();
                power = reader.ReadInt32();
                defense += reader.ReadInt32();
                magic = reader.ReadInt32();
                speed = reader.ReadInt32();
                evasion = reader.ReadInt32();
                dexterity = reader.ReadInt32();
                attrADefense = reader.ReadInt32();
                attrBDefense = reader.ReadInt32();
                attrCDefense = reader.ReadInt32();
                attrDDefense = reader.ReadInt32();
                attrEDefense = reader.ReadInt32();
                attrFDefense = reader.ReadInt32();
                attrGDefense = reader.ReadInt32();
                attrHDefense = reader.ReadInt32();
                poisonResistant = reader.ReadInt32();
                sleepResistant = reader.ReadInt32();
                paralysisResistant = reader.ReadInt32();
                confusionResistant = reader.ReadInt32();
                fascinationResistant = reader.ReadInt32();
                deathResistant = reader.ReadInt32();
                resistant7 = reader.ReadInt32();
                resistant8 = reader.ReadInt32();

                magicCostPercent = reader.ReadInt32();
                cannotRemove = reader.ReadBoolean();

                critical = reader.ReadInt32();

                int c = reader.ReadInt32();
                attrDefenceList.Clear();
                for (int i = 0; i < c; i++)
                {
                    AttributeInfo info = new AttributeInfo();
                    info.load(reader);
                    attrDefenceList.Add(info);
                }
                c = reader.ReadInt32();
                resistantList.Clear();
                for (int i = 0; i < c; i++)
                {
                    ConditionInfo info = new ConditionInfo();
                    info.load(reader);
                    resistantList.Add(info);
                }
                if (Util.isEndOfStream(reader)) return;
                maxDamage = reader.ReadInt32();
            }
        }

        public class Weapon : RomItem
        {
            private NItem parent;
            public Guid effect;
            public int attack;
            public const int ATTR_POISON_INDEX = 7; // バージョン v2.7 以前のシステム BadStatus リストのインデックス
            public const int ATTR_NEWATTR_INDEX = 13; // バージョン v2.7 以前のシステム Attribute リストのインデックス
            public const int ATTR_NEWCOND_INDEX = 15; // バージョン v2.7 以前のシステム Condition リストのインデックス
            public int _attrAttack;
            public string motion = "";
            public Guid motionGuid;

            #region Pagelevels v2.17以前の独自パラメータ
            public Guid criticalEffect
            {
                get
                {
                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.CriticalEffectId, ref ins)) ? (ins as CriticalEffectEffectParam)?.ChangeParam ?? System.Guid.Empty : System.Guid.Empty;
                }
            }

            public string OldFormula = "";


            public string formula
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return OldFormula;
                    var param = GetConsumptionValueFormulaEffectParam(ConsumptionValueFormulaEffectParam.FormulaEffectType.Damage);
                    return (param != null) ? param.Formula : Common.Catalog.sInstance.getGameSettings(true).GetFormula(Mellero.Common.Rom.Formula.DefaultTagName, false);
                }
                set
                {
                    OldFormula = value;
                }
            }

            private ConsumptionValueFormulaEffectParam GetConsumptionValueFormulaEffectParam(ConsumptionValueFormulaEffectParam.FormulaEffectType inType)
            {
                foreach(var ins in parent.EffectParamSettings.GetEtcEffectParamList())
                {
                    if (ins.Type == EffectParamBase.EffectType.ConsumptionValueFormula)
                    {
                        var cins = ins as ConsumptionValueFormulaEffectParam;
                        if (cins.FormulaType == ConsumptionValueFormulaEffectParam.FormulaEffectType.Damage)
                            return cins;
                    }
                }
                return null;
            }

            public int attrAttack
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _attrAttack;

                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.WeaponAttributeID, ref ins)) ? (ins as WeaponAttributeEffectParam)?.ChangeParam ?? 0 : 0;
                }
                set { _attrAttack = value; }
            }

            public enum MoveForwardType
            {
                NO = 0
                , USE_CAST_SETTING = 1
                , YES = 2
                , YES_AND_WALK = 3
            } // RomAPIの列挙体 Item.MOVEFORWARD の値と一致のこと

            private MoveForwardType _moveForward = MoveForwardType.USE_CAST_SETTING;
            public MoveForwardType moveForward
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return _moveForward;

                    EffectParamBase ins = null;
                    if (parent.GetAdditionalEquipmentEffectParam(NItem.MoveForwardID, ref ins))
                    {
                        var inm = ins as MoveForwardEffectParam;
                        if (inm == null)
                            return MoveForwardType.USE_CAST_SETTING;
                        return (MoveForwardType)inm.ChangeParam;
                    }
                    return MoveForwardType.USE_CAST_SETTING;
                }
                set { _moveForward = value; }
            }
            #endregion

            Guid attributeGuid = Mellero.Common.Rom.Attribute.predefinedAttributes[0];
            [YamlIgnore]
            public Guid AttributeGuid
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return attributeGuid;
                    Guid id = AttackAttributeId;
                    if (id == System.Guid.Empty)
                    {
                        EffectParamBase ins = null;
                        return (parent.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.WeaponConditionID, ref ins)) ? (ins as WeaponConditionEffectParam)?.ChangeParam ?? System.Guid.Empty : System.Guid.Empty;
                    }
                    return id;
                }
                set { attributeGuid = value; }
            }
            [YamlIgnore]
            public Guid AttackAttributeId
            {
                get
                {
                    if (parent.EffectParamSettings.UseOldEffectParam)
                        return attributeGuid;

                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.WeaponAttributeID, ref ins)) ? (ins as WeaponAttributeEffectParam)?.AttributeId ?? System.Guid.Empty : System.Guid.Empty;
                }
                set { attributeGuid = value; }
            }
            [YamlIgnore]
            public Guid AttackConditionId
            {
                get
                {
                    EffectParamBase ins = null;
                    return (parent.GetAdditionalEquipmentEffectParam(AdditionalEquipmentEffectParamBase.WeaponConditionID, ref ins)) ? (ins as WeaponConditionEffectParam)?.ChangeParam ?? System.Guid.Empty : System.Guid.Empty;
                }
            }

            [YamlIgnore]
            public int attribute
            {
                get { return Mellero.Common.Rom.Attribute.getAttributeIndex(attributeGuid); }
                set { attributeGuid = Mellero.Common.Rom.Attribute.getAttributeGuid(value); }
            }

            public Weapon(NItem inParent)
            {
                parent = inParent;
            }

            [YamlIgnore]
            public Guid Effect
            {
                get { return effect; }
                set { effect = value; }
            }
            [YamlIgnore]
            public int Attack
            {
                get { return attack; }
                set { attack = value; }
            }
            [YamlIgnore]
            public int Attribute
            {
                get { return attribute; }
                set { attribute = value; }
            }
            [YamlIgnore]
            public int AttrAttack
            {
                get { return attrAttack; }
                set { attrAttack = value; }
            }
            [YamlIgnore]
            public string Motion
            {
                get { return motion; }
                set { motion = value; }
            }
            [YamlIgnore]
            public System.Guid MotionGuid
            {
                get { return motionGuid; }
                set { motionGuid = value; }
            }
            [YamlIgnore]
            public string Formula
            {
                get { return formula; }
                set { formula = value; }
            }

            public override void save(BinaryWriter writer)
            {
                writer.Write(effect.ToByteArray());
                writer.Write(attack);
                writer.Write(attribute);
                writer.Write(attrAttack);
                writer.Write(motion);
                // 値がある場合は保存
                if(GetConsumptionValueFormulaEffectParam(ConsumptionValueFormulaEffectParam.FormulaEffectType.Damage) == null)
                {
                    // 値がない（互換性のため）空文字を保存
                    writer.Write("");
                }
                else
                {
                    string f = formula;
                    writer.Write((f == DEFAULT_FORMULA) ? "" : f);
                }
                writer.Write(motionGuid.ToByteArray());
                writer.Write(attributeGuid.ToByteArray());
                writer.Write((int)moveForward);
            }

            public override void load(BinaryReader reader)
            {
                effect = Util.readGuid(reader);
                attack = reader.ReadInt32();
                attribute = reader.ReadInt32();
                attrAttack = reader.ReadInt32();
                motion = reader.ReadString();
                OldFormula = reader.ReadString();
                motionGuid = Util.readGuid(reader);

                if(Catalog.sRomVersion < 8 && attribute >= ATTR_POISON_INDEX && attrAttack == 0)
                attrAttack = 20;
                // 覚醒値の集計モードが少し変更になったので、attrAttackの値を20にあわせるように変更

                attributeGuid = Util.readGuid(reader);
                if (Util.isEndOfStream(reader)) return;
                moveForward = (MoveForwardType)reader.ReadInt32();
            }
        }
    }
}
