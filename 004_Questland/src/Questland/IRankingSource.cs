/*
 * Defines a ranking provider that requests ranking data and reports completion through a callback,
 * with an optional force flag. Once loaded, it exposes reward tiers, the player's own tier and
 * score, and an IRankingList for reading ladder entries and the player's position.
 */
using System;

namespace Questland
{
    public interface IRankingSource
    {
        void SendGetRankingRequest(Action callback, bool force = false);

        MiniEventRewards[] GetRewards();

        MiniEventRewards GetMyRewardsTier();

        long PointsRequiredForRanking { get; }

        MiniEventRewards[] RankingRewardsTiers { get; }

        long GetCurrentScore();

        IRankingList GetRanking();
    }

    public interface IRankingList
    {
        IPlayerRankingPosition[] Ladder { get; }

        IPlayerRankingPosition GetMyPosition();

        IPlayerRankingPosition GetEntryAtPosition(int position);

        int GetMyLadderIndex();
    }
}
