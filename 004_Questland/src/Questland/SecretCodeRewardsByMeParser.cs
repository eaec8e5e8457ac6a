/*
 * Parses secret-code reward tiers into the world's SecretCodes container. Each entry is matched to
 * an existing tier by code type and req_score, then filled with its type, required points and
 * reward. The code type comes from the virtual GetSecretCodeType, so a subclass can reuse the
 * whole path for another code type.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class SecretCodeRewardsByMeParser : Parser<SecretCodeReward, SecretCodeRewardData>
    {
        private const string TAG_REQUIRED_POINTS = "req_score";
        private const string TAG_REWARDS = "rewards";
        private RewardParser _rewardParser = new RewardParser();

        protected override SecretCodeReward GetTargetObject(Dictionary<string, object> data)
        {
            int requiredPoints = 0;
            
            // Without req_score, no existing tier can be matched and null is returned.
            if (TryParseType(TAG_REQUIRED_POINTS, data, ref requiredPoints))
            {
                return GameMaster.World.SecretCodes.GetSecretCodeReward(GetSecretCodeType(), requiredPoints);
            }

            return null;
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<SecretCodeReward, SecretCodeRewardData> GetMultipleContainer()
        {
            return GameMaster.World.SecretCodes;
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
        }

        protected override void ParseData(Dictionary<string, object> data, SecretCodeRewardData storage)
        {
            storage.Type = GetSecretCodeType();
            TryParseType(TAG_REQUIRED_POINTS, data, ref storage.RequiredPoints);

            // A missing or non-dictionary rewards value leaves storage.Reward as it was; otherwise
            // the rewards are parsed in place into that object.
            var rewardDict = ConvertToDict(TAG_REWARDS, data);
			if (rewardDict == null)
			{
				return;
			}

			_rewardParser.ParseToObject(rewardDict, storage.Reward);
		}

        protected virtual SecretCodeType GetSecretCodeType()
        {
            return SecretCodeType.MyCode;
        }
    }
}
