/*
 * Tier record fixed at construction: place bounds, display cosmetics and reward items.
 */
namespace Questland.UniversalRanking
{
    public class ReadOnlyTier : ITier
    {
        /// <summary>
        /// maxPlace comes before minPlace; the rewards array is stored as passed, not copied.
        /// </summary>
        public ReadOnlyTier(int maxPlace, int minPlace, ITierCosmetics cosmetics, IItemModel[] rewards)
        {
            MaxPlace = maxPlace;
            MinPlace = minPlace;
            Cosmetics = cosmetics;
            Rewards = rewards;
        }

        public int MaxPlace { get; private set; }
        public int MinPlace { get; private set; }
        public ITierCosmetics Cosmetics { get; private set; }
        public IItemModel[] Rewards { get; private set; }
    }
}
