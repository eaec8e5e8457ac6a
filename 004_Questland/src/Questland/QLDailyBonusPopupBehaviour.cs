/*
 * Daily bonus popup. Show takes a boxed bool: true makes it view-only with an exit button, false
 * offers a claim button, and either way it fills one reward slot per configured day in ascending
 * day order, reusing slots spawned by earlier shows. GetReward claims the current reward, restarts
 * the 24-hour DailyBonus timer, sends the bonus request and closes. Update shows the remaining
 * seconds, rewriting the text only when the whole-second value changes, and hides the timer bar
 * when no timer exists.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLDailyBonusPopupBehaviour : GenericPopupBehaviour
	{
		private const string TAG_B_CLAIM = "B_CLAIM";
		private const string TAG_T_DAILY_BONUS_HEADER = "T_DAILY_BONUS_HEADER";
		private const string TAG_I_DAILY_BONUS_TIMER = "I_DAILY_BONUS_TIMER";
		private const string TAG_T_DAILY_REWARD_POPUP_WELCOME_BACK = "T_DAILY_REWARD_POPUP_WELCOME_BACK";
		private const string TAG_T_DAILY_REWARD_POPUP_SUBTITLE_CLAIM_REWARDS = "T_DAILY_REWARD_POPUP_SUBTITLE_CLAIM_REWARDS";

		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _subtitleBig;
		[SerializeField] private TextMeshProUGUI _subtitleSmall;
		[SerializeField] private RectTransform _rewardsContainer;
		[SerializeField] private RectTransform _rewardSlotPrefab;
		[SerializeField] private RectTransform _timerBar;
		[SerializeField] private TextMeshProUGUI _timerMessage;
		[SerializeField] private TextMeshProUGUI _timerTime;
		[SerializeField] private GameObject _buttonExit;
		[SerializeField] private QLButtonLoader _buttonClaim;

		private bool _exitButtonEnabled;
		/// <summary>
		/// Starts at -1 so the first Update with a running timer writes the text.
		/// </summary>
		private int _cachedTimeSeconds = -1;
		private readonly List<QLRewardSlotBehaviour> _spawnedSlots = new List<QLRewardSlotBehaviour>();
		
		public override TweenBase Show(object parameter)
		{
			// A null parameter replays the show animation without touching buttons or slots,
			// keeping whatever the previous show set up.
			if (parameter == null)
				return ShowAnimation();

			// A non-null parameter must be a boxed bool; any other type throws on this cast.
			_exitButtonEnabled = (bool)parameter;
			SpawnRewardsSlots();
			
			return ShowAnimation();
		}

		public void GetReward()
		{
			var reward = GameMaster.World.DailyBonus.CurrentReward();
			// Nothing claimable: close without touching the timer or sending a request.
			if (reward == null || reward.IsTaken || reward.IsClaimed)
			{
				ClosePopup();
				return;
			}

			// The button is disabled before claiming so it stops taking taps while the claim runs
			// and the popup hides.
			_buttonClaim.IsEnabled = false;
			reward.Claim();
			reward.Show(null);

			// Restarts the countdown at 86400 seconds with an empty completion callback; Update
			// then shows it.
			Timer.AddOrUpdateTimer(TimerType.DailyBonus, TimeSpan.FromHours(24).TotalSeconds, () =>
			{
			} );
			
			GameMaster.Network.SendRequest(new UserDailyBonusRequest());

			ClosePopup();
		}

		public void ClosePopup()
		{
			_exitButtonEnabled = false;
			PopupManager.Instance.HidePopup(PopupType.DailyBonus);
		}
		
		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected void Update()
		{
			// Refresh timer
			var timeGO = _timerBar.gameObject;
			if (!Timer.HasTimer(TimerType.DailyBonus))
			{
				if (timeGO.activeSelf)
				{
					timeGO.SetActive(false);
				}

				return;
			}
			
			var time = Timer.GetSecondsLeft(TimerType.DailyBonus);
			// Same whole second as the last refresh, so the string is not formatted again.
			if (_cachedTimeSeconds == time)
				return;
			
			_cachedTimeSeconds = time;
			if (!timeGO.activeSelf)
			{
				timeGO.SetActive(true);
			}

			_timerTime.text = StringFormatter.TimeWithSymbols(time);
		}

		protected override void UpdateLocalization()
		{
			_buttonClaim.UpdateContent(Lexicon.GetByTextTag(TAG_B_CLAIM).ToUpperInvariant());
			_title.text = Lexicon.GetByTextTag(TAG_T_DAILY_BONUS_HEADER).ToUpperInvariant();
			_timerMessage.text = Lexicon.GetByTextTag(TAG_I_DAILY_BONUS_TIMER).ToUpperInvariant();
			if (_subtitleBig != null)
			{
				_subtitleBig.text = Lexicon.GetByTextTag(TAG_T_DAILY_REWARD_POPUP_WELCOME_BACK).ToUpperInvariant();
			}

			if (_subtitleSmall != null)
			{
				_subtitleSmall.text = Lexicon.GetByTextTag(TAG_T_DAILY_REWARD_POPUP_SUBTITLE_CLAIM_REWARDS).ToUpperInvariant();
			}

			base.UpdateLocalization();
		}

		private void SpawnRewardsSlots()
		{
			// View-only mode hides and disables Claim and shows Exit; claim mode does the reverse.
			_buttonClaim.IsEnabled = !_exitButtonEnabled;
			_buttonClaim.gameObject.SetActive(!_exitButtonEnabled);

			_buttonExit.gameObject.SetActive(_exitButtonEnabled);

			var allDailyBonusRewards = GameMaster.World.DailyBonus.AllRewards();
			// With no rewards the popup warns and closes itself rather than showing empty slots.
			if (allDailyBonusRewards == null || allDailyBonusRewards.Count <= 0)
			{
				Log.Message(MessageType.Warning, "Daily Bonus rewards are empty");
				CloseSelf();
				return;
			}

			var allDays = new List<int>(allDailyBonusRewards.Keys);
			// Keys are day numbers; after sorting, slot i gets the i-th lowest day, e.g. keys
			// {3,1,2} fill slots 0,1,2 with days 1,2,3.
			allDays.Sort();

			var currentDay = GameMaster.World.DailyBonus.GetCurrentDay();

			for (int i = 0, count = allDays.Count; i < count; i++)
			{
				// get day for reward
				var reward = allDays[i];
				var itemReward = allDailyBonusRewards[reward];
				// A null slot means the prefab could not be spawned or lacked the slot component,
				// and that day is skipped.
				var slot = GetSlot(i);
				if (slot == null)
					continue;

				SetGraphicsInRewardSlot(slot, itemReward, currentDay, reward);

			}
		}

		private QLRewardSlotBehaviour GetSlot(int i)
		{
			// Reuse only when index i already exists and that slot has not been destroyed.
			if (i < _spawnedSlots.Count && _spawnedSlots[i] != null)
				return _spawnedSlots[i];

			var newSlot = Instantiate(_rewardSlotPrefab);
			if (newSlot == null)
				return null;

			var slotBehaviour = newSlot.GetComponent<QLRewardSlotBehaviour>();
			if (slotBehaviour == null)
				return null;

			var slotTransform = newSlot.transform;
			slotTransform.SetParent(_rewardsContainer, false);
			slotTransform.localPosition = Vector3.zero;
			slotTransform.localEulerAngles = Vector3.zero;
			slotTransform.localScale = Vector3.one;

			// Appended at the end, which lines up with index i when slots are requested in
			// increasing order from 0, as SpawnRewardsSlots does.
			_spawnedSlots.Add(slotBehaviour);

			return slotBehaviour;
		}

		private void SetGraphicsInRewardSlot(QLRewardSlotBehaviour slot, Reward reward, int currentDay, int day)
		{
			if (reward == null)
			{
				Log.Message(MessageType.Warning, "reward is null");
				return;
			}
			
			// In view-only mode the current day is passed as -1, so no slot with a non-negative
			// day is marked as today.
			slot.Setup(reward, _exitButtonEnabled ? -1 : currentDay, day);
		}
	}
}
