/*
 * A tier covers places from MaxPlace up to MinPlace inclusive; MaxPlace 1 with MinPlace 3 accepts
 * place 2.
 */
namespace Questland.UniversalRanking
{
    public static class ITierExtensions
    {
        public static bool IsTierForGivenPosition(this ITier tier, int positionNumber)
        {
            return positionNumber <= tier.MinPlace && positionNumber >= tier.MaxPlace;
        }
    }
}
