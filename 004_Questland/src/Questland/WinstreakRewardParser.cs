/*
 * Reads one winstreak reward tier: its number, the winstreak it requires, and a nested rewards
 * dictionary that a RewardParser turns into reward data.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class WinstreakRewardParser : Parser<WinstreakReward, WinstreakRewardData>
    {
        private const string TAG_REQUAIRED_WINSTREAK = "req_winstreak";
        private const string TAG_NUMBER = "no";
        private const string TAG_REWARD = "rewards";
        /// <summary>
        /// One RewardParser is created per instance and reused for every tier parsed.
        /// </summary>
        private readonly RewardParser _rewardParser = new RewardParser();

        public override void NotifyFinished()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, WinstreakRewardData storage)
        {
            var rewardData = ConvertToDict(TAG_REWARD, data);
            if (rewardData != null)
            {
                var rewardObject = _rewardParser.ParseToObject(rewardData) as Reward;
                // When rewards is missing or fails to parse, RankingReward keeps its previous
                // value.
                if (rewardObject != null)
                {
                    storage.RankingReward = rewardObject.Data;
                }
            }
            TryParseType(TAG_NUMBER, data, ref storage.Number);
            TryParseType(TAG_REQUAIRED_WINSTREAK, data, ref storage.RequairedWinstreak);
        }
    }
}
