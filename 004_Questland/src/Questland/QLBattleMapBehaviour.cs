/*
 * Builds and drives the battle map: one pooled location button per battle location at the selected
 * difficulty, scrolling of the map's ScrollRect to a location, and the difficulty selector.
 * GenerateLocations reuses or creates buttons, gives each one its location through SetLocation,
 * and records each button's transform by location type; the scroll methods look positions up
 * there. Enabling the panel restores the last played difficulty and, one frame later, scrolls to
 * the last visited location or to the highest-ordered unlocked one. A location unlock runs in
 * Update as a sequence: scroll and start event, then a timed dot sequence, then a delay before the
 * finish event and the stage list popup.
 */
using UnityEngine;
using Tornelia.Stone;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Questland.Battle;
using UnityEngine.UI;
using TMPro;
using System;

namespace Questland
{
	public class QLBattleMapBehaviour : GenericPanel, IBattleMap
	{
		/// <summary>
		/// Written by location buttons when they are selected. GoToLastBattleLocation prefers it
		/// over the highest unlocked location.
		/// </summary>
		public static BattleLocationType LastLocationType = BattleLocationType.Unknown;

		/// <summary>
		/// True once a stage list of LastLocationType was opened (by a quest or a search), so a later
		/// quest with no location reopens that list; the tutorial clears it.
		/// </summary>
		public static bool ShowLastBattleStage;

		[SerializeField]
		private ScrollRect _mapScrollRect;
		[SerializeField]
		private GameObject _mapContainer;
		[SerializeField]
		private GameObject _buttonTemplate;

		[Header("Difficulty panel")]
		[SerializeField]
		private Button _buttonNornal;
		[SerializeField]
		private Button _buttonHard;
		[SerializeField]
		private Button _buttonHell;
		[SerializeField]
		private TextMeshProUGUI _hardLockedText;
		[SerializeField]
		private TextMeshProUGUI _hellLockedText;
		[SerializeField]
		private Canvas _panelCanvas;
		[SerializeField]
		private RectTransform _buttonHover;
		[SerializeField]
		private GameObject _featureBlockedHard;
		[SerializeField]
		private GameObject _featureBlockedHell;
		[SerializeField]
		private GameObject _featureUnlockedHard;
		[SerializeField]
		private GameObject _featureUnlockedHell;
		[SerializeField]
		private GameObject _backgroundHover;
		[SerializeField]
		private List<Image> _skullList;
		[SerializeField]
		private Color _activeSkullColor;
		[SerializeField]
		private Color _inactiveSkullColor;

		[SerializeField] private Transform _badgeDoneNormal;
		[SerializeField] private Transform _badgeDoneHard;
		[SerializeField] private Transform _badgeDoneHell;

		/// <summary>
		/// Pool of buttons. It grows but is never shrunk; buttons beyond the current location count
		/// are deactivated.
		/// </summary>
		private readonly List<QLBattleButtonBehaviour> _createdButtons = new List<QLBattleButtonBehaviour>();
		/// <summary>
		/// Maps each location type to its button's transform. It is rebuilt by every
		/// GenerateLocations pass and stays null until the first one runs, which ScrollToBattle and
		/// Update check.
		/// </summary>
		private Dictionary<BattleLocationType, Transform> _battlePositions;
		private BattleDifficulty _difficulty;
		/// <summary>
		/// The container's x scale, read in Awake. New buttons are scaled by its inverse so they
		/// keep their size on the scaled map.
		/// </summary>
		private float _mapScale;
		/// <summary>
		/// The canvas sorting order read in Awake. It is restored when the stage list popup is no
		/// longer the current popup.
		/// </summary>
		private int? _difficultyPanelDepth = null;

		/// <summary>
		/// Unlock sequence flags, advanced in Update in this order: _startUnlockAnimation, then
		/// _dotAnimation, then _delayAfterShowLocationButton.
		/// </summary>
		private bool _startUnlockAnimation;
		private bool _dotAnimation;
		private bool _delayAfterShowLocationButton;
		/// <summary>
		/// A timer shared by the dot interval and the final delay. It is reset to zero at each
		/// step.
		/// </summary>
		private float _deltaTimeForDot;
		private BattleLocationType _unlockedLocation;
		/// <summary>
		/// The frame of the last GenerateLocations run, so that several triggers in one frame
		/// rebuild only once.
		/// </summary>
		private int _updatedInFrame;

		private bool _unlockAnimationInProgress;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewBattleLocations,
					GameEventType.UnlockNewMapLocationLastDot,
					GameEventType.BattleMapMoveToLocation,
					GameEventType.PopupClosed,
					GameEventType.PopupOpened,
					GameEventType.RefreshLocationRewards,
					GameEventType.HeroStatsChanged,
					GameEventType.HardLevelUnlocked,
					GameEventType.HellLevelUnlocked);
			// The map scale and canvas order are read here, before any button is built or any
			// popup event is handled.
			_mapScale = _mapContainer.transform.localScale.x;
			_difficultyPanelDepth = _panelCanvas.sortingOrder;
			CreateBadge();
			base.Awake();
		}

		protected override void OnDisable()
		{
			RemoveCurrentAnimations();
			base.OnDisable();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.RefreshLocationRewards:
					{
						GenerateLocations();
					}
					break;
				case GameEventType.PopupClosed:
					{
						SetDifficultyPanelDepth(false, gameEvent);
					}
					break;
				case GameEventType.PopupOpened:
					{
						SetDifficultyPanelDepth(true, gameEvent);
					}
					break;
				case GameEventType.HeroStatsChanged:
					{
						SetDifficultyPanel();
					}
					break;
				case GameEventType.NewBattleLocations:
					GenerateLocations();
					break;
				// The last dot is shown: dot events stop, the closing delay starts, and a rebuild
				// lets the queued location, now cleared from _battleLocationTypeToUnlock, appear
				// unlocked.
				case GameEventType.UnlockNewMapLocationLastDot:
					_dotAnimation = false;
					_delayAfterShowLocationButton = true;
					GenerateLocations();
					break;
				case GameEventType.BattleMapMoveToLocation:
					ScrollToBattle((BattleLocationType)gameEvent.Parameter, true);
					break;
				// Reaching a new difficulty switches the map to it at once.
				case GameEventType.HardLevelUnlocked:
					OnClickDifficultyHard();
					break;
				case GameEventType.HellLevelUnlocked:
					OnClickDifficultyHell();
					break;
				default:
					break;
			}

			base.OnGameEvent(gameEvent);

		}
		protected override void OnEnable()
		{
			// The difficulty is restored before the buttons are built, so they show the last
			// played one.
			_difficulty = GameplaySettings.LastPlayedDifficulty;
			base.OnEnable();
			GenerateLocations();
			SetDifficultyPanel();
			GameMaster.Events.Rise(GameEventType.ModifyMenuTransparency, 0.3f);
			// Scrolls one frame later, after GenerateLocations above has filled _battlePositions.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, GoToLastBattleLocation, this));
		}


		private void GenerateLocations()
		{
			// Allows only one rebuild per frame; later calls in the same frame return at once.
			// This includes the NewBattleLocations event raised at the end, if it reaches this
			// panel in the same frame.
			int updateInFrame = Time.frameCount;
			if (updateInFrame == _updatedInFrame)
			{
				return;
			}

			_updatedInFrame = updateInFrame;

			_battlePositions = new Dictionary<BattleLocationType, Transform>();
			int activeButtonCounter = 0;

			List<BattleLocation> all = GameMaster.World.BattleLocations.GetAll();
			for (int i = 0; i < all.Count; i++)
			{
				var location = all[i];

				// A button is created only when the pool is used up; otherwise existing ones are
				// reused in list order.
				if (activeButtonCounter >= _createdButtons.Count)
				{
					var button = Instantiate(_buttonTemplate, Vector3.zero, Quaternion.identity) as GameObject;
					if (button == null)
					{
						Log.Message(MessageType.Error, "cannot create battle map button");
						// If instantiation fails, the method stops here: the remaining locations
						// get no button and LastPlayedDifficulty is not saved.
						return;
					}

					ResourceLoader.SetLayer(button.transform, gameObject.layer);
					button.transform.SetParent(_mapContainer.transform);
					button.transform.localScale = Vector3.one;
					button.transform.localScale /= _mapScale;
					button.transform.localPosition = Vector3.zero;

					var bBehaviour = button.GetComponent<QLBattleButtonBehaviour>();
					_createdButtons.Add(bBehaviour);
				}

				var current = _createdButtons[activeButtonCounter];
				activeButtonCounter++;
				current.gameObject.Activate();
				// The location queued for the unlock animation is drawn locked until the dot
				// sequence clears _battleLocationTypeToUnlock.
				bool forceLocked = GameMaster.World.BattleLocations._battleLocationTypeToUnlock == location.Type;
				current.SetLocation(location, _difficulty, location.MapLocation, forceLocked);
				_battlePositions[location.Type] = current.transform;
			}

			//update buttons enable/disable
			for (int i = all.Count; i < _createdButtons.Count; i++)
			{
				_createdButtons[i].gameObject.Deactivate();
			}

			// Saved here so that the next OnEnable restores the difficulty last shown.
			GameplaySettings.LastPlayedDifficulty = _difficulty;

			GameMaster.Events.Rise(GameEventType.NewBattleLocations);

		}

		private void Update()
		{
			// Waits until the unlocked location has a button, then scrolls to it, raises the
			// unlock start event next frame, and locks screen switching until the sequence
			// finishes.
			if (_startUnlockAnimation)
			{
				if (_battlePositions == null)
					return;
				if (_battlePositions.ContainsKey(_unlockedLocation) == false)
					return;
				ScrollToCenter(_battlePositions[_unlockedLocation]);

				_startUnlockAnimation = false;
				GameMaster.Events.RiseNextFrame(GameEventType.UnlockNewMapLocationStart, _unlockedLocation);
				_dotAnimation = true;

				//start locked scene switching
				GameMaster.Switcher.LockScreenSwitching();
			}
			if (_dotAnimation)
			{
				// Each time more than 0.1 seconds have built up, one
				// UnlockNewMapLocationShowNextDot is raised, about every six or seven frames at 60
				// fps. Clearing the queued location lets the next rebuild draw it unlocked.
				_deltaTimeForDot += Time.deltaTime;
				if (_deltaTimeForDot > 0.1f)
				{
					_deltaTimeForDot = 0f;
					GameMaster.Events.RiseNextFrame(GameEventType.UnlockNewMapLocationShowNextDot);
					GameMaster.World.BattleLocations._battleLocationTypeToUnlock = BattleLocationType.Unknown;
				}
			}
			if (_delayAfterShowLocationButton)
			{
				{
					_deltaTimeForDot += Time.deltaTime;
					// After 1.5 seconds the unlock ends: the finish event re-enables button
					// clicks, the stage list opens and screen switching is unlocked.
					if (_deltaTimeForDot > 1.5f)
					{
						_deltaTimeForDot = 0f;
						_delayAfterShowLocationButton = false;
						GameMaster.Events.Rise(GameEventType.UnlockNewMapLocationFinished);
						ShowUnlockedLocationStages();

						//unlock scene switching
						GameMaster.Switcher.UnlockScreenSwitching();
					}
				}
			}
		}
		/// <summary>
		/// Opens the new location's stage list on Normal at stage 0. It does not open if the list
		/// is already showing, if the initial tutorial is running, or if the location shows its
		/// locked popup instead.
		/// </summary>
		private void ShowUnlockedLocationStages()
		{
			if (PopupManager.Instance.IsPopupVisible(PopupType.BattleStages))
			{
				return;
			}

			QLStageListBehaviour.Config config = new QLStageListBehaviour.Config
			{
				LocationType = _unlockedLocation,
				LocationDifficulty = BattleDifficulty.Normal,
				StageNumber = 0
			};

			if (QLTutorialManager.Instance == null || !QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
			{
				var location = GameMaster.World.BattleLocations.GetBattleLocationByType(_unlockedLocation);
				if (location != null && location.TryShowLockedPopup())
				{
					return;
				}
				PopupManager.Instance.ShowPopup(PopupType.BattleStages, config);
			}
		}

		/// <summary>
		/// Only queues the location; Update performs the scroll and the rest of the unlock
		/// sequence.
		/// </summary>
		public void ScrollToNewUnlockedLocation(BattleLocationType locationType, bool fromCorner = false, Action onFinish = null, bool instant = false)
		{
			_unlockedLocation = locationType;
			_startUnlockAnimation = true;
		}

		/// <summary>
		/// Does nothing when the type has no button yet.
		/// </summary>
		public void ScrollToBattle(BattleLocationType locationType, bool fromCorner = false, Action onFinish = null, bool instant = false)
		{
			if (_battlePositions == null || !_battlePositions.ContainsKey(locationType))
			{
				return;
			}

			ScrollToCenter(_battlePositions[locationType], fromCorner, onFinish, instant);
		}

		public void ScrollToCenter(Transform location, bool fromCorner = false, Action onFinish = null, bool instant = false)
		{
			AnimateMoveScroll(location, onFinish, instant);
		}

		/// <summary>
		/// Maps a button's local x to a horizontal scroll value from 0 to 1. With content 2000 wide
		/// and a viewport 1000 wide, the range is 1000 and x runs from -500 to 500; for example, x
		/// 250 gives (250 + 500) / 1000 = 0.75. Positions outside the range clamp to 0 or 1.
		/// </summary>
		private float LocationToScrollO1HorizontalValue(Transform location)
		{
			float scrollValue = 0;

			float contentWidth = _mapScrollRect.content.rect.width;
			float viewportWidth = _mapScrollRect.gameObject.GetComponent<RectTransform>().rect.width;
			float horizontalDifference = contentWidth - viewportWidth;
			float horizontalHalf = horizontalDifference / 2;
			float minHor = -horizontalHalf;

			if (location.localPosition.x < minHor)
			{
				scrollValue = 0;
			}
			if (location.localPosition.x > horizontalHalf)
			{
				scrollValue = 1;
			}
			if (location.localPosition.x <= horizontalHalf && location.localPosition.x >= minHor)
			{
				scrollValue = ((location.localPosition.x + (horizontalDifference / 2)) / horizontalDifference);
			}

			return scrollValue;
		}

		/// <summary>
		/// The same mapping on the y axis. For a ScrollRect a vertical value of 0 is the bottom,
		/// which matches a low y.
		/// </summary>
		private float LocationToScrollO1VerticalValue(Transform location)
		{
			float scrollValue = 0;

			float contentHeight = _mapScrollRect.content.rect.height;
			float viewportHeight = _mapScrollRect.gameObject.GetComponent<RectTransform>().rect.height;
			float verticalDifference = contentHeight - viewportHeight;
			float verticalHalf = verticalDifference / 2;
			float minVert = -verticalHalf;

			if (location.localPosition.y < minVert)
			{
				scrollValue = 0;
			}
			if (location.localPosition.y > verticalHalf)
			{
				scrollValue = 1;
			}
			if (location.localPosition.y <= verticalHalf && location.localPosition.y >= minVert)
			{
				scrollValue = ((location.localPosition.y + (verticalDifference / 2)) / verticalDifference);
			}

			return scrollValue;
		}


		private void RemoveCurrentAnimations()
		{
			TweensManager.RemoveAllAnimationsByCreator(this);
		}

		/// <summary>
		/// Running scroll tweens from this panel are removed first, so two moves never overlap. An
		/// instant move sets both positions and calls onFinish at once; otherwise both axes tween
		/// over 1.5 seconds with ease in-out.
		/// </summary>
		private void AnimateMoveScroll(Transform location, Action onFinish = null, bool instant = false)
		{
			RemoveCurrentAnimations();

			if (instant)
			{
				_mapScrollRect.horizontalNormalizedPosition = LocationToScrollO1HorizontalValue(location);
				_mapScrollRect.verticalNormalizedPosition = LocationToScrollO1VerticalValue(location); ;

				if (onFinish != null)
				{
					onFinish();
				}

			}
			else
			{
				TweenScrollMove animation = new TweenScrollMove(_mapScrollRect, _mapScrollRect.horizontalNormalizedPosition, LocationToScrollO1HorizontalValue(location), _mapScrollRect.verticalNormalizedPosition, LocationToScrollO1VerticalValue(location))
				{
					Time = 1.5f,
					Easing = { Method = EasingType.EaseInOut, TimeRate = 3.0f },
					Creator = this
				};
				animation.Play();
			}
		}

		/// <summary>
		/// Scrolls instantly to LastLocationType when it is set. Otherwise it sorts the locations
		/// by OrderBy, highest first, and scrolls to the first unlocked one; if none is unlocked,
		/// nothing moves.
		/// </summary>
		private void GoToLastBattleLocation()
		{
			var battlePositionsList = GameMaster.World.BattleLocations.GetAll();
			if (battlePositionsList == null)
			{
				Log.Message(MessageType.Exception, "Battle list is null");
				return;
			}

			if (LastLocationType != BattleLocationType.Unknown)
			{
				ScrollToBattle(LastLocationType, true, null, true);
				return;
			}

			battlePositionsList.Sort((BattleLocation x, BattleLocation y) => Comparer<int>.Default.Compare(y.OrderBy, x.OrderBy));
			for (int i = 0; i < battlePositionsList.Count; i++)
			{
				if (battlePositionsList[i].Unlocked == true)
				{
					ScrollToBattle(battlePositionsList[i].Type, true, null, true);
					break;
				}
			}
		}

		/// <summary>
		/// Creates one badge per difficulty button, each checking rewards for its own difficulty
		/// and refreshed on RefreshLocationRewards and DifficultyChanged.
		/// </summary>
		private void CreateBadge()
		{
			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _badgeDoneNormal,
				Events = new HashSet<GameEventType>
					{
						GameEventType.RefreshLocationRewards,
						GameEventType.DifficultyChanged
					},
				DoneDelegate = BadgeActions.IsAnyLocationRewardReadyNormal,
			});
			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _badgeDoneHard,
				Events = new HashSet<GameEventType>
					{
						GameEventType.RefreshLocationRewards,
						GameEventType.DifficultyChanged
					},
				DoneDelegate = BadgeActions.IsAnyLocationRewardReadyHard,
			});
			QLBadge.CreateBadge(new QLBadge.Config
			{
				Parent = _badgeDoneHell,
				Events = new HashSet<GameEventType>
					{
						GameEventType.RefreshLocationRewards,
						GameEventType.DifficultyChanged
					},
				DoneDelegate = BadgeActions.IsAnyLocationRewardReadyHell,
			});
		}

		private void SetDifficultyPanel()
		{
			bool hardUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleHard);
			bool hellUnlocked = GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleHell);

			// The selected difficulty's button is non-interactable, which marks it as chosen. Hard
			// and Hell also need their feature unlocked to be clickable.
			_buttonNornal.interactable = _difficulty != BattleDifficulty.Normal;
			_buttonHard.interactable = _difficulty != BattleDifficulty.Hard && hardUnlocked == true;
			_buttonHell.interactable = _difficulty != BattleDifficulty.Hell && hellUnlocked;

			_featureBlockedHard.SetActive(!hardUnlocked);
			_featureBlockedHell.SetActive(!hellUnlocked);
			_featureUnlockedHard.SetActive(hardUnlocked);
			_featureUnlockedHell.SetActive(hellUnlocked);

			// Skull icons light up for the selected difficulty: one for Normal, two for Hard and
			// three for Hell, so the list needs six entries.
			_skullList[0].color = !_buttonNornal.interactable ? _activeSkullColor : _inactiveSkullColor;
			_skullList[1].color = !_buttonHard.interactable && hardUnlocked ? _activeSkullColor : _inactiveSkullColor;
			_skullList[2].color = _skullList[1].color;
			_skullList[3].color = !_buttonHell.interactable && hellUnlocked ? _activeSkullColor : _inactiveSkullColor;
			_skullList[4].color = _skullList[3].color;
			_skullList[5].color = _skullList[3].color;

			_hardLockedText.text = Lexicon.GetByTextTag("I_REACH_X_LEVEL_TO_UNLOCK", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.BattleHard));
			_hellLockedText.text = Lexicon.GetByTextTag("I_REACH_X_LEVEL_TO_UNLOCK", GameMaster.World.FeaturesUnlock.UnlockLevel(FeatureType.BattleHell));

			// Moves the hover marker under the selected button, at x -219, 0 or 219 for Normal,
			// Hard or Hell.
			_buttonHover.anchoredPosition = new Vector2(_difficulty == BattleDifficulty.Normal ? -219 : _difficulty == BattleDifficulty.Hard ? 0 : 219, 4);

			// DifficultyChanged also refreshes the badges on the difficulty buttons and on every
			// location button.
			GameMaster.Events.Rise(GameEventType.DifficultyChanged, _difficulty);
		}

		/// <summary>
		/// Acts only on events for the BattleStages popup. While that popup is current, the panel
		/// canvas sorts one above it so the difficulty selector draws over it; otherwise the
		/// sorting order from Awake is restored.
		/// </summary>
		private void SetDifficultyPanelDepth(bool showHover, GameEvent gameEvent = null)
		{
			if (gameEvent == null 
				|| gameEvent.Parameter == null
				|| !(gameEvent.Parameter is PopupType))
			{
				return;
			}

			PopupType popupType = (PopupType)gameEvent.Parameter;
			if(popupType != PopupType.BattleStages)
			{
				return;
			}

			bool isPopupVisible = PopupManager.Instance.CurrentPopupType() == PopupType.BattleStages;
			if (_difficultyPanelDepth != null)
			{
				_panelCanvas.sortingOrder = isPopupVisible ? PopupManager.Instance.CurrentPopupDepth() + 1 : (int)_difficultyPanelDepth;
			}
			_backgroundHover.SetActive(showHover);
		}

		/// <summary>
		/// Buttons are rebuilt before SetDifficultyPanel raises DifficultyChanged, so the badges on
		/// them already read the new difficulty.
		/// </summary>
		public void OnClickDifficultyNormal()
		{
			_difficulty = BattleDifficulty.Normal;
			GenerateLocations();
			SetDifficultyPanel();
		}

		public void OnClickDifficultyHard()
		{
			_difficulty = BattleDifficulty.Hard;
			GenerateLocations();
			SetDifficultyPanel();
		}

		public void OnClickDifficultyHell()
		{
			_difficulty = BattleDifficulty.Hell;
			GenerateLocations();
			SetDifficultyPanel();
		}

	}
}
