/*
 * Shows another hero's profile: a static Setup call stores the hero ID and optional fight and back
 * callbacks, and Update notices when that ID differs from the one on display, then fills the
 * labels, gear slots, stats, league info and the shared main hero body. If the profile is not
 * cached yet, it is fetched first and the panel reloads on a later frame. OnEnable shows a loading
 * overlay and blocks input, and CheckLoading lifts both once the body look and items are marked
 * done. Three tabs (hero, two collections) are driven by buttons and by scroll-snap drags, and a
 * lazily created compare popup is only kept open on the hero tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLHeroProfilePanelBehaviour : GenericPanel
	{
		private const string ARENA_FIGHT_TIMER_FORMAT = "({0})";
		
		[SerializeField] private TextMeshProUGUI _labelTitleHeroPower;
		[SerializeField] private TextMeshProUGUI _labelTitleCollection1;
		[SerializeField] private TextMeshProUGUI _labelTitleCollection2;
		[SerializeField] private TextMeshProUGUI _labelEquipped;
		[SerializeField] private TextMeshProUGUI _labelCollection1;
		[SerializeField] private TextMeshProUGUI _labelCollection2;
		
		[SerializeField] private TextMeshProUGUI _heroName;
		[SerializeField] private TextMeshProUGUI _heroLevel;
		[SerializeField] private TextMeshProUGUI _heroVipLevel;
		[SerializeField] private TextMeshProUGUI _heroPowerLabel;
		[SerializeField] private TextMeshProUGUI _heroPowerValue;
		[SerializeField] private TextMeshProUGUI _heroLeagueType;
		[SerializeField] private TextMeshProUGUI _heroRankingValue;
		[SerializeField] private TextMeshProUGUI _leagueName;
		[SerializeField] private TextMeshProUGUI _leagueRank;

		[SerializeField] private QLHeroProfileItemBehaviour[] _gearSlots;
		[SerializeField] private Transform _gearSlotsContainer;
		[SerializeField] private Transform[] _leftSizeObjects;
		[SerializeField] private Transform[] _rightSizeObjects;
		[SerializeField] private List<Button> _menuButtons;
		[SerializeField] private ScrollRectSnap _horizontalSnap;
		private int _previousTabIndex = -1;
		[SerializeField] private QLHeroProfileStatsPanel _statsObject;
		[SerializeField] private QLButtonLoader _buttonClose;
		
		[SerializeField] private QLHeroProfileCollectionPanelBehaviour[] _collections;
		[SerializeField] private GameObject _loading;
		[SerializeField] private GameObject[] _forceActive;
		[SerializeField] private List<QLBlinkAndBump> _blinkAndBumpObjects;

		[Header("Timer for swords")]
		[SerializeField] private GameObject _wholeSwordsPanel;
		[SerializeField] private GameObject[] _swordsActive;
		[SerializeField] private GameObject _fightButton;
		[SerializeField] private TextMeshProUGUI _arenaFightsTimer;
		
		[Header("Compare Functionality")]
		[SerializeField] private SwitchBehaviour _compareSwitchButton;
		[SerializeField] private SwitchBehaviour _compareButtonBlock;
		[SerializeField] private RectTransform _comparePopupParent;
		[SerializeField] private QLHeroComparePopupBehaviour _comparePopupPrefab;
		[SerializeField] private CanvasGroup _wholeCompareButtonWrapper;

		private QLHeroComparePopupBehaviour _comparePopup;
			
		private bool _lookUpdated = false;
		private bool _itemsUpdated = false;
		private bool _isCompareEnabled = false;

		/// <summary>
		/// Static so Setup can be called before the panel instance is enabled; OnDisable resets it
		/// to 0, so reopening with the same ID still counts as a change.
		/// </summary>
		private static long _heroID;
		private static bool _showFightsWithTimer = false;
		private static Action _fightButtonAction;
		private static Action _backButtonAction;
		/// <summary>
		/// Hero actually on display; Update compares it with the static _heroID, and setting it to
		/// 0 forces a reload on the next frame.
		/// </summary>
		private long _currentHeroID;
		/// <summary>
		/// Starts at -1 in OnEnable so the first positive timer value always differs and the timer
		/// text gets written.
		/// </summary>
		private int _arenaFightsSecondsLeft;
		
		private QLHeroComparePopupBehaviour ComparePopup
		{
			get
			{
				// The popup is created on first use only, so panels that never compare never
				// instantiate the prefab.
				if (_comparePopup != null)
					return _comparePopup;
				
				// Parented with world position kept, then local position and scale are reset so it
				// sits at the parent's origin at unit size.
				_comparePopup = Instantiate(_comparePopupPrefab, _comparePopupParent, true);
				if (_comparePopup == null)
				{
					GLog.Error("Cannot instantiate compare popup prefab");
					return null;
				}
					
				_comparePopup.transform.localPosition = Vector3.zero;
				_comparePopup.transform.localScale = Vector3.one;
				return _comparePopup;
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		///						Unity Overrides									//
		//////////////////////////////////////////////////////////////////////////

		protected override bool OnBackAction()
		{
			// A supplied back callback replaces the default close behaviour entirely.
			if (_backButtonAction != null)
			{
				_backButtonAction.Invoke();
				return false; // prevent the panel from closing
			}

			return base.OnBackAction();
		}
		
		public static void Setup(long heroID, bool showFightsWithTimer = false, Action fightButtonAction = null, Action backButtonAction = null)
		{
			_heroID = heroID;
			_fightButtonAction = fightButtonAction;
			_showFightsWithTimer = showFightsWithTimer;
			_backButtonAction = backButtonAction;
		}

		public override Rect BackButtonRect()
		{
			return new Rect(-107f, 10000, -215, -155);
		}

		public override void Enable()
		{
			base.Enable();
			for (int i = 0; i < _forceActive.Length; i++)
			{
				_forceActive[i].SetActive(true);
			}
			ResetText();
		}

		public override void Disable()
		{
			base.Disable();
			for (int i = 0; i < _forceActive.Length; i++)
			{
				_forceActive[i].SetActive(false);
			}
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged, 
						   GameEventType.EquippedItemSelected);
			base.Awake();

			// Drag-end reports the snapped page index, so swiping between pages updates the tab
			// buttons the same way a click does.
			_horizontalSnap.OnDragEndIndexEvent += OnClickMenuButton;
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.EquippedItemSelected:
					// The event parameter carries the slot that was tapped in a gear slot view.
					EquippedSlotSelected((GearItem.EquipSlot)gameEvent.Parameter);
					break;
			}
			base.OnGameEvent(gameEvent);
		}
		
		private void SetHeroID()
		{
			_currentHeroID = _heroID;
			for (int i = 0; i < _collections.Length; i++)
			{
				// Collections get the same ID so their contents follow the hero shown here.
				_collections[i].HeroID = _heroID;
			}
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			_loading.SetActive(true);
			InputBlocker.StartBlocking(BlockGroup.Loading);
			// Reset so UpdateArenaFightTimer rewrites the text on the first frame.
			_arenaFightsSecondsLeft = -1;
			// Selects the hero tab; the blink and compare-switch refresh only run if the last
			// selected tab was not already 0.
			OnClickMenuButton(0);

			_isCompareEnabled = false;
			if(_comparePopup != null)
				_comparePopup.Hide(true);
			SetupCompareOptions();
			
			// Snapping is deferred one frame, and the callback bails out if the panel was
			// destroyed meanwhile.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(
									   1,
									   () =>
									   {
										   if (this == null || this.Destroyed())
											   return;
										   
										   _horizontalSnap.Snap(0, true);
									   }, this));
		}

		protected override void OnDisable()
		{
			// Clearing the static ID and pushing 0 to collections means the next Setup with any
			// ID, even the same one, triggers a full reload.
			_heroID = 0;
			SetHeroID();
			ResetHeroLook();
			// The back callback is not cleared here, so it stays in effect until the next Setup
			// call replaces it.
			_showFightsWithTimer = false;
			_fightButtonAction = null;
			base.OnDisable();
		}

		protected void Update()
		{
			// Runs every frame, before the early return, so the timer keeps ticking while nothing
			// else changes.
			UpdateArenaFightTimer();
			// Example: Setup(42) leaves _heroID 42 and _currentHeroID 0, so the reload below runs
			// once and then this check returns on later frames.
			if (_heroID == 0 || _heroID == _currentHeroID)
				return;

			SetHeroID();

			// Both flags are cleared so CheckLoading keeps the overlay up until SetupHero's
			// callback sets them again.
			_lookUpdated = false;
			_itemsUpdated = false;
			
			CheckLoading();

			if (_heroID == 0)
				return;

			UpdateInventory();
			
			HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(_heroID);
			if (profile == null)
			{
				// The profile is fetched, and once it arrives the ID is cleared so the next Update
				// reloads this hero; without a profile the loading ends.
				long requestedHeroID = _heroID;
				GameMaster.World.HeroProfiles.Get(requestedHeroID, (HeroProfile fetchedProfile) =>
				{
					// Late replies are ignored if the panel is gone or has since switched to a
					// different hero.
					if (this == null || this.Destroyed() || _currentHeroID != requestedHeroID)
						return;

					if (fetchedProfile == null)
					{
						_lookUpdated = true;
						_itemsUpdated = true;
						CheckLoading();
						return;
					}

					_currentHeroID = 0;
				}, false);
				return;
			}

			var pvpLeague = GameMaster.World.Leagues.GetHeroLeague(_heroID);
			// During maintenance, or when the league is already cached, no ranking request is
			// sent.
			if (pvpLeague == null && !GameMaster.World.PvpMaintenance.IsMaintenanceNow)
			{
				GameMaster.Network.SendRequest(
					new PvpGetLeagueRankingDataRequest(profile.LeagueNumber,
													   profile.LeagueIndex),
					(request) =>
					{
						if (this == null || gameObject == null || gameObject.Destroyed() || !request.IsSucces())
							return;
						// Refreshes only the league text once the ranking data arrives; the rest
						// was already filled by Setup below.
						SetupLeagueContent();
					});
				
				// Setup runs right away without waiting for the request, so the league labels may
				// be blank at first.
				Setup();
				return;
			}
			
			Setup();
		}

		private void UpdateArenaFightTimer()
		{
			if(!_showFightsWithTimer)
				return;
			
			int secondsLeft = Timer.GetSecondsLeft(TimerType.ArenaFightRenew);
			// At zero or below the timer label is hidden rather than showing an empty or negative
			// time.
			if (secondsLeft <= 0)
			{
				_arenaFightsTimer.gameObject.Deactivate();
				return;
			}

			// Text is rebuilt only when the whole-second value changes, not on every frame.
			if (secondsLeft != _arenaFightsSecondsLeft)
			{
				_arenaFightsSecondsLeft = secondsLeft;
				_arenaFightsTimer.gameObject.Activate();
				_arenaFightsTimer.text = string.Format(ARENA_FIGHT_TIMER_FORMAT, StringFormatter.TimeWithSymbols(secondsLeft, false, alwaysHours:false, alwaysMinutes:false, alwaysSeconds:false));
			}
		}

		private void CheckLoading()
		{
			// Guarded because it is also called from async callbacks that can arrive after the
			// panel is destroyed.
			if (this == null || this.Destroyed() || _loading == null)
				return;

			bool toLoad = !_lookUpdated || !_itemsUpdated;
			_loading.SetActive(toLoad);

			// Input blocking ends only when both flags are true; while either is false the overlay
			// stays on.
			if(!toLoad)
				InputBlocker.EndBlocking(BlockGroup.Loading);
		}

		protected override void OnScreenClosedWithBackButton()
		{
		}

		//////////////////////////////////////////////////////////////////////////
		///						Main Functions									//
		//////////////////////////////////////////////////////////////////////////

		private void ResetText()
		{
			_leagueName.text = string.Empty;
			_leagueRank.text = string.Empty;
		}

		private void ResetHeroLook()
		{
			// The main hero body is shared, so it is reset to undo the look applied for the viewed
			// hero.
			HeroBodiesManager.MainHeroBody.ResetLook();
		}

		private void SetupHero()
		{
			HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(_heroID);
			// Without a cached profile the body is left as is and the loading flags stay false.
			if (profile == null)
				return;
			
			// Both loading flags are set only after the body has applied the profile's look.
			HeroBodiesManager.MainHeroBody.SetBodyProfile(profile, () =>
			{
					if (this == null || this.Destroyed())
							return;
				
						_lookUpdated = true;
						_itemsUpdated = true;

						CheckLoading();
				});
		}

		private void Setup()
		{
			HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(_heroID);
			// Each label falls back to empty text or 0 when the profile is missing.
			_heroName.text = profile != null ? profile.Name : string.Empty;
			_heroVipLevel.text = profile != null ? Lexicon.Get(LexiconTags.T_VIP) + " " + profile.Data.VipStatus : string.Empty;
			_heroLevel.text = Lexicon.Get(LexiconTags.B_LEVEL) + " " + (profile != null ? profile.Level : 0);
			_heroPowerValue.text = profile != null ? StringFormatter.StatNumber(profile.HeroPower) : "0";
			_heroLeagueType.text = Lexicon.Get(LexiconTags.T_GLOBAL_RANKING);
			// The stored rank is zero-based, so position 0 is shown as 1; with no profile, 0 is
			// shown.
			_heroRankingValue.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_RANK, profile != null ? profile.GlobalRankPosition + 1 : 0);

			_statsObject.SetContent(_heroID);

			SetupHero();
			SetupArenaFightsCount();
			SetupArenaFightButton();
			SetupLeagueContent();
		}
		
		private void SetupLeagueContent()
		{
			// Reads cached league data only; it is called again from the ranking request callback
			// once that data is loaded.
			var pvpLeague = GameMaster.World.Leagues.GetHeroLeague(_heroID);
			var rankingPosition = GameMaster.World.Leagues.GetPositionForHero(_heroID);

			if (pvpLeague == null)
			{
				_leagueName.text = string.Empty;
				_leagueRank.text = string.Empty;
			}
			else 
			{
				_leagueName.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_LEAGUE") + ": " + PvpLeagues.GetLeagueName(pvpLeague.Number).ToUpper();
				// Unlike the global rank, this position is shown as stored, and 0 when no position
				// is known.
				_leagueRank.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_RANK, (rankingPosition != null) ? rankingPosition.Position : 0);
			}
		}

		private void OnClickMenuButton(int index)
		{
			for (int i = 0; i < _menuButtons.Count; i++)
			{
				// The active tab's button is made non-interactable so it cannot be pressed again.
				_menuButtons[i].interactable = (index != i);
			}
			
			// _previousTabIndex only changes here, so an index without a blink object leaves it,
			// and the compare switches, untouched.
			if (_previousTabIndex != index && index < _blinkAndBumpObjects.Count && _blinkAndBumpObjects[index] != null)
			{
				_blinkAndBumpObjects[index].StartBlinkAndBump();

				_previousTabIndex = index;
				
				//hide the compare table option
				if (index != 0)
				{
					_isCompareEnabled = false;
					// Reading ComparePopup creates the popup if it does not exist yet, just to
					// hide it.
					ComparePopup.Hide(false);
				}

				SetupCompareSwitches();
			}
		}

		protected override void UpdateLocalization()
		{
			_labelEquipped.text = Lexicon.Get(LexiconTags.T_EQUIPPED);
			_labelCollection1.text = Lexicon.Get(LexiconTags.B_COLLECTION_I);
			_labelCollection2.text = Lexicon.Get(LexiconTags.B_COLLECTION_II);

			_heroPowerLabel.text = Lexicon.Get(LexiconTags.T_HERO_POWER);
			_labelTitleHeroPower.text = Lexicon.Get(LexiconTags.T_HERO_PROFILE);
			_labelTitleCollection1.text = Lexicon.Get(LexiconTags.T_COLLECTION);
			_labelTitleCollection2.text = Lexicon.Get(LexiconTags.T_COLLECTION);

			_buttonClose.UpdateContent(Lexicon.Get(LexiconTags.B_BACK));

			// Level text is rebuilt here too because it mixes a localized prefix with the
			// profile's level.
			HeroProfile profile = GameMaster.World.HeroProfiles.GetProfile(_heroID);
			_heroLevel.text = Lexicon.Get(LexiconTags.B_LEVEL) + " " + (profile != null ? profile.Level : 0);
		}
		//////////////////////////////////////////////////////////////////////////
		///							Hero Inventory								//
		//////////////////////////////////////////////////////////////////////////
		
		private Dictionary<GearItem.EquipSlot, GearItem> GetEquippedItems()
		{
			return GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(_heroID);
		}

		public void UpdateInventory()
		{
			Dictionary<GearItem.EquipSlot, GearItem> equippedItems = GetEquippedItems();
			
			for (int i = 0; i < _gearSlots.Length; i++)
			{
				var gearSlot = _gearSlots[i].EquipSlot;

				GearItem gearItem;
				// Empty slots leave gearItem null, so SetItem receives null for them.
				equippedItems.TryGetValue(gearSlot, out gearItem);
					
				_gearSlots[i].SetItem(_heroID, gearItem);
			}
		}

		private List<long> GetEquipedItemsIDs()
		{
			List<GearItem> orderedGearItemList = new List<GearItem>(GetEquippedItems().Values);
			List<long> equippedItemIDList = new List<long>();

			// Sorted by equip-slot order so the popup's pagination walks the items in a stable
			// slot sequence.
			orderedGearItemList.Sort((x, y) => x.GetSortValueByEquippedSlot().CompareTo(y.GetSortValueByEquippedSlot()));

			for (int i = 0; i < orderedGearItemList.Count; i++)
			{
				equippedItemIDList.Add(orderedGearItemList[i].ID);
			}
			
			return equippedItemIDList;
		}

		public void EquippedSlotSelected(GearItem.EquipSlot equipSlot)
		{
			GearItem equippedItem = GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(_heroID, equipSlot);
			// An empty slot opens no popup.
			if (equippedItem == null)
				return;

			// The full ordered ID list is passed so the popup can page through every equipped item
			// of this hero.
			PopupManager.Instance.ShowPopup(
				PopupType.ItemComaprison,
				new QLItemDetailsBehaviour.Parameters()
				{
					Item = equippedItem,
					ShowRunes = true,
					ItemsList = this.GetEquipedItemsIDs(),
					ShowPagination = true,
					HeroProfileID = _heroID,
				});
		}
		
		//////////////////////////////////////////////////////////////////////////
		///						Dynamic Look									//
		//////////////////////////////////////////////////////////////////////////

		public void OnTapHead()
		{
			// Does nothing when no body or body behaviour is present yet.
			if (HeroBodiesManager.MainHeroBody == null || HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour == null)
				return;

			// Each tap toggles helm visibility on the shared body.
			HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm = !HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm;
		}
		
		public void OnClickHero()
		{
			// Clicking snaps animated (false), whereas OnEnable's delayed snap passes true.
			_horizontalSnap.Snap(0, false);
			OnClickMenuButton(0);
		}

		public void OnClickCollectionOne()
		{
			_horizontalSnap.Snap(1, false);
			OnClickMenuButton(1);
		}
		
		public void OnClickCollectionTwo()
		{
			_horizontalSnap.Snap(2, false);
			OnClickMenuButton(2);
		}

		private void SetupArenaFightsCount()
		{
			if (!_showFightsWithTimer)
			{
				_wholeSwordsPanel.gameObject.Deactivate();
				return;
			}
			
			_wholeSwordsPanel.gameObject.Activate();
			
			// Example: with five sword icons and 3 possible fights, icons 0 to 2 are active and 3
			// and 4 are hidden.
			int possibleArenaFights = GameMaster.Hero.Stats.PvpPossibleLeagueBattles;

			for (int i = 0, count = _swordsActive.Length; i < count; i++)
			{
				_swordsActive[i].ChangeActive(i < possibleArenaFights);
			}
		}

		private void SetupArenaFightButton()
		{
			// No callback from Setup means there is no fight button at all.
			if (_fightButtonAction == null)
			{
				_fightButton.gameObject.Deactivate();
				return;
			}

			_fightButton.gameObject.Activate();
			
			var qlButtonLoader = _fightButton.GetComponent(typeof(QLButtonLoader)) as QLButtonLoader;
			// If the button has no QLButtonLoader it stays visible but keeps its current label.
			if (qlButtonLoader == null)
				return;
			
			qlButtonLoader.SetContentType(QLButtonContentType.TitleIconPrice);
			// Label shows the fight text with a price of 1 and a sword icon.
			qlButtonLoader.UpdateContent(Lexicon.Get(LexiconTags.B_FIGHT), 1, QLTextIconType.Sword);
		}
		
		public void OnClickArenaFightButton()
		{
			if (_fightButtonAction != null)
			{
				_fightButtonAction.Invoke();
			}
		}
		
		//////////////////////////////////////////////////////////////////////////
		///						Compare functionality							//
		//////////////////////////////////////////////////////////////////////////

		private void SetupCompareOptions()
		{
			// Makes the compare button wrapper usable again each time the panel is enabled.
			_wholeCompareButtonWrapper.Enable();
			SetupCompareSwitches();
		}

		private void SetupCompareSwitches()
		{
			_compareSwitchButton.Value = _isCompareEnabled;
			// The block switch is on whenever the last selected tab is not the hero tab, including
			// the -1 start value.
			_compareButtonBlock.Value = _previousTabIndex != 0;
		}

		public void OnClickCompareSwitch()
		{
			_isCompareEnabled = !_isCompareEnabled;
			SetupCompareSwitches();
			SetupComparePopup();
		}

		private void SetupComparePopup()
		{
			// The profile is fetched through the callback API so the popup is only built once the
			// viewed hero's profile is available.
			GameMaster.World.HeroProfiles.Get(_heroID, (HeroProfile profile)=>
			{
				if (this == null || this.Destroyed() || gameObject == null)
					return;
				
				if (profile == null)
				{
					// With no profile the popup is hidden and the compare flag is left unchanged.
					ComparePopup.Hide(true);
					return;
				}

				if (_isCompareEnabled)
				{
					// Compares the player's own profile, as the first argument, with the viewed
					// hero's profile.
					ComparePopup.Setup(GameMaster.Hero.Profile, profile);
					ComparePopup.Show(false);
				}
				else
				{
					ComparePopup.Hide(false);
				}
			}, false);
		}
	}
}
