/*
 * Skill data with no behaviour of its own: a description, an icon reference, an Option block of
 * use conditions and costs, and two Effect blocks, one per side. Every reference-type field is
 * created or set to an empty string at construction, so a newly made Skill has no null members.
 */
using System;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Skill record of the older format. Kept only so that NSkill(Skill) can turn it into a skill.
    /// </summary>
    public class Skill : RomItem
    {
        /// <summary>
        /// Where the skill may be used, what it costs in hit points and magic points, and what it
        /// targets.
        /// </summary>
        public class Option
        {
            /// <summary>
            /// Both flags default to true, so a new skill is usable in the field and in battle
            /// until one is cleared.
            /// </summary>
            public bool availableInField = true;
            public bool availableInBattle = true;
            public int consumptionHitpoint;
            public int consumptionMagicpoint;
            public int group;
            public TargetType target;
            public bool drain;
            public bool selfDestruct;
            public string motion = "";
            public bool onlyForDown;
            public Guid commonExec;
        }

        /// <summary>
        /// What the skill does to one side: friendEffect for allies, enemyEffect for enemies.
        /// </summary>
        public class Effect
        {
            public Guid effect;
            public int hitpoint;
            public int magicpoint;
            public int hitpointPercent;
            public int magicpointPercent;
            public int hitpoint_powerPercent;
            public int hitpoint_magicPercent;
            /// <summary>
            /// Empty by default, so a new effect carries no formula text.
            /// </summary>
            public string hitpointFormula = "";
            public int power;
            public int vitality;
            public int magic;
            public int speed;
            public int evasion;
            public int dexterity;
            public bool poison;
            public bool sleep;
            public bool paralysis;
            public bool confusion;
            public bool fascination;
            public bool down;
            public bool recovery7;
            public bool recovery8;
            public int attrAdefense;
            public int attrBdefense;
            public int attrCdefense;
            public int attrDdefense;
            public int attrEdefense;
            public int attrFdefense;
            public int attrGdefense;
            public int attrHdefense;
            public int attribute;
            /// <summary>
            /// Defaults to 100, while every other number in a new Effect starts at 0.
            /// </summary>
            public int hitRate = 100;
        }

        public string description = "";
        /// <summary>
        /// The icon reference, the option and both effects are created here, so a caller can write
        /// into them without creating them first.
        /// </summary>
        public Resource.Icon.Ref icon = new Resource.Icon.Ref();
        public Option option = new Option();
        public Effect friendEffect = new Effect();
        public Effect enemyEffect = new Effect();
    }
}
