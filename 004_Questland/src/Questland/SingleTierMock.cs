/*
 * Implements the tier interface from plain settable properties instead of a data entity. It always
 * reports a guild tier, never a promotion or demotion one, and always returns the fixed ranking
 * type "battle_event". It returns 0 for reward id, percent of players and best player amount.
 * Every other answer is whatever value was last assigned to the matching property.
 */
using System;

namespace Questland
{
    public class SingleTierMock : ISingleTier
    {
        public long Max { get; set; }
        public long Min { get; set; }
        public bool IsPromotionTier { get; set; }
        public bool IsDemotionTier { get; set; }
        public bool IsGuildTier => true;

        public long BestPlayerAmount()
        {
            return 0;
        }

        public int IndexValue { get; set; }

        public int GetIndex()
        {
            return IndexValue;
        }

        public RewardInfo RewardValue { get; set; }
        public RewardInfo GetReward()
        {
            return RewardValue;
        }

        public RewardInfo LeaderRewardValue { get; set; }

        public RewardInfo GetLeaderReward()
        {
            return LeaderRewardValue;
        }

        public int GetRewardId()
        {
            return 0;
        }

        public bool IsMyTierValue { get; set; }

        /// <summary>
        /// Ignores scoreValue entirely and returns IsMyTierValue as set.
        /// </summary>
        public bool IsMyTier(long? scoreValue = null)
        {
            return IsMyTierValue;
        }

        public long MyScoreValue { get; set; }

        public long MyScore()
        {
            return MyScoreValue;
        }

        public int PercentsOfPlayers()
        {
            return 0;
        }

        public double ProgressValue { get; set; }

        public double Progress()
        {
            return ProgressValue;
        }

        public string RankingTierType()
        {
            return "battle_event";
        }

        public long RequiredAmountValue { get; set; }

        public long RequiredAmount()
        {
            return RequiredAmountValue;
        }
    }
}
