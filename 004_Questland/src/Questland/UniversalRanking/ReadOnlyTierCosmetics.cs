/*
 * Tier display data fixed at construction: a name plus the cup and chest graphics IDs that
 * BasicRankingPositionSlotTier loads as sprites.
 */
namespace Questland.UniversalRanking
{
    public class ReadOnlyTierCosmetics : ITierCosmetics
    {
        public ReadOnlyTierCosmetics(string name, int cupGraphicsID, int chestGraphicsID)
        {
            Name = name;
            CupGraphicsID = cupGraphicsID;
            ChestGraphicsID = chestGraphicsID;
        }

        public string Name { get; private set; }

        public int CupGraphicsID { get; private set; }

        public int ChestGraphicsID { get; private set; }
    }
}
