/*
 * Shows one guild treasure as a donation slot: its reward items, its price and a donate button
 * whose state follows the player's VIP level, whether they have already donated and the guild
 * donation cooldown. Set fills the slot and is the entry point. Clicking donate sends the
 * donation, spends the currency and claims and shows the rewards. Update redraws the cooldown
 * countdown every frame.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

public class QLGuildDonateRewardSlot : MonoBehaviour
{
	[Header("Price")]
	[SerializeField]
	private TextMeshProUGUI _textPrice;

	[Header("Components")]
	[SerializeField]
	private TextMeshProUGUI _textRequiredVip;

	[SerializeField]
	private Questland.QLButtonLoader _buttonDonate;

	[SerializeField]
	private GameObject _inactiveContent;

	[SerializeField]
	private CanvasGroup _buttonHover;

	[SerializeField]
	private GameObject _inactiveWaitInfo;

	[SerializeField]
	private TextMeshProUGUI _textDonateIn;

	[Header("Slots")]
	[SerializeField]
	private Transform _subSlotsParent;

	[SerializeField]
	private QLGuildDonateRewardSubSlot _subSlotPrefab;

	private Questland.GuildTreasure _treasure;

	/// <summary>
	/// Pool of reward sub-slots. It grows as needed and is never shrunk, so sub-slots not needed
	/// for the current treasure are hidden instead.
	/// </summary>
	private readonly List<QLGuildDonateRewardSubSlot> _subslots = new List<QLGuildDonateRewardSubSlot>();

	/// <summary>
	/// A null treasure hides the whole slot. Otherwise rewards, price and button state are filled
	/// in before the slot is shown.
	/// </summary>
	public void Set(Questland.GuildTreasure treasure)
	{
		if (treasure == null)
		{
			base.gameObject.ChangeActive(false);
			return;
		}
		_treasure = treasure;
		SetRewards();
		SetPrice();
		SetCustoms();
		base.gameObject.ChangeActive(true);
	}

	private void SetRewards()
	{
		List<Questland.GearItem> rewards = _treasure.GetRewards();
		// Walks past the reward count to hide leftovers, e.g. 4 pooled sub-slots and 2 rewards
		// hides sub-slots 2 and 3.
		int slotCount = Mathf.Max(_subslots.Count, rewards.Count);
		for (int i = 0; i < slotCount; i++)
		{
			if (i >= rewards.Count)
			{
				GetSubSlot(i).gameObject.ChangeActive(false);
				continue;
			}
			QLGuildDonateRewardSubSlot subSlot = GetSubSlot(i);
			subSlot.Set(rewards[i]);
			subSlot.gameObject.ChangeActive(true);
		}
	}

	private void SetPrice()
	{
		string goldPrice = ((_treasure.RequiredGold > 0) ? $"{Questland.QLTextIconGetter.GetIconString(Questland.QLTextIconType.Gold)} {Questland.StringFormatter.StatNumber(_treasure.RequiredGold, false)}" : string.Empty);
		string gemPrice = ((_treasure.RequiredPremium > 0) ? $"{Questland.QLTextIconGetter.GetIconString(Questland.QLTextIconType.Gems)} {Questland.StringFormatter.StatNumber(_treasure.RequiredPremium, false)}" : string.Empty);
		bool hasGoldPrice = _treasure.RequiredGold > 0;
		// If a gold price exists it is shown even when a gem price is also set; the gem price is
		// used only when gold is zero.
		_textPrice.text = Questland.Lexicon.GetByTextTag("T_GUILD_DONATE_DONATE_COST", hasGoldPrice ? goldPrice : gemPrice);
		// The price is hidden once the donation is done or while the donation cooldown runs.
		_textPrice.gameObject.ChangeActive(!_treasure.IsDonateDone() && Questland.Timer.GetSecondsLeft(Questland.TimerType.GuildTimeToDonateIn) <= 0);
	}

	private void SetCustoms()
	{
		if (_treasure == null)
		{
			Questland.Log.Message(Questland.MessageType.Warning, "Treasure object is null");
			_buttonDonate.IsEnabled = false;
			return;
		}
		bool hasRequiredVip = _treasure.HasRequiredVip();
		bool isDonateDone = _treasure.IsDonateDone();
		bool isDonateCooldownRunning = Questland.Timer.GetSecondsLeft(Questland.TimerType.GuildTimeToDonateIn) > 0;
		// Without the required VIP the button stays visible but disabled, and the hover overlay
		// below covers it.
		_buttonDonate.IsEnabled = hasRequiredVip;
		_buttonDonate.gameObject.ChangeActive(!isDonateDone && !isDonateCooldownRunning);
		_buttonHover.alpha = ((!hasRequiredVip && !isDonateDone) ? 0.95f : 0f);
		_textRequiredVip.text = Questland.Lexicon.GetByTextTag("I_VIP_X", _treasure.RequiredVip);
		_textRequiredVip.gameObject.ChangeActive(!hasRequiredVip && !isDonateDone && !isDonateCooldownRunning);
		// During the cooldown only the wait info shows, even if the donation is done.
		_inactiveContent.ChangeActive(isDonateDone && !isDonateCooldownRunning);
		_inactiveWaitInfo.ChangeActive(isDonateCooldownRunning);
	}

	private QLGuildDonateRewardSubSlot GetSubSlot(int index)
	{
		// Indexes are requested in ascending order from 0, so one Add brings the pool up to the
		// needed size.
		if (_subslots.Count <= index)
		{
			_subslots.Add(CreateSubSlot(_subSlotsParent));
		}
		return _subslots[index];
	}

	private QLGuildDonateRewardSubSlot CreateSubSlot(Transform parent)
	{
		return UnityEngine.Object.Instantiate(_subSlotPrefab, parent, false);
	}

	private void ChangeDonateSeenStatusTypeAfterSuccess(bool success, string error)
	{
		if (success)
		{
			// Resets the badge-seen flag and raises the status-changed event, only when the server
			// call succeeded.
			Questland.GameplaySettings.GuildDonationsBadgeSeen.Set(false);
			Questland.GameMaster.Events.RiseNextFrame(Questland.GameEventType.GuildHouseDonateStatusChanged);
		}
	}

	private void ShowRewards()
	{
		if (_treasure != null)
		{
			List<Questland.GearItem> rewards = _treasure.GetRewards();
			Questland.Reward reward = new Questland.Reward();
			reward.AddCustomItems(rewards);
			reward.Claim();
			reward.Show(null);
		}
	}

	public void OnClickDonate()
	{
		// Without enough currency the click does nothing.
		if (_treasure.HasRequiredCurrency())
		{
			_buttonDonate.IsEnabled = !_treasure.CanDonate(false);
			// The money is spent and the rewards are claimed and shown straight away, without
			// waiting for this callback.
			_treasure.Donate(ChangeDonateSeenStatusTypeAfterSuccess);
			Questland.GameMaster.Hero.Stats.SpendMoney(new Questland.Currency(_treasure.RequiredGold, _treasure.RequiredPremium));
			ShowRewards();
		}
	}

	public void Update()
	{
		// Polled each frame. With no cooldown left the countdown text is cleared.
		int secondsLeft = Questland.Timer.GetSecondsLeft(Questland.TimerType.GuildTimeToDonateIn);
		if (secondsLeft <= 0)
		{
			_textDonateIn.text = string.Empty;
			return;
		}
		string iconString = Questland.QLTextIconGetter.GetIconString(Questland.QLTextIconType.Timer);
		_textDonateIn.text = $"{iconString} {Questland.StringFormatter.TimeWithSymbols(secondsLeft, false, false, false, false)}";
	}
}
