// Stand-in for GooglePlayGames.BasicApi: the client configuration and the achievement record.
namespace GooglePlayGames.BasicApi
{
    public class Achievement
    {
        public bool IsUnlocked { get; }

        public int CurrentSteps { get; }
    }

    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
