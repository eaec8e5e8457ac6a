/*
 * Describes one ranking entry by its position and a long score.
 */
namespace Questland.UniversalRanking
{
    public interface IRankingPosition
    {
        int Position { get; }

        long Score { get; }
    }
}
