/*
 * Holds an older-format item as plain public fields, grouped into four nested parts for
 * consumables, skill-based consumables, equipment and weapons. Item adds no save or load of its
 * own, so these fields only carry data from old records to the conversion.
 */
using System;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Item record of the older format. Kept only so that NItem(Item) can turn it into an item;
    /// type tells which of the parts below applies.
    /// </summary>
    public class Item : RomItem
    {
        public class Expendable
        {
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
            public bool recoveryPoison;
            public bool recoverySleep;
            public bool recoveryParalysis;
            public bool recoveryConfusion;
            public bool recoveryFascination;
            public bool recoveryDown;
            public bool recovery7;
            public bool recovery8;
            /// <summary>
            /// Both use flags start true, so a consumable counts as usable in the field and in
            /// battle until one is cleared.
            /// </summary>
            public bool availableInField = true;
            public bool availableInBattle = true;
            public Guid commonExec;
        }

        /// <summary>
        /// A consumable whose effect is a skill rather than the fixed values of Expendable; its use
        /// flags default to true in the same way.
        /// </summary>
        public class ExpendableWithSkill
        {
            public Guid skill;
            public bool availableInField = true;
            public bool availableInBattle = true;
        }

        /// <summary>
        /// Defence, stat bonuses and the eight attribute defences (A to H) are separate int fields,
        /// one per value, rather than a list.
        /// </summary>
        public class Equipable
        {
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
            public int critical;
            public int attrADefense;
            public int attrBDefense;
            public int attrCDefense;
            public int attrDDefense;
            public int attrEDefense;
            public int attrFDefense;
            public int attrGDefense;
            public int attrHDefense;
            public int poisonResistant;
            public int sleepResistant;
            public int paralysisResistant;
            public int confusionResistant;
            public int fascinationResistant;
            public int deathResistant;
            public int resistant7;
            public int resistant8;
            public int magicCostPercent;
            public bool cannotRemove;
        }

        public class Weapon
        {
            public int attack;
            public int attribute;
            public int attrAttack;
            public Guid effect;
            public string motion = "";
            public string formula = "";
        }

        public ItemType type;
        public string description = "";
        public int price;
        /// <summary>
        /// A new record starts with maxNum at 99, not 0.
        /// </summary>
        public int maxNum = 99;
        public Resource.Icon.Ref icon = new Resource.Icon.Ref();
        public Guid model;

        /// <summary>
        /// All four parts are created with the record, so each is non-null whatever type says; a
        /// part that type does not select just keeps its defaults.
        /// </summary>
        public Expendable expendable = new Expendable();
        public ExpendableWithSkill expendableWithSkill = new ExpendableWithSkill();
        public Equipable equipable = new Equipable();
        public Weapon weapon = new Weapon();
    }
}
