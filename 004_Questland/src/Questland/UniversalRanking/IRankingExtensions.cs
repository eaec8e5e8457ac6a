/*
 * Lookups into an IRanking by 1-based place number.
 */
using JetBrains.Annotations;

namespace Questland.UniversalRanking
{
    public static class IRankingExtensions
    {
        /// <summary>
        /// Reads entry positionNumber - 1 and assumes the list is ordered by place; place 4 of four
        /// entries is index 3, while place 5 or anything below 1 gives null.
        /// </summary>
        [CanBeNull]
        public static IRankingPosition GetPositionAtPosition(this IRanking ranking, int positionNumber)
        {
            if (positionNumber <= 0)
                return null;

            var allPositions = ranking.GetAllPositions();

            if (allPositions.Count < positionNumber)
                return null;

            return allPositions[positionNumber - 1];
        }

        /// <summary>
        /// Declared without this, so it is called as a plain static method; it returns the first
        /// tier whose range holds the place.
        /// </summary>
        [CanBeNull]
        public static ITier GetTierAtPosition(IRanking ranking, int positionNumber)
        {
            if (positionNumber <= 0)
                return null;

            var allTiers = ranking.GetAllTiers();

            for (int i = 0; i < allTiers.Count; i++)
            {
                var tier = allTiers[i];

                if (tier.IsTierForGivenPosition(positionNumber))
                    return tier;
            }

            return null;
        }
    }
}
