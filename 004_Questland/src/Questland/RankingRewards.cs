/*
 * Builds RankingReward objects for one ranking type from the reward data, in stored order.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class RankingRewards : DataObject<RankingRewardsData>
    {
        public List<RankingReward> GetRankingRewardsByRankingType(RankingType type)
        {
            var rankingRewards = new List<RankingReward>();
            
            // An unknown type gives an empty list, not null.
            if (!Data.RankingRewards.TryGetValue(type, out var rewardDatas))
            {
                return rankingRewards;
            }

            for (int i = 0, c = rewardDatas.Count; i < c; i++)
            {
                rankingRewards.Add(Create<RankingReward>(rewardDatas[i]));
            }

            return rankingRewards;
        }
    }
}
