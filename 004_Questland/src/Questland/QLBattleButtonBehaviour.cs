/*
 * Drives one battle map location button. The map panel places it with SetLocation; other code can
 * set it up through SetButton with a custom action instead. SetLocation fills in the name, the
 * lock state, the star progress and a reward badge for the chosen difficulty, then sizes the label
 * background to fit the text. ButtonSelected either runs the custom action or, for a location,
 * raises BattleLocationSelected, scrolls the map, records the location as the last one visited and
 * opens the stage list popup. Clicks are ignored while a map unlock animation runs, which the
 * button tracks from the unlock start and finish events.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland.Battle;

namespace Questland
{
	public class QLBattleButtonBehaviour : ExtendedMonoBehaviour
	{
		public TextMeshProUGUI _locationName;
		public Image _iconLocked;
		public CanvasGroup _buttonGroup;
		public RectTransform _labelBackground;

		/// <summary>
		/// Label colours for active and inactive buttons, chosen by SetLabelColor: full white and
		/// grey. Each component is divided by 255 because Color takes values from 0 to 1.
		/// </summary>
		private Color _activeColor = new Color(255f / 255f, 255f / 255f, 255f / 255f, 1);
		private Color _inactiveColor = new Color(121f / 255f, 121f / 255f, 121f / 255f, 1);

		[SerializeField] private Transform _badgeDone;

		[Header("Stars")]
		[SerializeField] private TextMeshProUGUI _starsAmountText;
		[SerializeField] private List<Image> _lockImages;
		[SerializeField] private List<GameObject> _collectedIcons;
		[SerializeField] private GameObject _starsContainer;
		[SerializeField] private Sprite _claimedSprite;
		[SerializeField] private Sprite _unclaimedSprite;
		[SerializeField] private Sprite _claimBlockedSprite;

		private BattleLocationType _locationType;
		private Action _pushAction;
		private BattleLocation _location;
		private BattleDifficulty _difficulty;

		/// <summary>
		/// Cleared only by SetButton with active false. While it is false, ButtonSelected returns
		/// at once.
		/// </summary>
		private bool _active = true;

		private QLBadge _badgeDoneBehaviour;
		/// <summary>
		/// True between UnlockNewMapLocationStart and UnlockNewMapLocationFinished, so a tap during
		/// the animation opens nothing.
		/// </summary>
		private bool _unlockAnimationInProgress;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.UnlockNewMapLocationStart,
					GameEventType.UnlockNewMapLocationFinished);

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.UnlockNewMapLocationStart:
					_unlockAnimationInProgress = true;
					break;
				case GameEventType.UnlockNewMapLocationFinished:
					_unlockAnimationInProgress = false;
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void SetLocation(BattleLocation location, BattleDifficulty difficulty, Vector3 marker,
			bool forceLocked = false)
		{
			if (location == null)
			{
				Log.Message(MessageType.Warning, "Location in QLButtonBehaviour is equal null");
				return;
			}
			// A location that is unlocked at this difficulty can still be drawn locked when
			// forceLocked is set. The map sets it for the location waiting for its unlock
			// animation.
			bool unlocked = location.IsDifficultyUnlocked(difficulty);
			_locationType = location.Type;
			_difficulty = difficulty;
			transform.localPosition = marker;
			_locationName.text = location.Name.ToUpper();
			_locationName.alpha = 1;
			_location = location;
			// Clearing the custom action makes ButtonSelected take the location path for a pooled
			// button that was earlier set up by SetButton; one set up there as inactive is made
			// active again, with the active label colour.
			_pushAction = null;
			if (!_active)
			{
				_active = true;
				SetLabelColor();
			}

			_buttonGroup.alpha = 1;
			_iconLocked.gameObject.SetActive(!unlocked || forceLocked);

			_buttonGroup.interactable = true;

			// Locked buttons are dimmed to half opacity and the group is made non-interactable, so
			// a tap cannot reach ButtonSelected.
			if (!unlocked || forceLocked)
			{
				_buttonGroup.interactable = false;
				_buttonGroup.alpha = 0.5f;
			}
			// CreateBadge must run before the OverrideDoneDelegate call below, because on a
			// button's first setup the badge does not exist yet.
			CreateBadge();
			SetStars();

			_locationName.ForceMeshUpdate();
			// The width is the rendered text width plus 30, with a floor of 130. For example, text
			// 80 wide gives 110, which is raised to 130, while text 150 wide gives 180.
			// ForceMeshUpdate runs first so that bounds reflect the new text.
			float width = _locationName.bounds.size.x + 30f;
			if (width < 130f)
			{
				width = 130f;
			}

			if (_labelBackground != null)
			{
				_labelBackground.SetUIWidth(width);
			}

			// Rebinds the badge check on each setup. IsAnyRewardToCollect reads _location and
			// _difficulty, which were updated above.
			if (_badgeDoneBehaviour != null)
			{
				_badgeDoneBehaviour.OverrideDoneDelegate(IsAnyRewardToCollect);
			}
		}

		/// <summary>
		/// Sets up a button that runs the given action instead of opening a location. Here only the
		/// title, the marker position, the action and the active flag are applied. Unlike
		/// SetLocation, this places the button in world space.
		/// </summary>
		public virtual void SetButton(string title, Transform marker, TimerType timerType, string info,
			Action action, Place place, bool changeLocationNameOnTimer = true, bool showIcon = true, bool changeIcon = true, bool active = true)
		{
			transform.position = marker != null ? marker.position : Vector3.zero;
			_locationName.text = title.ToUpper();
			_pushAction = action;
			_active = active;
			SetLabelColor();
		}

		private void SetLabelColor()
		{
			_locationName.color = _active ? _activeColor : _inactiveColor;
		}

		public void ButtonSelected()
		{
			if (!_active)
			{
				return;
			}

			// A stage list already on screen also blocks the click, so the popup is not opened a
			// second time.
			if (_unlockAnimationInProgress || PopupManager.Instance.IsPopupVisible(PopupType.BattleStages))
			{
				return;
			}
			
			if (_pushAction != null)
			{
				_pushAction();
			}
			else
			{
				// When the location shows its locked popup, the selection stops there.
				if (_location.TryShowLockedPopup())
				{
					return;
				}

				Log.Message(MessageType.Debug, "location selected: " + _locationName.text);
				GameMaster.Events.Rise(GameEventType.BattleLocationSelected, _locationType);

				// Scroll
				var battleMapBehaviour = GameMaster.Switcher.GetPanel(SceneSwitcher.GameplayScreen.BattleMap).GetComponent<QLBattleMapBehaviour>();
				battleMapBehaviour.ScrollToCenter(transform);
				// Zapamietaj lokacje na ktorej sie ostatnio stanelo
				QLBattleMapBehaviour.LastLocationType = _locationType;

				QLStageListBehaviour.Config config = new QLStageListBehaviour.Config
				{
					LocationType = _locationType
				};
				PopupManager.Instance.ShowPopup(PopupType.BattleStages, config);
			}
		}
		/// <summary>
		/// Shows star progress only for an unlocked difficulty. The text is the owned stars over
		/// the requirement of reward index 2. Each of the three reward slots gets the claimed,
		/// unclaimed or blocked sprite, so _lockImages and _collectedIcons need at least three
		/// entries.
		/// </summary>
		private void SetStars()
		{
			if (_location.IsDifficultyUnlocked(_difficulty) == false)
			{
				_starsContainer.SetActive(false);
				return;
			}


			_starsContainer.SetActive(true);
			_starsAmountText.text = string.Format("{0}/{1}", _location.GetOwnedStars(_difficulty), _location.GetStarRequirement(_difficulty, 2));
			for (int i = 0; i < 3; i++)
			{
				var isCollected = _location.IsRewardCollected(_difficulty, i);
				_lockImages[i].sprite = isCollected ? _claimedSprite 
									  : _location.CanRewardBeCollected(_difficulty, i) ? _unclaimedSprite
									  : _claimBlockedSprite; 
				_collectedIcons[i].SetActive(isCollected);
			}
		}

		/// <summary>
		/// Creates the badge once per button. Pooled buttons keep it across SetLocation calls, and
		/// only its delegate is swapped.
		/// </summary>
		private void CreateBadge()
		{
			if (_badgeDoneBehaviour != null)
			{
				return;
			}
			_badgeDoneBehaviour = QLBadge.CreateBadge(new QLBadge.Config
				{
					Parent = _badgeDone,
					Events = new HashSet<GameEventType>
					{
						GameEventType.RefreshLocationRewards,
						GameEventType.DifficultyChanged
					},
					DoneDelegate = IsAnyRewardToCollect,
				}
			);
		}

		/// <summary>
		/// Returns false when no location is set yet or the difficulty is locked, which keeps the
		/// badge hidden.
		/// </summary>
		private bool IsAnyRewardToCollect()
		{
			if (_location == null || !_location.IsDifficultyUnlocked(_difficulty))
			{
				return false;
			}

			return _location.IsAnyRewardToCollect(_difficulty);
		}
	}
}
