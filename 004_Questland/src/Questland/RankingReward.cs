/*
 * Exposes the rewarded position range of one ranking reward and builds a new Reward from its data
 * on each read.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class RankingReward : DataObject<RankingRewardData>
    {
        public int FirstRewardedPosition => Data.FirstRewardedPosition;

        public int LastRewardedPosition => Data.LastRewardedPosition;

        public Reward Reward => Create<Reward>(Data.Reward);
    }
}
