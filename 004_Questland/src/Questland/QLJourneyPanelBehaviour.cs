/*
 * Builds the journey panel from the world's journey mission list. The panel holds one slot per
 * remaining mission, a separate view for the current mission, a completed counter with check
 * marks, a reload-price button and the rewards for finishing all journeys. Setup rebuilds all of
 * this on enable, on journey, ad and localization-independent mission events, after start and
 * claim actions, and when a paid reload's response arrives. Mission slots are spawned from a
 * prefab and reused by index across rebuilds; they are hidden first and re-shown as filled. Reward
 * icons are destroyed and recreated each time rewards are set up.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLJourneyPanelBehaviour : GenericPanel
	{
		[SerializeField] TextMeshProUGUI _missionsReloadInfoLabel;
		[SerializeField] TextMeshProUGUI _congratulationsInfoLabel;
		[SerializeField] TextMeshProUGUI _congratulationsJourneysCompletedLabel;
		[SerializeField] Transform _missionSlotPrefab;
		[SerializeField] TextMeshProUGUI _timerLabel;
		[SerializeField] TextMeshProUGUI _completedJourneysCounter;
		[SerializeField] GameObject _onMissionContainer;
		[SerializeField] GameObject _gridContainer;
		[SerializeField] GameObject _reloadWidget;
		[SerializeField] List<Image> _checkSprites;
		[SerializeField] List<Image> _checkSpritesBackgrounds;
		[SerializeField] QLButtonLoader _reloadButton;
		[SerializeField] QLCurrentMissionBehaviour _onMissionBehaviour;
		[SerializeField] Transform _content;
		[SerializeField] GridLayoutGroup _additionalRewardsContainer;
		/// <summary>
		/// Last seconds value written to the timer label; Update redraws the label only when the
		/// timer's seconds change.
		/// </summary>
		int _lastTimerSeconds;
		/// <summary>
		/// Slots are hidden rather than destroyed between rebuilds; only RemoveLastSlot destroys
		/// one.
		/// </summary>
		readonly List<QLJourneyMissionBehaviour> _spawnedMissions = new List<QLJourneyMissionBehaviour>();
		readonly List<QLItemIcon> _additionalRewardsIcons = new List<QLItemIcon>();
		/// <summary>
		/// Total journeys per cycle. The completed count is this minus the number of missions still
		/// in the list.
		/// </summary>
		const int MAXIMUM_JOURNEYS = 5;

		private int AvailableJourneys
		{
			get
			{
				return GameMaster.World.JourneyMissions.AvailableJourneyMissions();
			}
		}

		private bool IsOnJourney
		{
			get
			{
				return GameMaster.World.JourneyMissions.IsOnJourney();
			}
		}
		
		private bool IsCompleted
		{
			get
			{
				return GameMaster.World.JourneyMissions.IsJourneyDone();
			}
		}
		
		private List<Mission> Journeys
		{
			get
			{
				return GameMaster.World.JourneyMissions.GetAll();
			}
		}

		private int CompletedJourneys
		{
			// Example: 3 missions left gives 5 - 3 = 2 completed.
			get { return MAXIMUM_JOURNEYS - Journeys.Count; }
		}

		/// <summary>
		/// When set, the next handled journey or ad event skips one watch refresh; the flag is
		/// cleared after any such event.
		/// </summary>
		public static bool IgnoreNextWatchRefresh = false;
		
		public static void RefreshJourneys()
		{
			GameMaster.World.JourneyMissions.Clean();
			
			GameMaster.Network.SendRequest(new JourneyListRequest());
		}
		
		protected override void OnEnable()
		{
			Setup();

			base.OnEnable();
		}
		
		protected override void UpdateLocalization()
		{
			_missionsReloadInfoLabel.text = Lexicon.GetByTextTag("I_JOURNEYS_RELOAD");
			_congratulationsInfoLabel.text = Lexicon.GetByTextTag("I_CONGRATULATIONS");
			_congratulationsJourneysCompletedLabel.text = Lexicon.GetByTextTag("I_JOURNEYS_COMPLETED_INFO");
		}
		
		protected void Update()
		{
			// Without a reload timer the label is hidden and the cached seconds are reset to 0.
			if (!Timer.HasTimer(TimerType.JourneyReload))
			{
				_lastTimerSeconds = 0;

				if (_timerLabel.gameObject.activeSelf)
				{
					_timerLabel.gameObject.SetActive(false);
				}

				return;
			}

			var secondsLeft = Timer.GetSecondsLeft(TimerType.JourneyReload);
			
			if (secondsLeft == _lastTimerSeconds)
			{
				return;
			}
			
			_lastTimerSeconds = secondsLeft;
				
			if (!_timerLabel.gameObject.activeSelf)
			{
				_timerLabel.gameObject.SetActive(true);
			}
			
			_timerLabel.text = StringFormatter.TimeWithSymbols(secondsLeft);
		}
		
		protected override void Awake()
		{
			base.Awake();
			
			ListenToEvents(GameEventType.JourneyFinished, 
				GameEventType.NewJourneyMissions,
				GameEventType.NewJourneyShips,
				GameEventType.LocalizationChanged,
				GameEventType.AdsRewardedVideoSuccess,
				GameEventType.AdsRewardedVideoFail);
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.NewJourneyMissions:
				case GameEventType.NewJourneyShips:
				case GameEventType.AdsRewardedVideoSuccess:
				case GameEventType.AdsRewardedVideoFail:
				case GameEventType.JourneyFinished:
					if(!IgnoreNextWatchRefresh)
					{
						AppleWatchConnector.SendJourneyRefresh();
					}
					
					IgnoreNextWatchRefresh = false;
					
					Setup();
					break;
			}

			base.OnGameEvent(gameEvent);
		}
		
		private void Setup()
		{
			// With no missions available and the journey not done, only the reload state is shown;
			// otherwise the full panel is rebuilt. SetupJourneys must run before
			// SetupActionDelegates so that newly spawned slots also receive the start and claim
			// callbacks.
			if (AvailableJourneys <= 0 && !IsCompleted)
			{
				SetupReloadJourneysWidget();
			}
			else
			{
				if (Journeys == null)
				{
					Log.Message(MessageType.Warning, "Journeys are null");
				
					return;
				}
				
				SetupJourneys();
				SetupActionDelegates();
				SetupCorrectContent();
				SetupCompletedLabel();
				SetupCheckSlots();
				SetupButtons();
				SetupRewards();
			}
		}

		private void SetupCorrectContent()
		{
			_onMissionContainer.gameObject.SetActive(IsOnJourney);
			// The reload widget appears only when no missions are available and the journey is not
			// done.
			_reloadWidget.gameObject.SetActive(!IsCompleted && !(AvailableJourneys > 0));
		}

		private void SetupCheckSlots()
		{
			for (int i = 0, length = _checkSprites.Count; i < length; i++)
			{
				// Example with 2 completed: checks 0 and 1 are shown with full-alpha backgrounds,
				// and the rest are hidden with backgrounds at 0.4. _checkSpritesBackgrounds needs
				// at least as many entries as _checkSprites.
				_checkSprites[i].gameObject.SetActive(i < CompletedJourneys);
				_checkSpritesBackgrounds[i].SetAlpha(i < CompletedJourneys ? 1 : 0.4f);
			}
		}

		private void SetupCompletedLabel()
		{
			_completedJourneysCounter.text = CompletedJourneys + "/" + MAXIMUM_JOURNEYS;
		}

		private void SetupJourneys()
		{
			// All slots are hidden first, and each layout method re-shows only the slots it fills.
			ResetSpawnedJourneys();
			
			if (Journeys == null) return;
			
			if (IsCompleted)
			{
				SetupJourneysWhenCompleted();
			}
			else if (IsOnJourney)
			{
				SetupJourneysOnJourney();
			}
			else
			{
				SetupJourneysStandard();
			}
		}
		
		private void ResetSpawnedJourneys()
		{
			for (int i = 0, length = _spawnedMissions.Count; i < length; i++)
			{
				var spawnedSlot = _spawnedMissions[i];
			
				if (spawnedSlot == null) continue;

				spawnedSlot.gameObject.SetActive(false);
				spawnedSlot.gameObject.name = "zzz.Mission";
			}
		}
		
		private void SetupActionDelegates()
		{
			foreach (var spawnedMission in _spawnedMissions.Each())
			{
				spawnedMission.SetupDelegates(OnStartMissionAction, OnClaimMissionAction);
			}
		}
		
		private void SetupJourneysStandard()
		{
			for (int i = 0, length = Journeys.Count; i < length; i++)
			{
				var journey = Journeys[i];
				
				if (journey == null) continue;
				
				var slot = GetSlot(i);
				
				slot.SetJourney(journey.ID);
				slot.gameObject.SetActive(true);
			}
		}
		
		private void SetupJourneysOnJourney()
		{
			// The current mission goes to the separate on-mission view. The other missions fill
			// slots from 0 in order, skipping the current one.
			if (!IsOnJourney || IsCompleted) return;

			var j = 0;

			for (int i = 0, length = Journeys.Count; i < length; i++)
			{
				var journey = Journeys[i];
				
				if (journey == null) continue;
			
				if (journey.Current)
				{
					_onMissionBehaviour.SetJourney(journey.ID);	
				}
				else
				{
					var slot = GetSlot(j++);
					
					slot.SetJourney(journey.ID);
					slot.gameObject.SetActive(true);
				}
			}
		}
		
		private void SetupJourneysWhenCompleted()
		{
			if (!IsCompleted) return;

			// Each completed mission is placed in slot 0, and the remaining missions fill slots
			// from 1 upward.
			var j = 1;
			
			for (int i = 0, length = Journeys.Count; i < length; i++)
			{
				var journey = Journeys[i];
				
				if (journey == null) continue;
				
				if (journey.Completed)
				{
					var slot = GetSlot(0);

					if (slot != null)
					{
						slot.SetJourney(journey.ID);
						slot.gameObject.SetActive(true);
						continue;
					}
				}
				
				var journeySlot = GetSlot(j);
				
				if (journeySlot != null)
				{
					journeySlot.SetJourney(journey.ID);
					journeySlot.gameObject.SetActive(true);
					j++;
				}
			}
		}

		private void SetupRewards()
		{
			var rewards = GameMaster.World.Config.GetCompleteAllJourneysRewards();

			// Old icons are kept when no rewards are configured; otherwise they are destroyed
			// before the new ones are built.
			if (rewards == null) return;
				
			CleanOldAdditionalRewards();
			
			for (int i = 0; i < rewards.Count; i++)
			{
				var gear = rewards[i];

				var icon = ResourceLoader.CreateIcon(_additionalRewardsContainer.transform);
				
				_additionalRewardsIcons.Add(icon);
				
				var config = new QLItemIcon.Config()
				{
					Item = gear,
					IconSize = (int)_additionalRewardsContainer.cellSize.y,
					OnItemSelected = l =>
					{
						if (gear != null)
						{
							gear.ShowPopup();
						}
					}
				};
				
				icon.Set(config);
			}
		}
		
		private void CleanOldAdditionalRewards()
		{
			for (int i = 0; i < _additionalRewardsIcons.Count; i++)
			{
				Destroy(_additionalRewardsIcons[i].gameObject);
			}
			
			_additionalRewardsIcons.Clear();
		}

		private void RemoveLastSlot()
		{
			// After a claim the last spawned slot is destroyed, shrinking the reused pool by one
			// before Setup redraws.
			if (_spawnedMissions.Count <= 0) return;
			
			var index = _spawnedMissions.Count - 1;
			var spawnedSlot = _spawnedMissions[index];
			
			_spawnedMissions.RemoveAt(index);
			
			Destroy(spawnedSlot.gameObject);
		}

		private QLJourneyMissionBehaviour GetSlot(int i) 
		{
			// Returns null if this panel has been destroyed or a required reference is missing.
			if (this == null || this.Destroyed() || _spawnedMissions == null || _content == null || _gridContainer == null || _missionSlotPrefab == null ) return null;
			
			// An existing slot at index i is reused and renamed; otherwise a new prefab instance
			// is created under _content. A new slot replaces a null entry at i, or is appended at
			// the end of the list.
			if (i < _spawnedMissions.Count && _spawnedMissions[i] != null)
			{
				_spawnedMissions[i].gameObject.name = "z"+i+"z.spawnedMission";
				return _spawnedMissions[i];
			}
			
			var go = Instantiate(_missionSlotPrefab, _content, false);
			
			if (go == null)
			{
				Log.Message(MessageType.Error, "Spawned slot is null");
				
				return null;
			}
			
			go.name = "z"+i+"z.spawnedMission";
			
			var spawnedSlot = go.GetComponent<QLJourneyMissionBehaviour>();
			
			if (spawnedSlot == null)
			{
				Log.Message(MessageType.Error, "spawned slot doesn't have JourneyMissionBehaviour.");
				
				return null;
			}
			
			if (i < _spawnedMissions.Count)
			{
				_spawnedMissions[i] = spawnedSlot;
			}
			else
			{
				_spawnedMissions.Add(spawnedSlot);
			}

			return spawnedSlot;
		}

		private void OnStartMissionAction()
		{
			Setup();
		}
		
		private void OnClaimMissionAction()
		{
			RemoveLastSlot();
			
			Setup();
		}
		
		private void SetupReloadJourneysWidget()
		{
			ResetSpawnedJourneys();
			SetupCorrectContent();
			SetupCompletedLabel();
			SetupCheckSlots();
			SetupButtons();
		}

		private void SetupButtons()
		{
			var premiumCost = GameMaster.World.Config.GetJourneysReloadPremiumPrice();
			
			_reloadButton.UpdateContent(Lexicon.GetByTextTag("B_RELOAD_NOW"), premiumCost, iconType:QLTextIconType.Gems);
		}
		
		public void OnClickReloadJourneys()
		{
			var vipStatus = GameMaster.Hero.Activity.VipStatus();
			
			// A missing VIP status, or reloads done reaching the VIP journey_reloads value, blocks
			// the reload with an alert.
			if (vipStatus == null || (GameMaster.Hero.Stats.JourneyReloadsDone >= vipStatus.GetCurrentValueAsInt("journey_reloads")))
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_JOURNEY_RELOAD_LIMIT);
				
				return;
			}

			var premiumCost = GameMaster.World.Config.GetJourneysReloadPremiumPrice();

			if (premiumCost < 0)
			{
				Log.Message(MessageType.Error, "premium cost is equal 0 or less");
				
				return;
			}

			// This method passes itself as HasEnoughMoney's callback, so if that callback runs,
			// the limit and price checks are repeated from the start. A false result stops here.
			var canReload = HeroActivity.HasEnoughMoney(new Currency(0, premiumCost), () => { OnClickReloadJourneys();}, null, "journey_reload");
			
			if (!canReload)
			{
				return;
			}

			// The counter and premium change locally before the request is sent. Input stays
			// blocked and the mission list stays empty until the reload response calls Setup.
			GameMaster.Hero.Data.JourneyReloadsDone++;
			GameMaster.Hero.Stats.SpendPremium(premiumCost);
			SetupButtons();
			
			InputBlocker.StartBlocking(BlockGroup.Loading);
			
			GameMaster.World.JourneyMissions.RemoveAllObjects();

			GameMaster.Network.SendRequest(new JourneyReloadRequest(), (JourneyReloadRequest request) =>
			{
				InputBlocker.EndBlocking(BlockGroup.Loading);

				Setup();
			});
		}

		public void OnClickEnterToBarterShop()
		{
			QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.Journey);
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
		}
	}
}
