/*
 * Shows one journey mission card: its title, reward icons, travel time, and start or claim
 * buttons. SetJourney stores the id and runs Setup, which sets the name, rewards and state. The
 * Journey property looks the mission up by id on every access, so each step sees the world's
 * current list. SetupState chooses between three cases: completed (claim only), available (start),
 * or blocked by another journey (start disabled with an overlay); subclasses override it. Start
 * and claim act through the hero or world, then invoke the optional callbacks set by
 * SetupDelegates.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
public class QLJourneyMissionBehaviour : ExtendedMonoBehaviour {
	
	#region Components

	[SerializeField]
	private TextMeshProUGUI _title;

	[SerializeField]
	private TextMeshProUGUI _timer;

	[SerializeField]
	private QLButtonLoader _startButton;

	[SerializeField]
	private QLButtonLoader _collectButton;

	/// <summary>
	/// Overlay shown when another journey is running or finished.
	/// </summary>
	[SerializeField]
	private GameObject _transparencyCheat;

	[SerializeField]
	private Transform _iconsParent;

	/// <summary>
	/// Pixel size given to every reward icon.
	/// </summary>
	[SerializeField]
	private int _iconSize;

	#endregion

	#region Callbacks

	private Action _onStartMissionDelegate;
	private Action _onClaimedRewardDelegate;

	#endregion

	#region Fields

	protected uint _journeyId;
	/// <summary>
	/// Reward icons are cached by reward index and reused across SetupRewards calls.
	/// </summary>
	private Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

	#endregion

	/// <summary>
	/// May be null once the mission has been removed from the world list.
	/// </summary>
	protected Mission Journey => GameMaster.World.JourneyMissions.GetMissionById(_journeyId);

	protected override void Awake() {
		
		base.Awake();
		ListenToEvents(
			GameEventType.LocalizationChanged
		);
	}

	/// <summary>
	/// State is rebuilt on language change because the button labels come from the lexicon.
	/// </summary>
	protected override void UpdateLocalization() {
		SetupState();
		base.UpdateLocalization();
	}

	public void SetJourney(uint id) {
		_journeyId = id;
		Setup();
	}

	private void Setup() {
		// Stops when the id is unknown; SetupName would otherwise read from a null mission.
		if (Journey == null) {
			Log.Message(MessageType.Error, $"Journey is null, id: {_journeyId}");
			return;
		}
		SetupName();
		SetupRewards();
		SetupState();
	}

	private void SetupRewards() {
		// All icons are hidden first, so a shorter reward list leaves no stale icons; with 4
		// cached icons and 2 rewards, only 2 are shown.
		DisableAllRewardIcons();
		if (Journey == null) {
			return;
		}
		
		var reward = Journey.CurrentReward();
		if (reward == null) {
			return;
		}
		
		var itemsList = reward.GetAllItemsIncludingCurrencies();
		if (itemsList == null || itemsList.Count <= 0) {
			return;
		}

		for (int i = 0, length = itemsList.Count; i < length; i++) {
			var item = itemsList[i];
			// A null entry still uses up its index, so that icon slot stays hidden.
			if(item == null) {
				continue;
			}
			var icon = GetIcon(i);
			if(icon == null) {
				continue;
			}
			icon.gameObject.Activate();
			icon.Set(new QLItemIcon.Config {
				Item = item as GearItem,
				IconSize = _iconSize,
				ElementsToRemove = 
					QLItemIcon.RemovableElement.Enahance |
					QLItemIcon.RemovableElement.Price | 
					QLItemIcon.RemovableElement.Selected | 
					QLItemIcon.RemovableElement.Frame | 
					QLItemIcon.RemovableElement.Level | 
					QLItemIcon.RemovableElement.New | 
					QLItemIcon.RemovableElement.Stats
			});
		}
	}

	private void SetupName() {
		_title.text = Journey.Name.ToUpper();
	}

	protected virtual void SetupState() {
		// Unity null check, since SetupState may run after this object is destroyed.
		if (this == null || this.Destroyed()) {
			return;
		}
		
		// Everything is hidden and the labels reset first; each branch below then shows only what
		// applies.
		_transparencyCheat.SetActive(false);
		_collectButton.gameObject.SetActive(false);
		_startButton.gameObject.SetActive(false);
		_timer.gameObject.SetActive(false);
		
		_startButton.UpdateContent(Lexicon.GetByTextTag("I_JOURNEY_START_MISSION"));
		_collectButton.UpdateContent(Lexicon.GetByTextTag("B_CLAIM"));
		
		if (Journey == null) {
			return;
		}
		
		if(Journey.Completed) {
			_transparencyCheat.SetActive(false);
			_collectButton.IsEnabled = true;
			_startButton.IsEnabled = false;
			_collectButton.gameObject.SetActive(true);
			return;
		}

		_collectButton.IsEnabled = false;
		_startButton.gameObject.SetActive(true);
		_timer.gameObject.SetActive(true);
		_timer.text = StringFormatter.TimeWithSymbols(Journey.TravelTime);

		// While another journey runs or waits to be claimed, this card shows its time but start is
		// disabled.
		if(GameMaster.World.JourneyMissions.IsOnJourney() || GameMaster.World.JourneyMissions.IsJourneyDone()) {
			_transparencyCheat.SetActive(true);
			_startButton.IsEnabled = false;
			return;
		}
		
		_startButton.IsEnabled = true;
		_transparencyCheat.SetActive(false);
	}

	public virtual void SetupDelegates(Action onStart, Action onReward) {
		_onStartMissionDelegate = onStart;
		_onClaimedRewardDelegate = onReward;
	}
	
	public void OnClickStartButton() {
		GameMaster.Hero.Activity.StartJourneyMission(_journeyId);
		// The callback runs no matter what StartJourneyMission did.
		_onStartMissionDelegate?.Invoke();
	}

	public void OnClickClaimButton() {
		Log.Message(MessageType.Debug, "collecting reward");
		var journey = GameMaster.World.JourneyMissions.GetMissionById(_journeyId);
		if (journey == null) {
			Log.Message(MessageType.Warning, "cannot find journey with id: ", _journeyId);
			return;
		}
		var reward = journey.CurrentReward();
		if (reward != null) {
			// When every journey is completed, the config's extra rewards are added before
			// claiming.
			if (GameMaster.World.JourneyMissions.AreAllCompleted()) {
				var allJourneyRewards = GameMaster.World.Config.GetCompleteAllJourneysRewards();
				reward.AddCustomItems(allJourneyRewards);
			}
			reward.Claim();
			reward.Show();
		}
		// The request, local removal and NewJourneyMissions event happen even when the reward is
		// null.
		GameMaster.Network.SendRequest(new JourneyCollectRequest(_journeyId));
		GameMaster.World.JourneyMissions.RemoveObject(journey);
		GameMaster.Events.Rise(GameEventType.NewJourneyMissions);
		_onClaimedRewardDelegate?.Invoke();
	}

	private void DisableAllRewardIcons() {
		foreach (var pair in _spawnedIcons.Each()) {
			pair.Value.gameObject.Deactivate();
		}
	}

	private QLItemIcon GetIcon(int i) {
		// Icons are created under _iconsParent on first use and cached by index, including a null
		// result.
		if (_spawnedIcons.TryGetValue(i, out var icon)) {
			return icon;
		}
		icon = ResourceLoader.CreateIcon(_iconsParent);
		_spawnedIcons[i] = icon;
		return icon;
	}
}
}
