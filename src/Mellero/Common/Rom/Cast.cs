/*
 * Holds one character record for the catalog: stats with growth parameters, equipment, learnable
 * skills and items, drops, battle commands, AI sheets, sounds, bullet settings and the event tied
 * to the character. A Cast is built empty, or copied from a Hero or a Monster record.
 * InitializeStatusParam, getSourceEvent and EnsureAISheets then keep it consistent with the
 * catalog. save writes a fixed ordered binary stream after the base class's fields, and load reads
 * it back in the same order, returning at any of its end-of-stream checks so the remaining fields
 * keep their current values. ChangeId rewrites the GUID references it lists through a replacement
 * map. Wrapper properties marked YamlIgnore are left out of YAML, so those values are stored only
 * through their fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing;

using Mellero.Common.Resource;
using Mellero.Common.GameData;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// A catalog entry for an ally or enemy character. The constructor seeds one defence entry per
    /// predefined attribute and one resistance entry per predefined condition. The lettered and
    /// named accessor properties find those entries by position in the predefined arrays. Most
    /// public fields also have a YamlIgnore wrapper property, so editors and code can use either
    /// name for the same storage.
    /// </summary>
    public class Cast : Placeable, IDatabaseItem
    {
        /// <summary> 元となっている英雄、モンスターのGUID </summary>
        public Guid srcGuid = Guid.Empty;

        /// <summary>
        /// GUID used as this cast's picture-book key. The constructors set it to the cast's own
        /// GUID or the source record's GUID, and ChangeId remaps it. saveUsedGUID blanks it while
        /// the base class records used GUIDs.
        /// </summary>
        public Guid pictBookCast = Guid.Empty;

        /// <summary>
        /// Stored as a single bool near the end of the binary stream, right after range; a stream
        /// that stops before that point leaves it false.
        /// </summary>
        public bool prohibitReplacement;

        /// <summary>
        /// Stored as one byte. The Hero and Monster constructors turn their bool into NO (0) or YES
        /// (1), so neither constructor produces YES_AND_WALK.
        /// </summary>
        public enum MoveForwardType
        {
            NO,
            YES,
            YES_AND_WALK,
        }

        /// <summary>
        /// Per-slot equipment lock, stored as one byte per slot in equipFixed. fixEquipments
        /// reports only FIX as locked, so both NOT_FIX and NOT_ALLOW_EMPTY read as false there.
        /// </summary>
        public enum EquipFixType
        {
            NOT_FIX,
            FIX,
            NOT_ALLOW_EMPTY,
        }

        /// <summary>
        /// Exposed as a raw int through Type and saved as an int after the AI actions. load shifts
        /// the stored value when the catalog's sRomVersion is 35 or lower.
        /// </summary>
        public CastType casttype = CastType.BOTH;
        /// <summary>図鑑への登録を行うか</summary>
        public bool usePictBook = true;

        /// <summary>
        /// Static, so one value is shared by every cast. getFaceResource takes the animation item
        /// with this name and falls back to the first item when none matches.
        /// </summary>
        static public string faceMotionName = "normal";

        /// <summary>
        /// Saved through its own save method right after pictBookCast and rebuilt from the reader
        /// on load when the stream continues. ChangeId remaps its guId.
        /// </summary>
        public Resource.Icon.Ref icon = new Resource.Icon.Ref();

        /// <summary>
        /// The constructor fills it with MaxHabitat (four) empty strings. load refills it from the
        /// stream and pads a shorter stored list back up to four.
        /// </summary>
        [Localizable(LocalizableTargetKind.IndexedStringCollection, StartIndex = 0)]
        public List<string> habitats = new List<string>(MaxHabitat);
        /// <summary>
        /// Also the padding target in load; a stored list longer than four is kept whole, not cut.
        /// </summary>
        private const int MaxHabitat = 4;

        /// <summary>
        /// Looked up by getFaceResource, where it may name either an animation set or a plain
        /// texture. The Monster constructor fills it with the monster's graphic.
        /// </summary>
        public Guid face = Guid.Empty;

        /// <summary> チップ画像（マップでチップがNPCとして設置されているときは実際に使用される画像）</summary>
        public Guid graphic = Guid.Empty;

        /// <summary>
        /// Graphic and Graphics3D prefer this over graphic whenever it is not Guid.Empty. The Hero
        /// constructor copies the hero's 2D graphic into both fields.
        /// </summary>
        public Guid graphic3d = Guid.Empty;

        /// <summary> 説明文 </summary>
        [Localizable]
        [Obsolete("Please Use flavorTexts[0]")]
        public string description = "";

        public Guid scriptOnNew = Guid.Empty;

        /// <summary> 攻撃時に発生するエフェクトID </summary>
        public Guid attackEffect = Guid.Empty;

        /// <summary> 瀕死時に発生するエフェクトID </summary>
        public Guid deathEffect = Guid.Empty;

        /// <summary>
        /// Unlike the attack and death effects, this is stored late in the stream, right after the
        /// raw formula text. A stream that ends earlier leaves it Guid.Empty.
        /// </summary>
        public Guid criticalEffect = Guid.Empty;

        /// <summary> キャストの攻撃範囲</summary>
        public float range = 1.0f;

        /// <summary>
        /// Formula text as entered. formula resolves it through the game settings. save writes this
        /// raw text again near the end of the stream, so a full load ends with the raw text, not
        /// the resolved one.
        /// </summary>
        public string RawFormula { get; set; } = "";

        /// <summary>
        /// Saved as the last item of the group that ends with flavorTexts; a stream that stops
        /// before it leaves 0.
        /// </summary>
        public int Critical { get; set; } = 0;

        /// <summary>
        /// exp through moveForward are plain values with matching wrapper properties further down.
        /// aiPattern is written as an int and moveForward as one byte.
        /// </summary>
        public int exp;
        public Guid fixedSkill = Guid.Empty;
        public Guid job = Guid.Empty;
        public Guid sideJob = Guid.Empty;
        public int money;
        public int maxLevel;
        public Guid evolutionItem = Guid.Empty;
        public Guid evolutionVisual = Guid.Empty;
        public AIPattern aiPattern;
        public bool visibleWhenKO;
        public MoveForwardType moveForward;

        /// <summary>
        /// Read-only view of eventRef, which is declared outside this class. getSourceEvent and
        /// ChangeId are the members here that reassign it.
        /// </summary>
        public Guid EventRef { get { return eventRef; } }

        /// <summary>
        /// Resolves RawFormula through Catalog.sInstance's game settings on every read, so it needs
        /// a loaded catalog and can return text that differs from RawFormula. save compares this
        /// resolved text against one default expression and writes an empty string when they match.
        /// </summary>
        public string formula
        {
            get
            {
                return Catalog.sInstance.getGameSettings(true).GetFormula(RawFormula);
            }
        }

        //no serialize property
        [YamlIgnore]
        public float Range
        { 
            get { return range; }
            set { range = value; }
        }

        /// <summary>
        /// The two accessors are not symmetric. The setter stores raw text, while the getter
        /// returns the formula resolved through the game settings, so reading back a value just set
        /// can give different text.
        /// </summary>
        [YamlIgnore]
        /// <summary>
        /// たまにこの式を丸ごと入れたものがある。その場合、GUIのデフォルト式と同値であればnullのような扱いにして何も設定されてない扱いにしている。
        /// sgb 2.x から、settingsごとに設定を持つようにしたので、このプロパティは、関数でnullじゃない場合はformulaに張り付ける必要がある。
        /// </summary>
        public string WeaponDataFormula { set { this.RawFormula = value; } get { return this.formula; } }

        /// <summary>
        /// Standalone snapshot of level data for a Cast or a Job. Its chunk layout is level,
        /// maxLevel and levelGrowthRate, then a count and that many Int32 experience values.
        /// </summary>
        public class CBLevelData : IChunk
        {
            public int level = 0;
            public int maxLevel = 0;
            public int levelGrowthRate = 0;
            public List<int> levelUpExpList;

            /// <summary>
            /// Copies the level data of a Cast or a Job and takes a fresh copy of the experience
            /// list, so later edits to the source do not reach this snapshot. For null or any other
            /// object, every int stays 0 and levelUpExpList stays null, so load must fill it before
            /// save can run.
            /// </summary>
            public CBLevelData(object inCastOrJob = null)
            {
                if (inCastOrJob != null)
                {
                    Cast cast = inCastOrJob as Cast;
                    if (cast != null)
                    {
                        this.level = cast.level;
                        this.maxLevel = cast.maxLevel;
                        this.levelGrowthRate = cast.levelGrowthRate;
                        this.levelUpExpList = new List<int>(cast.levelUpExpList);
                    }
                    else
                    {
                        Job job = inCastOrJob as Job;
                        if (job != null)
                        {
                            this.level = job.level;
                            this.maxLevel = job.maxLevel;
                            this.levelGrowthRate = job.levelGrowthRate;
                            this.levelUpExpList = new List<int>(job.levelUpExpList);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads fields in the order save writes them. The previous list is emptied before
            /// being replaced, so anyone holding that old list also sees it cleared.
            /// </summary>
            void IChunk.load(BinaryReader reader)
            {
                this.level = reader.ReadInt32();
                this.maxLevel = reader.ReadInt32();
                this.levelGrowthRate = reader.ReadInt32();
                this.levelUpExpList?.Clear();
                this.levelUpExpList = new List<int>();
                var count = reader.ReadInt32();
                for (var i = 0; i < count; ++i)
                    this.levelUpExpList.Add(reader.ReadInt32());
            }

            /// <summary>
            /// The count prefix lets load size its loop; levelUpExpList must not be null here
            /// because its Count is read first.
            /// </summary>
            void IChunk.save(BinaryWriter writer)
            {
                writer.Write(this.level);
                writer.Write(this.maxLevel);
                writer.Write(this.levelGrowthRate);
                writer.Write(this.levelUpExpList.Count);
                for (var i = 0; i < this.levelUpExpList.Count; ++i)
                    writer.Write(this.levelUpExpList[i]);
            }
        }

        [YamlIgnore]
        public Guid AttackEffect { get { return attackEffect; } set { attackEffect = value; } }

        [YamlIgnore]
        public Guid CriticalEffect { get { return criticalEffect; } set { criticalEffect = value; } }

        [YamlIgnore]
        /// <summary> 瀕死時のエフェクト </summary>
        public Guid DeathEffect { get { return deathEffect; } set { deathEffect = value; } }

        /// <summary>
        /// Experience table with initial capacity Hero.MAX_LEVEL, filled by
        /// Party.InitializeLevelUpExpList in the constructor. Its Count sets how many values
        /// InitializeStatusParam builds per stat. save writes it explicitly only when
        /// levelGrowthRate is 5.
        /// </summary>
        public List<int> levelUpExpList = new List<int>(GameData.Hero.MAX_LEVEL);
        public List<int> LevelUpExpList { get { return levelUpExpList; } }

        // 属性別防御力
        private List<AttributeInfo> attrDefenceList = new List<AttributeInfo>();

        /// <summary>
        /// Replacing the list through the setter drops the constructor's per-attribute entries. The
        /// lettered accessors then read 0 and ignore writes for any attribute the new list lacks.
        /// </summary>
        public List<AttributeInfo> AttrDefenceList
        {
            get
            {
                return this.attrDefenceList;
            }
            set
            {
                this.attrDefenceList = value;
            }
        }

        /// <summary>
        /// Maps a slot index to the predefined attribute at that position and returns the list
        /// entry carrying it. It returns null when the index is outside predefinedAttributes or
        /// when no entry has that attribute. With two entries for one attribute, Find returns the
        /// first.
        /// </summary>
        private AttributeInfo getAttrDefence(int index)
        {
            if (index < 0 || index >= Attribute.predefinedAttributes.Length)
            {
                return null;
            }

            return this.attrDefenceList.Find(attr => attr.attribute == Attribute.predefinedAttributes[index]);
        }

        /// <summary>
        /// attrA through attrH use indexes 0 to 7 in the same way. The getter returns 0 when no
        /// entry is found. The setter then does nothing rather than adding an entry, so writes land
        /// only on attributes already in the list.
        /// </summary>
        private int attrADefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(0);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(0);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrBDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(1);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(1);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrCDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(2);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(2);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrDDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(3);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(3);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrEDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(4);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(4);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrFDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(5);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(5);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        private int attrGDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(6);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(6);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        /// <summary>
        /// Index 7. The Monster constructor sets only A to F, so for a new monster cast G and H
        /// keep the 0 seeded by the constructor.
        /// </summary>
        private int attrHDefense
        {
            get
            {
                AttributeInfo attrDefence = this.getAttrDefence(7);

                if (attrDefence == null)
                {
                    return 0;
                }

                return attrDefence.value;
            }
            set
            {
                AttributeInfo attrDefence = this.getAttrDefence(7);

                if (attrDefence != null)
                {
                    attrDefence.value = value;
                }
            }
        }

        /// <summary>
        /// Public wrappers over the private lettered accessors. Binary save and load still write
        /// and read all eight in order A to H through the private forms.
        /// </summary>
        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrADefense { get { return this.attrADefense; } set { this.attrADefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrBDefense { get { return this.attrBDefense; } set { this.attrBDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrCDefense { get { return this.attrCDefense; } set { this.attrCDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrDDefense { get { return this.attrDDefense; } set { this.attrDDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrEDefense { get { return this.attrEDefense; } set { this.attrEDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrFDefense { get { return this.attrFDefense; } set { this.attrFDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrGDefense { get { return this.attrGDefense; } set { this.attrGDefense = value; } }

        [Obsolete("SGB compatibility only; not read by current battle logic. Use AttrDefenceList / AttrDefense instead.")]
        [YamlIgnore]
        public int AttrHDefense { get { return this.attrHDefense; } set { this.attrHDefense = value; } }

        /// <summary>
        /// Reads the attribute GUID of the first defence entry, or Guid.Empty when the list is
        /// empty. The setter renames that first entry's attribute and keeps its value, or adds a
        /// value-0 entry when the list is empty. ChangeId uses this, so only the first entry's
        /// attribute is remapped.
        /// </summary>
        [YamlIgnore]
        public Guid AttrDefense
        {
            get
            {
                if (this.attrDefenceList.Count == 0)
                {
                    return Guid.Empty;
                }

                return this.attrDefenceList[0].attribute;
            }
            set
            {
                if (this.attrDefenceList.Count > 0)
                {
                    this.attrDefenceList[0].attribute = value;
                }
                else
                {
                    AttributeInfo attrDefence = new AttributeInfo();
                    attrDefence.attribute = value;
                    attrDefence.value = 0;

                    this.attrDefenceList.Add(attrDefence);
                }
            }
        }

        /// <summary>
        /// Seeded by the constructor with one value-0 entry per predefined condition. load clears
        /// it and refills it from the stream.
        /// </summary>
        private List<ConditionInfo> resistantList = new List<ConditionInfo>();

        public List<ConditionInfo> ResistantList
        {
            get
            {
                return this.resistantList;
            }
            set
            {
                this.resistantList = value;
            }
        }
        /// <summary>
        /// Same lookup as getAttrDefence, but over predefinedConditions. It returns null for an
        /// out-of-range index or when no entry carries that condition.
        /// </summary>
        private ConditionInfo getResistant(int index)
        {
            if (index < 0 || index >= Condition.predefinedConditions.Length)
            {
                return null;
            }

            return this.resistantList.Find(resistant => resistant.condition == Condition.predefinedConditions[index]);
        }

        /// <summary>
        /// poisonResistant through resistant8 use indexes 0 to 7 in the order declared below.
        /// Reading an absent entry gives 0, and writing to it is dropped.
        /// </summary>
        private int poisonResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(0);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(0);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        private int sleepResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(1);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(1);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        private int paralysisResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(2);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(2);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        /// <summary>
        /// Index 3, before confuseResistant at 4, while save and load list death after fascination.
        /// Each value still reaches its own entry because every access goes through these named
        /// accessors.
        /// </summary>
        private int deathResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(3);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(3);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        private int confuseResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(4);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(4);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        private int fascinationResistant
        {
            get
            {
                ConditionInfo resistant = this.getResistant(5);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(5);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        /// <summary>
        /// resistant7 and resistant8 are indexes 6 and 7. The Monster constructor leaves them at
        /// the 0 seeded by the constructor.
        /// </summary>
        private int resistant7
        {
            get
            {
                ConditionInfo resistant = this.getResistant(6);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(6);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        private int resistant8
        {
            get
            {
                ConditionInfo resistant = this.getResistant(7);

                if (resistant == null)
                {
                    return 0;
                }

                return resistant.value;
            }
            set
            {
                ConditionInfo resistant = this.getResistant(7);

                if (resistant != null)
                {
                    resistant.value = value;
                }
            }
        }

        /// <summary>
        /// Public wrappers over the private resistance accessors, with the same read-0 and
        /// ignore-missing behaviour.
        /// </summary>
        [YamlIgnore]
        public int PoisonResistant { get { return this.poisonResistant; } set { this.poisonResistant = value; } }

        [YamlIgnore]
        public int SleepResistant { get { return this.sleepResistant; } set { this.sleepResistant = value; } }

        [YamlIgnore]
        public int ParalysisResistant { get { return this.paralysisResistant; } set { this.paralysisResistant = value; } }

        [YamlIgnore]
        public int ConfuseResistant { get { return this.confuseResistant; } set { this.confuseResistant = value; } }

        [YamlIgnore]
        public int FascinationResistant { get { return this.fascinationResistant; } set { this.fascinationResistant = value; } }

        [YamlIgnore]
        public int DeathResistant { get { return this.deathResistant; } set { this.deathResistant = value; } }

        [YamlIgnore]
        public int Resistant7 { get { return this.resistant7; } set { this.resistant7 = value; } }

        [YamlIgnore]
        public int Resistant8 { get { return this.resistant8; } set { this.resistant8 = value; } }

        /// <summary>
        /// AvailableSkillList and AvailableSkillInfoList receive the same AvailableSkillInfo
        /// objects from the Hero constructor and from load. A change to an element through one list
        /// therefore shows in the other, though adding or removing items does not.
        /// </summary>
        public List<AvailableConditionInfo> AvailableConditionList { get; set; } = new List<AvailableConditionInfo>();
        public List<AvailableSkillInfo> AvailableSkillList { get; set; } = new List<AvailableSkillInfo>();
        /// <summary>
        /// AvailableSkillInfoList and AvailableItemInfoList feed GetAvailableSkillInfoAllList and
        /// GetAvailableItemInfoAllList. save casts their elements to AvailableSkillInfo and
        /// AvailableItemInfo when writing them.
        /// </summary>
        public List<IAvailableInfo> AvailableSkillInfoList { get; set; } = new List<IAvailableInfo>();
        public List<IAvailableInfo> AvailableItemInfoList { get; set; } = new List<IAvailableInfo>();
        /// <summary>
        /// load first fills this from every nonzero resistance, then replaces it with its own
        /// stored list when the stream reaches that section.
        /// </summary>
        public List<ConditionDefenceInfo> ConditionDefenceList { get; set; } = new List<ConditionDefenceInfo>();

        /// <summary>
        /// Expands each enabled entry into SkillInfo records. An entry without TargetTags gives its
        /// own Id, and one with tags gives every rom that EffectParamSettings.ExtractRoms picks
        /// from inRomList. Entries are visited by ascending Level and keyed by GUID, so a skill
        /// reached more than once keeps the highest level. For example, Id X at level 3 and again
        /// at level 7 yields one record with level 7.
        /// </summary>
        public List<SkillInfo> GetAvailableSkillInfoAllList(List<RomItem> inRomList)
        {
            var ret = new Dictionary<Guid, SkillInfo>();
            foreach (var info in this.AvailableSkillInfoList.OrderBy(skill => skill.Level))
            {
                if (!info.Enabled)
                {
                    continue;
                }

                if (info.TargetTags == null)
                {
                    ret[info.Id] = new SkillInfo() { skill = info.Id, level = info.Level };
                }
                else
                {
                    foreach (var rom in EffectParamSettings.ExtractRoms(inRomList, info.TargetTags))
                    {
                        ret[rom.guId] = new SkillInfo() { skill = rom.guId, level = info.Level };
                    }
                }
            }
            // The dictionary's values are copied into a new list, and Dictionary does not promise
            // an enumeration order, so callers should not rely on the order of the result.
            return new List<SkillInfo>(ret.Values);
        }

        /// <summary>
        /// Uses the same expansion as the skill list, applied to AvailableItemInfoList.
        /// </summary>
        public List<SkillInfo> GetAvailableItemInfoAllList(List<RomItem> inRomList)
        {
            // Disabled entries are filtered out before ordering. The expansion and the rule that
            // the highest level wins work as in the skill version.
            var ret = new Dictionary<Guid, SkillInfo>();
            foreach (var info in this.AvailableItemInfoList.Where(x => x.Enabled).OrderBy(x => x.Level))
            {
                // The conditional uses a one-element array for untagged entries, so both cases
                // share the inner loop.
                foreach (var id in info.TargetTags == null ? new[] { info.Id } : EffectParamSettings.ExtractRoms(inRomList, info.TargetTags).Select(rom => rom.guId))
                {
                    ret[id] = new SkillInfo() { skill = id, level = info.Level };
                }
            }
            return new List<SkillInfo>(ret.Values);
        }

        public MoveForwardType MoveForward
        {
            get { return moveForward; }
            set { moveForward = value; }
        }

        /// <summary>
        /// Returns a new list holding only the drops whose item GUID still resolves in
        /// Catalog.sInstance; dropItems itself is not changed.
        /// </summary>
        public List<DropInfo> FilteredDropItems
        {
            get
            {
                return this.dropItems.Where(x => Catalog.sInstance.getItemFromGuid(x.item) != null).ToList();
            }
        }

        /// <summary>
        /// Expands skills against the catalog's filtered NSkill list, then drops any result whose
        /// GUID does not resolve in the catalog. That also removes untagged Ids that point nowhere.
        /// </summary>
        public List<SkillInfo> FiltererdavailableSkills
        {
            get
            {
                return GetAvailableSkillInfoAllList(Catalog.sInstance.getFilteredItemList<NSkill>().Cast<RomItem>().ToList())
                    .Where(x => Catalog.sInstance.getItemFromGuid(x.skill) != null).ToList();
            }
        }

        /// <summary>
        /// Auto-properties written in this order inside the sound section of the stream and
        /// remapped one by one in ChangeId. Their default is Guid.Empty.
        /// </summary>
        public Guid WalkGroundSE { get; set; }
        public Guid WalkWaterSE { get; set; }
        public Guid WalkSandSE { get; set; }
        public Guid WalkStoneSE { get; set; }
        public Guid WalkSnowSE { get; set; }
        public Guid WalkMetalSE { get; set; }
        public Guid JumpSE { get; set; }
        public Guid OnTheGroundSE { get; set; }
        public Guid CrashWallSE { get; set; }
        public Guid HealHPSE { get; set; }
        public Guid HealMPSE { get; set; }
        public Guid LevelUpSE { get; set; }
        public Guid UseSkillAttackSE { get; set; }
        public Guid UseSkillHealSE { get; set; }
        public Guid UseSkillAddConditionSE { get; set; }
        public Guid UseSkillDeleteConditionSE { get; set; }
        public Guid UseSkillStatusUpSE { get; set; }
        public Guid UseSkillStatusDownSE { get; set; }

        #region Obsolete Serialize membere. backward compatibility
        /// <summary>
        /// Still written and read by the binary stream. level, maxLevel and levelGrowthRate also
        /// feed CBLevelData.
        /// </summary>
        public int level = 1;
        /// <summary>
        /// levelGrowthRate drives Party.InitializeLevelUpExpList, both in the constructor and in
        /// load when no explicit table was stored. Only the value 5 makes save write the table
        /// itself.
        /// </summary>
        public int levelGrowthRate = 2;

        /// <summary>
        /// Default growth parameters until a Hero or Monster copy or a load replaces them.
        /// InitializeStatusParam picks these by status key when it builds StatusParam.
        /// </summary>
        public GrowthParam mpParam = new GrowthParam();
        public GrowthParam hpParam = new GrowthParam(30, 5, 1.01f);
        public GrowthParam powerParam = new GrowthParam();
        public GrowthParam magicParam = new GrowthParam();
        public GrowthParam vitalityParam = new GrowthParam();
        public GrowthParam speedParam = new GrowthParam();
        public GrowthParam recoveryParam = new GrowthParam(0, 0, 1.01f);
        public GrowthParam dexterityParam = new GrowthParam(95, 0, 1.01f);
        /// <summary>
        /// Its start value is stored in two places. The leading block of the stream holds 100 minus
        /// start, and a later section holds start directly along with its growth values.
        /// </summary>
        public GrowthParam poisonDamageReductionPercentParam = new GrowthParam(0, 0, 1.01f);

        /// <summary>
        /// Rebuilt by InitializeStatusParam or read from the stream as one chunk. If a stream ends
        /// just before it, load rebuilds it from the current catalog's settings instead.
        /// </summary>
        public StatusParam StatusParam { get; set; } = new StatusParam(true);

        /// <summary>
        /// Written as a chunk just before flavorTexts. ConvertOldEquipmentSettings copies the
        /// separate legacy equipment fields into it.
        /// </summary>
        public EquipParam EquipParam { get; set; } = new EquipParam();

        public int evolutionLevel = 1;

        public int encountType = 1;
        /// <summary>キャストを倒したときに報酬やSE再生を行うか</summary>
        public bool encountReward = true;

        /// <summary> 弾発射で発射する弾の数 </summary>
        public int bulletShotNum = 1;

        /// <summary>
        /// Stored as a float right after the formula text; a stream that ends earlier leaves 0.5.
        /// </summary>
        public float invincibleTime = 0.5f;
        #endregion

        /// <summary>
        /// Exactly two accessory slots. load fills at most two, and ConvertOldEquipmentSettings
        /// maps every slot id after the fourth onto index minus four.
        /// </summary>
        public List<Guid> equipAccessory = new List<Guid>(Enumerable.Repeat(Guid.Empty, 2));

        /// <summary>
        /// Six lock entries indexed like fixEquipments and the loop in ConvertOldEquipmentSettings.
        /// The Hero constructor writes one entry per hero flag.
        /// </summary>
        public List<EquipFixType> equipFixed = new List<EquipFixType>(Enumerable.Repeat(EquipFixType.NOT_FIX, 6));

        /// <summary>
        /// availableItems, dropItems and availableSkills are written as counted chunk lists in the
        /// leading block. load appends to them without clearing them first.
        /// </summary>
        public List<ItemInfo> availableItems = new List<ItemInfo>();
        public List<DropInfo> dropItems = new List<DropInfo>();

        public List<SkillInfo> availableSkills = new List<SkillInfo>();

        /// <summary>
        /// battleCommands is stored twice: first capped at MAX_BATTLECOMMAND_OLD entries, then
        /// whole near the end. load keeps the whole copy when the stream reaches it.
        /// </summary>
        public List<CommandInfo> battleCommands = new List<CommandInfo>();
        public List<CommandInfo> extendCommands = new List<CommandInfo>();
        /// <summary>
        /// After EnsureAISheets, battleActions and aiSheets[0].actions are the same list object, so
        /// an edit made through either name shows in the other.
        /// </summary>
        public List<ActionInfo> battleActions = new List<ActionInfo>();
        public List<AISheet> aiSheets = new List<AISheet>();

        /// <summary>
        /// Builds a map from item GUID to enabled flag, using untagged entries only. The foreach
        /// casts each element to AvailableItemInfo, so any other IAvailableInfo type throws
        /// InvalidCastException. Two untagged entries for the same item make Dictionary.Add throw.
        /// </summary>
        internal Dictionary<Guid, bool> availableItemsList
        {
            get
            {
                Dictionary<Guid, bool> ret = new Dictionary<Guid, bool>();
                foreach (AvailableItemInfo item in this.AvailableItemInfoList)
                {
                    if (item.TargetTags == null)
                    {
                        ret.Add(item.item, item.enabled);
                    }
                }
                return ret;
            }
        }

        /// <summary> battleCommands からコマンドのGUIDを取り出す </summary>
        [YamlIgnore]
        public List<Guid> battleCommandList
        {
            // Command entries with an Empty GUID are skipped, so the result can be shorter than
            // battleCommands.
            get
            {
                var list = new List<Guid>();
                foreach (var item in this.battleCommands)
                {
                    if (item.command != Guid.Empty)
                    {
                        list.Add(item.command);
                    }
                }
                return list;
            }
        }

        /// <summary> extendCommands からコマンドのGUIDを取り出す </summary>
        [YamlIgnore]
        public List<Guid> extendCommandList
        {
            // Same filtering as battleCommandList, applied to extendCommands.
            get
            {
                var list = new List<Guid>();
                foreach (var item in this.extendCommands)
                {
                    if (item.command != Guid.Empty)
                    {
                        list.Add(item.command);
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Always returns six flags and reads equipFixed[0] through equipFixed[5], so equipFixed
        /// must hold at least six entries. NOT_FIX and NOT_ALLOW_EMPTY both map to false.
        /// </summary>
        [YamlIgnore]
        /// <summary> equipFixed から fEquipments を取り出す </summary>
        public bool[] fixEquipments
        {
            get
            {
                var fix = new bool[6];
                for (int i = 0; i < 6; ++i)
                {
                    fix[i] = equipFixed[i] == EquipFixType.FIX;
                }
                return fix;
            }
        }

        /// <summary>
        /// The four named slots are stored as separate GUIDs after the bullet settings.
        /// ConvertOldEquipmentSettings maps them to EquipParam slots 0 to 3.
        /// </summary>
        [YamlIgnore]
        public Guid EquipWeapon { get { return equipWeapon; } set { equipWeapon = value; } }
        public Guid equipWeapon = Guid.Empty;

        [YamlIgnore]
        public Guid EquipArm { get { return equipArm; } set { equipArm = value; } }
        public Guid equipArm = Guid.Empty;

        [YamlIgnore]
        public Guid EquipHead { get { return equipHead; } set { equipHead = value; } }
        public Guid equipHead = Guid.Empty;

        [YamlIgnore]
        public Guid EquipBody { get { return equipBody; } set { equipBody = value; } }
        public Guid equipBody = Guid.Empty;

        [YamlIgnore]
        public List<Guid> EquipAccessory { get { return equipAccessory; } set { equipAccessory = value; } }

        [YamlIgnore]
        public List<EquipFixType> EquipFixed { get { return equipFixed; } set { equipFixed = value; } }

        [YamlIgnore]
        public bool UsePictBook
        {
            get { return this.usePictBook; }
            set { this.usePictBook = value; }
        }

        [YamlIgnore]
        public Guid PictBookCast
        {
            get { return this.pictBookCast; }
            set { this.pictBookCast = value; }
        }

        [YamlIgnore]
        public List<string> Habitats
        {
            get { return habitats; }
            set { habitats = value; }
        }

        [YamlIgnore]
        public bool ProhibitReplacement
        {
            get { return prohibitReplacement; }
            set { prohibitReplacement = value; }
        }

        /// <summary>
        /// The getter prefers graphic3d when it is set, but the setter writes only graphic. Setting
        /// this while graphic3d is non-empty therefore leaves the getter's result unchanged.
        /// </summary>
        [YamlIgnore]
        public Guid Graphic
        {
            get
            {
                if (graphic3d != Guid.Empty) return graphic3d;
                return graphic;
            }
            set
            {
                graphic = value;
            }
        }

        [YamlIgnore]
        public Guid Graphics3D { get { if (graphic3d != Guid.Empty) return graphic3d; else return graphic; } }

        /// <summary>
        /// Raw int view of casttype; the setter casts any int without checking it against the
        /// enum's members.
        /// </summary>
        [YamlIgnore]
        public int Type
        { 
            get { return (int)casttype; } 
            set { casttype = (CastType)value; }
        }

        /// <summary>
        /// Resolves a face GUID. For a SliceAnimationSet it returns the texture of the first item
        /// named faceMotionName, otherwise the first item's texture, or null for an empty set. Any
        /// other catalog item is returned when it is a Texture, and null otherwise. The as casts
        /// also give null when the chosen resource is not a Texture.
        /// </summary>
        public static Texture getFaceResource(Catalog inCatalog, Guid inFaceId)
        {
            var rom = inCatalog.getItemFromGuid(inFaceId);
            var motion = rom as SliceAnimationSet;
            if (motion != null)
            {
                var items = motion.items;
                foreach(var item in items)
                {
                    if(item.name == faceMotionName)
                    {
                        return item.texture.getResource() as Texture;
                    }
                }
                if (items.Count <= 0)
                {
                    return null;
                }
                return (items[0].texture.getResource() as Texture);
            }
            return rom as Texture;
        }

        public Texture getFaceResource(Catalog inCatalog)
        {
            return getFaceResource(inCatalog, this.face);
        }

        [YamlIgnore]
        public string Description { get { return this.description; } set { this.description = value; } }

        [YamlIgnore]
        public int Level { get { return this.level; } set { this.level = value; } }

        [YamlIgnore]
        public int LevelGrowthRate { get { return levelGrowthRate; } set { levelGrowthRate = value; } }

        /// <summary>
        /// Each stat exposes its GrowthParam's start as an int and its growth and growthRate as
        /// floats. Editors therefore reach the same values that save writes and that
        /// InitializeStatusParam reads.
        /// </summary>
        [YamlIgnore]
        public int MP { get { return this.mpParam.start; } set { this.mpParam.start = value; } }
        [YamlIgnore]
        public float MPGrowth { get { return this.mpParam.growth; } set { this.mpParam.growth = value; } }
        [YamlIgnore]
        public float MPGrowthRate { get { return this.mpParam.growthRate; } set { this.mpParam.growthRate = value; } }

        [YamlIgnore]
        public int HP { get { return this.hpParam.start; } set { this.hpParam.start = value; } }
        [YamlIgnore]
        public float HPGrowth { get { return this.hpParam.growth; } set { this.hpParam.growth = value; } }
        [YamlIgnore]
        public float HPGrowthRate { get { return this.hpParam.growthRate; } set { this.hpParam.growthRate = value; } }

        [YamlIgnore]
        public int Power { get { return this.powerParam.start; } set { this.powerParam.start = value; } }
        [YamlIgnore]
        public float PowerGrowth { get { return this.powerParam.growth; } set { this.powerParam.growth = value; } }
        [YamlIgnore]
        public float PowerGrowthRate { get { return this.powerParam.growthRate; } set { this.powerParam.growthRate = value; } }

        [YamlIgnore]
        public int Magic { get { return this.magicParam.start; } set { magicParam.start = value; } }
        [YamlIgnore]
        public float MagicGrowth { get { return this.magicParam.growth; } set { magicParam.growth = value; } }
        [YamlIgnore]
        public float MagicGrowthRate { get { return this.magicParam.growthRate; } set { magicParam.growthRate = value; } }

        [YamlIgnore]
        public int Vitality { get { return this.vitalityParam.start; } set { this.vitalityParam.start = value; } }
        [YamlIgnore]
        public float VitalityGrowth { get { return this.vitalityParam.growth; } set { this.vitalityParam.growth = value; } }
        [YamlIgnore]
        public float VitalityGrowthRate { get { return this.vitalityParam.growthRate; } set { this.vitalityParam.growthRate = value; } }

        [YamlIgnore]
        public int Speed { get { return this.speedParam.start; } set { this.speedParam.start = value; } }
        [YamlIgnore]
        public float SpeedGrowth { get { return this.speedParam.growth; } set { this.speedParam.growth = value; } }
        [YamlIgnore]
        public float SpeedGrowthRate { get { return this.speedParam.growthRate; } set { this.speedParam.growthRate = value; } }

        [YamlIgnore]
        public int Recovery { get { return this.recoveryParam.start; } set { this.recoveryParam.start = value; } }
        [YamlIgnore]
        public float RecoveryGrowth { get { return this.recoveryParam.growth; } set { this.recoveryParam.growth = value; } }
        [YamlIgnore]
        public float RecoveryGrowthRate { get { return this.recoveryParam.growthRate; } set { this.recoveryParam.growthRate = value; } }

        [YamlIgnore]
        public int Dexterity { get { return this.dexterityParam.start; } set { this.dexterityParam.start = value; } }
        [YamlIgnore]
        public float DexterityGrowth { get { return this.dexterityParam.growth; } set { this.dexterityParam.growth = value; } }
        [YamlIgnore]
        public float DexterityGrowthRate { get { return this.dexterityParam.growthRate; } set { this.dexterityParam.growthRate = value; } }

        /// <summary>
        /// This wrapper exposes start directly; only the leading block of the binary stream stores
        /// the value as 100 minus start.
        /// </summary>
        [YamlIgnore]
        public int PoisonDamageReductionPercent { get { return this.poisonDamageReductionPercentParam.start; } set { this.poisonDamageReductionPercentParam.start = value; } }
        [YamlIgnore]
        public float PoisonDamageReductionPercentGrowth { get { return this.poisonDamageReductionPercentParam.growth; } set { this.poisonDamageReductionPercentParam.growth = value; } }
        [YamlIgnore]
        public float PoisonDamageReductionPercentGrowthRate { get { return this.poisonDamageReductionPercentParam.growthRate; } set { this.poisonDamageReductionPercentParam.growthRate = value; } }

        [YamlIgnore]
        public int EXP { get { return this.exp; } set { this.exp = value; } }

        [YamlIgnore]
        public Guid FixedSkill { get { return this.fixedSkill; } set { fixedSkill = value; } }

        [YamlIgnore]
        public Guid Job { get { return this.job; } set { job = value; } }

        [YamlIgnore]
        public Guid SideJob { get { return this.sideJob; } set { sideJob = value; } }

        [YamlIgnore]
        public int Money { get { return this.money; } set { money = value; } }

        [YamlIgnore]
        public int MaxLevel { get { return this.maxLevel; } set { this.maxLevel = value; } }

        [YamlIgnore]
        public int EvolutionLevel { get { return this.evolutionLevel; } set { this.evolutionLevel = value; } }

        [YamlIgnore]
        public Guid EvolutionItem { get { return this.evolutionItem; } set { evolutionItem = value; } }

        [YamlIgnore]
        public Guid EvolutionVisual { get { return this.evolutionVisual; } set { evolutionVisual = value; } }

        [YamlIgnore]
        public int EncountType { get { return this.encountType; } set { this.encountType = value; } }

        /// <summary>
        /// Int view of aiPattern, cast without validation in either direction.
        /// </summary>
        [YamlIgnore]
        public int AiPattern
        {
            get { return (int)this.aiPattern; }
            set { this.aiPattern = (AIPattern)value; }
        }
        [YamlIgnore]
        public bool VisibleWhenKO
        {
            get { return visibleWhenKO; }
            set { visibleWhenKO = value; }
        }

        [YamlIgnore]
        public bool BulletAppearFloating
        {
            get { return bulletAppearFloating; }
            set { bulletAppearFloating = value; }
        }

        [YamlIgnore]
        public bool BulletIgnoreCollision
        {
            get { return bulletIgnoreCollision; }
            set { bulletIgnoreCollision = value; }
        }

        [YamlIgnore]
        public bool BulletIgnoreSameTypeCollision
        {
            get { return this.bulletIgnoreSameTypeCollision; }
            set { this.bulletIgnoreSameTypeCollision = value; }
        }
        /// <summary>
        /// Stored as an int but exposed as a flag: any nonzero value reads true, and setting writes
        /// 1 or 0. A stored 2 reads true and becomes 1 if written back through this property.
        /// </summary>
        [YamlIgnore]
        public bool BulletGeneratePriorty
        {
            get { return bulletGeneratePriorty != 0; }
            set { bulletGeneratePriorty = value ? 1 : 0; }
        }

        [YamlIgnore]
        public Guid BulletShotSE
        {
            get { return bulletShotSE; }
            set { bulletShotSE = value; }
        }

        [YamlIgnore]
        public int BulletMaxNum
        {
            get { return bulletMaxNum; }
            set { bulletMaxNum = value; }
        }
        /// <summary>
        /// load raises any stored value below 1 to 1, so 0 or a negative count does not survive a
        /// reload.
        /// </summary>
        [YamlIgnore]
        public int BulletShotNum
        { 
            get { return bulletShotNum; }
            set { bulletShotNum = value; }
        }

        [YamlIgnore]
        public float BulletShotInterval
        {
            get { return bulletShotInterval; }
            set { bulletShotInterval = value; }
        }

        [YamlIgnore]
        public bool BulletRapidFire
        {
            get { return bulletRapidFire; }
            set { bulletRapidFire = value; }
        }

        [YamlIgnore]
        public float InvincibleTime
        {
            get { return invincibleTime; }
            set { invincibleTime = value; }
        }

        [YamlIgnore]
        public bool UseUniqueName
        {
            get { return useUniqueName; }
            set { useUniqueName = value; }
        }

        [YamlIgnore]
        public bool BulletNoDamage
        {
            get { return bulletNoDamage; }
            set { bulletNoDamage = value; }
        }

        [YamlIgnore]
        public int BulletDelWalkCount
        {
            get { return bulletDelWalkCount; }
            set { bulletDelWalkCount = value; }
        }

        [YamlIgnore]
        public float BulletDelTime
        {
            get { return bulletDelTime; }
            set { bulletDelTime = value; }
        }

        [YamlIgnore]
        public bool BulletDelCollisionNone
        {
            get { return bulletDelCollisionNone; }
            set { bulletDelCollisionNone = value; }
        }

        [YamlIgnore]
        public bool BulletDelCollisionHero
        {
            get { return bulletDelCollisionHero; }
            set { bulletDelCollisionHero = value; }
        }

        [YamlIgnore]
        public bool BulletDelCollisionMonster
        {
            get { return bulletDelCollisionMonster; }
            set { bulletDelCollisionMonster = value; }
        }

        [YamlIgnore]
        public bool BulletDelCollisionMap
        {
            get { return bulletDelCollisionMap; }
            set { bulletDelCollisionMap = value; }
        }

        [YamlIgnore]
        public bool BulletDelOutOfScreen
        {
            get { return bulletDelOutOfScreen; }
            set { bulletDelOutOfScreen = value; }
        }

        /// <summary>
        /// Written and read in the fixed order of save and load. bulletNoDamage,
        /// bulletIgnoreSameTypeCollision and useUniqueName are stored at separate, later positions.
        /// </summary>
        public bool bulletAppearFloating;
        public bool bulletIgnoreCollision;
        public bool bulletIgnoreSameTypeCollision;
        public int bulletGeneratePriorty;
        public Guid bulletShotSE = Guid.Empty;
        public int bulletMaxNum;
        public float bulletShotInterval;
        public bool bulletRapidFire;
        public bool useUniqueName;
        public int bulletDelWalkCount;
        public float bulletDelTime;
        public bool bulletDelCollisionNone;
        public bool bulletDelCollisionHero;
        public bool bulletDelCollisionMonster;
        public bool bulletDelCollisionMap;
        public bool bulletDelOutOfScreen;

        /// <summary> ダメージ処理無し </summary>
        public bool bulletNoDamage = false;

        /// 攻撃SE
        private List<Guid> attackSEs = new List<Guid>(MaxAttackSE);
        /// <summary>
        /// The constructor adds four Empty slots, and load pads up to this count. A longer stored
        /// list is kept as it is.
        /// </summary>
        private const int MaxAttackSE = 4;

        /// 被ダメージSE
        private List<Guid> damageSEs = new List<Guid>(MaxDamageSE);
        /// <summary>
        /// Same padding rule as MaxAttackSE, applied to the damage sounds.
        /// </summary>
        private const int MaxDamageSE = 4;

        #region Status parameter. hide it from yaml save data.
        /// <summary>
        /// Replacing either list removes the four-slot padding until the next load; save writes
        /// whatever count the list holds.
        /// </summary>
        [YamlIgnore]
        public List<Guid> AttackSEs
        {
            get { return attackSEs; }
            set { attackSEs = value; }
        }
        
        [YamlIgnore]
        public List<Guid> DamageSEs
        {
            get { return damageSEs; }
            set { damageSEs = value; }
        }

        /// <summary>
        /// Caps only the first battle-command list in save. For example, seven commands write five
        /// entries there and all seven in the later full list.
        /// </summary>
        private const int MAX_BATTLECOMMAND_OLD = 5;

        /// <summary>
        /// Created by the constructor with this cast as its owner, and written or read as a chunk
        /// right after EquipParam. GetFlavorText reads from it.
        /// </summary>
        [Localizable(LocalizableTargetKind.IndexedStringCollection, StartIndex = 1)]
        public FlavorTexts flavorTexts;

        /// <summary> ゲームで使われる拡張データ </summary>
        public Mellero.Common.common.TaggedData ext = new Mellero.Common.common.TaggedData();
        #endregion

        /// <summary>
        /// Sets up the fixed-size defaults the rest of the class indexes into: one defence entry
        /// and one resistance entry per predefined kind, four attack and four damage sound slots,
        /// and four habitats. It also builds an experience table from levelGrowthRate, and a status
        /// table when a catalog instance exists.
        /// </summary>
        public Cast()
        {
            for (byte i = 0; i < Attribute.predefinedAttributes.Length; i++)
            {
                AttributeInfo attrDefense = new AttributeInfo();
                attrDefense.attribute = Attribute.predefinedAttributes[i];
                attrDefense.value = 0;

                this.attrDefenceList.Add(attrDefense);
            }

            for (int i = 0; i < Condition.predefinedConditions.Length; ++i)
            {
                ConditionInfo resistant = new ConditionInfo();
                resistant.condition = Condition.predefinedConditions[i];
                resistant.value = 0;

                this.resistantList.Add(resistant);
            }

            // Copies whatever guId holds once base construction has run. The Hero and Monster
            // constructors overwrite it with the source record's GUID.
            this.pictBookCast = this.guId;
                

            for (int i = 0; i < MaxAttackSE; ++i)
                attackSEs.Add(Guid.Empty);
            for (int i = 0; i < MaxDamageSE; ++i)
                damageSEs.Add(Guid.Empty);
            for (int i = 0; i < MaxHabitat; ++i)
                habitats.Add(string.Empty);

            // Must run before InitializeStatusParam, because that call sizes each stat's value
            // list by LevelUpExpList.Count.
            Party.InitializeLevelUpExpList(levelGrowthRate, LevelUpExpList);

            // With no catalog instance, the null argument makes InitializeStatusParam return at
            // once and leaves StatusParam as constructed.
            InitializeStatusParam(Catalog.sInstance?.getGameSettings());

            // load overwrites this only when the stream reaches the invincibleTime section.
            maxLevel = GameData.Hero.MAX_LEVEL;
            flavorTexts = new FlavorTexts(this);
        }

        /// <summary> from hero </summary>
        public Cast(Hero rom, Catalog catalog) : this()
        {
            // Runs after this(), so the defaults are overwritten field by field. The cast takes
            // the hero's GUID as both srcGuid and its own guId.
            this.srcGuid = rom.guId;
            this.guId = rom.guId;
            //キャストのキーになる、敵の元データのGUIDを維持するため、ヒーロー側のGUIDをキャストGUIDにする
            this.pictBookCast = rom.guId;
            this.casttype = CastType.ALLY;
            this.name = rom.name;
            this.face = rom.face;
            this.graphic = rom.graphic;
            // Both graphic fields get the hero's 2D graphic, so Graphic and Graphics3D both return
            // it.
            this.graphic3d = rom.graphic;
            this.description = rom.description;
            this.eventRef = rom.eventRef;

            this.level = rom.level;
            this.levelGrowthRate = rom.levelGrowthRate;
            this.mpParam.start = rom.mpParam.start;
            this.mpParam.growth = rom.mpParam.growth;
            this.mpParam.growthRate = rom.mpParam.growthRate;
            this.hpParam.start = rom.hpParam.start;
            this.hpParam.growth = rom.hpParam.growth;
            this.hpParam.growthRate = rom.hpParam.growthRate;
            this.powerParam.start = rom.powerParam.start;
            this.powerParam.growth = rom.powerParam.growth;
            this.powerParam.growthRate = rom.powerParam.growthRate;
            this.magicParam.start = rom.magicParam.start;
            this.magicParam.growth = rom.magicParam.growth;
            this.magicParam.growthRate = rom.magicParam.growthRate;
            this.vitalityParam.start = rom.vitalityParam.start;
            this.vitalityParam.growth = rom.vitalityParam.growth;
            this.vitalityParam.growthRate = rom.vitalityParam.growthRate;
            this.speedParam.start = rom.speedParam.start;
            this.speedParam.growth = rom.speedParam.growth;
            this.speedParam.growthRate = rom.speedParam.growthRate;
            // Integer division truncates before the multiply. A source value of 10 gives 100 - 100
            // = 0, 15 also gives 0, and 5 gives 100 - 0 = 100.
            this.poisonDamageReductionPercentParam.start = 100 - ((rom.poisonDamegePercent / 10) * 100);
            // true becomes YES (1) and false becomes NO (0).
            this.moveForward = (MoveForwardType)(rom.moveForward ? 1 : 0);

            this.equipWeapon = rom.equipments.weapon;
            this.equipArm = rom.equipments.shield;
            this.equipHead = rom.equipments.head;
            this.equipBody = rom.equipments.body;
            this.equipAccessory[0] = rom.equipments.accessory[0];
            this.equipAccessory[1] = rom.equipments.accessory[1];

            // Indexes equipFixed with the hero's flags, so the hero array must not have more than
            // six entries. false writes 0, which is NOT_FIX.
            for (int i = 0; i < rom.fixEquipments.Length; i++)
                this.equipFixed[i] = rom.fixEquipments[i] ? EquipFixType.FIX : 0;

            foreach (KeyValuePair<Guid, bool> iterator in rom.availableItemsList)
            {
                var iteration = new ItemInfo();
                iteration.item = iterator.Key;
                iteration.enabled = iterator.Value;
                availableItems.Add(iteration);
            }

            // Each learned skill is recorded three ways: a SkillInfo in availableSkills, plus one
            // shared AvailableSkillInfo placed in both newer lists.
            foreach (var iterator in rom.skillLearnLevelsList)
            {
                var iteration = new SkillInfo();
                iteration.skill = iterator.skill;
                iteration.level = iterator.level;
                availableSkills.Add(iteration);
                var available = new AvailableSkillInfo();
                available.skill = iteration.skill;
                available.level = iteration.level;
                AvailableSkillList.Add(available);
                AvailableSkillInfoList.Add(available);
            }

            foreach (Guid iterator in rom.battleCommandList)
            {
                var iteration = new CommandInfo();
                iteration.command = iterator;
                battleCommands.Add(iteration);
            }

            // Finds or creates the talk event for this cast. The returned event is discarded, and
            // only the updates to eventRef and the event's CastGuid matter here.
            this.getSourceEvent(catalog);

            // Runs again with the given catalog's settings, so the status table is built after the
            // stats above are copied rather than from the defaults used by this().
            InitializeStatusParam(catalog.getGameSettings());
        }

        /// <summary> from monster </summary>
        public Cast(Monster rom, Catalog catalog) : this()
        {
            // Same pattern as the Hero constructor, except that the cast becomes an enemy and
            // takes attack effect, experience, money, resistances and drops from the monster.
            this.srcGuid = rom.guId;
            this.guId = rom.guId;
            this.pictBookCast = rom.guId;
            this.casttype = CastType.ENEMY;
            this.name = rom.name;
            // The monster graphic doubles as the face, so getFaceResource resolves it like any
            // other face GUID.
            this.face = rom.graphic;
            this.graphic = rom.graphic;
            this.graphic3d = rom.graphic3d;
            this.description = rom.description;
            this.attackEffect = rom.attackEffect;
            this.eventRef = rom.eventRef;

            // Only start values are copied, and growth fields keep their defaults. attack, defense
            // and evasion map onto power, vitality and recovery.
            this.mpParam.start = rom.magicpoint;
            this.hpParam.start = rom.hitpoint;
            this.powerParam.start = rom.attack;
            this.magicParam.start = rom.magic;
            this.vitalityParam.start = rom.defense;
            this.speedParam.start = rom.speed;
            this.exp = rom.exp;
            this.recoveryParam.start = rom.evasion;
            this.dexterityParam.start = rom.dexterity;
            // Same truncating formula as the Hero constructor: a source value of 10 gives 0, and a
            // value below 10 gives 100.
            this.poisonDamageReductionPercentParam.start = 100 - (rom.poisonDamegePercent / 10 * 100);
            this.money = rom.money;
            this.moveForward = (MoveForwardType)(rom.moveForward ? 1 : 0);
            // These go through the index accessors, so each value lands on an entry seeded by the
            // constructor. G, H, resistant7 and resistant8 are not set.
            this.attrADefense = rom.attrADefense;
            this.attrBDefense = rom.attrBDefense;
            this.attrCDefense = rom.attrCDefense;
            this.attrDDefense = rom.attrDDefense;
            this.attrEDefense = rom.attrEDefense;
            this.attrFDefense = rom.attrFDefense;
            this.poisonResistant = rom.poisonResistant;
            this.sleepResistant = rom.sleepResistant;
            this.paralysisResistant = rom.paralysisResistant;
            this.confuseResistant = rom.confusionResistant;
            this.fascinationResistant = rom.fascinationResistant;
            this.deathResistant = rom.deathResistant;

            this.encountType = rom.encountType;
            this.aiPattern = rom.aiPattern;

            // Two fixed drop slots, A then B. A slot with an Empty item GUID is skipped, so
            // dropItems gains zero to two entries, and the (int) cast truncates any fractional
            // percent.
            for (int i = 0; i < 2; i++)
            {
                DropInfo info = new DropInfo();
                info.item = i == 0 ? rom.dropItemA : rom.dropItemB;
                info.percent = (int)(i == 0 ? rom.dropItemAPercent : rom.dropItemBPercent);
                if (info.item == Guid.Empty)
                {
                    continue;
                }
                this.dropItems.Add(info);
            }

            // Copies each action pattern field by field into battleActions; EnsureAISheets then
            // wraps the list in a sheet.
            foreach (Monster.ActionPattern iterator in rom.actionList)
            {
                var iteration = new ActionInfo();
                iteration.turn = iterator.turn;
                iteration.minHPPercent = iterator.minHPPercent;
                iteration.maxHPPercent = iterator.maxHPPercent;
                iteration.type = iterator.action;
                iteration.refByAction = iterator.refByAction;
                iteration.option = iterator.option;
                this.battleActions.Add(iteration);
            }
            // aiSheets is still empty here, so this makes a first sheet that shares the copied
            // action list.
            this.EnsureAISheets();

            this.getSourceEvent(catalog);

            InitializeStatusParam(catalog.getGameSettings());
        }

        /// <summary>
        /// Rebuilds StatusParam from the settings' status list. Each known key picks one growth
        /// parameter, and Party.InitializeGrowthParamList fills its value list up to
        /// LevelUpExpList.Count entries. The pair is stored under the info's guId. Unknown keys are
        /// skipped, and null settings or a null list leave StatusParam untouched instead of
        /// clearing it.
        /// </summary>
        public void InitializeStatusParam(GameSettings inGameSettings)
        {
            if (inGameSettings?.CastStatusParamInfoList == null)
                return;

            // Clearing first means a second call does not keep entries from earlier settings.
            this.StatusParam.Clear();
            foreach (var info in inGameSettings.CastStatusParamInfoList)
            {
                GrowthParam param;
                switch (info.Key)
                {
                    case "mhp":
                        param = this.hpParam;
                        break;
                    case "mmp":
                        param = this.mpParam;
                        break;
                    case "atk":
                        param = this.powerParam;
                        break;
                    case "def":
                        param = this.vitalityParam;
                        break;
                    case "mgc":
                        param = this.magicParam;
                        break;
                    case "spd":
                        param = this.speedParam;
                        break;
                    case "dex":
                        param = this.dexterityParam;
                        break;
                    case "rcv":
                        param = this.recoveryParam;
                        break;
                    case "pdrr":
                        param = this.poisonDamageReductionPercentParam;
                        break;
                    // A key not in this switch gets no entry; continue moves to the next info and
                    // skips the add below.
                    default:
                        continue;
                }

                var values = new List<int>();
                Party.InitializeGrowthParamList(param, 0, values, LevelUpExpList.Count);
                this.StatusParam.ParamDic.Add(info.guId, new Tuple<GrowthParam, List<int>>(param, values));
            }
        }


        /// <summary>
        /// Returns the event named by eventRef. If the lookup fails or finds something other than
        /// an Event, it creates a talk-triggered event through EventUtil.createCast and stores its
        /// GUID. In both cases the event's CastGuid is set to this cast's guId, so call it after
        /// guId is final, as both copying constructors do.
        /// </summary>
        public Rom.Event getSourceEvent(Catalog catalog)
        {
            var ev = catalog.getItemFromGuid(this.eventRef) as Rom.Event;

            if (ev == null)
            {
                ev = EventUtil.createCast(this, catalog, Script.Trigger.TALK);

                this.eventRef = ev.guId;
            }

            // Castと紐付け
            ev.CastGuid = this.guId;

            return ev;
        }

        /// <summary>
        /// Guarantees at least one AI sheet and makes battleActions the same list object as the
        /// first sheet's actions. With no sheets, the current battleActions becomes the new sheet's
        /// list. With sheets already present, the earlier battleActions list is replaced by the
        /// first sheet's actions.
        /// </summary>
        public void EnsureAISheets()
        {
            if (this.aiSheets.Count == 0)
            {
                var sheet = new AISheet();
                sheet.actions = this.battleActions;
                this.aiSheets.Add(sheet);
            }
            this.battleActions = this.aiSheets[0].actions;
        }

        #region Serialize
        /// <summary>
        /// Writes the base fields, then this cast, in a fixed order that load reads back one for
        /// one. Several values are written twice: once in the leading block and again in later
        /// sections, which load prefers when the stream reaches them.
        /// </summary>
        override public void save(System.IO.BinaryWriter writer)
        {
            base.save(writer);

            writer.Write(this.srcGuid.ToByteArray());
            writer.Write(this.face.ToByteArray());
            writer.Write(this.graphic.ToByteArray());
            writer.Write(this.graphic3d.ToByteArray());
            // BinaryWriter prefixes the string with its length, which ReadString in load relies
            // on.
            writer.Write(this.description);
            writer.Write(this.scriptOnNew.ToByteArray());
            writer.Write(this.attackEffect.ToByteArray());
            writer.Write(this.deathEffect.ToByteArray());
            writer.Write(this.eventRef.ToByteArray());
            writer.Write(this.level);
            writer.Write(this.levelGrowthRate);
            writer.Write(this.mpParam.start);
            writer.Write(this.mpParam.growth);
            writer.Write(this.mpParam.growthRate);
            writer.Write(this.hpParam.start);
            writer.Write(this.hpParam.growth);
            writer.Write(this.hpParam.growthRate);
            writer.Write(this.powerParam.start);
            writer.Write(this.powerParam.growth);
            writer.Write(this.powerParam.growthRate);
            writer.Write(this.magicParam.start);
            writer.Write(this.magicParam.growth);
            writer.Write(this.magicParam.growthRate);
            writer.Write(this.vitalityParam.start);
            writer.Write(this.vitalityParam.growth);
            writer.Write(this.vitalityParam.growthRate);
            writer.Write(this.speedParam.start);
            writer.Write(this.speedParam.growth);
            writer.Write(this.speedParam.growthRate);
            writer.Write(this.exp);
            writer.Write(this.recoveryParam.start);
            writer.Write(this.dexterityParam.start);
            // Stored as 100 minus the reduction start, and load reverses it. A start of 30 goes
            // out as 70 and comes back as 100 - 70 = 30.
            writer.Write(100 - this.poisonDamageReductionPercentParam.start);
            writer.Write(this.fixedSkill.ToByteArray());
            writer.Write(this.job.ToByteArray());
            writer.Write(this.sideJob.ToByteArray());
            writer.Write(this.money);
            // The eight lettered defences and eight resistances go through the index accessors, so
            // an absent entry is written as 0.
            writer.Write(this.attrADefense);
            writer.Write(this.attrBDefense);
            writer.Write(this.attrCDefense);
            writer.Write(this.attrDDefense);
            writer.Write(this.attrEDefense);
            writer.Write(this.attrFDefense);
            writer.Write(this.attrGDefense);
            writer.Write(this.attrHDefense);
            writer.Write(this.poisonResistant);
            writer.Write(this.sleepResistant);
            writer.Write(this.paralysisResistant);
            writer.Write(this.confuseResistant);
            writer.Write(this.fascinationResistant);
            writer.Write(this.deathResistant);
            writer.Write(this.resistant7);
            writer.Write(this.resistant8);
            writer.Write(this.evolutionLevel);
            writer.Write(this.evolutionItem.ToByteArray());
            writer.Write(this.evolutionVisual.ToByteArray());
            writer.Write(this.encountType);
            writer.Write(this.encountReward);
            writer.Write((int)this.aiPattern);
            writer.Write(bulletAppearFloating);
            writer.Write(bulletIgnoreCollision);
            writer.Write(bulletGeneratePriorty);

            writer.Write(bulletShotSE.ToByteArray());
            writer.Write(bulletMaxNum);
            writer.Write(bulletShotNum);
            writer.Write(bulletShotInterval);

            writer.Write(bulletRapidFire);
            writer.Write(bulletDelWalkCount);
            writer.Write(bulletDelTime);
            writer.Write(bulletDelCollisionNone);
            writer.Write(bulletDelCollisionHero);
            writer.Write(bulletDelCollisionMonster);
            writer.Write(bulletDelCollisionMap);
            writer.Write(bulletDelOutOfScreen);
            writer.Write(this.equipWeapon.ToByteArray());
            writer.Write(this.equipArm.ToByteArray());
            writer.Write(this.equipHead.ToByteArray());
            writer.Write(this.equipBody.ToByteArray());
            // Each list is preceded by its count. load reads at most two accessories and at most
            // six locks from these.
            writer.Write(this.equipAccessory.Count());
            foreach (var acc in this.equipAccessory)
                writer.Write(acc.ToByteArray());
            writer.Write(this.equipFixed.Count());
            foreach (var fixtype in equipFixed)
            {
                // One byte per lock, matching ReadByte in load.
                writer.Write((byte)fixtype);
            }
            // Chunk lists are written through RomItem.writeChunk; load reads each one back with
            // readChunk into a fresh object of the same type.
            writer.Write(this.availableItems.Count);
            foreach (var item in this.availableItems)
            {
                RomItem.writeChunk(writer, item);
            }
            writer.Write(this.dropItems.Count());
            foreach (var item in this.dropItems)
            {
                RomItem.writeChunk(writer, item);
            }
            writer.Write(this.availableSkills.Count);
            foreach (var item in availableSkills)
            {
                RomItem.writeChunk(writer, item);
            }

            // Caps the first command list at five entries; the full list is written again later.
            var battleCommandCount = Math.Min(this.battleCommands.Count, MAX_BATTLECOMMAND_OLD);
            writer.Write(battleCommandCount);

            for (int i = 0; i < battleCommandCount; ++i)
            {
                var command = this.battleCommands[i];
                RomItem.writeChunk(writer, command);
            }

            writer.Write(this.extendCommands.Count);
            foreach (var command in this.extendCommands)
            {
                RomItem.writeChunk(writer, command);
            }

            // 2.0 以降はこれだけでOK。 battleActionsは無視する
            List<ActionInfo> aiActions = this.aiSheets.Count > 0 ? this.aiSheets[0].actions : this.battleActions;
            // Writes the first AI sheet's actions when a sheet exists, which after EnsureAISheets
            // is the same list as battleActions. load reads this into battleActions, and the full
            // sheets are written again at the very end.
            writer.Write(aiActions.Count);
            foreach (var action in aiActions)
            {
                RomItem.writeChunk(writer, action);
            }

            writer.Write((int)this.casttype);
            writer.Write(this.bulletNoDamage);
            // The full defence and resistance lists follow the lettered values above, and load
            // replaces its lists with these.
            var needSaveSiz = this.attrDefenceList.Count;
            writer.Write(needSaveSiz);
            for (var i = 0; i < needSaveSiz; ++i)
            {
                this.attrDefenceList[i].save(writer);
            }
            needSaveSiz = this.resistantList.Count;
            writer.Write(needSaveSiz);
            for (var i = 0; i < needSaveSiz; ++i)
            {
                this.resistantList[i].save(writer);
            }
            writer.Write(this.pictBookCast.ToByteArray());
            // From here on, each section matches an end-of-stream check in load. A reader that
            // stops at a section boundary keeps the current values for the rest.
            this.icon.save(writer);
            writer.Write(this.WalkGroundSE.ToByteArray());
            writer.Write(this.WalkWaterSE.ToByteArray());
            writer.Write(this.WalkSandSE.ToByteArray());
            writer.Write(this.WalkStoneSE.ToByteArray());
            writer.Write(this.WalkSnowSE.ToByteArray());
            writer.Write(this.WalkMetalSE.ToByteArray());
            writer.Write(this.JumpSE.ToByteArray());
            writer.Write(this.OnTheGroundSE.ToByteArray());
            writer.Write(this.CrashWallSE.ToByteArray());
            writer.Write(this.HealHPSE.ToByteArray());
            writer.Write(this.HealMPSE.ToByteArray());
            writer.Write(this.LevelUpSE.ToByteArray());
            // Attack and damage sounds are written with their actual counts, which may differ from
            // four if the lists were replaced.
            needSaveSiz = this.AttackSEs.Count;
            writer.Write(needSaveSiz);
            foreach (var guid in this.AttackSEs)
            {
                writer.Write(guid.ToByteArray());
            }
            needSaveSiz = this.DamageSEs.Count;
            writer.Write(needSaveSiz);
            foreach (var guid in this.DamageSEs)
            {
                writer.Write(guid.ToByteArray());
            }

            writer.Write(this.UseSkillAttackSE.ToByteArray());
            writer.Write(this.UseSkillHealSE.ToByteArray());
            writer.Write(this.UseSkillAddConditionSE.ToByteArray());
            writer.Write(this.UseSkillDeleteConditionSE.ToByteArray());
            writer.Write(this.UseSkillStatusUpSE.ToByteArray());
            writer.Write(this.UseSkillStatusDownSE.ToByteArray());

            writer.Write(this.UsePictBook);
            needSaveSiz = this.Habitats.Count;
            writer.Write(needSaveSiz);
            foreach (var habitat in this.Habitats)
            {
                writer.Write(habitat);
            }
            // One byte, matching ReadByte in load, so the enum values must stay within a byte.
            writer.Write((byte)this.moveForward);
            writer.Write(this.visibleWhenKO);
            // Second copy of the recovery, dexterity and poison-reduction starts, now with their
            // growth values, and with the reduction start stored directly instead of as 100 minus
            // it. load overwrites the leading-block values with these.
            writer.Write(this.recoveryParam.start);
            writer.Write(this.recoveryParam.growth);
            writer.Write(this.recoveryParam.growthRate);
            writer.Write(this.dexterityParam.start);
            writer.Write(this.dexterityParam.growth);
            writer.Write(this.dexterityParam.growthRate);
            writer.Write(this.poisonDamageReductionPercentParam.start);
            writer.Write(this.poisonDamageReductionPercentParam.growth);
            writer.Write(this.poisonDamageReductionPercentParam.growthRate);
            RomItem.writeChunk(writer, this.ext);
            // Always written as a float; load tells it apart from an integer range by its bit
            // pattern.
            writer.Write(this.range);
            writer.Write(this.prohibitReplacement);

            // Only growth rate 5 writes the table itself. Any other rate writes a count of 0, and
            // load then regenerates the table from levelGrowthRate. A rate-5 table with no entries
            // also writes 0 and is regenerated.
            if (this.levelGrowthRate == 5)
            {
                writer.Write(this.levelUpExpList.Count);
                foreach (var exp in this.levelUpExpList)
                    writer.Write(exp);
            }
            else
            {
                writer.Write(0);
            }

            RomItem.writeChunk(writer, this.StatusParam);
            // This slot gets the resolved text, not RawFormula; the raw text is written separately
            // in a later section, which load reads last.
            var currentFormula = this.formula;
            // オリジナルデフォルトと同値ならnullの扱い
            writer.Write(currentFormula == "(max(a.atk / 2.5 - b.def / 4, 0) + a.eatk * b.edef) * rand(0.9, 1)" ? "" : currentFormula);

            // invincibleTime and maxLevel share one section in load.
            writer.Write(this.invincibleTime);
            writer.Write(this.maxLevel);
            // 弾同士の相殺
            writer.Write(this.bulletIgnoreSameTypeCollision);

            // battleCommandsは旧データの上限を超えている可能性があるので
            // List丸ごと格納させる
            writer.Write(this.battleCommands.Count);
            foreach (var command in this.battleCommands)
            {
                RomItem.writeChunk(writer, command);
            }

            // useUniqueName has its own end-of-stream check in load.
            writer.Write(this.useUniqueName);

            {
                // load has no end-of-stream check between the skill infos and the condition
                // defences, so these two lists must be written together.
                writer.Write(this.AvailableSkillInfoList.Count);
                foreach (var skill in this.AvailableSkillInfoList)
                {
                    RomItem.writeChunk(writer, skill as AvailableSkillInfo);
                }

                writer.Write(this.ConditionDefenceList.Count);
                foreach (var def in this.ConditionDefenceList)
                {
                    RomItem.writeChunk(writer, def);
                }

                // ちゃんと文字列として保存する
                writer.Write(this.RawFormula);

                // The raw formula and the critical effect each have their own check in load, so
                // either can be the last thing in a stream.
                writer.Write(this.criticalEffect.ToByteArray());
                writer.Write(AvailableConditionList.Count);
                foreach (var cond in this.AvailableConditionList)
                {
                    RomItem.writeChunk(writer, cond);
                }

                // The item infos, EquipParam and flavorTexts form one group that load reads
                // without checks between them, followed by Critical under its own check.
                writer.Write(this.AvailableItemInfoList.Count);
                foreach (var item in this.AvailableItemInfoList)
                {
                    RomItem.writeChunk(writer, item as AvailableItemInfo);
                }
                RomItem.writeChunk(writer, this.EquipParam);
                RomItem.writeChunk(writer, this.flavorTexts);
                writer.Write(this.Critical);
            }
            // AI sheets come last, and each sheet saves itself; load calls EnsureAISheets after
            // reading them.
            writer.Write(this.aiSheets.Count);
            foreach (var sheet in this.aiSheets)
            {
                sheet.save(writer);
            }
            // New members of save should always be added here!
        }

        /// <summary> セーブ時にGUIDをRANDOMさせないメンバのみを使用するように保存処理を上書き </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUsedGUID)
        {
            // Blanks srcGuid and pictBookCast for the duration of the base call so those two
            // references are left out, then puts the saved values back.
            var bakSrcGuid = this.srcGuid;
            var bakPictBookCast = this.pictBookCast;
            this.srcGuid = this.pictBookCast = Guid.Empty;

            base.saveUsedGUID(writer, inIncludeChildUsedGUID);

            this.srcGuid = bakSrcGuid;
            this.pictBookCast = bakPictBookCast;
        }

        /// <summary>
        /// Reads the stream that save writes, in the same order. Up to pictBookCast every value is
        /// read unconditionally. After that each section is guarded by an end-of-stream check, and
        /// returning early leaves later fields at their current values. Lists in the leading block
        /// are appended to, not cleared first.
        /// </summary>
        override public void load(System.IO.BinaryReader reader)
        {
            base.load(reader);

            this.srcGuid = Util.readGuid(reader);
            this.face = Util.readGuid(reader);
            this.graphic = Util.readGuid(reader);
            this.graphic3d = Util.readGuid(reader);
            this.description = reader.ReadString();
            this.scriptOnNew = Util.readGuid(reader);
            this.attackEffect = Util.readGuid(reader);
            this.deathEffect = Util.readGuid(reader);
            this.eventRef = Util.readGuid(reader);
            this.level = reader.ReadInt32();
            this.levelGrowthRate = reader.ReadInt32();
            this.mpParam.start = reader.ReadInt32();
            this.mpParam.growth = reader.ReadSingle();
            this.mpParam.growthRate = reader.ReadSingle();
            this.hpParam.start = reader.ReadInt32();
            this.hpParam.growth = reader.ReadSingle();
            this.hpParam.growthRate = reader.ReadSingle();
            this.powerParam.start = reader.ReadInt32();
            this.powerParam.growth = reader.ReadSingle();
            this.powerParam.growthRate = reader.ReadSingle();
            this.magicParam.start = reader.ReadInt32();
            this.magicParam.growth = reader.ReadSingle();
            this.magicParam.growthRate = reader.ReadSingle();
            this.vitalityParam.start = reader.ReadInt32();
            this.vitalityParam.growth = reader.ReadSingle();
            this.vitalityParam.growthRate = reader.ReadSingle();
            this.speedParam.start = reader.ReadInt32();
            this.speedParam.growth = reader.ReadSingle();
            this.speedParam.growthRate = reader.ReadSingle();
            this.exp = reader.ReadInt32();
            this.recoveryParam.start = reader.ReadInt32();
            this.dexterityParam.start = reader.ReadInt32();
            // Reverses save's 100-minus storage for the leading block; a stored 70 gives a start
            // of 30.
            this.poisonDamageReductionPercentParam.start = 100 - reader.ReadInt32();
            this.fixedSkill = Util.readGuid(reader);
            this.job = Util.readGuid(reader);
            this.sideJob = Util.readGuid(reader);
            this.money = reader.ReadInt32();
            // These go into the entries seeded by the constructor. The attrDefenceList and
            // resistantList read further on replace both lists entirely.
            this.attrADefense = reader.ReadInt32();
            this.attrBDefense = reader.ReadInt32();
            this.attrCDefense = reader.ReadInt32();
            this.attrDDefense = reader.ReadInt32();
            this.attrEDefense = reader.ReadInt32();
            this.attrFDefense = reader.ReadInt32();
            this.attrGDefense = reader.ReadInt32();
            this.attrHDefense = reader.ReadInt32();
            this.poisonResistant = reader.ReadInt32();
            this.sleepResistant = reader.ReadInt32();
            this.paralysisResistant = reader.ReadInt32();
            this.confuseResistant = reader.ReadInt32();
            this.fascinationResistant = reader.ReadInt32();
            this.deathResistant = reader.ReadInt32();
            this.resistant7 = reader.ReadInt32();
            this.resistant8 = reader.ReadInt32();
            this.evolutionLevel = reader.ReadInt32();
            this.evolutionItem = Util.readGuid(reader);
            this.evolutionVisual = Util.readGuid(reader);
            this.encountType = reader.ReadInt32();
            // Consumes the stored flag to keep the reader aligned, but does not assign it, so
            // encountReward keeps its current value.
            reader.ReadBoolean(); // encountReward
            this.aiPattern = (AIPattern)reader.ReadInt32();
            bulletAppearFloating = reader.ReadBoolean();
            bulletIgnoreCollision = reader.ReadBoolean();
            bulletGeneratePriorty = reader.ReadInt32();

            bulletShotSE = Util.readGuid(reader);
            bulletMaxNum = reader.ReadInt32();
            // A stored count of 0 or below becomes 1.
            bulletShotNum = Math.Max(1, reader.ReadInt32());
            bulletShotInterval = reader.ReadSingle();

            bulletRapidFire = reader.ReadBoolean();
            bulletDelWalkCount = reader.ReadInt32();
            bulletDelTime = reader.ReadSingle();
            bulletDelCollisionNone = reader.ReadBoolean();
            bulletDelCollisionHero = reader.ReadBoolean();
            bulletDelCollisionMonster = reader.ReadBoolean();
            bulletDelCollisionMap = reader.ReadBoolean();
            bulletDelOutOfScreen = reader.ReadBoolean();
            this.equipWeapon = Util.readGuid(reader);
            this.equipArm = Util.readGuid(reader);
            this.equipHead = Util.readGuid(reader);
            this.equipBody = Util.readGuid(reader);

            var count = reader.ReadInt32();
            // At most two accessories are read; any slot beyond the stored count keeps its current
            // value.
            for (int i = 0; i < count && i < 2; ++i)
                this.equipAccessory[i] = Util.readGuid(reader);

            count = reader.ReadInt32();
            // At most six locks, each one byte cast straight to EquipFixType.
            for (int i = 0; i < count && i < 6; ++i)
                this.equipFixed[i] = (EquipFixType)reader.ReadByte();

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var item = new ItemInfo();
                RomItem.readChunk(reader, item);
                this.availableItems.Add(item);
                // Only disabled items are mirrored into AvailableItemInfoList here. The later
                // item-info section, when present, clears and replaces that list.
                if (!item.enabled)
                {
                    var available = new AvailableItemInfo();
                    available.item = item.item;
                    available.enabled = item.enabled;
                    this.AvailableItemInfoList.Add(available);
                }
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var drop = new DropInfo();
                RomItem.readChunk(reader, drop);
                this.dropItems.Add(drop);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var skill = new SkillInfo();
                RomItem.readChunk(reader, skill);
                // Same three-way recording as the Hero constructor; the later skill-info section
                // replaces both newer lists when the stream reaches it.
                this.availableSkills.Add(skill);
                var available = new AvailableSkillInfo();
                available.skill = skill.skill;
                available.level = skill.level;
                this.AvailableSkillList.Add(available);
                this.AvailableSkillInfoList.Add(available);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var command = new CommandInfo();
                RomItem.readChunk(reader, command);
                // Commands with an Empty GUID are dropped as they are read, so the list may hold
                // fewer entries than the stored count.
                if (command.command != Guid.Empty)
                    this.battleCommands.Add(command);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var command = new CommandInfo();
                RomItem.readChunk(reader, command);
                if (command.command != Guid.Empty)
                    this.extendCommands.Add(command);
            }

            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var action = new ActionInfo();
                RomItem.readChunk(reader, action);
                // These actions become the first AI sheet through EnsureAISheets, unless stored
                // sheets are read later and replace them.
                this.battleActions.Add(action);
            }

            this.casttype = (CastType)reader.ReadInt32();
            this.bulletNoDamage = reader.ReadBoolean();

            var needLoadSiz = reader.ReadInt32();
            // Clearing discards the seeded entries together with the lettered values just read, so
            // only this stored list remains.
            this.attrDefenceList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var attrDefence = new AttributeInfo();
                attrDefence.load(reader);
                this.attrDefenceList.Add(attrDefence);
            }

            needLoadSiz = reader.ReadInt32();
            this.resistantList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var resistant = new ConditionInfo();
                resistant.load(reader);
                this.resistantList.Add(resistant);
                // Each nonzero resistance also becomes a ConditionDefenceInfo entry. The later
                // condition-defence section replaces these when present.
                if (resistant.value != 0)
                {
                    var defence = new ConditionDefenceInfo();
                    defence.condition = resistant.condition;
                    defence.value = resistant.value;
                    this.ConditionDefenceList.Add(defence);
                }
            }

            this.pictBookCast = Util.readGuid(reader);

            // When the catalog's sRomVersion is 35 or lower, the stored cast type is shifted: 0
            // becomes CastType.NONE and every other value drops by one, so a stored 2 becomes 1.
            if (Catalog.sRomVersion <= 35)
            {
                if (this.casttype == 0)
                    this.casttype = CastType.NONE;
                else
                    this.casttype = this.casttype - 1;
            }

            // From here on a stream may end at any section boundary. Each check returns early and
            // leaves the remaining fields as they are.
            if (Util.isEndOfStream(reader))
                return;
            this.icon = new Resource.Icon.Ref(reader);

            if (Util.isEndOfStream(reader))
                return;
            this.WalkGroundSE = Util.readGuid(reader);
            this.WalkWaterSE = Util.readGuid(reader);
            this.WalkSandSE = Util.readGuid(reader);
            this.WalkStoneSE = Util.readGuid(reader);
            this.WalkSnowSE = Util.readGuid(reader);
            this.WalkMetalSE = Util.readGuid(reader);
            this.JumpSE = Util.readGuid(reader);
            this.OnTheGroundSE = Util.readGuid(reader);
            this.CrashWallSE = Util.readGuid(reader);
            this.HealHPSE = Util.readGuid(reader);
            this.HealMPSE = Util.readGuid(reader);
            this.LevelUpSE = Util.readGuid(reader);

            needLoadSiz = reader.ReadInt32();
            this.AttackSEs.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
                this.AttackSEs.Add(Util.readGuid(reader));
            // Pads to four slots. For example, a stored count of 2 leaves the two GUIDs read plus
            // two Empty entries.
            while (this.AttackSEs.Count < MaxAttackSE)
                this.AttackSEs.Add(Guid.Empty);

            needLoadSiz = reader.ReadInt32();
            this.DamageSEs.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
                this.DamageSEs.Add(Util.readGuid(reader));
            while (this.DamageSEs.Count < MaxDamageSE)
                this.DamageSEs.Add(Guid.Empty);

            this.UseSkillAttackSE = Util.readGuid(reader);
            this.UseSkillHealSE = Util.readGuid(reader);
            this.UseSkillAddConditionSE = Util.readGuid(reader);
            this.UseSkillDeleteConditionSE = Util.readGuid(reader);
            this.UseSkillStatusUpSE = Util.readGuid(reader);
            this.UseSkillStatusDownSE = Util.readGuid(reader);

            if (Util.isEndOfStream(reader))
                return;
            this.UsePictBook = reader.ReadBoolean();
            needLoadSiz = reader.ReadInt32();
            this.Habitats.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
                this.Habitats.Add(reader.ReadString());
            // Pads habitats to four, so editors that index four habitats always find them.
            while (this.Habitats.Count < MaxHabitat)
                this.Habitats.Add(string.Empty);

            if (Util.isEndOfStream(reader))
                return;
            this.moveForward = (MoveForwardType)reader.ReadByte();

            if (Util.isEndOfStream(reader))
                return;
            this.visibleWhenKO = reader.ReadBoolean();

            if (Util.isEndOfStream(reader))
                return;
            // Overwrites the recovery, dexterity and poison-reduction starts read in the leading
            // block, this time reading the reduction start directly.
            this.recoveryParam.start = reader.ReadInt32();
            this.recoveryParam.growth = reader.ReadSingle();
            this.recoveryParam.growthRate = reader.ReadSingle();
            this.dexterityParam.start = reader.ReadInt32();
            this.dexterityParam.growth = reader.ReadSingle();
            this.dexterityParam.growthRate = reader.ReadSingle();
            this.poisonDamageReductionPercentParam.start = reader.ReadInt32();
            this.poisonDamageReductionPercentParam.growth = reader.ReadSingle();
            this.poisonDamageReductionPercentParam.growthRate = reader.ReadSingle();

            if (Util.isEndOfStream(reader))
                return;
            RomItem.readChunk(reader, this.ext);

            if (Util.isEndOfStream(reader))
                return;
            // 旧データは整数、新しいデータは浮動小数で保存されている
            var rangeValue = reader.ReadInt32();
            // An integer from 0 to 99 is used as it is. Anything else is taken as the bit pattern
            // of a float, so the reader steps back four bytes and rereads them. A stored 1.0f has
            // the integer pattern 1065353216 and is reread as a float; a stored 0.0f has pattern 0
            // and is taken as integer 0, the same value.
            if (rangeValue < 0 || rangeValue > 99)
            {
                reader.BaseStream.Position -= 4;
                this.range = reader.ReadSingle();
            }
            else
            {
                this.range = rangeValue;
            }

            if (Util.isEndOfStream(reader))
                return;
            this.prohibitReplacement = reader.ReadBoolean();

            if (Util.isEndOfStream(reader))
                return;
            var expCount = reader.ReadInt32();
            // A count of 0 means save skipped the table, so it is regenerated from the
            // levelGrowthRate already loaded. Otherwise the stored entries replace the
            // constructor's table.
            if (expCount == 0)
            {
                Party.InitializeLevelUpExpList(levelGrowthRate, LevelUpExpList);
            }
            else
            {
                this.levelUpExpList.Clear();
                for (var i = 0; i < expCount; ++i)
                    this.levelUpExpList.Add(reader.ReadInt32());
            }

            // A stream that ends before StatusParam rebuilds it from the current catalog's
            // settings, which needs Catalog.sInstance to be set.
            if (Util.isEndOfStream(reader))
            {
                InitializeStatusParam(Catalog.sInstance.getGameSettings());
                return;
            }
            RomItem.readChunk(reader, this.StatusParam);
            // This slot holds the resolved formula or an empty string; the raw text read further
            // on replaces it when the stream continues.
            this.RawFormula = reader.ReadString();

            if (Util.isEndOfStream(reader))
                return;
            this.invincibleTime = reader.ReadSingle();
            this.maxLevel = reader.ReadInt32();

            if (Util.isEndOfStream(reader))
                return;
            this.bulletIgnoreSameTypeCollision = reader.ReadBoolean();

            if (Util.isEndOfStream(reader))
                return;
            // The full command list replaces the capped list read earlier, again dropping Empty
            // commands.
            this.battleCommands.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var command = new CommandInfo();
                RomItem.readChunk(reader, command);
                if (command.command != Guid.Empty)
                    this.battleCommands.Add(command);
            }

            if (Util.isEndOfStream(reader))
                return;
            this.useUniqueName = reader.ReadBoolean();

            if (Util.isEndOfStream(reader))
                return;
            // The skill-info and condition-defence lists are read back to back with no check
            // between them, matching save.
            needLoadSiz = reader.ReadInt32();
            this.AvailableSkillList.Clear();
            this.AvailableSkillInfoList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var skill = new AvailableSkillInfo();
                RomItem.readChunk(reader, skill);
                this.AvailableSkillList.Add(skill);
                this.AvailableSkillInfoList.Add(skill);
            }

            // Replaces the entries derived from nonzero resistances earlier in load.
            needLoadSiz = reader.ReadInt32();
            this.ConditionDefenceList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var def = new ConditionDefenceInfo();
                RomItem.readChunk(reader, def);
                this.ConditionDefenceList.Add(def);
            }

            if (Util.isEndOfStream(reader))
                return;
            this.RawFormula = reader.ReadString();

            if (Util.isEndOfStream(reader))
                return;
            this.criticalEffect = Util.readGuid(reader);

            if (Util.isEndOfStream(reader))
                return;
            needLoadSiz = reader.ReadInt32();
            this.AvailableConditionList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var cond = new AvailableConditionInfo();
                RomItem.readChunk(reader, cond);
                this.AvailableConditionList.Add(cond);
            }

            if (Util.isEndOfStream(reader))
                return;
            needLoadSiz = reader.ReadInt32();
            this.AvailableItemInfoList.Clear();
            for (var i = 0; i < needLoadSiz; ++i)
            {
                var item = new AvailableItemInfo();
                RomItem.readChunk(reader, item);
                this.AvailableItemInfoList.Add(item);
            }
            // EquipParam and flavorTexts follow the item infos without a check between them.
            RomItem.readChunk(reader, this.EquipParam);
            RomItem.readChunk(reader, this.flavorTexts);

            if (Util.isEndOfStream(reader))
                return;
            this.Critical = reader.ReadInt32();

            // Without stored sheets, the actions read in the leading block become the first sheet.
            if (Util.isEndOfStream(reader))
            {
                this.EnsureAISheets();
                return;
            }
            // Stored sheets replace any sheets in memory. EnsureAISheets then points battleActions
            // at the first sheet's actions, replacing the list read in the leading block.
            this.aiSheets.Clear();
            count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                var sheet = new AISheet();
                sheet.load(reader);
                this.aiSheets.Add(sheet);
            }
            this.EnsureAISheets();
        }

        /// <summary>
        /// Applies a map from old GUIDs to items. Each GUID field or list entry whose value is a
        /// key in inChangeIdDic takes the mapped item's guId. Values not in the map are left as
        /// they are, and that includes Guid.Empty unless the map has it as a key.
        /// </summary>
        public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
            base.ChangeId(inChangeIdDic);

            if (inChangeIdDic.ContainsKey(this.eventRef))
            {
                this.eventRef = inChangeIdDic[this.eventRef].guId;
            }

            if (inChangeIdDic.ContainsKey(this.srcGuid))
            {
                this.srcGuid = inChangeIdDic[this.srcGuid].guId;
            }

            if (inChangeIdDic.ContainsKey(this.pictBookCast))
            {
                this.pictBookCast = inChangeIdDic[this.pictBookCast].guId;
            }

            if (inChangeIdDic.ContainsKey(this.face))
            {
                this.face = inChangeIdDic[this.face].guId;
            }

            if (inChangeIdDic.ContainsKey(this.graphic))
            {
                this.graphic = inChangeIdDic[this.graphic].guId;
            }

            if (inChangeIdDic.ContainsKey(this.graphic3d))
            {
                this.graphic3d = inChangeIdDic[this.graphic3d].guId;
            }

            if (inChangeIdDic.ContainsKey(this.scriptOnNew))
            {
                this.scriptOnNew = inChangeIdDic[this.scriptOnNew].guId;
            }

            if (inChangeIdDic.ContainsKey(this.attackEffect))
            {
                this.attackEffect = inChangeIdDic[this.attackEffect].guId;
            }

            if (inChangeIdDic.ContainsKey(this.deathEffect))
            {
                this.deathEffect = inChangeIdDic[this.deathEffect].guId;
            }

            if (inChangeIdDic.ContainsKey(this.fixedSkill))
            {
                this.fixedSkill = inChangeIdDic[this.fixedSkill].guId;
            }

            if (inChangeIdDic.ContainsKey(this.job))
            {
                this.job = inChangeIdDic[this.job].guId;
            }

            if (inChangeIdDic.ContainsKey(this.sideJob))
            {
                this.sideJob = inChangeIdDic[this.sideJob].guId;
            }

            // The icon reference is remapped through its own guId field.
            if(inChangeIdDic.ContainsKey(this.icon.guId))
            {
                this.icon.guId = inChangeIdDic[this.icon.guId].guId;
            }

            // Through AttrDefense only the first defence entry's attribute is remapped.
            if (inChangeIdDic.ContainsKey(this.AttrDefense))
            {
                this.AttrDefense = inChangeIdDic[this.AttrDefense].guId;
            }

            if (inChangeIdDic.ContainsKey(this.evolutionItem))
            {
                this.evolutionItem = inChangeIdDic[this.evolutionItem].guId;
            }

            if (inChangeIdDic.ContainsKey(this.evolutionVisual))
            {
                this.evolutionVisual = inChangeIdDic[this.evolutionVisual].guId;
            }

            if (inChangeIdDic.ContainsKey(this.bulletShotSE))
            {
                this.bulletShotSE = inChangeIdDic[this.bulletShotSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.equipWeapon))
            {
                this.equipWeapon = inChangeIdDic[this.equipWeapon].guId;
            }

            if (inChangeIdDic.ContainsKey(this.equipArm))
            {
                this.equipArm = inChangeIdDic[this.equipArm].guId;
            }

            if (inChangeIdDic.ContainsKey(this.equipHead))
            {
                this.equipHead = inChangeIdDic[this.equipHead].guId;
            }

            if (inChangeIdDic.ContainsKey(this.equipBody))
            {
                this.equipBody = inChangeIdDic[this.equipBody].guId;
            }

            // Accessory slots are remapped by index so the list keeps its length and order.
            for (int i = 0; i < this.equipAccessory.Count; ++i)
            {
                if (inChangeIdDic.ContainsKey(this.equipAccessory[i]))
                {
                    this.equipAccessory[i] = inChangeIdDic[this.equipAccessory[i]].guId;
                }
                }

            // Entries of availableItems, dropItems and availableSkills are changed in place.
            foreach (ItemInfo availableItemsIterator in this.availableItems)
            {
                if (inChangeIdDic.ContainsKey(availableItemsIterator.item))
                {
                    availableItemsIterator.item = inChangeIdDic[availableItemsIterator.item].guId;
                }
            }
            foreach (DropInfo dropItem in this.dropItems)
            {
                if (inChangeIdDic.ContainsKey(dropItem.item))
                {
                    dropItem.item = inChangeIdDic[dropItem.item].guId;
                }
            }

            foreach (SkillInfo availableSkillInfo in this.availableSkills)
            {
                if (inChangeIdDic.ContainsKey(availableSkillInfo.skill))
                {
                    availableSkillInfo.skill = inChangeIdDic[availableSkillInfo.skill].guId;
                }
            }
            // Remapping these elements also updates AvailableSkillList wherever the two lists
            // share objects, as they do after load and after the Hero constructor.
            foreach (var skill in this.AvailableSkillInfoList)
            {
                if (inChangeIdDic.ContainsKey(skill.Id))
                {
                    skill.Id = inChangeIdDic[skill.Id].guId;
                }
            }
            foreach (var item in this.AvailableItemInfoList)
            {
                if (inChangeIdDic.ContainsKey(item.Id))
                {
                    item.Id = inChangeIdDic[item.Id].guId;
                }
            }

            // Battle and extended commands are remapped in place through their command field.
            foreach (CommandInfo battleCommandsIterator in this.battleCommands)
            {
                if (inChangeIdDic.ContainsKey(battleCommandsIterator.command))
                {
                    battleCommandsIterator.command = inChangeIdDic[battleCommandsIterator.command].guId;
                }
            }

            foreach (CommandInfo extendCommandsIterator in this.extendCommands)
            {
                if (inChangeIdDic.ContainsKey(extendCommandsIterator.command))
                {
                    extendCommandsIterator.command = inChangeIdDic[extendCommandsIterator.command].guId;
                }
            }

            // Movement and field sounds are remapped one property at a time.
            if (inChangeIdDic.ContainsKey(this.WalkGroundSE))
            {
                this.WalkGroundSE = inChangeIdDic[this.WalkGroundSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.WalkWaterSE))
            {
                this.WalkWaterSE = inChangeIdDic[this.WalkWaterSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.WalkSandSE))
            {
                this.WalkSandSE = inChangeIdDic[this.WalkSandSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.WalkStoneSE))
            {
                this.WalkStoneSE = inChangeIdDic[this.WalkStoneSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.WalkSnowSE))
                {
                this.WalkSnowSE = inChangeIdDic[this.WalkSnowSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.WalkMetalSE))
                {
                this.WalkMetalSE = inChangeIdDic[this.WalkMetalSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.JumpSE))
                {
                this.JumpSE = inChangeIdDic[this.JumpSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.OnTheGroundSE))
                {
                this.OnTheGroundSE = inChangeIdDic[this.OnTheGroundSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.CrashWallSE))
                {
                this.CrashWallSE = inChangeIdDic[this.CrashWallSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.HealHPSE))
                {
                this.HealHPSE = inChangeIdDic[this.HealHPSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.HealMPSE))
                {
                this.HealMPSE = inChangeIdDic[this.HealMPSE].guId;
            }

                if (inChangeIdDic.ContainsKey(this.LevelUpSE))
                {
                this.LevelUpSE = inChangeIdDic[this.LevelUpSE].guId;
            }

            // Attack and damage sound slots are remapped by index, so Empty padding slots stay put
            // unless Empty is a key.
            for (int i = 0; i < this.attackSEs.Count; ++i)
            {
                if (inChangeIdDic.ContainsKey(this.attackSEs[i]))
                {
                    this.attackSEs[i] = inChangeIdDic[this.attackSEs[i]].guId;
                }
            }
            for (int i = 0; i < this.damageSEs.Count; ++i)
                {
                if (inChangeIdDic.ContainsKey(this.damageSEs[i]))
                    {
                    this.damageSEs[i] = inChangeIdDic[this.damageSEs[i]].guId;
                    }
            }

            // Skill-use sounds are remapped last.
            if (inChangeIdDic.ContainsKey(this.UseSkillAttackSE))
            {
                this.UseSkillAttackSE = inChangeIdDic[this.UseSkillAttackSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.UseSkillHealSE))
            {
                this.UseSkillHealSE = inChangeIdDic[this.UseSkillHealSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.UseSkillAddConditionSE))
            {
                this.UseSkillAddConditionSE = inChangeIdDic[this.UseSkillAddConditionSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.UseSkillDeleteConditionSE))
            {
                this.UseSkillDeleteConditionSE = inChangeIdDic[this.UseSkillDeleteConditionSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.UseSkillStatusUpSE))
            {
                this.UseSkillStatusUpSE = inChangeIdDic[this.UseSkillStatusUpSE].guId;
            }

            if (inChangeIdDic.ContainsKey(this.UseSkillStatusDownSE))
            {
                this.UseSkillStatusDownSE = inChangeIdDic[this.UseSkillStatusDownSE].guId;
            }
        }

        /// <summary>
        /// Collects enabled conditions at matching levels, resolves each GUID through inCatalog,
        /// and skips GUIDs that are missing or are not a Condition. With inAll, levels 1 through
        /// inLevel are scanned in order; otherwise only inLevel is scanned. For inLevel 3 that
        /// means levels 1, 2 and 3, or just 3. With inAll and inLevel below 1, nothing is scanned.
        /// </summary>
        public List<Condition> GetAvailableConditionList(Catalog inCatalog, int inLevel, bool inAll)
        {
            var ret = new List<Condition>();

            // The bound inLevel + 1 makes the range include inLevel itself.
            for (int i = inAll ? 1 : inLevel; i < inLevel + 1; ++i)
            {
                ret.AddRange(
                    this.AvailableConditionList.Where(x => x.Enabled && x.level == i
                    ).Select(x => inCatalog.getItemFromGuid(x.condition)).OfType<Condition>().Where(x => x != null).ToList());
            }

            return ret;
        }

        /// <summary>
        /// 古いデータから引き継いだ装備設定を新しい装備設定に差し替える
        /// NOTE: 古いデータはロード後にこのメソッドを呼び出すこと
        /// </summary>
        public void ConvertOldEquipmentSettings()
        {
            // Walks the settings' equipment slot ids in order and copies the legacy lock and item
            // at the same index into the EquipParam entry for that id. Indexes 0 to 3 take weapon,
            // arm, head and body, and later indexes take equipAccessory[index - 4]. The legacy
            // lists hold six locks and two accessories, so more than six slot ids would index past
            // them.
            Guid[] oldSlotIds = GameSettings.EquipPositionIDs;
            for (int index = 0; index < oldSlotIds.Length; ++index)
            {
                EquipParam.Param newParam = this.EquipParam.GetParam(oldSlotIds[index]);
                newParam.FixType = this.equipFixed[index];

                switch (index)
                {
                    case 0:
                        newParam.ItemId = this.equipWeapon;
                        break;
                    case 1:
                        newParam.ItemId = this.equipArm;
                        break;
                    case 2:
                        newParam.ItemId = this.equipHead;
                        break;
                    case 3:
                        newParam.ItemId = this.equipBody;
                        break;
                    default:
                        newParam.ItemId = this.equipAccessory[index - 4];
                        break;
                }
            }
        }
        /// <summary>
        /// Delegates to Misc.GetFlavorText with this cast's flavorTexts and the given index.
        /// </summary>
        public string GetFlavorText(int index) => Misc.GetFlavorText(this.flavorTexts, index);
        #endregion
    }
}
