using System;
using System.Collections.Generic;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// Builds the per-level tables and defence values of party members.
    /// </summary>
    public static class Party
    {
        /// <summary>
        /// Every attribute of the catalog gets an entry, 0 unless attrDefense gives its value.
        /// </summary>
        public static void InitializeElementDefense(Catalog catalog, List<Rom.AttributeInfo> attrDefense, Dictionary<Guid, int> elementDefense)
        {
            elementDefense.Clear();
            foreach (var attribute in catalog.getFilteredItemList<Rom.Attribute>())
            {
                elementDefense[attribute.guId] = 0;
            }
            foreach (var info in attrDefense)
            {
                elementDefense[info.attribute] = info.value;
            }
        }

        /// <summary>
        /// Fills values with the status of levels 1 to count, none below min.
        /// </summary>
        public static void InitializeGrowthParamList(GrowthParam param, int min, List<int> values, int count)
        {
            GrowthParam.calcStatus(param, count, 100, min, values);
        }

        /// <summary>
        /// Fills expList with MAX_LEVEL experience totals: entry i is the total that reaches level
        /// i + 2. Going from level lv to lv + 1 takes lv * 10 * (1 + growthRate / 2), so a higher
        /// rate means slower levelling (rate 2: 20, 60, 120, ...).
        /// </summary>
        public static void InitializeLevelUpExpList(int growthRate, List<int> expList)
        {
            expList.Clear();
            int exp = 0;
            for (int lv = 1; lv <= Hero.MAX_LEVEL; lv++)
            {
                exp += (int)(lv * 10 * (1 + growthRate * 0.5f));
                expList.Add(exp);
            }
        }
    }
}
