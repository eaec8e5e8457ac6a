namespace Questland
{
    /// <summary>
    /// Receives running totals such as totalItemsCount, not per-event increments.
    /// </summary>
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
}
