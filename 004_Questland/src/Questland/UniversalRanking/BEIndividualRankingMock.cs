/*
 * Fixed in-memory IRanking that returns the same four positions and three tiers, built once in the
 * constructor.
 */
using System.Collections.ObjectModel;

namespace Questland.UniversalRanking
{
    public class BEIndividualRankingMock : IRanking
    {
        public BEIndividualRankingMock()
        {
            // Places 1 to 4, with scores falling by 50 from 500.
            positions = new ReadOnlyCollection<IRankingPosition>(new[]
            {
                new ReadOnlyRankingPosition(1, 500),
                new ReadOnlyRankingPosition(2, 450),
                new ReadOnlyRankingPosition(3, 400),
                new ReadOnlyRankingPosition(4, 350)
            });

            // Arguments are (maxPlace, minPlace, cosmetics, rewards). The MinPlace values 1, 2 and
            // 4 each match a position, so BasicRankingPanel puts one tier header before each of
            // positions 1, 2 and 4.
            tiers = new ReadOnlyCollection<ITier>(new[]
            {
                new ReadOnlyTier(1, 1, new ReadOnlyTierCosmetics("Top 1", 0, 0), new IItemModel[0]),
                new ReadOnlyTier(3, 2, new ReadOnlyTierCosmetics("Mid", 0, 0), new IItemModel[0]),
                new ReadOnlyTier(100, 4, new ReadOnlyTierCosmetics("Bottom", 0, 0), new IItemModel[0])
            });
        }

        public ReadOnlyCollection<IRankingPosition> GetAllPositions()
        {
            return positions;
        }

        public ReadOnlyCollection<ITier> GetAllTiers()
        {
            return tiers;
        }

        private ReadOnlyCollection<IRankingPosition> positions;
        private ReadOnlyCollection<ITier> tiers;
    }
}
