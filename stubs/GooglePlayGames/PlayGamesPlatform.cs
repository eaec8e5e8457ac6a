// Stand-in for GooglePlayGames.PlayGamesPlatform: a game-services platform where the player is
// never signed in, so achievements are neither found nor updated.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform _instance;
        static PlayGamesClientConfiguration _configuration;

        PlayGamesPlatform()
        {
        }

        public static PlayGamesPlatform Instance
        {
            get { return _instance ?? (_instance = new PlayGamesPlatform()); }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>Makes this the social platform; sign-in never succeeds here.</summary>
        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        /// <summary>Answers with no achievements, since no player is signed in.</summary>
        public void LoadAchievements(Action<Achievement[]> callback)
        {
            callback?.Invoke(new Achievement[0]);
        }

        /// <summary>Null: no achievement is known without a signed-in player.</summary>
        public Achievement GetAchievement(string achievementId)
        {
            return null;
        }

        public void IncrementAchievement(string achievementId, int steps, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }
    }
}
