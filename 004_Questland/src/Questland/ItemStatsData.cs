using System;

namespace Questland
{
	/// <summary>
	/// The four stats of an item (a template's base stats and their per-level increments, or the
	/// stats bought with reforge points). StatsSum is their total, kept by CalculateData.
	/// </summary>
	[Serializable]
	public class ItemStatsData
	{
		public int Attack;
		public int Defense;
		public int Health;
		public int Magic;
		public int StatsSum;

		/// <summary>The stat an orb raises: its largest stat, Unknown when all are 0.</summary>
		public GearItem.StatType OrbType;

		/// <summary>Recomputes StatsSum and OrbType after the stats were set.</summary>
		public void CalculateData()
		{
			StatsSum = Attack + Defense + Health + Magic;
			OrbType = GearItem.StatType.Unknown;
			var best = 0;
			if (Attack > best) { best = Attack; OrbType = GearItem.StatType.Attack; }
			if (Defense > best) { best = Defense; OrbType = GearItem.StatType.Defence; }
			if (Health > best) { best = Health; OrbType = GearItem.StatType.Health; }
			if (Magic > best) { OrbType = GearItem.StatType.Magic; }
		}

		/// <summary>The value of one stat; 0 for Unknown.</summary>
		public int Get(GearItem.StatType type)
		{
			switch (type)
			{
				case GearItem.StatType.Attack:
					return Attack;
				case GearItem.StatType.Defence:
					return Defense;
				case GearItem.StatType.Health:
					return Health;
				case GearItem.StatType.Magic:
					return Magic;
				default:
					return 0;
			}
		}
	}
}
