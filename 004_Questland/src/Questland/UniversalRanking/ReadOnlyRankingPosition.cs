/*
 * Ranking entry holding a place number and a score, fixed at construction by private setters.
 */
namespace Questland.UniversalRanking
{
    public class ReadOnlyRankingPosition : IRankingPosition
    {
        public ReadOnlyRankingPosition(int position, long score)
        {
            Position = position;
            Score = score;
        }

        public int Position { get; private set; }
        public long Score { get; private set; }
    }
}
