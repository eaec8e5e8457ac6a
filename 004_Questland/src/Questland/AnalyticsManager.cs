/*
 * Forwards game events to the GameAnalytics, AppsFlyer and Facebook wrappers or to the server, and
 * reports each boot-time download and installation milestone once. The constructor initializes
 * AppsFlyer and GameAnalytics. Initialize starts Facebook once, and its callback sends device info
 * with the deferred deep link. Initial-flow events go out only while GameplaySettings.BootUp is
 * set. They carry "init_flow" and "old" or "new", depending on whether a hero exists. The phased
 * and unphased download methods share _downloadLastLoggedPhase and
 * _downloadLastLoggedPercentage10, so calls to one move the other's progress marker.
 */
using System;
using Firebase.Analytics;
using Tornelia.Stone;
using Tornelia.Stone.Threading;
using Questland;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Questland
{
    public class AnalyticsManager
    {
        /// <summary>
        /// Both flags are set once and never cleared, making Initialize and UserInfoAquired
        /// one-shot per manager.
        /// </summary>
        bool _isInitialized;
        bool _userInfoAquired;

        /// <summary>
        /// Highest phase logged so far, and the last logged tenth (0 to 10) for it, where -1 means
        /// nothing has been logged yet for that phase.
        /// </summary>
        int _downloadLastLoggedPhase;
        int _downloadLastLoggedPercentage10 = -1;

        /// <summary>
        /// One installation milestone and whether its event was sent; the array below holds every
        /// tenth from 0 to 100, so each is reported at most once.
        /// </summary>
        class InstalledStatusLogged
        {
            public int PctInstalled;
            public bool IsLogged;
        }
        readonly AnalyticsManager.InstalledStatusLogged[] _loggedInstalledStatus = {
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 0 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 10 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 20 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 30 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 40 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 50 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 60 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 70 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 80 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 90 },
            new AnalyticsManager.InstalledStatusLogged{ PctInstalled = 100 },
        };

        readonly AnalyticsGameAnalytics _gameAnalytics = new AnalyticsGameAnalytics();
        readonly AnalyticsFacebook _facebook = new AnalyticsFacebook();

        public AnalyticsManager()
        {
            AnalyticsAppsFlyer.Initialize();
            _gameAnalytics.Initialize();
        }

        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;

            // InitializationFinished runs as the Facebook wrapper's completion callback.
            _facebook.Initialize(InitializationFinished);
        }

        public void UserInfoAquired(Hero hero)
        {
            // Repeat calls and heroes without a positive ID are ignored, so the AppsFlyer user id
            // is set at most once.
            if (_userInfoAquired || hero == null || hero.ID <= 0)
            {
                return;
            }

            _userInfoAquired = true;

            AnalyticsAppsFlyer.SetUserID(hero.ID);
        }

        void InitializationFinished()
        {
            // Device info goes out only when a device token is stored, with UserSource supplying
            // the deep link or null.
            if (GameplaySettings.DeviceToken.Exists())
            {
                GameMaster.Network.SendRequest(new UserSetDeviceInfoRequest(UserSource()));
            }
        }

        public string UserSource()
        {
            // Players who already created a hero get null, so only new users report the deferred
            // deep link as their source.
            if (GameplaySettings.HeroCreated.Get())
            {
                return null;
            }

            string deepLink = _facebook.DeferredDeepLink();

            return deepLink;
        }

        #region GameAnalytics
        public void BusinessEvent(string currency, decimal amount, string itemType, string itemId, string cartType,
            string googlePlayReceipt, string googlePlaySignature)
        {
            _gameAnalytics.BusinessEvent(currency, amount, itemType, itemId, cartType, googlePlayReceipt, googlePlaySignature);
        }

        /// <summary>
        /// Only AppsFlyer receives the verified purchase, while BusinessEvent sends the receipt and
        /// signature to GameAnalytics.
        /// </summary>
        public void BusinessEventAfterVerification(string currency, decimal amount)
        {
            AnalyticsAppsFlyer.BusinessEvent(currency, amount);
        }

        /// <summary>
        /// Segment-only design events, such as those from InitialFlowEvent, reach GameAnalytics
        /// through here.
        /// </summary>
        void DesignEvent(string[] segments)
        {
            _gameAnalytics.DesignEvent(segments);
        }

        /// <summary>
        /// A design event carrying a value, such as the seconds spent on a screen.
        /// </summary>
        public void DesignEvent(string[] segments, float value)
        {
            _gameAnalytics.DesignEvent(segments, value);
        }
        #endregion

        #region Events
        public void TutorialEvent(TutorialType tutorial, int step)
        {
            // Goes through GameMaster.Analytics rather than this instance; segments are
            // "tutorial", the enum name and the step, e.g. "3".
            GameMaster.Analytics.DesignEvent(new[] { "tutorial", tutorial.ToString(), step.ToString() });
        }
        #endregion

        #region Initial Flow
        /// <summary>
        /// Each part is two digits: location type 4, difficulty 1 and stage 7 give "04_01_07"; a
        /// missing stage or location gives an empty string.
        /// </summary>
        public static string ConvertToBattleName(BattleStage stage, BattleDifficulty difficulty)
        {
            if (stage == null)
            {
                return string.Empty;
            }

            var location = GameMaster.World.BattleLocations.GetLocationById(stage.BattleLocationID);

            if (location == null)
            {
                return string.Empty;
            }

            var battleName = ((int) location.Type).ToString("D2") + "_" + ((int) difficulty).ToString("D2") + "_" +
                             stage.StageNumber.ToString("D2");

            return battleName;
        }

        /// <summary>
        /// Snaps value to the nearest of parts equal steps of max, rounding up at midpoints. For
        /// (37, 100, 4) the step is 25 and the loop stops in the 25–50 step, where 37.001 is below
        /// the midpoint 37.5, so the result is 25%, while 38 gives 50%. Values at or above max, or
        /// parts of zero or less, fall through to 100%.
        /// </summary>
        public static string GetRoundPercentage(float value, float max, int parts)
        {
            // Because the midpoint test is strict, this nudge makes an exact midpoint such as 37.5
            // round up to 50% instead of down to 25%.
            value += 0.001f;

            float part = max/parts;
            float cur = 0;

            for (int i = 0; i < parts; i++)
            {
                if (cur + part > value)
                {
                    float real;

                    if (cur + part/2 < value)
                    {
                        real = part*(i + 1)/max;
                    }
                    else
                    {
                        real = part*i / max;
                    }

                    return GMath.Round(real*100) + "%";
                }
                    
                cur += part;
            }

            return "100%";
        }

        public static string ReplaceStarsWithDifficulty(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Longest runs are replaced first, so "***" becomes "hell" rather than three "normal"s
            // or "hard" plus "normal".
            name = name.Replace("***", "hell");
            name = name.Replace("**", "hard");
            name = name.Replace("*", "normal");

            return name;
        }

        static string GetNetworkStatusName()
        {
            switch (Application.internetReachability)
            {
                case NetworkReachability.NotReachable:
                    return "off";
                case NetworkReachability.ReachableViaCarrierDataNetwork:
                    return "mob";
                case NetworkReachability.ReachableViaLocalAreaNetwork:
                    return "lan";
                default:
                    // Any reachability value outside the three handled cases is reported as
                    // "_none".
                    return "_none";
            }
        }

        public void InitialFlowEvent(string name, bool attachNetworkStatus = false)
        {
            // Outside boot-up every initial-flow event is dropped, including the download and
            // installation events routed through here.
            if (!GameplaySettings.BootUp)
            {
                return;
            }

            if (attachNetworkStatus)
            {
                // For example, "login" on a local area network becomes "login_lan", sent as
                // init_flow, new, login_lan for a player without a hero.
                name += "_" + GetNetworkStatusName();
            }

            DesignEvent(new[] { "init_flow", GameplaySettings.HeroCreated.Get() ? "old" : "new", name });
        }

        /// <summary>
        /// From a fresh manager, (35, 2) sends download_p1_0 to _p1_100 and download_p2_0 to
        /// _p2_100, then download_p3_0 to _p3_30, and stores phase 2 and tenth 3. Phases are
        /// zero-based here but one-based in event names.
        /// </summary>
        public void InitialDownloadEventPhased(int pctDownloaded, int phaseNumber)
        {
            if (!GameplaySettings.BootUp)
            {
                return;
            }

            if (pctDownloaded < 0)
            {
                pctDownloaded = 0;
            }
            else if (pctDownloaded > 100)
            {
                pctDownloaded = 100;
            }

            // Integer division floors to a tenth: 35 becomes 3 and 100 becomes 10.
            int pctDownloadedRounded10 = pctDownloaded/10;

            // An earlier phase, or a tenth already logged for the current phase, produces no
            // events.
            if ( // check whether events for this, or smaller CDN are already "logged" 
                phaseNumber < _downloadLastLoggedPhase ||
                phaseNumber == _downloadLastLoggedPhase && pctDownloadedRounded10 <= _downloadLastLoggedPercentage10)
            {
                return;
            }

            // Every phase from the last logged one below phaseNumber is completed with all eleven
            // tenths; DoLogDownloadEvent drops those already sent, so a phase logged to 30%
            // resumes at 40%.
            int start = _downloadLastLoggedPhase;

            for (; start < phaseNumber - 1; ++start)
            {
                // log 0%, 10%, 20%, .... 100% of download of PHASE-1, 0, ... 
                for (int part = 0; part <= 10; ++part)
                {
                    DoLogDownloadEvent(start, part*10);
                }
            }

            for (; start < phaseNumber; ++start)
            {
                if (start == -1)
                {
                    continue;
                }

                for (int part = 0; part <= 10; ++part)
                {
                    DoLogDownloadEvent(start, part*10);
                }
            }

            // new last logged phase number
            if (phaseNumber > _downloadLastLoggedPhase)
            {
                // Entering a new phase resets the tenth marker so its events start again from 0%.
                _downloadLastLoggedPhase = phaseNumber;
                _downloadLastLoggedPercentage10 = -1;
            }


            // and download up to given phase
            if (pctDownloadedRounded10 > _downloadLastLoggedPercentage10)
            {
                for (int i = _downloadLastLoggedPercentage10 + 1; i <= pctDownloadedRounded10; ++i)
                {
                    DoLogDownloadEvent(phaseNumber, i*10);
                }

                _downloadLastLoggedPercentage10 = pctDownloadedRounded10;
            }
        }

        void DoLogDownloadEvent(int phase, int percent)
        {
            // Skips any phase below the stored one and any tenth already logged for the stored
            // phase; this keeps the catch-up loops from repeating events.
            int percentRounded10 = percent/10;

            if (
                _downloadLastLoggedPhase > phase || // whole condition is checking whether percentage is bigger than logged
                (_downloadLastLoggedPhase == phase && _downloadLastLoggedPercentage10 >= percentRounded10)
                )
            {
                return;
            }

            // The event passes through InitialFlowEvent, so it is also dropped outside boot-up.
            InitialFlowEvent("download_p" + (phase + 1) + "_" + percent);
        }

        /// <summary>
        /// Unphased variant: calling with 0 and then 57 sends download_0, then download_10 to
        /// download_50.
        /// </summary>
        public void InitialDownloadEvent(int pctDownloaded)
        {
            if (!GameplaySettings.BootUp)
            {
                return;
            }

            if (pctDownloaded < 0)
            {
                pctDownloaded = 0;
            }
            else if (pctDownloaded > 100)
            {
                pctDownloaded = 100;
            }

            int pctDownloadedRounded10 = pctDownloaded/10;

            if (pctDownloadedRounded10 > _downloadLastLoggedPercentage10)
            {
                for (int i = _downloadLastLoggedPercentage10 + 1; i <= pctDownloadedRounded10; ++i)
                {
                    InitialFlowEvent("download_" + i*10);
                }

                _downloadLastLoggedPercentage10 = pctDownloadedRounded10;
            }
        }

        /// <summary>
        /// Every unsent milestone at or below pctInstalled is marked and reported, so a jump from
        /// 10 to 35 sends installation_20 and _30 together; the value is not clamped, so a negative
        /// one reports nothing.
        /// </summary>
        public void InitialInstallationEvent(int pctInstalled)
        {
            if (!GameplaySettings.BootUp)
            {
                return;
            }

            for (int i = 0; i < _loggedInstalledStatus.Length; ++i)
            {
                var data = _loggedInstalledStatus[i];

                if (data.PctInstalled <= pctInstalled && !data.IsLogged)
                {
                    data.IsLogged = true;
                    InitialFlowEvent("installation_" + data.PctInstalled);
                }
            }
        }
        #endregion

        public void Event(string tag, int argument = 0)
        {
            // Goes to the server as a ConsoleLogEventRequest, not to any analytics wrapper.
            GameMaster.Network.SendRequest(new ConsoleLogEventRequest(tag, argument));
        }
    }

    /// <summary>
    /// String keys for GUI events, grouped in nested classes so call sites read like
    /// EventName.GUI.ButtonClick.
    /// </summary>
    public class EventName
    {
        public class GUI
        {
            public static string Name = "gui";
            public static string ButtonClick = "button_click";
            public static string ScreenEnter = "screen_enter";
        }
    }

    /// <summary>
    /// Parameter values paired with EventName, such as the hero screen and the stat buttons.
    /// </summary>
    public class EventParam
    {
        public class GUI
        {
            public class Screen
            {
                public static string Hero = "hero_screen";
            }

            public class Button
            {
                public static string AddStrength = "add_strength";
                public static string AddIntellect = "add_intellect";
                public static string AddDexterity = "add_dexterity";
                public static string AddLuck = "add_luck";
                public static string AddVitality = "add_vitality";
            }
        }
    }
}
