/*
 * Routes the game between full-screen UI panels and their optional world game views, keeping a
 * current screen, a previous screen and a back stack. A request passes through ShowScreen, which
 * may first ask for confirmation, into ShowScreenInternal, which builds a NextScreenData. When the
 * panel or game view is not cached yet, it fades in the transition overlay and has ResourceLoader
 * fetch the templates; once the fade and both loads report back, it instantiates them and runs the
 * switch. BeforeScreenLoading then moves CurrentScreen, deactivates the old screen and destroys
 * cached screens that need not be kept, and ShowingScreen enables the new one and fades out two
 * frames later. While _lock or _showing is set, only forced requests are remembered, and FadeOut
 * replays them; shortcut methods, GoToPlace, GoToFeature, battle exits and back navigation all
 * lead into this one path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Questland {
    /// <summary>
    /// Awake marks the instance DontDestroyOnLoad and registers it as GameMaster.Switcher. Other
    /// code reaches it through that reference, and this class calls itself through it in places.
    /// </summary>
    public class SceneSwitcher : ExtendedMonoBehaviour {
		/// <summary>
		/// Length of the overlay fade-in, in unscaled seconds; FadeIn tweens alpha from 0 to 1 over
		/// this time.
		/// </summary>
		private const float LOAD_TRANSITION_DURATION = 0.1f;
		/// <summary>
		/// Full-screen image that covers a switch; FadeIn, ForceTransition and
		/// RemoveTransitionAnimations turn it on and off.
		/// </summary>
		[SerializeField] private Image _transitionPanel;
		/// <summary>
		/// Shown while a switch waits for ResourceLoader's static data and graphics update;
		/// RemoveTransitionAnimations hides it again.
		/// </summary>
		[SerializeField] private GameObject _updateDataInfo;
		/// <summary>
		/// Parent that panels are instantiated under. MainCanvasRect is read from it, and
		/// InstantiatePanel refuses to run without it.
		/// </summary>
		[SerializeField] private Transform _uuiExpandedLayoutScreensParent;
		/// <summary>
		/// One request remembered while a switch runs or switching is locked. Only requests made
		/// with forceNext are kept, a newer one overwrites an older one, and FadeOut replays it.
		/// </summary>
		private ForcedScreen _nextScreen;
		/// <summary>
		/// Set by SetConfirmPopupBeforeSceenSwitch; while it is non-null, ShowScreen and
		/// SwitchToPreviousScreen ask the player before switching.
		/// </summary>
		private ConfirmationSwitchPopupConfig _confirmationPopupConfig;
		/// <summary>
		/// True from BeforeScreenLoading until ShowingScreen enables the new panel; while it is
		/// set, ShowPremiumShops defers its scroll into _afterLoadActions.
		/// </summary>
		private bool _isLoadingScreen;
		private RectTransform _mainCanvasRect;
		/// <summary>
		/// The running fade tween, kept so CancelScreenChange and RemoveTransitionAnimations can
		/// stop it.
		/// </summary>
		private TweenBase _transitionAnimation;
		/// <summary>
		/// Polled by WaitForNextSceneToLoad. It is set only in ShowingScreen and in the same-screen
		/// case of ShowScreenInternal.
		/// </summary>
		private bool _waitingForNextSceneFinished;
		/// <summary>
		/// True while a switch waits for ResourceLoader.UpdateStaticDataAndGraphics; a new request
		/// that arrives then cancels the waiting switch.
		/// </summary>
		private bool _updatingServerData;
		/// <summary>
		/// The switch in progress. Its canceled flag lets the delayed callbacks of an abandoned
		/// switch (data update, resource clean, fade-out) do nothing.
		/// </summary>
		private NextScreenData _nextScreenData;

		/// <summary>
		/// Back-stack entries that SwitchToPreviousScreen does not reopen directly;
		/// OnAlternativeBackRoute shows another screen in their place.
		/// </summary>
		private static readonly List<GameplayScreen> _alternativeRoutes = new List<GameplayScreen>() {
			GameplayScreen.ChestOpening
		};
		
		[Header("Debug")]
		[SerializeField] public GameObject TestBattleDecoration = null;
		[SerializeField] public GameObject TestActiveSkill = null; 
		[SerializeField] public GameObject TestPassiveSkill = null;
		
		/// <summary>
		/// Default screen for each Place. GoToPlace uses it only for places its switch has no case
		/// for, while PlaceToScreen always uses it. So for Place.Bank GoToPlace opens BankNew while
		/// PlaceToScreen reports Bank, and Place.HeroWearOrbs opens the Orbs tab instead of a plain
		/// MainHero switch.
		/// </summary>
		private static readonly Dictionary<Place, GameplayScreen> PlaceToFunction = new Dictionary<Place, GameplayScreen> {
			{Place.Arena, GameplayScreen.League},
			{Place.Bank, GameplayScreen.Bank},
			{Place.BarberShop, GameplayScreen.BarberShop},
			{Place.City, GameplayScreen.City},
			{Place.Forge, GameplayScreen.Forge},
			{Place.ForgeExtract, GameplayScreen.Extract},
			{Place.ForgeMerge, GameplayScreen.ForgeCraft},
			{Place.ForgeSmelt, GameplayScreen.ForgeSmelt},
			{Place.ForgeDivide, GameplayScreen.ForgeDivide},
			{Place.ForgeReforge, GameplayScreen.Reforge},
			{Place.ForgeCraftTokens, GameplayScreen.ForgeCraft},
			{Place.Guild, GameplayScreen.Guild},
			{Place.GuildDonate, GameplayScreen.Guild},
			{Place.GuildTribute, GameplayScreen.Guild},
			{Place.Home, GameplayScreen.World},
			{Place.Hero, GameplayScreen.MainHero},
			{Place.HeroBonsues, GameplayScreen.MainHero},
			{Place.HeroWearOrbs, GameplayScreen.MainHero},
			{Place.ItemShop, GameplayScreen.ItemShop},
			{Place.Journey, GameplayScreen.Journey},
			{Place.Mail, GameplayScreen.Mailbox},
			{Place.Shop, GameplayScreen.ItemShop},
			{Place.Spin, GameplayScreen.Spin},
			{Place.Tavern, GameplayScreen.Tavern},
			{Place.TavernSpin, GameplayScreen.Spin},
			{Place.ChallengeBoss, GameplayScreen.BossChallenge},
			{Place.HomeGetItem, GameplayScreen.World}
		};
		
		/// <summary>
		/// Fallback screen for each FeatureType in GoToFeature's default branch. CityBarrelShop,
		/// CityStampShop, BattleHard, BattleHell and BossChallenge have their own cases there, so
		/// GoToFeature never reaches their entries here.
		/// </summary>
		private static readonly Dictionary<FeatureType, GameplayScreen> FeatureToScreen = new Dictionary<FeatureType, GameplayScreen>() {
			{FeatureType.Bank, GameplayScreen.Bank},
			{FeatureType.BarberShop, GameplayScreen.BarberShop},
			{FeatureType.Extract, GameplayScreen.Extract},
			{FeatureType.Smelt, GameplayScreen.ForgeSmelt},
			{FeatureType.Divide, GameplayScreen.ForgeDivide},
			{FeatureType.GearShop, GameplayScreen.Marketplace},
			{FeatureType.Docks, GameplayScreen.Journey},
			{FeatureType.Tavern, GameplayScreen.Tavern},
			{FeatureType.DailyDungeon, GameplayScreen.DailyDungeon},
			{FeatureType.PowerTrial, GameplayScreen.PowerTrial},
			{FeatureType.DailyDemon, GameplayScreen.DailyDemon},
			{FeatureType.SecretCode, GameplayScreen.SecretCode},
			{FeatureType.Event, GameplayScreen.EventsPanelNew},
			{FeatureType.Merge, GameplayScreen.Forge},
			{FeatureType.CityBarrelShop, GameplayScreen.BarterShop},
			{FeatureType.CityStampShop, GameplayScreen.BarterShop},
			{FeatureType.BattleHard, GameplayScreen.BattleMap},
			{FeatureType.BattleHell, GameplayScreen.BattleMap},
			{FeatureType.Guild, GameplayScreen.GuildChoice},
			{FeatureType.ForgeReforge, GameplayScreen.Reforge},
			{FeatureType.BossChallenge, GameplayScreen.BossChallenge}
		};

		/// <summary>
		/// Screen that was current before the last BeforeScreenLoading; Awake sets it and
		/// CurrentScreen to None.
		/// </summary>
		public GameplayScreen PreviousScreen { get; private set; }
		public GameplayScreen CurrentScreen { get; private set; }
		/// <summary>
		/// Set by other code. It counts as asset loading in IsLoadingAssets, so it keeps the
		/// download block up.
		/// </summary>
		public bool IsPreloading { get; set; }

		/// <summary>
		/// Looked up lazily from the screens parent and cached. While that parent or its
		/// RectTransform is missing, it returns null and looks again on the next read.
		/// </summary>
		public RectTransform MainCanvasRect {
			get {
				if (_mainCanvasRect == null && _uuiExpandedLayoutScreensParent != null) {
					_mainCanvasRect = _uuiExpandedLayoutScreensParent.GetComponent<RectTransform>();
				}

				return _mainCanvasRect;
			}
		}

		/// <summary>
		/// Stores the callbacks and question text that every following switch request uses. They
		/// stay until RemoveConfirmationPopup runs or a confirmed switch is accepted, and a later
		/// call replaces them. A switch to Empty ignores and drops them.
		/// </summary>
		public void SetConfirmPopupBeforeSceenSwitch(Action onSceneSwitch, Action onSwitchCancelled, string popupQuestionTextTag) {
			_confirmationPopupConfig = new ConfirmationSwitchPopupConfig 
			                           {
				                           OnCancel = onSwitchCancelled,
				                           OnConfirm = onSceneSwitch,
				                           TextTag = popupQuestionTextTag
			                           };
		}

		public void RemoveConfirmationPopup() {
			_confirmationPopupConfig = null;
		}
		
		#region Screens

		/// <summary>
		/// Instantiated panels per screen, kept across switches until a clean destroys them. A
		/// value can be null when the template had no GenericPanel.
		/// </summary>
		private readonly Dictionary<GameplayScreen, GenericPanel> _panels = new Dictionary<GameplayScreen, GenericPanel>();
		/// <summary>
		/// Back stack, oldest entry first. SaveForScreenBackFunctionlity pushes onto it, and the
		/// back-navigation methods pop from its end.
		/// </summary>
		private readonly List<GameplayScreen> _previousScreens = new List<GameplayScreen>();
		/// <summary>
		/// Instantiated world game views, keyed through FixScreenTypeForGameView. All are inactive
		/// except the current screen's view.
		/// </summary>
		private readonly Dictionary<GameplayScreen, GameObject> _gameViews = new Dictionary<GameplayScreen, GameObject>();
		/// <summary>
		/// Position each screen's game view had when that screen was left. BeforeScreenLoading
		/// writes it, and InstantiateGameView reads it for a new BattleMap view.
		/// </summary>
		private readonly Dictionary<GameplayScreen, Vector3> _lastGameViewPositions = new Dictionary<GameplayScreen, Vector3>();
		/// <summary>
		/// Callbacks that ShowingScreen runs once, right after the new panel is enabled, and then
		/// clears; CancelScreenChange also clears them.
		/// </summary>
		private readonly List<Action> _afterLoadActions = new List<Action>();

		/// <summary>
		/// Setting both screen properties to None is what Start checks before it shows the first
		/// screen. DontDestroyOnLoad keeps this object and its cached screens alive across scene
		/// loads.
		/// </summary>
		protected override void Awake() {
			base.Awake();

			PreviousScreen = GameplayScreen.None;
			CurrentScreen = GameplayScreen.None;

			DontDestroyOnLoad(gameObject);
			GameMaster.Switcher = this;
		}

		protected void Start() {
			GameplaySettings.PrintConversionLogAndClearIt();

			GameMaster.Analytics.InitialFlowEvent("start", false);
			
			// Only while no switch has moved the screens off None, so an earlier switch is not
			// overridden by the intro or loading screen.
			if (CurrentScreen == GameplayScreen.None && PreviousScreen == GameplayScreen.None) {
				ShowScreen(IntroBehaviour.ShouldRunIntro ? GameplayScreen.Intro : GameplayScreen.Loading);
			}

			NotificationManager.CheckForNotifications();
		}

		/// <summary>
		/// Decides whether a cached screen survives CleanScreensThatShouldBeCleaned, which calls it
		/// after CurrentScreen already names the new screen. Empty is always kept, and on devices
		/// reporting memory efficiency None nothing else is. A few pairings with the new current
		/// screen are kept; otherwise the per-platform, per-quality flag lists decide, and unknown
		/// platforms keep nothing. Example: on a High-efficiency iOS device, a screen is kept only
		/// if KeepScreens_iOS_HD lists it.
		/// </summary>
		private bool KeepScreen(GameplayScreen screen) {
			if (screen == GameplayScreen.Empty) {
				return true;
			}

			if (Device.GetMemoryEfficiency() == Device.MemoryEfficiency.None) {
				return false;
			}

			if (ShouldKeepCraft(screen)) {
				return true;
			}

			if (ShouldKeepEvents(screen)) {
				return true;
			}
			
			if (ShouldKeepPremiumShop(screen)) {
				return true;
			}

			switch (Device.Platform) {
				case Platform.Android:
					return Device.GetMemoryEfficiency() == Device.MemoryEfficiency.High ? GameMaster.Flags.KeepScreens_Android_HD.Contains(screen) : GameMaster.Flags.KeepScreens_Android_SD.Contains(screen);
				
				case Platform.iOS:
					return Device.GetMemoryEfficiency() == Device.MemoryEfficiency.High ? GameMaster.Flags.KeepScreens_iOS_HD.Contains(screen) : GameMaster.Flags.KeepScreens_iOS_SD.Contains(screen);

				default:
					GLog.Warning("unsupported platform to keep screen", Device.Platform);
					return false;
			}
		}
		
		/// <summary>
		/// Keeps crafting screens cached while moving among them; for example, ForgeCraft survives
		/// a switch to CraftChallengeDetails.
		/// </summary>
		private bool ShouldKeepCraft(GameplayScreen screen) {
			if (IsCraftingScreen(screen) && IsCraftingScreen(CurrentScreen)) return true;

			return false;
		}

		private bool IsCraftingScreen(GameplayScreen screen) {
			return screen == GameplayScreen.ForgeCraft || screen == GameplayScreen.CraftChallengeDetails || screen == GameplayScreen.SubCraftChallengeDetails;
		}

		/// <summary>
		/// Keeps the events panel cached while the chest opening screen is current.
		/// </summary>
		private bool ShouldKeepEvents(GameplayScreen screen) {
			if (screen == GameplayScreen.EventsPanelNew && CurrentScreen == GameplayScreen.ChestOpening) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Keeps the premium shops cached while the chest opening screen is current.
		/// </summary>
		private bool ShouldKeepPremiumShop(GameplayScreen screen) {
			if (screen == GameplayScreen.PremiumShops && CurrentScreen == GameplayScreen.ChestOpening) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the cached instance, not a template. It is null when the screen was never
		/// instantiated or a clean destroyed it, which is how ShowScreenInternal decides that the
		/// panel must be loaded.
		/// </summary>
		public GenericPanel GetPanel(GameplayScreen screen) {
			return _panels.ContainsKey(screen) ? _panels[screen] : null;
		}

		/// <summary>
		/// Null when the panel is not cached or has no component of type T, so callers such as
		/// BattlePanel must check for null.
		/// </summary>
		private T GetPanelComponent<T>(GameplayScreen screen) where T : class {
			var panel = GetPanel(screen);
			return panel == null ? null : panel.GetComponent<T>();
		}

		public GenericPanel GetCurrentPanel() {
			return _panels.ContainsKey(CurrentScreen) ? _panels[CurrentScreen] : null;
		}

		/// <summary>
		/// Instantiates a loaded template under the screens parent and caches it. Any failing step
		/// logs and returns without caching, so ShowingScreen later finds no panel and logs an
		/// error. A template without a GenericPanel is still cached, as a null entry.
		/// </summary>
		private void InstantiatePanel(GameplayScreen screen, GameObject template) {
			if (template == null) {
				GLog.Warning("null screen template", screen);
				return;
			}

			if (_uuiExpandedLayoutScreensParent == null) {
				GLog.Warning("Game screens parent is null");
				return;
			}
			
			// Passing false keeps the template's local layout under the parent instead of its
			// world position.
			var go = Instantiate(template, _uuiExpandedLayoutScreensParent, false);
			
			if (go == null) {
				GLog.Warning("Spawned Template is null ", screen);
				return;
			}

			var newPanel = go.GetComponent<GenericPanel>();
			if (newPanel == null) {
				GLog.Error("no GenericPanel component attached to screen", screen);
			}

			_panels[screen] = newPanel;
		}

		/// <summary>
		/// Instantiates a world game view at the origin and caches it inactive; ShowingScreen
		/// activates it later. A null template means the screen has no view and is skipped without
		/// a message.
		/// </summary>
		private void InstantiateGameView(GameplayScreen screen, GameObject template) {
			if (template == null) {
				return;
			}

			var gameView = Instantiate(template, Vector3.zero, Quaternion.identity);
			if (gameView == null) {
				return;
			}

			gameView.Deactivate();
			SetGameView(screen, gameView);

			// This runs from NextScreenData before BeforeScreenLoading, so CurrentScreen is still
			// the screen being left; the position used is the one saved under that screen's key.
			if (screen == GameplayScreen.BattleMap && _lastGameViewPositions.TryGetValue(CurrentScreen, out var gameViewPosition)) {
				gameView.transform.position = gameViewPosition;
			}
		}
		
		/// <summary>
		/// Coroutine that starts a switch through loadAction, then yields each frame until
		/// _waitingForNextSceneFinished is set. Only ShowingScreen, or a request for the screen
		/// already current, sets it. A request refused for a locked feature, or queued behind a
		/// running switch, keeps the coroutine waiting until a later switch finishes.
		/// </summary>
		public IEnumerator WaitForNextSceneToLoad(Action loadAction) {
			_waitingForNextSceneFinished = false;
			loadAction();

			while (!_waitingForNextSceneFinished) {
				yield return null;
			}
		}

		/// <summary>
		/// Destroys every cached panel and game view at once and empties both caches. CurrentScreen
		/// becomes None, so the next request for any screen is not refused as the same screen;
		/// PreviousScreen and the back stack stay as they are.
		/// </summary>
		public void DestroyAllScreens() {
			CurrentScreen = GameplayScreen.None;

			var views = _panels.Values.Select(x => x.gameObject).Concat(_gameViews.Values);
			foreach (var screenObject in views) {
				DestroyImmediate(screenObject);
			}

			_panels.Clear();
			_gameViews.Clear();
		}

		/// <summary>
		/// Opens the events panel only when both the hero stats and the world's event report it
		/// active and started. If the world event is not active yet, it asks the server for the
		/// subevent list and repeats the checks in the reply callback. onOpened is passed as
		/// screenShowed, so it runs after the fade-out.
		/// </summary>
		public void ShowEventPanel(Action onOpened = null) {
			if (!GameMaster.Hero.Stats.IsEventActive) {
				AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
				return;
			}

			if (GameMaster.World.EventNew.IsActive()) {
				if (!GameMaster.World.EventNew.IsStarted()) {
					AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
					return;
				}
					
				GameMaster.Switcher.ShowScreen(GameplayScreen.EventsPanelNew, null, onOpened);
				return;
			}

			GameMaster.Network.SendRequest(new EventsListSubeventRequest(), (EventsListSubeventRequest request) => {
				if (!GameMaster.World.EventNew.IsActive()) {
					AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
					return;
				}

				if (!GameMaster.World.EventNew.IsStarted()) {
					AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
					return;
				}

				GameMaster.Switcher.ShowScreen(GameplayScreen.EventsPanelNew, null, onOpened);
			});
		}

		/// <summary>
		/// Destroys cached panels and game views except those of the current, previous and queued
		/// forced screens. It is skipped on Android unless forced. Unlike
		/// CleanScreensThatShouldBeCleaned, it ignores KeepScreen and the switch in progress. Null
		/// entries are skipped and stay in the map.
		/// </summary>
		public void Clear(bool forceOnAndroid = false) {
			if (Application.platform == RuntimePlatform.Android && !forceOnAndroid) {
				GLog.Info("Do not clearing panels on android device");
				return;
			}

			// The keys are copied first because entries are removed from the dictionary inside the
			// loop.
			var screenList = new List<GameplayScreen>(_panels.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == CurrentScreen
				 || key == PreviousScreen
				 || (_nextScreen != null && key == _nextScreen.Screen)) {
					continue;
				}

				var panel = _panels[key];
				if (panel != null) {
					// Deactivated first, because Destroy takes effect only at the end of the
					// frame.
					panel.gameObject.Deactivate();
					Destroy(panel.gameObject);
					_panels.Remove(key);
				}
			}
			
			screenList = new List<GameplayScreen>(_gameViews.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == CurrentScreen
				 || key == PreviousScreen
				 || (_nextScreen != null && key == _nextScreen.Screen)) {
					continue;
				}

				var panel = _gameViews[key];
				if (panel != null) {
					panel.Deactivate();
					Destroy(panel);
					_gameViews.Remove(key);
				}
			}
		}

		/// <summary>
		/// Like Clear, but it also destroys the previous screen's objects and compares game-view
		/// keys through FixScreenTypeForGameView. It is skipped on every Android device.
		/// </summary>
		public void ClearUnusedScreens() {
			if (Application.platform == RuntimePlatform.Android) {
				GLog.Info("Do not clearing panels on android device");
				return;
			}

			var screenList = new List<GameplayScreen>(_panels.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == CurrentScreen || (_nextScreen != null && key == _nextScreen.Screen)) {
					continue;
				}

				var panel = _panels[key];
				if (panel != null) {
					panel.gameObject.Deactivate();
					Destroy(panel.gameObject);
					_panels.Remove(key);
				}
			}
			
			screenList = new List<GameplayScreen>(_gameViews.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == FixScreenTypeForGameView(CurrentScreen) || (_nextScreen != null && key == FixScreenTypeForGameView(_nextScreen.Screen))) {
					continue;
				}

				var panel = _gameViews[key];
				if (panel != null) {
					panel.Deactivate();
					Destroy(panel);
					_gameViews.Remove(key);
				}
			}
		}

		/// <summary>
		/// Destroys each cached panel and game view that the current screen, the queued forced
		/// screen, the switch in progress and KeepScreen do not need. It returns true if anything
		/// was destroyed, which tells BeforeScreenLoading to run a resource clean.
		/// </summary>
		private bool CleanScreensThatShouldBeCleaned() {
			var result = false;
			var screenList = new List<GameplayScreen>(_panels.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == CurrentScreen || (_nextScreen != null && key == _nextScreen.Screen) || (_nextScreenData != null && key == _nextScreenData.Screen) || KeepScreen(key)) {
					continue;
				}

				var panel = _panels[key];
				if (panel != null) {
					panel.gameObject.Deactivate();
					Destroy(panel.gameObject);
					_panels.Remove(key);
					result = true;
				}
			}
			
			screenList = new List<GameplayScreen>(_gameViews.Keys);
			for (var i = 0; i < screenList.Count; i++) {
				var key = screenList[i];
				if (key == FixScreenTypeForGameView(CurrentScreen) 
				 || (_nextScreen != null && key == FixScreenTypeForGameView(_nextScreen.Screen))
				 || (_nextScreenData != null && key == FixScreenTypeForGameView(_nextScreenData.Screen))
				 || KeepScreen(key)) {
					continue;
				}

				var panel = _gameViews[key];
				if (panel != null) {
					panel.Deactivate();
					Destroy(panel);
					_gameViews.Remove(key);
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Applies the panel's menu rules: Hide values turn menus off, then Show values turn them
		/// on, and other values leave a menu as it was. For popups the top menu colour is left
		/// unchanged.
		/// </summary>
		public void ChangeMenusVisibility(GenericPanel panel, bool isPopup = false) {
			HideGUIVisibilityPanels(panel);
			ShowGUIVisibilityPanels(panel);

			if (isPopup) {
				return;
			}

			ChangeTopMenuBackgroundBasedOnPanel(panel);
		}

		private static void HideGUIVisibilityPanels(GenericPanel panel) {
			if (panel == null) {
				return;
			}
			
			if (panel.TopMenuVisibility == GUIVisibility.Hide) {
				QLInterfaceLoader.TopMenuEnabled = false;
			}

			if (panel.BottomMenuVisibility == GUIVisibility.Hide) {
				QLInterfaceLoader.BottomMenuEnabled = false;
			}
		}

		private void ChangeTopMenuBackgroundBasedOnPanel(GenericPanel panel) {
			if (panel == null) {
				return;
			}

			Color color = panel.TopMenuGradientColor;
			QLInterfaceLoader.TopMenuBackgroundColor = color;
		}

		/// <summary>
		/// Before the hero is created nothing is shown: the method returns at the first menu marked
		/// Show, which also skips the bottom menu check.
		/// </summary>
		private void ShowGUIVisibilityPanels(GenericPanel panel) {
			if (panel == null) {
				return;
			}

			if (panel.TopMenuVisibility == GUIVisibility.Show) {
				if (GameplaySettings.HeroCreated.Get() == false) {
					return;
				}

				QLInterfaceLoader.TopMenuEnabled = true;
			}

			if (panel.BottomMenuVisibility == GUIVisibility.Show) {
				if (GameplaySettings.HeroCreated.Get() == false) {
					return;
				}

				QLInterfaceLoader.BottomMenuEnabled = true;
			}
		}
		
		/// <summary>
		/// Runs when the new screen counts as fully loaded: either it needs no asset wait, or the
		/// final asset check saw loading finish.
		/// </summary>
		private void ExecuteOnScreenFinishedLoading() {
			Audio.ShowingScreen(CurrentScreen, PreviousScreen);
			RuntimeProfiler.MarkScreenLoaded();
		}

		/// <summary>
		/// True while GameMaster.Resources reports a nonzero count or IsPreloading is set.
		/// </summary>
		public bool IsLoadingAssets() {
			return GameMaster.Resources.GetAllCount() > 0 || IsPreloading;
		}

		/// <summary>
		/// The Download input-block group doubles as the record of whether the loading state is up.
		/// </summary>
		public bool IsLoadingVisible() {
			return InputBlocker.IsGroupBlocked(BlockGroup.Download);
		}

		/// <summary>
		/// Starts or continues the asset wait. If the block is down and assets are loading, it
		/// raises the block and polls. If nothing is loading on the final check, the screen is
		/// finished at once, and if the block is already up it only polls. ShowingScreen calls this
		/// on frames 0, 1 and 2, then finally on frame 3. Example: loading starts on frame 1, so
		/// that call raises the block; the frame 3 call finds it up and polls as final, lowering it
		/// when loading ends.
		/// </summary>
		public void CheckAssetsToLoad(bool isFinalCheck = false) {
			if (IsLoadingVisible() == false) {
				var isLoadingAssets = IsLoadingAssets();
				if (isLoadingAssets) {
					InputBlocker.StartBlocking(BlockGroup.Download);
					CheckIfStillLoading(isFinalCheck);
				}

				if (!isLoadingAssets && isFinalCheck) {
					ExecuteOnScreenFinishedLoading();
				}
			}
			else {
				CheckIfStillLoading(isFinalCheck);
			}
		}

		/// <summary>
		/// Re-checks every two frames while assets load. When loading ends, a non-final chain
		/// simply stops and leaves the block for a final chain to lower; several chains may poll at
		/// the same time.
		/// </summary>
		private void CheckIfStillLoading(bool isFinalCheck) {
			if (IsLoadingAssets()) {
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => CheckIfStillLoading(isFinalCheck), this));
				return;
			}

			if (IsLoadingVisible() && isFinalCheck) {
				InputBlocker.EndBlocking(BlockGroup.Download);
				ExecuteOnScreenFinishedLoading();
			}
		}
		#endregion

		/// <summary>
		/// While locked, ShowScreenInternal starts no switch, unless a network reload is running,
		/// and remembers only requests made with forceNext. ExitBattleInternal also unlocks.
		/// </summary>
		public void LockScreenSwitching() {
			_lock = true;
		}

		public bool IsSceneSwitchingEnabled() {
			return !_lock;
		}

		public void UnlockScreenSwitching() {
			_lock = false;
		}

		/// <summary>
		/// Does nothing when the panel is not cached; otherwise it updates the menus and the popup
		/// back-button state for that panel.
		/// </summary>
		private void ChangeGUIBaseOnNextPanel(GameplayScreen screen) {
			var panel = GetPanel(screen);
			if (panel == null) {
				return;
			}

			ChangeMenusVisibility(panel);
			PopupManager.Instance.CheckBackButtonWithNextPanel(panel);
		}

		

		#region ShowScreen

		/// <summary>
		/// Entry point for switching. Without a confirmation config, or for Empty, it drops any
		/// config and switches now; forceNext wraps the request so it is replayed if a switch is
		/// running or switching is locked. With a config, it shows a confirmation popup instead and
		/// returns false. Otherwise the return value comes from ShowScreenInternal.
		/// </summary>
		public bool ShowScreen(GameplayScreen screen, Action showAction = null, Action screenShowed = null, bool forceNext = false) {
			if (_confirmationPopupConfig == null || screen == GameplayScreen.Empty) {
				RemoveConfirmationPopup();
				return ShowScreenInternal(screen, showAction, screenShowed, forceNext ? new ForcedScreen(screen, showAction, screenShowed) : null);
			}
			else {
				var confirmAction = _confirmationPopupConfig.OnConfirm;
				var cancelAction = _confirmationPopupConfig.OnCancel;
				var textTag = _confirmationPopupConfig.TextTag;

				// The += builds a new delegate, so the stored OnConfirm stays unchanged; when
				// invoked, the new delegate runs it first and then the switch. The config is
				// dropped only if that switch is accepted, so a refused switch asks again next
				// time.
				confirmAction += () => {
					var result = ShowScreenInternal(screen, showAction, screenShowed, forceNext ? new ForcedScreen(screen, showAction, screenShowed) : null);
					if (result) {
						RemoveConfirmationPopup();
					}
				};

				PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, 
					new Dictionary<string, object> {
						{"confirmAction", confirmAction},
						{"cancelAction", cancelAction},
						{"textToShow", Lexicon.GetByTextTag(textTag)}
					});
			}

			return false;
		}

		/// <summary>
		/// Abandons the switch in progress. It clears the queued request, transition state,
		/// after-load actions and the whole back stack, and stops the fade. It also marks the
		/// NextScreenData canceled, so its pending callbacks return early, and lowers the
		/// transition input block. CurrentScreen is not changed.
		/// </summary>
		public void CancelScreenChange() {
			_nextScreen = null;
			_isLoadingScreen = false;
			_showing = false;

			if (_transitionAnimation != null) {
				_transitionAnimation.Stop();
				_transitionAnimation = null;
			}
			
			_afterLoadActions.Clear();
			_previousScreens.Clear();

			if (_nextScreenData != null) {
				_nextScreenData.Cancel();
			}

			if (InputBlocker.IsGroupBlocked(BlockGroup.ScreensTransition)) {
				InputBlocker.EndBlocking(BlockGroup.ScreensTransition);
			}
		}

		/// <summary>
		/// Checks a request and starts the switch. It returns false for a locked feature, after
		/// showing the lock info, and for the screen already current. While _lock or _showing is
		/// set and no network reload runs, it returns true without switching and keeps only a
		/// forced request. Otherwise it returns true after building the NextScreenData, and either
		/// shows the screen at once or fades in first.
		/// </summary>
		private bool ShowScreenInternal(GameplayScreen screen, Action showAction, Action screenShowed, ForcedScreen forcedScreen = null) {
			if (GameMaster.World.FeaturesUnlock.ShouldShowScreen(screen) == false) {
				GameMaster.World.FeaturesUnlock.ShowLockedInfo(screen);
				return false;
			}

			if (CurrentScreen == screen) {
				Log.Message(MessageType.Debug, "same screen, not switching: " + screen);
				_waitingForNextSceneFinished = true;
				return false;
			}

			// A switch still waiting for the static data update is abandoned: the loader's
			// finished callback is cleared and the old switch canceled. The cancel also resets
			// _showing, so this request goes on.
			if (_updatingServerData) {
				ResourceLoader.SetOnUpdateDataFinished(null);
				CancelScreenChange();
			}

			// During a network reload this gate is bypassed, so a new switch may start on top of a
			// running one.
			if (_lock || _showing) {
				if (!NetworkManager.IsReloading) {
					if (forcedScreen != null) {
						_nextScreen = forcedScreen;
					}
					return true;
				}
			}

			_showing = true;
			
			GameMaster.Optimization.UpdateFramerate();

			Log.Message(MessageType.Debug, "new screen: ", screen, " prev: ", CurrentScreen);

			QLFirebaseAnalytics.Instance.LogEvent("screen_changed", "screen_name", screen.ToString());
			QLFirebaseAnalytics.Instance.SetCurrentScreen(screen.ToString(), null);

			PopupManager.Instance.ShowingNextScreen();

			_nextScreenData = new NextScreenData {
				Screen = screen,
				InstantiateGameView = InstantiateGameView,
				InstantiatePanel = InstantiatePanel,
			};
			// The body of the switch, run once the panel and game view are ready. Empty and
			// Loading switch straight away, and Maintenance skips the data update. Every other
			// screen first asks ResourceLoader to update static data and graphics; the callback
			// continues the switch unless it was canceled. When that call returns true the update
			// is still running, so the info overlay is shown and the screen faded in if not
			// already covered.
			_nextScreenData.ShowAction = () => {
					if (screen == GameplayScreen.Empty || screen == GameplayScreen.Loading) {
						BeforeScreenLoading(screen, () => ShowingScreen(showAction, screenShowed));
						return;
					}

					if (IsAbleToDownloadStaticDataOnSwitchTo(screen) == false) {
						if (_nextScreenData == null || _nextScreenData.IsCanceled()) {
							return;
						}
						
						_updatingServerData = false;
						BeforeScreenLoading(screen, () => ShowingScreen(showAction, screenShowed));
						return;
					}
					
					if (ResourceLoader.UpdateStaticDataAndGraphics(() => {
						if (_nextScreenData == null || _nextScreenData.IsCanceled()) {
							return;
						}
						
						_updatingServerData = false;
						BeforeScreenLoading(screen, () => ShowingScreen(showAction, screenShowed));
					}) == true) {
						_updatingServerData = true;
						
						_updateDataInfo.Activate();

						if (!InputBlocker.IsGroupBlocked(BlockGroup.ScreensTransition)) {
							FadeIn(null);
						}
					}
					
					QLHelpshift.Instance.Refresh();
				};

			// A game view is loaded only if ResourceLoader has one for this screen and none is
			// cached; a cached panel skips the panel load.
			if (ResourceLoader.HasGameView(FixScreenTypeForGameView(screen)) && !IsGameViewCreated(screen)) {
				_nextScreenData.WaitForGameView = true;
			}
			else {
				_nextScreenData.WaitForGameView = false;
			}

			var panelTemplate = GetPanel(screen);
			if (panelTemplate == null) {
				_nextScreenData.WaitForPanel = true;
			}
			else {
				_nextScreenData.WaitForPanel = false;
			}

			// Example: panel and view are both cached, so nothing waits and the switch runs
			// synchronously with no fade-in. With either missing, the overlay fades in first, and
			// the loads start from the fade's finish callback.
			_nextScreenData.WaitForAnimation = _nextScreenData.WaitForGameView || _nextScreenData.WaitForPanel;

			// This path has no fade-in, so any overlay, info panel or transition block still up is
			// removed first.
			if (!_nextScreenData.WaitForAnimation) {
				RemoveTransitionAnimations();
				_nextScreenData.Show();
				return true;
			}

			// OnAnimationFinished is called after both loads are requested. Whichever of the fade,
			// panel load and view load reports last triggers instantiation and Show.
			FadeIn(() => {
				if (_nextScreenData.WaitForGameView) {
					ResourceLoader.LoadGameView(FixScreenTypeForGameView(screen), _nextScreenData.OnGameViewLoaded);
				}
				
				if (_nextScreenData.WaitForPanel) {
					ResourceLoader.LoadGamePanel(screen, _nextScreenData.OnPanelLoaded);
				}

				_nextScreenData.OnAnimationFinished();
			});
			return true;
		}

		/// <summary>
		/// Only Maintenance skips the static data and graphics update.
		/// </summary>
		private bool IsAbleToDownloadStaticDataOnSwitchTo(GameplayScreen screen) {
			switch (screen) {
				case GameplayScreen.Maintenance:
					return false;
			}

			return true;
		}

		/// <summary>
		/// Commits the switch. It moves CurrentScreen, records the back stack while the previous
		/// panel still exists, saves settings, then deactivates the old game view (saving its
		/// position) and the old panel. Each deactivation is followed by a clean of cached screens.
		/// If anything was destroyed, the overlay is forced on and onFinished runs after
		/// ResourceLoader.Clean; otherwise it runs at once.
		/// </summary>
		private void BeforeScreenLoading(GameplayScreen nextScreen, Action onFinished) {
			Log.Message(MessageType.Debug, $"about to switch screen to: {nextScreen}");
			_isLoadingScreen = true;
			PreviousScreen = CurrentScreen;
			CurrentScreen = nextScreen;
			// Must run before the cleans below, which may destroy the previous panel whose
			// back-button flags this reads.
			SaveForScreenBackFunctionlity();
			GameplaySettings.SaveToFile();
			var hasDeactivated = false;

			var view = GetGameView(PreviousScreen);
			if (view != null) {
				// Saved on leaving, so that a BattleMap view instantiated later while this screen
				// is current can be placed there.
				_lastGameViewPositions[PreviousScreen] = view.transform.position;
				view.Deactivate();
				
				// A clean that destroys anything, after either deactivation, is enough to take the
				// path through ResourceLoader.Clean.
				if (CleanScreensThatShouldBeCleaned()) {
					hasDeactivated = true;
				}
			}

			// Guards against deactivating the panel that has just become current.
			if (PreviousScreen != CurrentScreen) {
				var previousScreenPanel = GetPanel(PreviousScreen);
				if (previousScreenPanel != null) {
					previousScreenPanel.gameObject.Deactivate();

					if (CleanScreensThatShouldBeCleaned()) {
						hasDeactivated = true;
					}
				}
			}

			if (hasDeactivated) {
				ForceTransition(true);
				// A switch canceled during the clean (a reload) is not shown when the clean ends.
				var switchData = _nextScreenData;
				ResourceLoader.Clean(() => { if (switchData == null || !switchData.IsCanceled()) onFinished?.Invoke(); });
			}
			else {
				onFinished?.Invoke();
			}
		}

		private static readonly HashSet<GameplayScreen> _noResourceCleanScreens = new HashSet<GameplayScreen>() {
			GameplayScreen.Battle,
			GameplayScreen.BossBattle,
			GameplayScreen.SurvivalBattle,
			GameplayScreen.DailyDungeonBattle,
			GameplayScreen.DailyDemonBattle,
			GameplayScreen.PowerTrialBattle,
			GameplayScreen.Battle3On3,
			GameplayScreen.ArenaBattle,
			GameplayScreen.BossChallengeBattle,
			GameplayScreen.EventBossBattle
		};

		/// <summary>
		/// The screens of a running fight: a resource clean there would stall the battle.
		/// </summary>
		public static bool ShouldSkipResourceCleanOnScreen(GameplayScreen screen) {
			return _noResourceCleanScreens.Contains(screen);
		}

		/// <summary>
		/// Maps a screen to the key its game view is stored and loaded under. As written, each
		/// screen is its own key, and every game-view lookup goes through this method.
		/// </summary>
		private static GameplayScreen FixScreenTypeForGameView(GameplayScreen screen) {
			return screen;
		}

		private bool IsGameViewCreated(GameplayScreen screen) {
			return _gameViews.ContainsKey(FixScreenTypeForGameView(screen));
		}

		/// <summary>
		/// Null when no view is cached for the screen.
		/// </summary>
		public GameObject GetGameView(GameplayScreen screen) {
			_gameViews.TryGetValue(FixScreenTypeForGameView(screen), out var result);
			return result;
		}

		private void SetGameView(GameplayScreen screen, GameObject screenObject) {
			_gameViews[FixScreenTypeForGameView(screen)] = screenObject;
		}

		/// <summary>
		/// Called with CurrentScreen already the new screen. When both panels exist and neither
		/// opts out, a new panel without a back button empties the stack; otherwise the screen
		/// being left is pushed unless it is already on top. Example: with stack [World], moving
		/// from Forge to Extract (which has a back button) gives [World, Forge], and a second
		/// Forge-to-Extract switch adds nothing. A missing current panel leaves the stack
		/// untouched.
		/// </summary>
		private void SaveForScreenBackFunctionlity() {
			var currentScreenPanel = GetPanel(CurrentScreen);
			var previousScreenPanel = GetPanel(PreviousScreen);

			if (currentScreenPanel == null) {
				return;
			}

			if (!currentScreenPanel.SkipForBackButtonFunctionality && previousScreenPanel != null && !previousScreenPanel.SkipForBackButtonFunctionality) {
				if (!currentScreenPanel.HasBackButton) {
					_previousScreens.Clear();
					return;
				}

				var lastPreviousScreen = _previousScreens.Count > 0 ? _previousScreens[_previousScreens.Count - 1] : GameplayScreen.None;
				
				// An empty stack reads as None, so the first entry is always pushed.
				if (lastPreviousScreen == GameplayScreen.None || lastPreviousScreen != PreviousScreen) {
					_previousScreens.Add(PreviousScreen);
				}
			}
		}

		/// <summary>
		/// Removes every occurrence of the screen, scanning backwards so that RemoveAt does not
		/// shift entries not yet visited.
		/// </summary>
		public void RemoveFromBack(GameplayScreen screen) {
			for (int i = _previousScreens.Count - 1; i >= 0; i--) {
				if (_previousScreens[i] != screen) {
					continue;
				}

				_previousScreens.RemoveAt(i);
			}
		}

		/// <summary>
		/// Finishes a switch whose CurrentScreen is already set. It enables the panel, runs and
		/// clears the after-load actions, raises ScreenChanged, starts the asset checks, activates
		/// the game view, updates the menus and runs showAction. Two frames later it fades out,
		/// which runs screenShowed and any queued request. So showAction runs before the fade-out,
		/// and screenShowed runs after it.
		/// </summary>
		private void ShowingScreen(Action showAction, Action screenShowed) {
			var switchData = _nextScreenData;
			GameMaster.Events.Rise(GameEventType.ModifyMenuTransparency, 0.7f);
			GameplaySettings.SaveSessionTime();

			var panel = GetPanel(CurrentScreen);
			
			if (panel != null) {
				panel.Enable();
			} else {
				GLog.Error("Panel to enable is null", "Screen Type which we want to enable is : " + CurrentScreen);
			}

			_isLoadingScreen = false;

			// An indexed loop; the after-load actions run before ScreenChanged is raised.
			for (int i = 0; i < _afterLoadActions.Count; i++) {
				if (_afterLoadActions[i] == null) {
					continue;
				}

				_afterLoadActions[i]();
			}

			_afterLoadActions.Clear();

			GameMaster.Events.Rise(GameEventType.ScreenChanged, CurrentScreen);

			Log.Message(MessageType.Debug, "show screen: ", CurrentScreen, " prev: ", PreviousScreen);

			// Panels with DisableLoadingScreenOnEnable set, and a missing panel, skip the asset
			// checks and count as finished at once.
			if (panel != null && panel.DisableLoadingScreenOnEnable == false) {
				CheckAssetsToLoad();
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => CheckAssetsToLoad(), this));
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => CheckAssetsToLoad(), this));
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(3, () => CheckAssetsToLoad(true), this));
			}
			else {
				ExecuteOnScreenFinishedLoading();
			}

			var gameView = GetGameView(CurrentScreen);
			if (gameView != null) {
				gameView.Activate();
			}

			ChangeGUIBaseOnNextPanel(CurrentScreen);
			showAction?.Invoke();

			ResourceLoader.CleanIconBuffers();

			// A switch canceled meanwhile (a reload) does not fade out: its fade-out would stop the next switch's fade.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => { if (switchData == null || !switchData.IsCanceled()) FadeOut(screenShowed); }, this));
			// Set before the scheduled fade-out runs, so WaitForNextSceneToLoad can resume while
			// the overlay is still up.
			_waitingForNextSceneFinished = true;
		} 

		/// <summary>
		/// True from the start of a switch until its FadeOut or a CancelScreenChange.
		/// </summary>
		public bool DuringTransition() {
			return _showing;
		}
		#endregion

		#region ShortcutScreens

		/// <summary>
		/// The unverified store transaction check runs as screenShowed, after the world screen's
		/// fade-out.
		/// </summary>
		public void ShowExploreScreen() {
		    ShowScreen(GameplayScreen.World, null, () => { GameMaster.Store.CheckUnverifiedTransaction(); });
		}

		public void ShowGuildScreen() {
			ShowScreen(GameplayScreen.Guild);
		}

		/// <summary>
		/// The tab index is applied in showAction, right after the panel is enabled; a missing
		/// panel only logs.
		/// </summary>
		public void ShowGuildChoiceScreen(int tabIndex) {
			ShowScreen(GameplayScreen.GuildChoice, () => {
				var guildPanel = GuildChoicePanel();

				if (guildPanel != null) {
					guildPanel.ScrollToPage(tabIndex, false);
				}
				else {
					GLog.Warning("cannot scroll to GuildChoicePanel page (after show screen)",
						"\nprev: ", PreviousScreen,
						"\ncurr: ", CurrentScreen,
						"\ntabIndex ", tabIndex);
				}
			});
		}

		/// <summary>
		/// Refused with a log when the hero has no guild; GoToPlace shows alerts for this before it
		/// calls here.
		/// </summary>
		public void ShowGuildHouse(QLGuildHousePanel.Tabs tab) {
			if (!GameMaster.Hero.IsInGuild()) {
				Log.Message(MessageType.Warning, "Player doesn't belong to any guild");
				return;
			}

			ShowScreen(GameplayScreen.GuildHouse, () => {
				var guildPanel = GuildHousePanel();

				if (guildPanel != null) {
					guildPanel.ScrollToTab(tab);
				}
				else {
					GLog.Warning("cannot scroll to GuildHousePanel page (after show screen)",
						"\nprev: ", PreviousScreen,
						"\ncurr: ", CurrentScreen,
						"\ntabIndex ", tab);
				}
			});
		}

		public void ShowDailyDungeon() {
			ShowScreen(GameplayScreen.DailyDungeon);
		}

		public void ShowTavern() {
			ShowScreen(GameplayScreen.Tavern);
		}

		public void ShowHeroScreen() {
			ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Hero);
		}

		public void ShowQuestsScreen() {
			ShowScreen(GameplayScreen.Quests);
		}
		
		public void ShowJourneyScreen() {
			ShowScreen(GameplayScreen.Journey);
		}

		public void ShowBankScreen() {
			ShowScreen(GameplayScreen.Bank);
		}		
		
		public void ShowArenaMaitenance() {
			PopupManager.Instance.CloseAllPopups();

			// skip showing the screen if we don't have any other place to come back
			if (CurrentScreen == GameplayScreen.HeroProfile) {
				return;
			}

			// forceNext keeps this request if a switch is running or switching is locked, so the
			// maintenance screen still opens after that switch.
			ShowScreen(GameplayScreen.ArenaMaintenance, null, null, true);
		}

		/// <summary>
		/// Checks the League lock itself, before touching the league statics, and opens
		/// ArenaMaintenance instead of League while PvP maintenance runs.
		/// </summary>
		public void ShowArena() {
			if (GameMaster.World.FeaturesUnlock.ShouldShowScreen(GameplayScreen.League) == false) {
				GameMaster.World.FeaturesUnlock.ShowLockedInfo(GameplayScreen.League);
				return;
			}

			QLLeaguePanelBehaviour.CurrentTab = QLLeaguePanelBehaviour.Tab.Ranking;
			if (GameMaster.World.PvpMaintenance.IsMaintenanceNow) {
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ArenaMaintenance);
				return;
			}

			QLLeagueRankingSlotBehaviour.FightsLost = GameMaster.Hero.Stats.LeagueLostFights;
			ShowScreen(GameplayScreen.League);
		}

		public void ShowBossChallenge() {
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BossChallenge, null, null, false);
		}
		
		public void ShowLeague() {
			ShowScreen(GameplayScreen.League);
		}

		public void ShowInventory() {
			GameMaster.Switcher.ShowScreen(GameplayScreen.MainHero);
		}

		public void ShowExtract() {
			ShowScreen(GameplayScreen.Extract);
		}

		public void ShowItemShopScreen() {
			ShowScreen(GameplayScreen.ItemShop);
		}

		public void ShowForgeScreen() {
			ShowScreen(GameplayScreen.Forge);
		}

		public void ShowHallOfFameScreen() {
			ShowScreen(GameplayScreen.HallOfFame);
		}

		public void ShowBarberShop() {
			ShowScreen(GameplayScreen.BarberShop);
		}

		public void ShowMailboxScreen() {
			ShowScreen(GameplayScreen.Mailbox);
		}

		public void ShowConsole() {
			if (GameMaster.ConsoleEnabled) {
				GameMaster.Console.Show();
			}
		}
		#endregion

		#region ModeScreens

		/// <summary>
		/// Returns false without switching when maintenance is scheduled, when the event map's
		/// tickets are below this stage's cost for the difficulty, or when the progress check
		/// fails. Otherwise it records the scheduled battle, runs beforeStart, closes popups and
		/// goes through the Empty screen. The battle screen is requested from Empty's screenShowed,
		/// so true means the switch was requested, not shown.
		/// </summary>
		public bool StartEventBattle(int locationId, BattleStage stage, BattleDifficulty difficulty, Action beforeStart = null) {
			if (HeroActivity.IsMaintenanceScheduled())
				return false;

			int eventTickets = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets);
			
			if (eventTickets < stage.GetBattleCost(difficulty)) {
				AlertManager.Instance.ShowUntranslatedAlert("Not enough battle tickets");
				return false;
			}

			var isCorrectProgress = HeroActivity.CheckBeforeBattle(locationId, stage.StageNumber, difficulty, false, null, true);
			if (!isCorrectProgress) {
				return false;
			}

			GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo {
				LocationID = locationId,
				StageNumber = stage.StageNumber,
				Mode = BattleMode.Normal,
				Difficulty =  difficulty,
				IsEvent = true
			};

			beforeStart?.Invoke();
			
			PopupManager.Instance.CloseAllPopups();

			GameMaster.Switcher.ShowScreen(GameplayScreen.Empty, null, () => { GameMaster.Switcher.ShowQuestBattleScreen(); });
			return true;
		}

		public void ShowQuestBattleScreen() {
			ShowScreen(GameplayScreen.Battle);
		}

		public void ShowLoadingScreen() {
			ShowScreen(GameplayScreen.Loading);
		}

		public void ShowSecretCodeScreen() {
			ShowScreen(GameplayScreen.SecretCode);
		}

		public void ShowCityScreen() {
			ShowScreen(GameplayScreen.City);
		}

		/// <summary>
		/// onFinish runs after the Empty screen's fade-out.
		/// </summary>
		public void ShowEmptyScreen(Action onFinish) {
			ShowScreen(GameplayScreen.Empty, null, onFinish);
		}

		/// <summary>
		/// Scrolling starts from screenShowed, after the fade-out. onFinish is handed to
		/// ScrollToBattle, while onStartScrolling runs right after the scroll starts, even when the
		/// panel is missing.
		/// </summary>
		private void ShowExploreScreenOnBattle(BattleLocationType locationType, Action onFinish = null, Action onStartScrolling = null) {
			ShowScreen(GameplayScreen.BattleMap, null, () => {
				var battleMapPanel = BattlePanel();
				if (battleMapPanel != null) {
					battleMapPanel.ScrollToBattle(locationType, false, onFinish);
				}

				onStartScrolling?.Invoke();
			});
		}

		/// <summary>
		/// The tab switch happens in screenShowed, after the fade-out, and onShow follows it even
		/// when the panel is missing.
		/// </summary>
		public void ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs tab, bool showMaxInventoryExtend = false, Action onShow = null) {
			ShowScreen(GameplayScreen.MainHero, null, () => {
				var heroPanel = MainHeroPanel();
				if (heroPanel != null) {
					heroPanel.SwitchToTab(tab, false, showMaxInventoryExtend);
				}
				onShow?.Invoke();
			});
		}
		
		/// <summary>
		/// When the shops screen is already current, it only scrolls, and onScreenShowed is not
		/// called. While that screen is still loading, the scroll is deferred into
		/// _afterLoadActions, and the deferred call passes no onScreenShowed. Otherwise it switches
		/// and scrolls in showAction, before the fade-out.
		/// </summary>
		public void ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs tab, bool instant, Action onScreenShowed = null) {
			if (CurrentScreen == GameplayScreen.PremiumShops) {
				if (_isLoadingScreen) {
					_afterLoadActions.Add(() => ShowPremiumShops(tab, instant));
					return;
				}

				QLPremiumShopsBehaviour premiumShopsPanel = PremiumShopsPanel();

				if (premiumShopsPanel != null) {
					premiumShopsPanel.ScrollToPage((int) tab);
				}
				else {
					GLog.Warning("cannot scroll to premium shop page (on shops screen)",
						"\nprev: ", PreviousScreen,
						"\ncurr: ", CurrentScreen,
						"\ntab: ", tab);
				}
			}
			else {
				ShowScreen(GameplayScreen.PremiumShops, () => {
					var premiumShopsPanel = PremiumShopsPanel();

					if (premiumShopsPanel != null) {
						premiumShopsPanel.ScrollToPage((int) tab);
					}
					else {
						GLog.Warning("cannot scroll to premium shop page (after show screen)",
							"\nprev: ", PreviousScreen,
							"\ncurr: ", CurrentScreen,
							"\ntab ", tab);
					}
				}, onScreenShowed);
			}
		}

		/// <summary>
		/// Always requests a switch. When the shops screen is already current, ShowScreenInternal
		/// refuses it as the same screen and nothing scrolls.
		/// </summary>
		public void ShowPremiumShopsOffer(int productID) {
			ShowScreen(GameplayScreen.PremiumShops, () => {
				var premiumShopsPanel = PremiumShopsPanel();

				if (premiumShopsPanel != null) {
					premiumShopsPanel.ScrollToPage(2);
					premiumShopsPanel.ScrollToOffer(productID);
				}
			});
		}

		/// <summary>
		/// Builds chest data from the gift box's universal key graphics and opens it; a null gift
		/// box only logs.
		/// </summary>
		public void ShowUniversalChestOpening(GearItem giftBox) {
			if (giftBox == null) {
				GLog.Error("Can't animate chest");
				return;
			}
			
			var chestData = new ChestData {
				Kind = ChestKind.ChestUniversal,
				ChestRollGraphicId = giftBox.UniversalKeyRollerID,
				JumpingChestGraphicId = giftBox.GetUniversalKeyJumpingChestID,
				GiftboxId = giftBox.ID
			};
			ShowChestOpening(chestData);
		}
		
		/// <summary>
		/// The chest is set up in screenShowed, after the fade-out. If the chest screen is already
		/// current, the switch is refused and nothing is set up.
		/// </summary>
		private void ShowChestOpening(ChestData chestData, Action buyRequestAction = null, Action backButtonAction = null) {
			ShowScreen(GameplayScreen.ChestOpening, null, () => {
				var panel = ChestOpeningPanel();
				if (panel == null) {
					GLog.Error("Chest panel is null, can't animate chest");
					return;
				}

				panel.Setup(chestData, buyRequestAction, backButtonAction);
			});
		}

		/// <summary>
		/// A null chest only logs an error and opens nothing.
		/// </summary>
		public void ShowChestOpening(Chest chest, Action buyRequestAction = null, Action backButtonAction = null) {
			if (chest == null) {
				GLog.Error("Can't clone and open chest opening panel, given chest is null");
				return;
			}

			var chestData = chest.CloneData();
			ShowChestOpening(chestData, buyRequestAction, backButtonAction);
		}
		
		/// <summary>
		/// Typed accessors for cached panels. Each returns null when the panel is not cached or
		/// lacks the component.
		/// </summary>
		public IBattleMap BattlePanel() {
			return GetPanelComponent<IBattleMap>(GameplayScreen.BattleMap);
		}

		public IHeroTabSwitcher MainHeroPanel() {
			return GetPanelComponent<IHeroTabSwitcher>(GameplayScreen.MainHero);
		}

		public QLGuildChoicePanelBehaviour GuildChoicePanel() {
			return GetPanelComponent<QLGuildChoicePanelBehaviour>(GameplayScreen.GuildChoice);
		}

		public QLGuildHousePanel GuildHousePanel() {
			return GetPanelComponent<QLGuildHousePanel>(GameplayScreen.GuildHouse);
		}

		public QLPremiumShopsBehaviour PremiumShopsPanel() {
			return GetPanelComponent<QLPremiumShopsBehaviour>(GameplayScreen.PremiumShops);
		}

		public QLChestOpeningPanel ChestOpeningPanel() {
			return GetPanelComponent<QLChestOpeningPanel>(GameplayScreen.ChestOpening);
		}

		public QLBarberShopPanelBehaviour BarberShopPanel() {
			return GetPanelComponent<QLBarberShopPanelBehaviour>(GameplayScreen.BarberShop);
		}

		public void ShowBattleMap() {
			ShowScreen(GameplayScreen.BattleMap);
		}

		public void ShowTower() {
			ShowScreen(GameplayScreen.Tower);
		}
		
		public void ShowItemsIndex () {
			ShowScreen(GameplayScreen.ItemsIndex);
		}

		/// <summary>
		/// Clicks the spawned button of the given subevent tab with the lowest priority value from
		/// EventButtonsPriorityDictionary. Example: priorities 3 and 1 sort to [1, 3], so the
		/// priority-1 button is clicked. List.Sort is not stable, so it leaves the choice among
		/// equal priorities open. With no buttons in that tab, it clicks the panel's first spawned
		/// button, if there is one. It does nothing when the events panel is not cached.
		/// </summary>
		private void OpenEventGroup(int subEventTab) {
			var eventPanel = GetPanel(GameplayScreen.EventsPanelNew) as QLNewEventsPanelBehaviour;

			if (eventPanel == null) {
				return;
			}

			var targetButtons = new List<EventButtonsPriority>();
			var buttons = eventPanel.GetSpawnedButtonsBySubEventTabId(subEventTab);

			for (int i = 0; i < buttons.Count; i++) {
				var btnInfo = buttons[i];
				var type = btnInfo.ButtonSubEventType;

				targetButtons.Add(new EventButtonsPriority
				{
					Priority = EventButtonsPriorityDictionary.Instance.GetPriorityBySubeventType(type),
					Button = btnInfo,
					SubEventType = type
				});
			}
			
			targetButtons.Sort( (x,y) => x.Priority.CompareTo(y.Priority));

			EventButtonsPriority firstButton = targetButtons.FirstOrDefault();
			if (firstButton == null || firstButton.Button == null)
			{
				var firstEventButton = eventPanel.GetFirstSpawnedButton();

				if (firstEventButton != null) {
					firstEventButton.OnClick();
				}
			}
			else
			{
				firstButton.Button.OnClick();
			}
		}

		/// <summary>
		/// After the panel opens, it scans the spawned buttons from last to first and clicks the
		/// first one whose subevent type is in types, so among several matches the last spawned
		/// wins. With no match, it clicks the first spawned button. A null types array clicks
		/// nothing.
		/// </summary>
		public void ShowEventPanel(SubeventType[] types) {
			ShowEventPanel(() => {
				var eventPanel = GetPanel(GameplayScreen.EventsPanelNew) as QLNewEventsPanelBehaviour;

				if (eventPanel == null || types == null) {
					return;
				}

				var buttons = eventPanel.GetSpawnedButtons();

				if (buttons == null) {
					return;
				}

				for (int i = buttons.Count - 1; i >= 0;  i--) {
					var btnInfo = buttons[i];
					var type = btnInfo.ButtonSubEventType;

					for (int typeId = 0; typeId < types.Length; typeId++) {
						if (type == types[typeId]) {
							btnInfo.OnClick();
							return;
						}	
					}
				}

				var firstButton = eventPanel.GetFirstSpawnedButton();

				if (firstButton != null) {
					firstButton.OnClick();
				}
			});
		}

		/// <summary>
		/// After the fade-out, clicks the first tab of the craft panel whose SortID equals orderId;
		/// with no match, nothing is clicked.
		/// </summary>
		private void ShowChallengeCraftPanelByTabOrderId(int orderId) {
			ShowScreen(GameplayScreen.ForgeCraft, null, () => {
				var craftPanel = GetPanel(GameplayScreen.ForgeCraft) as CraftChallengesMainPanelBehaviour;

				if (craftPanel == null) {
					return;
				}

				var tabs = craftPanel.Tabs;

				for (int i = 0; i < tabs.Count; i++) {
					var tab = tabs[i].Tab;

					if (tab == null) {
						continue;
					}

					if (tab.SortID == orderId) {
						tabs[i].OnClickTabButton();
						return;
					}
				}
			});
		} 
		
		/// <summary>
		/// Navigates to a game place. Explicit cases come first and may add tab setup, static
		/// setup, guild checks with alerts, or popups. Only places without a case use
		/// PlaceToFunction, and anything else opens the world screen. battleLocation, onFinish and
		/// onStartScrolling are used only by the battle places.
		/// </summary>
		public void GoToPlace(Place place, BattleLocationType battleLocation = BattleLocationType.Unknown, Action onFinish = null, Action onStartScrolling = null) {
			switch (place) {
				case Place.Arena:
					GameMaster.Switcher.ShowArena();
					break;

				case Place.BarterShopBarrel:
                    // The tab is set before the switch starts.
                    QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.Journey);
					GameMaster.Switcher.ShowScreen(GameplayScreen.BarterShop);
                    break;

				case Place.TradeShop:
				case Place.BarterShopStamp:
					QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.DailyTask);
					GameMaster.Switcher.ShowScreen(GameplayScreen.BarterShop);
					break;

				case Place.BattleLocationStage:
				case Place.BattleLocationStage_Hard:
				case Place.BattleLocationStage_Hell:
				case Place.BattleLocationStage_Normal:
				case Place.BattleLocationStageLoot:
				case Place.BattleLocationStageLoot_Hard:
				case Place.BattleLocationStageLoot_Hell:
				case Place.BattleLocationStageLoot_Normal:
				case Place.BattleLevelUp:
				case Place.BattleEnergy:
				case Place.Battle:
					ShowExploreScreenOnBattle(battleLocation, onFinish, onStartScrolling);
					break;

				case Place.ChestPremium:
				case Place.ChestShop:
					ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true);
					break;

				case Place.HeroCollections:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Collections1);
					break;

				case Place.HeroGear:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Gear);
					break;

				case Place.HeroItems:
				case Place.HeroItemsGiftbox:
				case Place.HeroItemsLockbox:
				case Place.HeroItemsStew:
				case Place.HeroItemsGiftboxOrbBag:
				case Place.HeroItemsGiftboxCraftbox:
				case Place.HeroItemsGiftboxPartbox:
				case Place.HeroItemsGiftboxGearbox:
				case Place.HeroItemsGiftboxUsablebox:
				case Place.HeroItemsKeyparts:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Items);
					break;

				case Place.HeroOrbs:
				case Place.HeroOrbsLevelUp:
				case Place.HeroWearOrbs:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs);
					break;

				case Place.HeroParts:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Schemes);
					break;

				case Place.EventEnter:
                    // The cast picks the Action overload; a bare null would be ambiguous with the
                    // SubeventType[] overload.
                    ShowEventPanel((Action) null);
					break;

                case Place.EventTrade:
                    // The subevent to center on is stored in a static before the panel opens.
                    QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = SubeventType.Trade;
                    ShowEventPanel((Action) null);
					break;
					
				case Place.EventBattle:
				case Place.BattleEventLoot:
					ShowBattleEvent();
					break;
				
				case Place.ShopPremium:
					GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.PremiumItems, true);
					break;

				case Place.GuildJoin:
					GameMaster.Switcher.ShowGuildChoiceScreen(0);
					break;

				case Place.GuildDonate:
					if (!GameMaster.Hero.IsInGuild()) {
						AlertManager.Instance.ShowAlert("I_ALERT_JOIN_GUILD_TO_DONATE");
						return;
					}

					GameMaster.Switcher.ShowGuildHouse(QLGuildHousePanel.Tabs.Donate);
					break;

				case Place.GuildTribute:
					if (!GameMaster.Hero.IsInGuild()) {
						AlertManager.Instance.ShowAlert("I_ALERT_JOIN_GUILD_TO_TRIBUTE");
						return;
					}

					GameMaster.Switcher.ShowGuildHouse(QLGuildHousePanel.Tabs.Academy);
					break;

				case Place.GuildSendGift:
					if (!GameMaster.Hero.IsInGuild()) {
						AlertManager.Instance.ShowAlert("I_ALERT_JOIN_GUILD_TO_SEND_GIFTS");
						return;
					}

					if (!GameMaster.World.Items.IsAnyGiftAvailable) {
						AlertManager.Instance.ShowAlert("I_ALERT_YOU_DONT_HAVE_ANY_GIFT_TO_SEND");
						return;
					}

					PopupManager.Instance.ShowPopup(PopupType.ChooseGiftPopup);
					break;

				// Without a guild, this opens the guild choice screen instead of Guild.
				case Place.Guild:
					if (!GameMaster.Hero.IsInGuild()) {
						GameMaster.Switcher.ShowGuildChoiceScreen(0);
						return;
					}

					GameMaster.Switcher.ShowScreen(GameplayScreen.Guild);
					break;

				// Scrolls the craft panel to the tab holding the legendary craft token reward,
				// after the fade-out.
				case Place.ForgeCraftTokens:
					ShowScreen(GameplayScreen.ForgeCraft, null, () => {
						var craftPanel = GetPanel(GameplayScreen.ForgeCraft) as CraftChallengesMainPanelBehaviour;
						
						if (craftPanel != null) {
							craftPanel.ScrollToTabWithRewardItem(GameMaster.World.Config.CraftTokenLegendaryTplId, false);
						}
					});
					break;

				case Place.DailyTasks:
					ShowScreen(GameplayScreen.Quests, null, () => {
						var questsPanel = GetPanel(GameplayScreen.Quests) as QLQuestPanelBehaviour;
						
						if (questsPanel != null) {
							questsPanel.OpenDailyQuests();
						}
					});
					break;

				case Place.EventChallengeCraft1:
					ShowChallengeCraftPanelByTabOrderId(1);
					break;

				case Place.EventChallengeCraft2:
					ShowChallengeCraftPanelByTabOrderId(2);
					break;

				case Place.EventChallengeCraft3:
					ShowChallengeCraftPanelByTabOrderId(3);
					break;

				case Place.EventChallengeCraft4:
					ShowChallengeCraftPanelByTabOrderId(4);
					break;

				case Place.EventChallengeCraft5:
					ShowChallengeCraftPanelByTabOrderId(5);
					break;

				case Place.EventChallengeCraft6:
					ShowChallengeCraftPanelByTabOrderId(6);
					break;

				case Place.EventChallengeCraft7:
					ShowChallengeCraftPanelByTabOrderId(7);
					break;

				case Place.EventSpend:
					QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = SubeventType.SpendPremium;
					ShowEventPanel((Action) null);
					break;

				case Place.EventSpendDaily:
					QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = SubeventType.SpendPremiumDaily;
					ShowEventPanel((Action) null);
					break;

				// Each event group place opens the events panel and then clicks into that group
				// through OpenEventGroup, whose argument is the subevent tab id.
				case Place.EventGroup1:
					ShowEventPanel(() => {
						OpenEventGroup(1);
					});
					break;

				case Place.EventGroup2:
					ShowEventPanel(() => {
						OpenEventGroup(2);
					});
					break;

				case Place.EventGroup3:
					ShowEventPanel(() => {
						OpenEventGroup(3);
					});
					break;

				case Place.EventGroup4:
					ShowEventPanel(() => {
						OpenEventGroup(4);
					});
					break;

				case Place.EventGroup5:
					ShowEventPanel(() => {
						OpenEventGroup(5);
					});
					break;

				case Place.EventGroup6:
					ShowEventPanel(() => {
						OpenEventGroup(6);
					});
					break;

				case Place.EventGroup7:
					ShowEventPanel(() => {
						OpenEventGroup(7);
					});
					break;

				case Place.EventGroup8:
					ShowEventPanel(() => {
						OpenEventGroup(8);
					});
					break;

				case Place.EventGroup9:
					ShowEventPanel(() => {
						OpenEventGroup(9);
					});
					break;

				case Place.EventGroup10:
					ShowEventPanel(() => {
						OpenEventGroup(10);
					});
					break;
				
				case Place.EventBossesList: {
					ShowScreen(GameplayScreen.BattleEvent, null, () => {
						var batleEventPanel = GetPanel(GameplayScreen.BattleEvent) as BattleEventPanelBehaviour;

						if (batleEventPanel != null) {
							batleEventPanel.OpenSlotByEventType(EventMode.Bosses);
						}
					});
				}
					break;

				case Place.BarterShopEvent:
					QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.Event);
					GameMaster.Switcher.ShowScreen(GameplayScreen.BarterShop);
					break;

				// Only sets the tab through BattleEventPanelBehaviour.OpenOnTab; no switch is
				// requested here.
				case Place.BattleEventMultipliers:
					BattleEventPanelBehaviour.OpenOnTab(1);
					break;
				
				// Opens BankNew, although PlaceToFunction maps Place.Bank to Bank, which
				// PlaceToScreen still reports.
				case Place.Bank:
					GameMaster.Switcher.ShowScreen(GameplayScreen.BankNew);
					break;

				case Place.BattleEventMilestones:
					PopupManager.Instance.ShowPopup(PopupType.BattleEventMilestonesPopup);
					break;

				case Place.QuestEvents: {
					ShowScreen(GameplayScreen.Quests, null, () => {
						var questPanel = GetPanel(GameplayScreen.Quests) as QLQuestPanelBehaviour;

						if (questPanel != null) {
							questPanel.CenterOnTab(QuestType.Event);
						}
						else {
							GLog.Warning("Cannot go to place Quest Events: Quest panel is null");
						}
					});
				}
					break;
				
				default:
					if (PlaceToFunction.ContainsKey(place)) {
						ShowScreen(PlaceToFunction[place]);
						return;
					}

					ShowExploreScreen();
					break;
			}
		}

		/// <summary>
		/// Reports only the PlaceToFunction entry, or None when there is none. It ignores
		/// GoToPlace's explicit cases, so it can differ from where GoToPlace goes.
		/// </summary>
		public GameplayScreen PlaceToScreen(Place place) {
			return PlaceToFunction.ContainsKey(place) ? PlaceToFunction[place] : GameplayScreen.None;
		}

		/// <summary>
		/// Opens the screen for a feature. Explicit cases win over FeatureToScreen. onShow reaches
		/// only the Orbs case, as screenShowed, and the default case, where it is passed as
		/// showAction and so runs before the fade-out. CityBarrelShop and CityStampShop only set
		/// the barter tab. Features with no mapping open the world screen and log a warning.
		/// </summary>
		public void GoToFeature(FeatureType type, Action onShow = null) {
			switch (type) {
				case FeatureType.ItemBoost:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Gear);
					break;
				case FeatureType.Pets:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Pets);
					break;
				case FeatureType.Orbs:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs, false, onShow);
					break;
				case FeatureType.Collection1:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Collections1);
					break;
				case FeatureType.Collection2:
					ShowMainHeroPanel(QLMainHeroPanelBehaviour.HeroPanelTabs.Collections2);
					break;
				case FeatureType.CityBarrelShop:
					QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.Journey);
					break;
				case FeatureType.CityStampShop:
					QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.DailyTask);
					break;
				case FeatureType.TradeShop:
					QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.DailyTask);
					GameMaster.Switcher.ShowScreen(GameplayScreen.BarterShop);
					break;
				case FeatureType.Arena:
					GameMaster.World.PvpLeaguePromotionInfo.ForcePromotionInfo = true;
					GameMaster.Switcher.ShowArena();
					break;
				// Raises the unlock event and stores Hard as the last played difficulty before
				// opening the Ruins battle location.
				case FeatureType.BattleHard:
					GameMaster.Events.Rise(GameEventType.HardLevelUnlocked);
					GameplaySettings.LastPlayedDifficulty = BattleDifficulty.Hard;
					GameMaster.Switcher.GoToPlace(Place.BattleLocationStage_Hard, BattleLocationType.Ruins);
					break;
				case FeatureType.BattleHell:
					GameMaster.Events.Rise(GameEventType.HellLevelUnlocked);
					GameplaySettings.LastPlayedDifficulty = BattleDifficulty.Hell;
					GameMaster.Switcher.GoToPlace(Place.BattleLocationStage_Hell, BattleLocationType.Ruins);
					break;
				case FeatureType.BossChallenge:
					GameMaster.Switcher.ShowBossChallenge();
					break;
				case FeatureType.QuestEvents:
					GameMaster.Switcher.GoToPlace(Place.QuestEvents);
					break;
				default:
					if (FeatureToScreen.ContainsKey(type)) {
						ShowScreen(FeatureToScreen[type], onShow);
						return;
					}

					ShowExploreScreen();
					Log.Message(MessageType.Warning, "Missing feature to screen entry in SceneSwitcher");
					break;
			}
		}

		/// <summary>
		/// These set the menu flags directly, outside the panel-based rules of
		/// ChangeMenusVisibility, which the next switch applies again.
		/// </summary>
		public void HideBottomMenu() {
			QLInterfaceLoader.BottomMenuEnabled = false;
		}

		public void ShowBottomMenu() {
			QLInterfaceLoader.BottomMenuEnabled = true;
		}

		public bool IsBottomMenuVisible() {
			return QLInterfaceLoader.BottomMenuEnabled;
		}

		public void HideTopMenu() {
			QLInterfaceLoader.TopMenuEnabled = false;
		}

		public void ShowTopMenu() {
			QLInterfaceLoader.TopMenuEnabled = true;
		}

		public bool IsTopMenuVisible() {
			return QLInterfaceLoader.TopMenuEnabled;
		}

		public void ShowChestShopScreen() {
			ShowScreen(GameplayScreen.ChestShop);
		}

		public void ShowBossBattleScreen() {
			ShowScreen(GameplayScreen.BossBattle);
		}

		internal void ShowSpinScreen() {
			ShowScreen(GameplayScreen.Spin);
		}
		#endregion

		#region private

		/// <summary>
		/// Set by LockScreenSwitching and cleared by UnlockScreenSwitching and ExitBattleInternal.
		/// </summary>
		private bool _lock;
		/// <summary>
		/// True from the start of a switch in ShowScreenInternal until FadeOut or
		/// CancelScreenChange.
		/// </summary>
		private bool _showing;

		/// <summary>
		/// Raises the transition input block if it is not already up, shows the overlay and tweens
		/// its alpha from 0 to 1 in unscaled time, so a zero time scale does not stall it. onFinish
		/// runs one frame after the tween ends.
		/// </summary>
		private void FadeIn(Action onFinish) {
			if (!InputBlocker.IsGroupBlocked(BlockGroup.ScreensTransition)) {
				InputBlocker.StartBlocking(BlockGroup.ScreensTransition);
			}
			
			_transitionPanel.gameObject.Activate();

			_transitionAnimation = new TweenImageAlpha(_transitionPanel, 0.0f, 1.0f)
			{
				Time = LOAD_TRANSITION_DURATION,
				UnscaledTime = true,
				Creator = _transitionPanel,
				OnFinish = () => {
					if (onFinish != null) {
						GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => onFinish(), this));
					}
				}
			};
			_transitionAnimation.Play();
		}

		/// <summary>
		/// Undoes a fade: hides the data-update info and the overlay, lowers the transition input
		/// block and stops any tween.
		/// </summary>
		private void RemoveTransitionAnimations() {
			_updateDataInfo.Deactivate();

			if (InputBlocker.IsGroupBlocked(BlockGroup.ScreensTransition)) {
				InputBlocker.EndBlocking(BlockGroup.ScreensTransition);
			}

			_transitionPanel.gameObject.Deactivate();
			
			if (_transitionAnimation == null) {
				return;
			}

			_transitionAnimation.Stop();
			_transitionAnimation = null;
		}

		/// <summary>
		/// Ends a switch: removes the overlay, clears _showing, runs screenShowed, then replays the
		/// queued forced request. _showing is cleared first so that the replay is not queued again.
		/// The replay goes through ShowScreen without forceNext, so it may ask for confirmation.
		/// </summary>
		private void FadeOut(Action delayedAction) {
			RemoveTransitionAnimations();
			_showing = false;

			delayedAction?.Invoke();

			if (_nextScreen != null) {
				var nextScreen = _nextScreen;
				_nextScreen = null;
				ShowScreen(nextScreen.Screen, nextScreen.ShowAction, nextScreen.ScreenShowed);
			}

			GameMaster.Optimization.UpdateFramerate();
		}

		/// <summary>
		/// Shows or hides the overlay without a tween, leaving its alpha as it is.
		/// </summary>
		private void ForceTransition(bool show) {
			_transitionPanel.gameObject.SetActive(show);
		}
		#endregion

		/// <summary>
		/// Callbacks and lexicon text tag for the confirmation popup shown before a switch.
		/// </summary>
		private class ConfirmationSwitchPopupConfig {
			public Action OnConfirm;
			public Action OnCancel;
			public string TextTag;
		}

		/// <summary>
		/// A request that ShowScreenInternal remembered while a switch was running, replayed by
		/// FadeOut.
		/// </summary>
		private class ForcedScreen {
			public readonly GameplayScreen Screen;
			public readonly Action ShowAction;
			public readonly Action ScreenShowed;

			public ForcedScreen(GameplayScreen screen, Action showAction, Action screenShowed) {
				Screen = screen;
				ShowAction = showAction;
				ScreenShowed = screenShowed;
			}
		}

		/// <summary>
		/// Tracks one switch. The three Wait flags start true and are cleared by the fade callback
		/// and by the panel and game-view loads. Whichever clears last instantiates the loaded
		/// templates, game view first and then panel, and runs ShowAction. ShowScreenInternal may
		/// set the flags false up front and call Show directly.
		/// </summary>
		private class NextScreenData {
			public GameplayScreen Screen;
			public Action<GameplayScreen, GameObject> InstantiateGameView;
			public Action<GameplayScreen, GameObject> InstantiatePanel;
			public Action ShowAction;

			public bool WaitForAnimation = true;
			public bool WaitForPanel = true;
			public bool WaitForGameView = true;

			private GameObject _gameViewTemplate;
			private GameObject _panelTemplate;

			private bool _isCanceled;

			public void Cancel() {
				_isCanceled = true;
			}

			public bool IsCanceled() {
				return _isCanceled;
			}

			/// <summary>
			/// Returns until all three flags are clear. A null template is skipped, and Show still
			/// runs.
			/// </summary>
			private void ElementLoaded() {
				if (WaitForAnimation || WaitForGameView || WaitForPanel) {
					return;
				}

				if (_gameViewTemplate != null) {
					InstantiateGameView(Screen, _gameViewTemplate);
				}
				
				if (_panelTemplate != null) {
					InstantiatePanel(Screen, _panelTemplate);
				}

				Show();
			}

			public void OnGameViewLoaded(GameObject template) {
				WaitForGameView = false;
				_gameViewTemplate = template;

				ElementLoaded();
			}

			public void OnPanelLoaded(GameObject template) {
				WaitForPanel = false;
				_panelTemplate = template;

				ElementLoaded();
			}

			public void OnAnimationFinished() {
				WaitForAnimation = false;

				ElementLoaded();
			}

			/// <summary>
			/// Runs the switch body; ShowAction must be assigned before this is called.
			/// </summary>
			public void Show() {
				ShowAction();
			}
		}

		public void ShowMarketplaceScreen() {
			ShowScreen(GameplayScreen.Marketplace);
		}

        public void ShowPremiumItemsShopScreen() {
	        ShowScreen(GameplayScreen.PremiumItemsShop);
        }

        public void ShowCollectionsScreen() {
	        ShowScreen(GameplayScreen.Collections);
        }
        
        /// <summary>
        /// Every screen the switcher can show. None means no screen (the start state, and an empty
        /// back stack); KeepScreen always keeps Empty cached, and Empty switches without the data
        /// update.
        /// </summary>
        public enum GameplayScreen {
			None,
			World,
			GuildChoice,
			Guild,
			Journey,
			ItemShop,
			Forge,
			Mailbox,
			Battle,
			Loading,
			City,
			Empty,
			ChestShop,
			ForgeCraft,
			BattleMap,
			BossBattle,
			Spin,
			Quests,
			Marketplace,
			PremiumItemsShop,
			MyGuild,
			ForgeSmelt,
			Collections,
			Bank,
			Tower,
			DailyDungeon,
			SurvivalBattle,
			DailyDungeonBattle,
			DailyDemonBattle,
			DailyDemon,
			Survival,
			PowerTrial,
			PowerTrialBattle,
			BarberShop,
			Bosses,
			Options,
			Tavern,
			MainHero,
			Extract,
			ForgeDivide,
			GuildHouse,
			Maintenance,
			ClientUpdate,
			HeroChoice,
			HeroProfile,
			HallOfFame,
			MyGuildManagement,
			League,
			SecretCode,
			BarterShop,
			Battle3On3,
			PvpVictoryScreen,
			PvpDefeatScreen,
			ItemsIndex,
			LeaguePreview,
			PvpWinstreakScreen,
			ArenaMaintenance,
			ChestOpening,
			PremiumShops,
			Reforge,
			UnrankedChallenge,
			ArenaBattle,
			SpecialOffer,
			CraftChallengeDetails,
			SubCraftChallengeDetails,
			BossChallenge,
			BossChallengeBattle,
			Intro,
			EventsPanelNew,
			FakeWorld,
			BattleEvent,
			TiersRanking,
			GuildsRanking,
			GuildTent,
			EventBossBattle,
			GuildsRankingV2,
			BankNew,
			GuildShop,
			QuestEventDetails,
			QuestEventRanking,
			SpecialOfferRotator,
			QuestsGroupDetailsPanel
		}
		
		/// <summary>
		/// Opens the details screen of a quests group, on its ranking page when goToRanking is set,
		/// else on its quest list.
		/// </summary>
		public void ShowQuestsGroupDetailsPanel(QuestsGroup questsGroup, bool goToRanking = false) {
			// Stored before the switch starts, so it is set even if that switch is refused or
			// queued.
			QLQuestsGroupDetailsPanelRoot.TargetQuestsGroup = new QLQuestsGroupDetailsPanelRoot.TargetQuestsGroupInfo { QuestsGroup = questsGroup, GoToRanking = goToRanking };
			ShowScreen(GameplayScreen.QuestsGroupDetailsPanel);
		}

		/// <summary>
		/// Top of the back stack, or None when the stack is empty.
		/// </summary>
		public GameplayScreen GetPreviousQueuedScreen() {
			return _previousScreens.Count == 0 ? GameplayScreen.None : _previousScreens[_previousScreens.Count - 1];
		}

		public void RemovePreviousQueuedScreen() {
			if (_previousScreens.Count <= 0) {
				return;
			}

			_previousScreens.RemoveAt(_previousScreens.Count - 1);
		}

		/// <summary>
		/// Clears popups, then ten frames later runs onExit or, when there is none, opens the world
		/// screen.
		/// </summary>
		private void ClearOnBattleExit(Action onExit) {
			PopupManager.Instance.Clear();
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(10, () => {
				if (onExit != null) {
					onExit();
					return;
				}

                ShowExploreScreen();
			}, this));
		}

		/// <summary>
		/// Unlocks switching, then leaves a battle. On Android, onExit (or the world screen) runs
		/// at once. Elsewhere the game first passes through the Empty screen, whose screenShowed
		/// clears popups and runs the delayed exit.
		/// </summary>
		private void ExitBattleInternal(Action onExit) {
			UnlockScreenSwitching();

			if (Application.platform == RuntimePlatform.Android) {
				if (onExit != null) {
                    onExit();
                    return;
                }
                
				ShowExploreScreen();
				return;
			}

			// Already on Empty, so no switch is needed; a request for it would be refused as the
			// same screen, and its screenShowed would never run.
			if (GameMaster.Switcher.CurrentScreen == GameplayScreen.Empty) {
				ClearOnBattleExit(onExit);
				return;
			}

			ShowEmptyScreen(() => ClearOnBattleExit(onExit));
		}

		/// <summary>
		/// Picks where a battle exit goes. Campaign battles on the event location go to the battle
		/// event. Other campaign battles with no next stage, whose next location has just unlocked
		/// this difficulty, open the battle map and scroll to it. Other campaign exits go to the
		/// battle location and, unless the initial tutorial runs, open the stage list popup at the
		/// stage just played (0 without a current stage). Boss challenge and event boss exits
		/// return to their lists, and other modes go to the world screen.
		/// </summary>
		public void ExitBattle(BattleModeType battleType, BattleLocationType locationType, BattleDifficulty battleDifficulty = BattleDifficulty.Unknown, BattleStage currentStega = null, BattleStage nextStage = null) {
			if (locationType == BattleLocationType.Event && battleType == BattleModeType.Campaign) {
				ExitEventBattle();
				return;
			}

			switch (battleType) {
				case BattleModeType.Campaign:
					if (nextStage == null) {
						var nextBattle = GameMaster.World.BattleLocations.GetNextLocation(locationType);
						if (nextBattle != null && nextBattle.IsDifficultyUnlocked(battleDifficulty) && !nextBattle.WasUnlockedBefore(battleDifficulty)) {
							var locationToUnlock = nextBattle.Type;
							GameMaster.World.BattleLocations._battleLocationTypeToUnlock = nextBattle.Type;
							// This branch switches directly, without going through
							// ExitBattleInternal.
							ShowScreen(GameplayScreen.BattleMap, null, () => {
								var battleMapPanel = BattlePanel();
								if (battleMapPanel != null) {
									battleMapPanel.ScrollToNewUnlockedLocation(locationToUnlock, false);
								}
							});
							break;
						}
					}

					ExitBattleInternal(() => {
						                   GoToPlace(Place.Battle, locationType, null,
							                   () => {
								                   var config = new QLStageListBehaviour.Config {
									                   LocationType = locationType,
									                   LocationDifficulty = battleDifficulty,
									                   StageNumber = currentStega != null ? currentStega.StageNumber : 0
								                   };

								                   // The stage list popup is held back while the
								                   // initial tutorial is active; it is shown when no
								                   // tutorial manager exists.
								                   if (QLTutorialManager.Instance == null || !QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial)) {
									                   PopupManager.Instance.ShowPopup(PopupType.BattleStages, config);
								                   }
							                   });
					                   });
					break;
				case BattleModeType.BossChallenge:
					ExitBattleInternal(ShowBossChallenge);
					break;
				case BattleModeType.EventBoss:
					ExitBattleInternal(() => GoToPlace(Place.EventBossesList));
					break;
				default:
					ExitBattleInternal(ShowExploreScreen);
					break;
			}
		}

		/// <summary>
		/// Opens the battle event screen and then, if the event, its unlocked event-location mode
		/// and its location all exist, the location popup; any missing piece stops without a
		/// message.
		/// </summary>
		private void ExitEventBattle() {
			GameMaster.Switcher.ShowBattleEvent(() => {
				var battleEvent = GameMaster.World.BattleEvent;

				if (battleEvent == null) {
					return;
				}


				var eventLocationMode = battleEvent.GetModeByType(EventMode.EventLocation, false);

				if (eventLocationMode == null || !eventLocationMode.IsUnlocked())
				{
					return;
				}

				var eventLocation = battleEvent.TryGetEventLocation();

				if (eventLocation == null)
				{
					return;
				}

				PopupManager.Instance.ShowPopup(PopupType.EventLocationPopup, new QLEventLocationPopup.Config() { Location = eventLocation });
			});
		}

		/// <summary>
		/// Returns true when the item's target place was handled, including when only an alert was
		/// shown; returns false for no target or an unknown one.
		/// </summary>
		public bool GoToUsableItemTargetPlace(GearItem item) {
			var targetPlace = item.GetTargetPlace();
			if (targetPlace == UsableItemTargetPlace.None) {
				return false;
			}
			
			switch (targetPlace) {
				case UsableItemTargetPlace.CityCraft:
					GameMaster.Switcher.ShowScreen(GameplayScreen.ForgeCraft);
					return true;

				case UsableItemTargetPlace.EventCraft:
					var isRequired = GameMaster.World.MergeRecipes.IsItemRequiredInEventCraft(item);
					if (!isRequired) {
						AlertManager.Instance.ShowAlert("I_ALERT_MESSAGE_MATERIAL_NOT_USED_IN_CRAFT");
						return true;
					}
					QLNewEventsPanelBehaviour.SubEventTypeToCenterOn = SubeventType.Trade;
					GameMaster.Switcher.ShowEventPanel((Action) null);
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// ChestOpening is replaced by the chests tab of the premium shops and returns true. Any
		/// other screen logs and switches to World, returning ShowScreenInternal's result.
		/// </summary>
		private bool OnAlternativeBackRoute(GameplayScreen screen, Action onScreenShowed) {
			switch (screen) {
				case GameplayScreen.ChestOpening:
					ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true, onScreenShowed);
					return true;
			}
			
			Log.Message(MessageType.Warning, "Missing alternate route for back action");
			return ShowScreenInternal(GameplayScreen.World, null, onScreenShowed);
		}

		/// <summary>
		/// Goes back one step; with an empty stack it opens World. Otherwise the top entry is
		/// popped before the switch, and screenShowed pops once more to remove the entry the switch
		/// itself pushed. Example: on Extract with stack [World, Forge], back pops to [World] and
		/// switches to Forge. If Forge has a back button, Extract is pushed, giving [World,
		/// Extract], and the second pop restores [World]. If nothing was pushed, the second pop
		/// removes World instead.
		/// </summary>
		public void SwitchToPreviousScreen(Action onScreenClosedWithBackButton) {
			var previousScreen = GetPreviousQueuedScreen();
			if (previousScreen == GameplayScreen.None) {
				ShowScreen(GameplayScreen.World);
				Log.Message(MessageType.Debug, "unable to back from panel: ", GetType(), " Going to homescreen");
				return;
			}

			// For alternative routes the alternative screen is shown instead, and the normal path
			// below is skipped.
			if (_alternativeRoutes.Contains(previousScreen)) {
				if (_confirmationPopupConfig == null) {
					RemoveConfirmationPopup();
				}

				RemovePreviousQueuedScreen();
				
				// onScreenShowed pops once more after the shops screen's fade-out.
				if (OnAlternativeBackRoute(previousScreen, RemovePreviousQueuedScreen)) {
					if (_confirmationPopupConfig != null) {
						RemoveConfirmationPopup();
					}
				}

				return;
			}

			// Without a confirmation config, the back switch skips ShowScreen;
			// onScreenClosedWithBackButton runs as showAction, before the fade-out.
			if (_confirmationPopupConfig == null) {
				RemoveConfirmationPopup();
				RemovePreviousQueuedScreen();
				ShowScreenInternal(previousScreen, onScreenClosedWithBackButton, RemovePreviousQueuedScreen);
				return;
			}

			var confirmAction = _confirmationPopupConfig.OnConfirm;
			var cancelAction = _confirmationPopupConfig.OnCancel;
			var textTag = _confirmationPopupConfig.TextTag;

			// Same delegate chaining as in ShowScreen; the stack is popped only when the player
			// confirms.
			confirmAction += () => {
				RemovePreviousQueuedScreen();
				var result = ShowScreenInternal(previousScreen, onScreenClosedWithBackButton, RemovePreviousQueuedScreen);
				if (result) {
					RemoveConfirmationPopup();
				}
			};

			PopupManager.Instance.ShowPopup(PopupType.ConfirmationPopup, 
				new Dictionary<string, object> {
					{"confirmAction", confirmAction},
					{"cancelAction", cancelAction},
					{"textToShow", Lexicon.GetByTextTag(textTag)}
				});
		}

		/// <summary>
		/// Shows a tier ranking, refreshing it first when it is missing or needs a refresh. The
		/// retry from the refresh callback passes canBeRefreshed false, so a ranking still missing
		/// after the refresh is logged and given up. The selected type is stored in a static before
		/// the switch.
		/// </summary>
		public void ShowTierRanking(string tierRankingType, bool canBeRefreshed = true) {
			var rankings = Di.Resolve<TierRankings>();
			var ranking = rankings.IsValid ? rankings.GetByRankingType(tierRankingType) : null;
			
			if (ranking == null && !canBeRefreshed) {
				GLog.Warning($"Can't get ranking from tier rankings", $"Tried to take ranking by string: {tierRankingType}");
				return;
			}
			
			if (ranking == null || ranking.IsNeededToBeRefreshed) {
				rankings.Refresh(tierRankingType, () => ShowTierRanking(tierRankingType, false));
				return;
			}
			
			QLTierRankingPanelBehaviour.SelectedType = tierRankingType;
			ShowScreen(GameplayScreen.TiersRanking);
		}
		
		/// <summary>
		/// Same refresh and retry scheme as ShowTierRanking; the UseNewGuildRankingPanel flag
		/// chooses GuildsRankingV2 over GuildsRanking.
		/// </summary>
		public void ShowGuildsRanking(string type, bool canBeRefreshed = true) {
			var rankings = Di.Resolve<GuildRankings>();
			var ranking = rankings.IsValid ? rankings.GetRankingByType(type) : null;

			if (ranking == null && !canBeRefreshed) {
				GLog.Warning($"Can't get ranking from guild rankings", $"Tried to take ranking by string: {type}");
				return;
			}
			
			if (ranking == null || ranking.IsNeededToBeRefreshed) {
				rankings.Refresh(type, () => ShowGuildsRanking(type, false));
				return;
			}

			GuildRankingPanelBehaviour.SelectedGuildRankingType = type;
			var screenToShow = GameplayScreen.GuildsRanking;
			if (GameMaster.Flags.UseNewGuildRankingPanel) {
				screenToShow = GameplayScreen.GuildsRankingV2;
			}

			ShowScreen(screenToShow);
		}
		
		/// <summary>
		/// Checks that the battle event exists and is available before switching; onScreenShowed
		/// runs after the fade-out.
		/// </summary>
		public void ShowBattleEvent(Action onScreenShowed = null) {
			var battleEvent = GameMaster.World.BattleEvent;
			if (battleEvent == null || !battleEvent.IsEventAvailable()) {
				AlertManager.Instance.ShowAlert(LexiconTags.I_EVENTS_NO_ACTIVE_EVENT_NOW);
				return;
			}
			
			GameMaster.Switcher.ShowScreen(GameplayScreen.BattleEvent, null, onScreenShowed);
		}
    }
}
