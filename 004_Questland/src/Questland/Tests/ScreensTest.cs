/*
 * Drives the game through its screens one at a time, either in list order or at random. StartTest
 * only sets flags. Each Update then does one of two things: it asks SelectNextScreen for a screen
 * and runs its show action, or, once loading has finished, it starts AfterScreenLoaded. That
 * coroutine waits a few frames, raises OnScreenVisited and clears the loading flags so the next
 * Update moves on. ScreensMeta is also the list that ScreensBenchmark walks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace Questland.Tests
{
    /// <summary>
    /// Passed to OnScreenVisited listeners. Continue starts true; a listener that sets it false
    /// holds the test on the current screen until it sets it back.
    /// </summary>
    public class ScreenVisitedEventArgs : EventArgs
    {
        public ScreenVisitedEventArgs(string screenName)
        {
            Continue = true;
            ScreenName = screenName;
        }

        public string ScreenName { get; private set; }
        public bool Continue { get; set; }
    }

    /// <summary>
    /// Update runs ShowAction if it is set, otherwise it steps DeferredShowAction. An entry with
    /// neither makes Update throw.
    /// </summary>
    public class ScreenMetadata
    {
        public string Name;
        public Action ShowAction;
        /// <summary>
        /// An IEnumerator can be stepped through only once, so an entry using it runs its deferred
        /// part on the first visit only, and later visits finish at once.
        /// </summary>
        public IEnumerator DeferredShowAction;
    }


    public class ScreensTest : MonoBehaviour
    {
        #region Singleton

        private static ScreensTest _instance = null;

        /// <summary>
        /// Created lazily on first access as a new GameObject.
        /// </summary>
        public static ScreensTest Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject();
                    go.name = "ScreensTests";
                    _instance = go.AddComponent<ScreensTest>();
                }

                return _instance;
            }
        }
        #endregion

        #region Screens meta

        public static readonly ScreenMetadata ScreenNone = new ScreenMetadata
        {
            ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.None),
            Name = "None"
        };

        /// <summary>
        /// Entries are walked by position, not by name. Extract appears twice, once through
        /// ShowExtract and once through GameplayScreen.Extract, so name-keyed output holds two
        /// Extract rows.
        /// </summary>
        public static readonly List<ScreenMetadata> ScreensMeta = new List<ScreenMetadata>
        {
            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World),
                Name = "Home"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowHeroScreen,
                Name = "Hero"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowBankScreen,
                Name = "Bank"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowBarberShop,
                Name = "BarberShop"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowBattleMap,
                Name = "BattleMap"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowEventPanel(),
                Name = "Event"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowExtract,
                Name = "Extract"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowCityScreen,
                Name = "City"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowForgeScreen,
                Name = "Forge"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowArena,
                Name = "Arena"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowTavern,
                Name = "Tavern"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowSpinScreen,
                Name = "Spin"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowMailboxScreen,
                Name = "Mailbox"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowJourneyScreen,
                Name = "Journey"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowItemShopScreen,
                Name = "ItemShop"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowMarketplaceScreen,
                Name = "Marketplace"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowQuestsScreen,
                Name = "Quests"
            },

            new ScreenMetadata
            {
                ShowAction = GameMaster.Switcher.ShowHallOfFameScreen,
                Name = "HallOfFame"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.SpecialOffers, true),
                Name = "PremiumShop"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft),
                Name = "ForgeCraft"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeSmelt),
                Name = "ForgeSmelt"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide),
                Name = "ForgeDivide"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Extract),
                Name = "Extract"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Reforge),
                Name = "Reforge"
            },

            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowBossChallenge(),
                Name = "BossChallenge"
            },
            
            new ScreenMetadata
            {
                ShowAction = () => GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BattleEvent),
                Name = "BattleEvent"
            },

        };

        #endregion

        #region Inspector variables

        /// <summary>
        /// Number of end-of-frame waits after loading completes and before the visit is reported.
        /// </summary>
        private int _framesToWaitBetweenScreens = 2;

        #endregion

        #region Public properties

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler<ScreenVisitedEventArgs> OnScreenVisited = (s, e) => { };
        public event EventHandler OnTestFinished = (s, e) => { };
        
        public bool IsTestStarted { get; private set; }

        public bool VisitAllScreens { get; private set; }

        #endregion

        #region Private properties

        private ScreenMetadata _currentScreen;
        /// <summary>
        /// Starts at -1 so that the first sequential step lands on index 0.
        /// </summary>
        private int _currentScreenIndex = -1;

        /// <summary>
        /// _isLoadingNextScreen is true from issuing a show action until AfterScreenLoaded
        /// finishes. _isResetCorutineStarted stops Update from starting that coroutine again every
        /// frame in the meantime. _isWaitingForDeferredAction holds completion until a deferred
        /// action has been fully stepped.
        /// </summary>
        private bool _isLoadingNextScreen;
        private bool _isResetCorutineStarted;
        private bool _isWaitingForDeferredAction;

        #endregion

        #region Private methods

        /// <summary>
        /// Opens the hero screen and waits for loading to finish. It then polls each frame, logging
        /// every miss, until a QLMainHeroPanelBehaviour exists, and passes that panel to the action
        /// one frame later. Its returned enumerator has the shape ScreenMetadata.DeferredShowAction
        /// expects.
        /// </summary>
        private static IEnumerator ShowHeroScreen(Action<QLMainHeroPanelBehaviour> action)
        {
            GameMaster.Switcher.ShowHeroScreen();
            yield return null;
            while (!IsLoadingDone())
            {
                yield return null;
            }

            QLMainHeroPanelBehaviour panel = null;
            // If the panel never appears, this loop runs forever.
            while (panel == null)
            {
                yield return null;
                Debug.Log("Still null");
                panel = FindObjectOfType<QLMainHeroPanelBehaviour>();
            }

            yield return null;
            action(panel);
            yield return null;
        }
        #endregion

        #region Public API

        public void StartTest(bool visitAllScreens = false)
        {
            // Resets the index to -1 so that a sequential run starts from the first entry.
            VisitAllScreens = visitAllScreens;
            _currentScreenIndex = -1;
            IsTestStarted = true;
        }

        public void StopTest()
        {
            IsTestStarted = false;
            OnTestFinished(this, EventArgs.Empty);
        }

        public void Update()
        {
            // Nothing advances while any input blocker is on or while scene switching is disabled.
            if (InputBlocker.IsAnyBlockerEnabled() || !GameMaster.Switcher.IsSceneSwitchingEnabled())
            {
                return;
            }

            // Loading phase: once the switcher reports no asset loading and no visible loading
            // screen, and no deferred action is still running, the post-load coroutine is started
            // a single time.
            if (_isLoadingNextScreen)
            {
                if (!_isResetCorutineStarted && IsLoadingDone() && !_isWaitingForDeferredAction)
                {
                    StartCoroutine(AfterScreenLoaded());
                    _isResetCorutineStarted = true;
                }
            }
            else
            {
                if (IsTestStarted)
                {
                    // In random mode this always returns a screen, so the test runs until StopTest
                    // is called. In sequential mode it returns null after the last entry, having
                    // already stopped the test.
                    var nextScreen = SelectNextScreen();

                    if (nextScreen != null)
                    {
                        _isLoadingNextScreen = true;
                        Debug.Log("[Debug] Loading next screen: " + nextScreen.Name);
                        _currentScreen = nextScreen;

                        if (nextScreen.ShowAction != null)
                        {
                            // Only one of the two actions runs; ShowAction wins when both are set.
                            nextScreen.ShowAction();
                        }

                        else
                        {
                            if (nextScreen.DeferredShowAction != null)
                            {
                                _isWaitingForDeferredAction = true;
                                CoroutineRunner.Run(ExecuteDefferedAction(nextScreen));
                            }

                            else
                            {
                                throw new Exception("dupa");
                            }
                        }
                    }
                }
            }
        }

        private IEnumerator ExecuteDefferedAction(ScreenMetadata meta)
        {
            // Advances the enumerator one step per frame and ignores what it yields, so a yielded
            // WaitForSeconds or nested enumerator is not waited on.
            while (meta.DeferredShowAction.MoveNext())
            {
                yield return null;
            }

            _isWaitingForDeferredAction = false;
        }

        private static bool IsLoadingDone()
        {
            return !GameMaster.Switcher.IsLoadingAssets() && !GameMaster.Switcher.IsLoadingVisible();
        }

        private ScreenMetadata SelectNextScreen()
        {
            if (VisitAllScreens)
            {
                // Sequential mode: with the list's 26 entries, indexes 0 to 25 are returned, and
                // the call that reaches 26 stops the test and returns null.
                _currentScreenIndex += 1;
                if (_currentScreenIndex >= ScreensMeta.Count)
                {
                    Debug.Log("[Debug] All screens visited!");
                    StopTest();
                    return null;
                }

                return ScreensMeta[_currentScreenIndex];
            }
            else
            {
                // Random mode can pick the same screen twice in a row.
                return GetRandomElement(ScreensMeta);
            }
        }

        private static T GetRandomElement<T>(IEnumerable<T> collection)
        {
            var array = collection as T[] ?? collection.ToArray();
            var count = array.Count();
            // Integer Random.Range excludes its upper bound, so the index falls in 0 to count
            // minus one. An empty collection makes ElementAt throw.
            return array.ElementAt(Random.Range(0, count));
        }

        private IEnumerator AfterScreenLoaded()
        {
            for (int i = 0; i < _framesToWaitBetweenScreens; i++)
            {
                yield return new WaitForEndOfFrame();
            }

            var args = new ScreenVisitedEventArgs(_currentScreen.Name);

            OnScreenVisited(this, args);

            // Checks each frame and stays here for as long as a listener keeps Continue false.
            while (!args.Continue)
            {
                yield return null;
            }

            // Clearing both flags lets the next Update select another screen.
            _isLoadingNextScreen = false;
            _isResetCorutineStarted = false;
        }
        #endregion
    }
}
