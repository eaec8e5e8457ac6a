/*
 * Ranking entry made of a position, a player id and a long score.
 */
namespace Questland
{
    public interface IPlayerRankingPosition
    {
        int Position { get; }

        int PlayerId { get; }

        long Score { get; }
    }
}
