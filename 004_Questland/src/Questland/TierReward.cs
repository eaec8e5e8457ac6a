/*
 * Wraps one tier reward entry: the tier id is read from its "id" field, and the reward comes from
 * its nested "rewards" child.
 */
using DataEntity;
using Tornelia.Questland;

namespace Questland
{
    public class TierReward : InfoEntityData
    {
        private int TierId => InterEntity.Value<int>(Entity, true, "id");

        public TierReward(InterEntity entity) : base(entity)
        {
        }

        public RewardInfo GetRewardInfo()
        {
            // A new reward wrapper is built on each call rather than cached.
            var rewardEntity = new InterEntity(Entity, false, "rewards");
           return new RewardInfo(rewardEntity);
        }

        public int GetTierId()
        {
            return TierId;
        }
    }
}
