/*
 * Static entry point that activates the Google Play Games platform once, and only when Play
 * services are available. Initialize and IsGooglePlayAvailable share one lazily created
 * GPGApiHelper. IsInitialized records a successful setup, so repeat calls return early.
 */
using GooglePlayGames.BasicApi;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public static class GPGWrapper
    {
        private static GPGApiHelper _apiHelper;
        private static GPGApiHelper ApiHelper
        {
            get
            {
                return _apiHelper ?? (_apiHelper = new GPGApiHelper());
            }
        }

        public static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            if (IsInitialized)
            {
                return;
            }

            // An unavailable device returns without setting IsInitialized, so a later Initialize
            // call checks again.
            if (!ApiHelper.IsPlayServicesAvailable())
            {
                GLog.Stat("Google play games services is not available on the device");
                return;
            }

            Log.Message(MessageType.Info, "Initializing Google Play Games Platform...");
            PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();
            PlayGamesClientConfiguration config = builder.Build();
            // The instance is set up with a default configuration before Activate is called.
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
            GooglePlayGames.PlayGamesPlatform.Activate();
            Log.Message(MessageType.Info, "Google Play Games Platform initialized");

            IsInitialized = true;
        }

        public static bool IsGooglePlayAvailable()
        {
            return ApiHelper.IsPlayServicesAvailable();
        }
    }
}
