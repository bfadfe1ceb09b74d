using System;
using System.Collections.Generic;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Enemy record of the older format. Kept only so that Cast(Monster, Catalog) can turn it into
    /// a cast.
    /// </summary>
    public class Monster : RomItem
    {
        /// <summary>
        /// One battle action, used on the turns and within the HP percent range given.
        /// </summary>
        public class ActionPattern
        {
            public int turn = 1;
            public int minHPPercent;
            public int maxHPPercent = 100;
            public ActionType action;
            public Guid refByAction;
            public int option;
        }

        public string description = "";
        public Guid graphic;
        public Guid graphic3d;
        public Guid attackEffect;
        public Guid eventRef;

        public int hitpoint;
        public int magicpoint;
        public int attack;
        public int magic;
        public int defense;
        public int speed;
        public int evasion;
        public int dexterity;
        public int exp;
        public int money;
        /// <summary> 10 is full poison damage, which Cast turns into a reduction of 0. </summary>
        public int poisonDamegePercent = 10;
        public bool moveForward;

        public int attrADefense;
        public int attrBDefense;
        public int attrCDefense;
        public int attrDDefense;
        public int attrEDefense;
        public int attrFDefense;
        public int poisonResistant;
        public int sleepResistant;
        public int paralysisResistant;
        public int confusionResistant;
        public int fascinationResistant;
        public int deathResistant;

        public int encountType;
        public AIPattern aiPattern;
        public Guid dropItemA;
        public float dropItemAPercent;
        public Guid dropItemB;
        public float dropItemBPercent;
        public List<ActionPattern> actionList = new List<ActionPattern>();
    }
}
