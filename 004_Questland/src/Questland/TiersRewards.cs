/*
 * Gives access to the static tier ranking rewards stored under data/static_tier_ranking_rewards.
 * Each ranking type is a child entry whose children become TierReward items, and GetReward finds
 * the one whose tier id matches.
 */
using System.Collections.Generic;
using DataEntity;
using Tornelia.Questland;
using Newtonsoft.Json.Linq;
using Zenject;

namespace Questland
{
    public class TiersRewards
    {
        private readonly InterEntity _entity;

        [Inject]
        public TiersRewards(IDataRoot root)
        {
            _entity = new InterEntity(false, "data", "static_tier_ranking_rewards");
        }

        public List<TierReward> GetTierRewards(string rankingType)
        {
            var jEntity = new InterEntity(_entity, false, rankingType);
            return jEntity.GetMyChildren(entity => new TierReward(entity));
        }

        public RewardInfo GetReward(int id, string rankingType)
        {
            // The list is rebuilt from the entity on every call. The first entry with a matching
            // tier id wins, and null is returned when the list is null or has no match.
            var list = GetTierRewards(rankingType);
            if (list == null)
            {
                return null;
            }

            for (int i = 0, length = list.Count; i < length; i++)
            {
                if (list[i].GetTierId() != id)
                {
                    continue;
                }

                return list[i].GetRewardInfo();
            }

            return null;
        }
    }
}
