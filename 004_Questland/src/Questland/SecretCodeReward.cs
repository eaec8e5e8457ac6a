/*
 * Exposes one secret-code reward tier's type, required points and Reward; each read of Reward
 * builds a new Reward wrapper from Data.Reward.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class SecretCodeReward : DataObject<SecretCodeRewardData>
    {
        public SecretCodeType Type
        {
            get { return Data.Type; }
        }

        public int RequiredPoints
        {
            get { return Data.RequiredPoints; }
        }

        public Reward Reward
        {
            get { return DataObject<RewardData>.Create<Reward>(Data.Reward); }
        }
    }
}
