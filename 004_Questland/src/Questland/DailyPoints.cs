/*
 * Holds daily-points reward entries, treating two entries with the same number as the same entry.
 * It answers three queries over them: how many rewards the hero's current daily task points reach
 * but that are still unclaimed, a copied list of the entries, and lookup by number.
 */
using System.Collections.Generic;

namespace Questland
{
	using Tornelia.Stone.Network;

	public class DailyPoints : MultiDataContainer<DailyPointsReward, DailyPointsRewardData>
	{
		protected override bool AreSame(DailyPointsRewardData a, DailyPointsRewardData b)
		{
			return a.Number == b.Number;
		}

		protected override DailyPointsReward Create(DailyPointsRewardData data)
		{
			return DataObject<DailyPointsRewardData>.Create<DailyPointsReward>(data);
		}

		public int DailyPointsRewardCount()
		{
			if (Objects.Count == 0)
				return 0;

			var count = 0;
			var currentDailyPointsCount = GameMaster.Hero.Data.DailyTaskPoints;

			for (var i = 0; i < Objects.Count; i++)
			{
				// An entry counts only when its points threshold is met and its bit in the taken
				// mask is clear.
				if (Objects[i].RequiredPoints <= currentDailyPointsCount && !Objects[i].IsTaken)
					count++;
			}

			return count;
		}

		public List<DailyPointsReward> GetDailyPointsRewards()
		{
			return new List<DailyPointsReward>(Objects);
		}
		
		public DailyPointsReward GetDailyRewardByNumber(int number)
		{
			if (Objects.Count == 0)
				return null;

			for (var i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].Number == number)
					return Objects[i];
			}

			return null;
		}
	}
}
