/*
 * Reads one tier of a tier ranking from a data entity, with its score band and reward id at fixed
 * entity positions. The ranking it belongs to is resolved lazily through Di on first use.
 * Neighbouring tiers are fetched from that ranking by index: the tier at index - 1 supplies the
 * score that ends this tier, and the tier at index + 1 supplies the score that progress starts
 * from. Membership and progress compare these bounds with the player's score in the ranking.
 */
namespace Questland
{
    public class SingleTier : InfoEntityData, ISingleTier
    {
        private readonly string _tierRankingType;
        private readonly int _index;

        private TierRankings _tierRankings;
        private TierRanking _tierRanking;

        public SingleTier(DataEntity.InterEntity entity, string tierRankingType, int index) : base(entity)
        {
            _tierRankingType = tierRankingType;
            _index = index;
        }

        public bool IsGuildTier => false;
        /// <summary>
        /// Both caches are filled on first access. If Di or the ranking lookup gives null, the
        /// lookup is tried again on each later access.
        /// </summary>
        private TierRankings TierRankings => _tierRankings ?? (_tierRankings = Di.Resolve<TierRankings>());
        private TierRanking TierRanking => _tierRanking ?? (_tierRanking = TierRankings.GetByRankingType(_tierRankingType));

        public long Max
        {
            get { return Entity.Value<long>(false, 2); }
        }

        public long Min
        {
            get { return Entity.Value<long>(false, 1); }
        }

        public bool IsPromotionTier
        {
            get { return false; }
        }

        public bool IsDemotionTier
        {
            get { return false; }
        }

        public RewardInfo GetLeaderReward()
        {
            return null;
        }

        public int GetRewardId()
        {
            return Entity.Value<int>(true, 4);
        }

        /// <summary>
        /// A score belongs to this tier when RequiredAmount &lt;= score &lt; NextTierAmount.
        /// Example: RequiredAmount 100, with the tier at index - 1 requiring 500, accepts scores
        /// 100 through 499. Without an argument it uses the ranking's MyScore, and it is false when
        /// the ranking can't be resolved.
        /// </summary>
        public bool IsMyTier(long? scoreValue = null)
        {
            if (scoreValue.HasValue)
            {
                return scoreValue.Value >= RequiredAmount() && scoreValue.Value < NextTierAmount();
            }

            return TierRanking != null && TierRanking.MyScore >= RequiredAmount() && TierRanking.MyScore < NextTierAmount();
        }

        public long MyScore()
        {
            return IsMyTier() && TierRanking != null ? TierRanking.MyScore : 0;
        }

        public int PercentsOfPlayers()
        {
            return Entity.Value<int>(false, 0);
        }

        public long RequiredAmount()
        {
            return Entity.Value<long>(false, 3);
        }

        public long BestPlayerAmount()
        {
            return Entity.Value<long>(false, 5);
        }

        /// <summary>
        /// Upper bound of this tier: the RequiredAmount of the tier at index - 1, or int.MaxValue
        /// when GetByIndex returns null for it.
        /// </summary>
        private long NextTierAmount()
        {
            var second = TierRanking.GetByIndex(_index - 1);
            if (second == null)
            {
                return int.MaxValue;
            }

            return second.RequiredAmount();
        }

        /// <summary>
        /// Returns BestPlayerAmount of the tier at index + 1, or 0 when GetByIndex returns null for
        /// it.
        /// </summary>
        private long BestPlayerAmountFromPreviousTier()
        {
            var nextTier = TierRanking.GetByIndex(_index + 1);
            if (nextTier == null)
            {
                return 0;
            }

            return nextTier.BestPlayerAmount();
        }

        /// <summary>
        /// Fraction of the way from the next-lower tier's best score to this tier's upper bound,
        /// with index 0 always giving 1. Example: a lower best of 200, an upper bound of 700 and a
        /// MyScore of 450 give (450 - 200) / (700 - 200) = 0.5. Returns 0 when not in this tier,
        /// when the score doesn't exceed the lower best, or when the bound or either difference is
        /// not positive.
        /// </summary>
        public double Progress()
        {
            if (!IsMyTier())
            {
                return 0.0;
            }

            // on the first tier its always one
            if (_index == 0)
            {
                return 1.0;
            }

            long previousTierAmount = BestPlayerAmountFromPreviousTier();
            if (TierRanking.MyScore <= previousTierAmount)
            {
                return 0.0;
            }

            long nextTierAmount = NextTierAmount();
            if (nextTierAmount <= 0)
            {
                GLog.Warning("Somehow next tier amount is smaller or equal 0");
                return 0.0;
            }

            long tierInterval = nextTierAmount - previousTierAmount;
            long pointPerTier = TierRanking.MyScore - previousTierAmount;
            if (pointPerTier <= 0)
            {
                GLog.Warning("My score on current tier is smaller then 0");
                return 0.0;
            }

            if (tierInterval <= 0)
            {
                GLog.Warning("value between tiers is smaller or equal 0");
                return 0.0;
            }

            return (double) pointPerTier / (double) tierInterval;
        }

        public string RankingTierType()
        {
            return _tierRankingType;
        }

        /// <summary>
        /// Looks up the reward by this tier's reward id together with its ranking type string.
        /// Returns null when the rewards service can't be resolved.
        /// </summary>
        public RewardInfo GetReward()
        {
            var rewards = Di.Resolve<TiersRewards>();
            if (rewards == null)
            {
                GLog.Warning("tier rewards are null");
                return null;
            }

            var rewardId = GetRewardId();
            var type = RankingTierType();
            return rewards.GetReward(rewardId, type);
        }

        public int GetIndex()
        {
            return _index;
        }
    }
}
