using System;
using System.Collections.Generic;
using System.Linq;
using Mellero.Common.GameData;

namespace Mellero.Common.Rom
{
    /// <summary>
    /// Hero record of the older format. Kept only so that Cast(Hero, Catalog) can turn it into a
    /// cast.
    /// </summary>
    public class Hero : RomItem
    {
        public const int MAX_LEVEL = GameData.Hero.MAX_LEVEL;

        /// <summary>
        /// Equipment worn at the start. Two accessory slots, matching Cast.equipAccessory.
        /// </summary>
        public class Equipments
        {
            public Guid weapon;
            public Guid shield;
            public Guid head;
            public Guid body;
            public List<Guid> accessory = new List<Guid>(Enumerable.Repeat(Guid.Empty, 2));
        }

        public string description = "";
        public Guid face;
        public Guid graphic;
        public Guid eventRef;

        public int level = 1;
        public int levelGrowthRate = 2;
        public GrowthParam hpParam = new GrowthParam();
        public GrowthParam mpParam = new GrowthParam();
        public GrowthParam powerParam = new GrowthParam();
        public GrowthParam magicParam = new GrowthParam();
        public GrowthParam vitalityParam = new GrowthParam();
        public GrowthParam speedParam = new GrowthParam();
        /// <summary> 10 is full poison damage, which Cast turns into a reduction of 0. </summary>
        public int poisonDamegePercent = 10;
        public bool moveForward;

        public Equipments equipments = new Equipments();
        /// <summary> One flag per slot: weapon, shield, head, body and the two accessories. </summary>
        public bool[] fixEquipments = new bool[6];
        public List<KeyValuePair<Guid, bool>> availableItemsList = new List<KeyValuePair<Guid, bool>>();
        public List<SkillInfo> skillLearnLevelsList = new List<SkillInfo>();
        public List<Guid> battleCommandList = new List<Guid>();
    }
}
