/*
 * Presents one placement band of a mini event's rewards as an ISingleTier, with its place range,
 * name, images and gold and premium amounts read from the entity. Members of the tier interface
 * that these rewards lack return fixed values: no promotion, demotion, leader reward or player
 * percentage. The index, own-tier flag, score, progress and required amount are plain settable
 * values that the caller fills in.
 */
using System;
using DataEntity;

namespace Questland
{
    public class MiniEventRewards : InfoEntityData , ISingleTier
    {
        private readonly InterEntity _entity;
        private RewardInfo _cachedReward;
        public MiniEventRewards(InterEntity entity) : base(entity)
        {
            _entity = entity;
        }

        public int PlaceMin => Entity.Value<int>("place_min");
        
        public int PlaceMax => Entity.Value<int>("place_max");
        
        public string Name => Entity.Value<string>("name");

        public int TierImageGraphicsId => Entity.Value<int>("tier_img");

        public int ChestImageGraphicsId => Entity.Value<int>("chest_img");

        public int GoldReward => Entity.Value<int>("gold");

        public int PremiumReward => Entity.Value<int>("premium");

        /// <summary>
        /// Min and Max expose the place range, so a band covering places 4 to 10 reports Min 4 and
        /// Max 10.
        /// </summary>
        public long Max => PlaceMax;

        public long Min => PlaceMin;

        public bool IsPromotionTier => false;

        public bool IsDemotionTier => false;

        public long BestPlayerAmount() => 0;

        /// <summary>
        /// The score that still keeps a player in this tier: the score at its worst place (PlaceMax);
        /// 0 when the ladder does not reach that place.
        /// </summary>
        public long GetRequiredPoints(IRankingList ranking)
        {
            // A null ranking also yields 0, just as a ladder shorter than PlaceMax does.
            var entry = ranking == null ? null : ranking.GetEntryAtPosition(PlaceMax);
            return entry == null ? 0 : entry.Score;
        }

        public int IndexValue { get; set; }
        public int GetIndex() => IndexValue;

        /// <summary>
        /// Builds a new RewardInfo from the "rewards" child on every call.
        /// </summary>
        public RewardInfo GetReward()
        {
            return new RewardInfo(new InterEntity(_entity, "rewards"));
        }

        public RewardInfo GetLeaderReward() => null;

        /// <summary>
        /// Lists this tier's reward items, currencies included, in the rewards list popup.
        /// </summary>
        public void ShowRewardsPopup()
        {
            PopupManager.Instance.ShowPopup(PopupType.RewardsListPopup, new QLPossibleRewardsPopupBehaviour.Config
            {
                ItemsToDisplay = GetReward().ItemsWithCurrencies
            });
        }

        public int GetRewardId() => 0;

        public bool IsMyTierValue { get; set; }
        
        /// <summary>
        /// Ignores the passed score and returns whatever was stored in IsMyTierValue.
        /// </summary>
        public bool IsMyTier(long? scoreValue = null) => IsMyTierValue;

        public long MyScoreValue { get; set; }
        public long MyScore() => MyScoreValue;
        public int PercentsOfPlayers() => 0;

        public double ProgressValue { get; set; }
        public double Progress() => ProgressValue;

        public string RankingTierType() => String.Empty;
        
        public long RequiredAmountValue { get; set; }
        public long RequiredAmount() => RequiredAmountValue;
        
        public bool IsGuildTier => false;
    }
}
