using System.Collections.Generic;
using System;

namespace Mellero.Common.GameData
{
    /// <summary>
    /// Parameter that requires by calclating status.
    /// </summary>
    public class GrowthParam
    {
        public static float CustomGrowthRate = 0;
        /// <summary>
        /// Defaults give start 10, growth +2 per level, with the growth itself multiplied by 1.01
        /// each level.
        /// </summary>
        public int start = 10;
        public float growth = 2.0f;
        public float growthRate = 1.01f;


        public GrowthParam()
        { }

        public GrowthParam(int inStart, float inGrowth, float inGrowthRate)
        {
            start = inStart;
            growth = inGrowth;
            growthRate = inGrowthRate;
        }

        /// <summary>
        /// Calculate status from various parameters.
        /// </summary>
        /// <param name="inGrowthParam">GrowthParam defining the increment of status.</param>
        /// <param name="inLevel">Target level.</param>
        /// <param name="inParamPercent">Status ratio.</param>
        /// <param name="inMin">Min value.</param>
        /// <param name="inSetParamList">List for storing calucuration.</param>
        /// <returns>Calucuration result.</returns>
        static public Int32 calcStatus(GrowthParam inGrowthParam, Int32 inLevel, Int32 inParamPercent, Int32 inMin, List<Int32> inSetParamList = null)
        {
            float curParam = inGrowthParam != null ? inGrowthParam.start : 0;
            float curGrowth = inGrowthParam != null ? inGrowthParam.growth : 0;
            // A null param, or one with zero start and growth, gives 0, unless a list is
            // requested.
            if (curParam == 0 && curGrowth == 0 && null == inSetParamList)
            {
                // 必要なパラメータが取れなかったので、抜ける
                return 0;
            }

            if (null != inSetParamList)
            {
                inSetParamList?.Clear();
                // The list ends up holding one entry per level, with index 0 being level 1.
                inSetParamList.Capacity = inLevel;
                // List entries are truncated to int and clamped to [inMin, MAX_STATUS] before the
                // percent is applied, with integer division.
                inSetParamList?.Add(Math.Min(Math.Max((Int32)(curParam), inMin), CastJob.MAX_STATUS) * inParamPercent / 100);
            }
            for (int lv = 1; lv < inLevel; lv++)
            {
                // Growth stops once the value reaches the cap, so later levels repeat the same
                // value.
                if (curParam < CastJob.MAX_STATUS)
                {
                    curParam += curGrowth;
                    curGrowth *= inGrowthParam != null ? inGrowthParam.growthRate : 0;
                }

                inSetParamList?.Add(Math.Min(Math.Max((Int32)(curParam), inMin), CastJob.MAX_STATUS) * inParamPercent / 100);
            }

            // The final result is clamped the same way as the list entries, and the percent is
            // applied in float.
            curParam = (Int32)Math.Min(Math.Max(curParam, (float)inMin), CastJob.MAX_STATUS);

            return (Int32)((curParam * inParamPercent / 100.0f));
        }
    }
}
