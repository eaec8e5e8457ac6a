/*
 * Parses secret code reward rows given as a list of required points and a taken flag sent as an
 * int. Each row resolves to a reward in the world's secret code store, keyed by code type and
 * required points. The type comes from the overridable GetSecretCodeType, so subclasses reuse the
 * same parsing for another reward set. NewSecretCodeRewards follows on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroSecretCodeRewardByMeParser : Parser<SecretCodeReward, SecretCodeRewardData>
    {
        public HeroSecretCodeRewardByMeParser()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
        }

        protected override void ParseData(Dictionary<string, object> data, SecretCodeRewardData storage)
        {
        }

        protected override SecretCodeReward GetTargetObject(List<object> data)
        {
            int pointsRequired = 0;
            // Required points identify the reward within its code type. A row whose first element
            // fails to parse gets no target.
            if (TryParseFromList(0, data, ref pointsRequired))
            {
                return GameMaster.World.SecretCodes.GetSecretCodeReward(GetSecretCodeType(), pointsRequired);
            }
            else
            {
                return null;
            }
        }

        protected override void ParseData(List<object> data, SecretCodeRewardData storage)
        {
            TryParseFromList(0, data, ref storage.RequiredPoints);
            // The second element is an integer that the bool-from-int helper turns into IsTaken.
            TryParseBoolFromIntInList(1, data, ref storage.Reward.IsTaken);
        }

        protected override MultiDataContainer<SecretCodeReward, SecretCodeRewardData> GetMultipleContainer()
        {
            return GameMaster.World.SecretCodes;
        }

        /// <summary>
        /// Subclasses override this to read a different reward set; this class reads rewards for
        /// the hero's own code.
        /// </summary>
        protected virtual SecretCodeType GetSecretCodeType()
        {
            return SecretCodeType.MyCode;
        }
    }
}
