/*
 * Interface for achievement events, plus extension overloads that read the current level or hero
 * power from GameMaster.Hero and pass it on. Those overloads do nothing when the hero or its stats
 * are null.
 */
namespace Questland
{
    public interface IAchievements
    {
        bool UseAchievements { get; }

        void OnPlayerLoggedIn();
        void OnPlayerLeveledUp(int level);
        void OnHeroPowerChanged(int heroPower);
        void OnItemsCrafted(int totalItemsCount);
        void OnDonatedToGuild(int totalDonationsCount);
        void OnJoinedGuild();
        void OnHaircutChanged();
        void OnTutorialCompleted();
    }

    public static class IAchievementsExtensions
    {
        public static void OnPlayerLeveledUp(this IAchievements achievements)
        {
            if (GameMaster.Hero != null && GameMaster.Hero.Stats != null)
            {
                achievements.OnPlayerLeveledUp(GameMaster.Hero.Stats.Level);
            }
        }

        public static void OnHeroPowerChanged(this IAchievements achievements)
        {
            if (GameMaster.Hero != null && GameMaster.Hero.Stats != null)
            {
                achievements.OnHeroPowerChanged(GameMaster.Hero.Stats.HeroPower);
            }
        }
    }
}
