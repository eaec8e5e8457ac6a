namespace Questland
{
    /// <summary>
    /// Min and Max give the tier's score bounds as longs.
    /// </summary>
    public interface ISingleTier
    {
        long Max { get; }

        long Min { get; }

        bool IsPromotionTier { get; }

        bool IsDemotionTier { get; }

        /// <summary>
        /// Return best score from the first person in the rank.
        /// </summary>
        long BestPlayerAmount();

        int GetIndex();

        RewardInfo GetReward();

        RewardInfo GetLeaderReward();

        int GetRewardId();

        /// <summary>
        /// With no scoreValue given, the default null is passed in place of a score.
        /// </summary>
        bool IsMyTier( long? scoreValue = null );

        long MyScore();

        /// <summary>
        /// Return position y in percents where score points is.
        /// </summary>
        int PercentsOfPlayers();

        /// <summary>
        /// Progress is a double, while PercentsOfPlayers is an int percentage.
        /// </summary>
        double Progress();

        string RankingTierType();

        long RequiredAmount();

        bool IsGuildTier { get; }
    }
}
