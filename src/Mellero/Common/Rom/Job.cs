using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mellero.Common.GameData;

namespace Mellero.Common.Rom
{
	/// <summary>
	/// A class (job) a cast can take: its levels, experience curve, status growth, attribute
	/// defence and the skills and conditions it gives by level.
	/// </summary>
	public class Job : RomItem
	{
		public int level = 1;
		public int maxLevel = Hero.MAX_LEVEL;
		public int levelGrowthRate = 2;
		/// <summary>
		/// Experience needed for each level-up; index 0 leads to level 2.
		/// </summary>
		public List<int> levelUpExpList = new List<int>();
		public GrowthParam hpParam = new GrowthParam(30, 5, 1.01f);
		public GrowthParam mpParam = new GrowthParam();
		public StatusParam StatusParam { get; set; } = new StatusParam();
		public List<AttributeInfo> AttrDefense = new List<AttributeInfo>();
		public List<SkillInfo> availableSkills = new List<SkillInfo>();
		public List<AvailableConditionInfo> AvailableConditionList = new List<AvailableConditionInfo>();

		public Job()
		{
			Party.InitializeLevelUpExpList(levelGrowthRate, levelUpExpList);
		}

		/// <summary>
		/// The skills learnt on reaching inLevel.
		/// </summary>
		public List<NSkill> GetLearnSkillList(Catalog inCatalog, int inLevel)
		{
			return availableSkills.Where(x => x.level == inLevel)
				.Select(x => inCatalog.getItemFromGuid(x.skill) as NSkill).Where(x => x != null).ToList();
		}

		/// <summary>
		/// The enabled conditions given at inLevel, or at any level up to it with inUpToLevel.
		/// </summary>
		public IEnumerable<Condition> GetAvailableConditionList(Catalog inCatalog, int inLevel, bool inUpToLevel)
		{
			return AvailableConditionList.Where(x => x.Enabled && (inUpToLevel ? x.level <= inLevel : x.level == inLevel))
				.Select(x => inCatalog.getItemFromGuid(x.condition) as Condition).Where(x => x != null).ToList();
		}

		public override void save(BinaryWriter writer)
		{
			base.save(writer);
			writer.Write(level);
			writer.Write(maxLevel);
			writer.Write(levelGrowthRate);
			writer.Write(levelUpExpList.Count);
			foreach (var exp in levelUpExpList)
			{
				writer.Write(exp);
			}
			foreach (var param in new[] { hpParam, mpParam })
			{
				writer.Write(param.start);
				writer.Write(param.growth);
				writer.Write(param.growthRate);
			}
			writeChunk(writer, StatusParam);
			GameSettings.writeList(writer, AttrDefense);
			GameSettings.writeList(writer, availableSkills);
			GameSettings.writeList(writer, AvailableConditionList);
		}

		public override void load(BinaryReader reader)
		{
			base.load(reader);
			level = reader.ReadInt32();
			maxLevel = reader.ReadInt32();
			levelGrowthRate = reader.ReadInt32();
			levelUpExpList.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				levelUpExpList.Add(reader.ReadInt32());
			}
			foreach (var param in new[] { hpParam, mpParam })
			{
				param.start = reader.ReadInt32();
				param.growth = reader.ReadSingle();
				param.growthRate = reader.ReadSingle();
			}
			readChunk(reader, StatusParam);
			GameSettings.readList(reader, AttrDefense);
			GameSettings.readList(reader, availableSkills);
			GameSettings.readList(reader, AvailableConditionList);
		}
	}
}
