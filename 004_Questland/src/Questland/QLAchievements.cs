/*
 * Static entry point: Initialize creates the Android implementation and calls OnPlayerLoggedIn
 * each time social authentication finishes, whatever its success value. Instance stays null until
 * Initialize runs.
 */
using GooglePlayGames;
using UnityEngine;

namespace Questland
{
    public static class QLAchievements
    {
        public static IAchievements Instance { get; private set; }

        public static void Initialize()
        {
            Instance = new AchievementsAndroid();
            SocialLogin.OnAuthenticationFinished += SocialLoginOnOnAuthenticationFinished;
        }

        private static void SocialLoginOnOnAuthenticationFinished(bool success)
        {
            Instance.OnPlayerLoggedIn();
        }
    }
}
