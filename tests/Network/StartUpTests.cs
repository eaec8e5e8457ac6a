/*
 * Each test here drives the game from a new device's first launch through the loading screen to
 * the world, then checks the requests that the session's server recorded. StartData builds a
 * private data folder. FirstLaunch hands that folder to a GameSession, resets the stored server
 * info, reloads and picks a region on the loading screen; ReachWorld then waits until the world is
 * settled. The last two tests run Start.dll as a child process through RunStart and read its
 * standard output instead of driving the engine in this process. Application.logMessageReceived is
 * a static event, so each test that hooks it unhooks it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Questland;
using TMPro;
using Tornelia.Stone.Network;
using UnityEngine;
using Xunit;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Network.Tests
{
    public class StartUpTests
    {
        // The start program's server data with the files of a folder of these tests (Network/data/NAME) laid over it.
        static string StartData(string overlay)
        {
            var folder = Path.Combine(Path.GetTempPath(), "start-data-" + Guid.NewGuid().ToString("N"));
            foreach (var from in new[] { "data", Path.Combine("Network", "data", overlay) })
            {
                var root = Path.Combine(AppContext.BaseDirectory, from);
                // The search is recursive. Directory.CreateDirectory runs for every file because
                // File.Copy does not create missing parent folders.
                foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
                {
                    var target = Path.Combine(folder, Path.GetRelativePath(root, file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
            return folder;
        }

        // A first launch on a new device (the game's reset of the device's server data, then its reload to
        // the loading screen); the region is picked on the loading screen's region list as its slot and
        // the confirm button do.
        static GameSession FirstLaunch(string overlay, RegionType region)
        {
            GameStart.Program.RegisterScreens();
            var session = new GameSession(StartData(overlay));
            GameplaySettings.ResetServerInfo();
            Questland.NetworkManager.Reload();
            // This is a lambda rather than a single lookup, so every call searches the scene again
            // and sees slots that appeared or were rebuilt since the last call.
            Func<QLRegionSlotBehaviour> slot = () => Object.FindObjectsOfType<QLRegionSlotBehaviour>().FirstOrDefault(s => s.isActiveAndEnabled
                && s.transform.Find("_regionName").GetComponent<TMP_Text>().text == Lexicon.GetRegion(region));
            GameSession.WaitFor("the region's slot", () => slot() != null);
            // Calling slot() again fetches the instance that is live after the wait. Selected
            // marks it, and ConfirmRegionSelection then submits that choice.
            slot().Selected();
            Object.FindObjectOfType<QLLoadingPanelBehaviour>().ConfirmRegionSelection();
            return session;
        }

        /// <summary>
        /// The world counts as reached only when all four conditions hold together. GetCurrentPanel
        /// is checked for null before isActiveAndEnabled is read, and the 60 gives the wait a
        /// longer limit than the default.
        /// </summary>
        static void ReachWorld()
        {
            GameSession.WaitFor("the world", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.World
                && GameMaster.Switcher.GetCurrentPanel() != null && GameMaster.Switcher.GetCurrentPanel().isActiveAndEnabled
                && !GameMaster.Switcher.DuringTransition(), 60);
        }

        /// <summary>
        /// A first launch in the picked region reaches the world, which shows the bottom menu and
        /// the hero's top bar that the loading screen loaded.
        /// </summary>
        [Fact]
        public void AFirstLaunch_InThePickedRegion_ConnectsAndReachesTheWorld_OnTheStandInServerOnly()
        {
            var region = RegionType.USA;
            // Messages of every log type are kept for the whole session, so the later checks see
            // startup output as well.
            var log = new List<string>();
            Application.LogCallback keep = (message, stack, type) => log.Add(message);
            Application.logMessageReceived += keep;
            try
            {
                using (var session = FirstLaunch("start", region))
                {
                    ReachWorld();
                    Assert.True(QLInterfaceLoader.BottomMenuEnabled && QLInterfaceLoader.TopMenuEnabled);
                    Assert.Equal("Aldra", QLInterfaceLoader.BottomMenu.transform.parent.GetComponentInChildren<QLHeroTopBarBehaviour>().HeroName.text);

                    // Assert.Single requires exactly one connectdevice request. Its region header
                    // must carry the server dictionary's name for the picked region.
                    var connect = Assert.Single(session.Server.Requests, r => r.Path == "user/connectdevice/");
                    Assert.Equal(ServerDictionary.GetRegionName(region), connect.Headers[HTTPRequest.HEADER_REGION]);
                    Assert.Equal(region, GameplaySettings.Region.Get());
                    Assert.Contains(session.Server.Requests, r => r.Path == "client/init/");
                    Assert.Equal("Aldra", GameMaster.Hero.Stats.Name);
                    // Neither substring may appear anywhere in the captured log.
                    Assert.DoesNotContain(log, line => line.Contains("203.0.113.") || line.Contains(".example"));

                    // The bottom menu's shop button opens the premium shops with the hero's VIP level; the next screen opens with no reload.
                    QLInterfaceLoader.BottomMenu.GoToShop();
                    GameSession.WaitFor("the premium shops", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.PremiumShops && !GameMaster.Switcher.DuringTransition());
                    Assert.Equal(1, GameMaster.Hero.Activity.VipStatus().CurrentLevel());
                    QLInterfaceLoader.BottomMenu.GoToHero();
                    GameSession.WaitFor("the hero screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.MainHero && !GameMaster.Switcher.DuringTransition());
                    // Moving between the premium shops and the hero screen must not have started a
                    // reload.
                    Assert.False(Questland.NetworkManager.IsReloading);
                    Assert.DoesNotContain(log, line => line.Contains("NullReferenceException"));
                }
            }
            finally
            {
                // If this unhook were skipped, the callback would keep appending to this list
                // during later tests.
                Application.logMessageReceived -= keep;
            }
        }

        [Fact]
        public void AStaticPartWithAWrongChecksum_IsRetried_ThenTheReloadAlertOpens()
        {
            // The wrongchecksum overlay supplies a static part whose checksum fails. The loading
            // screen therefore never gets past the static data step, and no client/init request is
            // ever sent.
            using (var session = FirstLaunch("wrongchecksum", RegionType.Europe))
            {
                GameSession.WaitFor("the reload alert", () => ServerErrorTests.AlertText().Length > 0, 60);

                Assert.Equal(Lexicon.Get(LexiconTags.T_SERVER_ERROR), ((QLPopupBehaviour)PopupManager.Instance.GetCurrentPopup()).transform.Find("_title").GetComponent<TMP_Text>().text);
                // the first check and five retries, each downloading the part again
                Assert.Equal(6, session.Server.Requests.Count(r => r.Path == "client/checkstaticdata/"));
                // Each checkstaticdata request is matched by a new download of item_templates, so
                // both counts are 6.
                Assert.Equal(6, session.Server.Requests.Count(r => r.Path == "static/item_templates"));
                Assert.DoesNotContain(session.Server.Requests, r => r.Path == "client/init/");
                // The alert is dismissed before the session is disposed.
                ServerErrorTests.PressAlertButton();
            }
        }

        /// <summary>
        /// A reload that cancels a screen switch while the switch ends (its screen shown, its
        /// fade-out still to come) goes on to the loading screen.
        /// </summary>
        [Fact]
        public void AReload_WhileASwitchEnds_ReachesTheLoadingScreen()
        {
            using (FirstLaunch("start", RegionType.Europe))
            {
                ReachWorld();
                var shown = false;
                // The |= keeps the flag true once any ScreenChanged event arrives while the hero
                // screen is current, even if later events arrive.
                GameEventsManager.GameEventDelegate onShown = e => shown |= GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.MainHero;
                GameMaster.Events.AddDelegate(GameEventType.ScreenChanged, onShown);
                QLInterfaceLoader.BottomMenu.GoToHero();
                GameSession.WaitFor("the hero screen shown", () => shown);
                // The delegate is removed right after the wait, so it cannot outlive this test.
                GameMaster.Events.RemoveDelegate(GameEventType.ScreenChanged, onShown);
                // This confirms that the reload below starts in the window where the hero screen
                // is already shown but its transition has not finished.
                Assert.True(GameMaster.Switcher.DuringTransition());

                // frames of a steady length from here: the reload's fade-in takes ten of them
                var frameTime = EngineLoop.FrameTime;
                EngineLoop.FrameTime = 0.01f;
                try
                {
                    Questland.NetworkManager.Reload();
                    // Both conditions are required: the loading screen must be current and the
                    // reload must have finished.
                    GameSession.WaitFor("the loading screen", () => GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Loading
                        && !Questland.NetworkManager.IsReloading);
                }
                finally
                {
                    EngineLoop.FrameTime = frameTime;
                }
            }
        }

        [Fact]
        public void WithThePoolingFlagOn_TheStartUpReachesTheWorld_AndASlotsIconComesFromThePool()
        {
            using (FirstLaunch("start", RegionType.Europe))
            {
                ReachWorld();
                // The data this test runs on has the pooling flag turned on.
                Assert.True(GameMaster.Flags.IsUsingPoolingSystem);

                // The orb dock lists the items it is given, each on a wide inventory slot.
                PopupManager.Instance.ShowPopup(PopupType.OrbDock, new QLOrbEnhancePopupBehaviour.Setup
                    { Slot = GearItem.EquipSlot.MainHand, GlyphsToShow = new List<GearItem> { GameMaster.World.Items.GetItem(9003) } });
                QLInventorySlotWide slot = null;
                // The assignment inside the predicate leaves slot holding the first active wide
                // slot found, once the wait ends.
                GameSession.WaitFor("the orb dock's slot", () => (slot = Object.FindObjectsOfType<QLInventorySlotWide>().FirstOrDefault(s => s.isActiveAndEnabled)) != null);

                // a copy of the pool's icon, where a slot without pools makes a new one ("ItemIcon")
                Assert.Equal("ItemIcon(Clone)", slot.GetComponentInChildren<QLItemIcon>(true).name);
                // The pools manager must hold at least 100 icons, including inactive ones, because
                // GetComponentsInChildren is called with true.
                Assert.True(Object.FindObjectOfType<PoolsManagerBehaviour>().GetComponentsInChildren<QLItemIcon>(true).Length >= 100);
            }
        }

        [Fact]
        public void ReachingTheWorld_WithTheDailyBonusDue_OpensTheDailyBonusPopup_WhoseClaimSendsItsRequest()
        {
            using (var session = FirstLaunch("start", RegionType.Europe))
            {
                ReachWorld();

                // A later arrival at the world may first remind the player to connect an account: he closes it.
                GameSession.WaitFor("the daily bonus popup", () =>
                {
                    // The reminder is checked on every poll because it can appear before the daily
                    // bonus popup. Hiding it lets the bonus popup become the current one.
                    if (PopupManager.Instance.IsPopupVisible(PopupType.GameCenterConnectRemindPopup))
                        PopupManager.Instance.HidePopup(PopupType.GameCenterConnectRemindPopup);
                    return PopupManager.Instance.GetCurrentPopup() is QLDailyBonusPopupBehaviour;
                });
                ((QLDailyBonusPopupBehaviour)PopupManager.Instance.GetCurrentPopup()).GetReward();
                GameSession.WaitFor("the user/dailybonus/ request", () => session.Server.Requests.Any(r => r.Path == "user/dailybonus/"));
                // Last is used, so the task field is read from the newest dailybonus request.
                Assert.Equal("getbonus", session.Server.Requests.Last(r => r.Path == "user/dailybonus/").Fields["task"]);
                GameSession.WaitFor("the daily bonus taken", () => GameMaster.Hero.Stats.DailyBonusRewardsTaken == 1);
                PopupManager.Instance.CloseAllPopups();
            }
        }

        [Fact]
        public void TheStartProgram_GoesThroughLoadingToTheWorldWithTheServersHero()
        {
            // The process is run against the device folder shipped with the tests. Each assertion
            // below looks for one line of the start program's output.
            var output = RunStart(Path.Combine(AppContext.BaseDirectory, "device"));

            Assert.Contains("POST /user/connectdevice/", output);
            Assert.Contains("GET /static/item_templates", output);
            Assert.Contains("POST /client/init/", output);
            Assert.Contains("screen: World", output);
            Assert.Contains("hero: Aldra, level 12", output);
            Assert.Contains("item 9003: Emberblade, level 1", output);
            Assert.Contains("previous session crashed: False", output);
        }

        [Fact]
        public void AnExceptionLogged_IsCountedAndStored_AndTheNextSessionsCrashCheckFindsIt()
        {
            // This folder plays the next session's device. It is created fresh under the temp path
            // and deleted at the end.
            var device = Path.Combine(Path.GetTempPath(), "device-" + Guid.NewGuid().ToString("N"));
            // The session uses Network/data directly, with no overlay copy.
            using (new GameSession("Network/data"))
            {
                // Errors logged before this point are ignored because only the difference from
                // this count is checked.
                var errors = ErrorLogger.LoggedErrorsCount;
                Debug.LogWarning("a slow frame");
                Debug.LogError("a failed load");
                Debug.LogException(new InvalidOperationException("a script failed"));

                // The warning is not counted. The error and the exception are, which takes the
                // count from, say, 3 to 5.
                Assert.Equal(errors + 2, ErrorLogger.LoggedErrorsCount);
                var log = Path.Combine(Application.persistentDataPath, "last_session.log");
                // The session's log file is written separately from the logging calls, so the test
                // waits until the exception's line appears in it.
                GameSession.WaitFor("the exception in the session's log", () => File.Exists(log) && File.ReadAllText(log).Contains("[Exception] InvalidOperationException: a script failed"));
                Assert.Contains("[Warning] a slow frame", File.ReadAllText(log));
                // the next session on this device: the start program's device with this session's log
                Directory.CreateDirectory(Path.Combine(device, "persistent"));
                // The settings file is copied from the shipped device folder, and the session log
                // is copied next to it.
                File.Copy(Path.Combine(AppContext.BaseDirectory, "device", "persistent", "settings.settings"), Path.Combine(device, "persistent", "settings.settings"));
                File.Copy(log, Path.Combine(device, "persistent", "last_session.log"));
            }

            // RunStart runs only after the session has been disposed, against the device that now
            // holds that session's log.
            Assert.Contains("previous session crashed: True", RunStart(device));
            Directory.Delete(device, true);
        }

        /// <summary>
        /// This runs "dotnet Start.dll" with the arguments 900, an empty string and the device
        /// folder, from the test output folder. GAME_DATA_DIR points at a new temp folder.
        /// ArgumentList passes the empty string as its own argument.
        /// </summary>
        static string RunStart(string deviceFolder)
        {
            var dataDir = Path.Combine(Path.GetTempPath(), "start-test-" + Guid.NewGuid().ToString("N"));
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            foreach (var arg in new[] { "Start.dll", "900", "", deviceFolder })
                start.ArgumentList.Add(arg);
            start.Environment["GAME_DATA_DIR"] = dataDir;

            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously and thrown away, so the child cannot block
                // on a full error pipe while standard output is read to its end.
                process.ErrorDataReceived += (s, e) => { };
                process.BeginErrorReadLine();
                // ReadToEnd finishes before WaitForExit, which avoids a deadlock on a full output
                // pipe.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // The data folder is deleted only after the exit code has been checked against 0.
                Assert.Equal(0, process.ExitCode);
                Directory.Delete(dataDir, true);
                return output;
            }
        }
    }
}
