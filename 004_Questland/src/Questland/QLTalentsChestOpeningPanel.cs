/*
 * Runs the talents chest opening screen. Shortly after enabling, and on each Draw, it checks the
 * talents loot sub-event, inventory space and money, spends the price, raises a purchase event and
 * sends an open request while the animator shows the waiting state. The reward arrives as a game
 * event. OnDrawResult sorts the items, lays out the summary slots, queues them and reveals them
 * one at a time through SetNextReward, then shows the summary. Three flags gate the cycle:
 * _isWaiting until the reward arrives, _minDurationFinished until the minimum draw time passes,
 * and _summaryShown until every reward has been revealed.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;
using DataEntity;

namespace Questland
{
	public class QLTalentsChestOpeningPanel : GenericPanel
	{
		[Serializable]
		public class RewardPosition
		{
			public Transform[] Positions;
		}

		static readonly int _waiting = Animator.StringToHash("waiting");
		static readonly int _showSummary = Animator.StringToHash("show_summary");
		static readonly int _showTalent = Animator.StringToHash("show_talent");

		[SerializeField]
		Animator _animator;

		[SerializeField]
		QLTalentDrawSlotBehaviour _drawTalent;

		[SerializeField]
		QLTalentDrawSlotBehaviour _rewardTemplate;
		readonly List<QLTalentDrawSlotBehaviour> _rewards = new List<QLTalentDrawSlotBehaviour>();

		[SerializeField]
		Transform _rewardsParent;

		[SerializeField]
		TextMeshProUGUI _talentsLeft;

		[SerializeField]
		QLButtonLoader _drawNextButton;

		[SerializeField]
		string _buyButtonLexiconTag;

		[SerializeField]
		TalentLootChances _lootChances;

		[SerializeField]
		QLCurrencyCounter _currencyCounter;

		[Header("Normal Draw")]
		[SerializeField]
		GameObject[] _normalDrawItems;

		[Header("Mega Draw")]
		[SerializeField]
		GameObject[] _megaDrawItems;

		[Header("Summary Positions")]
		[SerializeField]
		RewardPosition[] _positions;

		[SerializeField]
		float _minDrawDuration = 1.0f;

		readonly Queue<GearItem> _talentRewards = new Queue<GearItem>();
		/// <summary>
		/// Both start true so the first Draw is not blocked.
		/// </summary>
		bool _summaryShown = true;
		bool _minDurationFinished = true;
		bool _isWaiting;

		protected override void CustomAwake()
		{
			ListenToEvents(GameEventType.TalentsLootReward);
			base.CustomAwake();
		}

		protected override void CustomOnEnable()
		{
			base.CustomOnEnable();
			// The delayed job is registered with this panel as creator, so CustomOnDisable can
			// cancel it.
			GameMaster.Jobs.AddJob(
				Job.CreateDelayedSec(0.2f, Draw, this, Job.ExecuteType.Update)
			);
		}

		protected override void CustomOnDisable()
		{
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			// Reset because the cancelled job may have been the one to set it; left false, Draw
			// would refuse to run after the next enable.
			_minDurationFinished = true;
			base.CustomOnDisable();
		}

		public void Close()
		{
			GameMaster.Switcher.SwitchToPreviousScreen(null);
		}

		void SetCurrency()
		{
			if (_currencyCounter == null)	//that could be, because we use same panel for core event, chest templates, promo chests and value offer
				return;

			_currencyCounter.CurrencyUpdate(GameMaster.Hero.Stats.Money.Premium, true);
		}

		public void Draw()
		{
			// Refuses while a previous draw is unfinished or when the event, inventory space or
			// money checks fail.
			if (!_summaryShown || _isWaiting || !_minDurationFinished || !CheckBeforeOpening(true))
				return;

			var subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
			if (subEvent == null || !subEvent.IsActive())
			{
				Close();
				return;
			}

			_talentRewards.Clear();
			_animator.SetTrigger(_waiting);
			_summaryShown = false;
			_isWaiting = true;

			if (_minDrawDuration > 0)
			{
				_minDurationFinished = false;
				// Whichever finishes last starts the reveal. If the reward arrives first, its
				// SetNextReward call is blocked by this flag and this callback shows the first
				// talent. If the timer ends first, this call is blocked by _isWaiting.
				GameMaster.Jobs.AddJob(Job.CreateDelayedSec(_minDrawDuration, () =>
				{
					_minDurationFinished = true;
					SetNextReward();
				}, this, Job.ExecuteType.Update));
			}
			else
				_minDurationFinished = true;

			// The price is spent locally before the server answers the open request.
			GameMaster.Hero.Stats.SpendMoney(subEvent.Data.TalentsLoot.GetCurrentPrice());
			GameMaster.Events.Rise(GameEventType.ChestPurchased);
			GameMaster.Network.SendRequest(new TalentLootOpenRequest());
		}

		static bool CheckBeforeOpening(bool checkCurrency)
		{
			var subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
			if (subEvent == null || !subEvent.IsActive())
				return false;

			var data = subEvent.Data.TalentsLoot;
			if (data == null)
				return false;

			if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
				return false;

			return !checkCurrency || HeroActivity.HasEnoughMoney(data.GetCurrentPrice(), null, null, "event_talentsloot");
		}

		public void OnTapNextReward()
		{
			SetNextReward();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.TalentsLootReward:
				{
					OnDrawResult(gameEvent.Parameter as Reward);
					break;
				}
			}

			base.OnGameEvent(gameEvent);
		}

		bool IsMegaDraw()
		{
			var e = new InterEntity(false, "data", "talent_loot_mega_draw");
			return e.Value<int>(false) > 1;
		}

		void OnDrawResult(Reward reward)
		{
			if (reward == null)
			{
				GLog.Warning("empty talent loot reward");
				Close();
				return;
			}

			var isMegaDraw = IsMegaDraw();
			for (var i = 0; i < _normalDrawItems.Length; i++)
				_normalDrawItems[i].ChangeActive(!isMegaDraw);

			for (var i = 0; i < _megaDrawItems.Length; i++)
				_megaDrawItems[i].ChangeActive(isMegaDraw);

			_summaryShown = false;
			_talentRewards.Clear();

			var items = reward.AllItems();
			if (items == null || items.Count == 0)
			{
				GLog.Warning("no talents loot items");
				Close();
				return;
			}

			// Sorts by the amount now owned, highest first, because r2's amount is compared to
			// r1's.
			items.Sort((r1, r2) => GameMaster.World.Items.ItemAmount(r2.TemplateID).CompareTo(GameMaster.World.Items.ItemAmount(r1.TemplateID)));

			SetupRewards(items);

			for (var i = 0; i < items.Count; i++)
				_talentRewards.Enqueue(items[i]);

			// Cleared before SetNextReward so the first talent shows at once if the minimum
			// duration has already passed; otherwise the delayed job shows it.
			_isWaiting = false;
			SetNextReward();
			SetupButtons();
			SetCurrency();

			if (_lootChances != null && _lootChances.IsPriceChanged())
				_lootChances.ShowPriceChanged();
		}

		void SetupButtons()
		{
			_drawNextButton.IsEnabled = false;
			var subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
			if (subEvent == null || !subEvent.IsActive())
				return;

			var premium = subEvent.Data.TalentsLoot.GetCurrentPrice().Premium;
			_drawNextButton.UpdateContent(Lexicon.GetByTextTag(_buyButtonLexiconTag), premium, QLTextIconType.Gems);
			// Currency is not checked here, so the button can be enabled without enough money;
			// Draw runs the full check when pressed.
			_drawNextButton.IsEnabled = CheckBeforeOpening(false);
		}

		void SetNextReward()
		{
			if (_isWaiting || !_minDurationFinished)
				return;

			// With the queue empty, the summary trigger fires only once per draw; later taps do
			// nothing.
			if (_talentRewards.Count == 0)
			{
				if (!_summaryShown)
				{
					_summaryShown = true;
					_animator.SetTrigger(_showSummary);
				}
				return;
			}
			var reward = _talentRewards.Dequeue();

			// Read after the dequeue, so it counts the rewards still to come.
			_talentsLeft.text = _talentRewards.Count.ToString();

			SetupDrawTalent(reward.TemplateID, reward.Amount);
			_animator.SetTrigger(_showTalent);
		}

		void SetupDrawTalent(uint templateID, int wonAmount)
		{
			// The amount already includes the win, so the animation starts from what was owned
			// before. Example: 7 owned after winning 4 gives PreviousAmount 3, and the bar
			// animates from 3 to 7.
			var amount = GameMaster.World.Items.ItemAmount(templateID);

			_drawTalent.Setup(new QLTalentDrawSlotBehaviour.Config
			{
				TalentTemplateID = templateID,
				PreviousAmount = amount - wonAmount,
				PrepareForAnimation = true,
				WonAmount = wonAmount
			});
		}

		QLTalentDrawSlotBehaviour GetRewardSlot(int index)
		{
			if (index < 0)
				return null;

			if (index < _rewards.Count)
				return _rewards[index];

			// Slots are created from the template only when needed and are reused by later draws.
			var slot = Instantiate(_rewardTemplate, _rewardsParent, false);
			_rewards.Add(slot);
			return slot;
		}

		void SetupRewards(List<GearItem> items)
		{
			if (_lootChances != null)
			{
				var subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
				_lootChances.UpdateData(subEvent != null ? subEvent.Data.TalentsLoot : null);
				_lootChances.gameObject.ChangeActive(subEvent != null && subEvent.Data.TalentsLoot != null);
			}

			var itemsCount = items != null ? items.Count : 0;
			if (items != null)
			{
				for (var i = 0; i < itemsCount; i++)
				{
					var position = GetRewardPosition(itemsCount, i);
					var slot = GetRewardSlot(i);

					if (position == null)
						slot.gameObject.Deactivate();
					else
					{
						var item = items[i];
						var amount = GameMaster.World.Items.ItemAmount(item.TemplateID);
						slot.Setup(new QLTalentDrawSlotBehaviour.Config
						{
							TalentTemplateID = item.TemplateID,
							PreviousAmount = amount - item.Amount,
							PrepareForAnimation = false,
							WonAmount = item.Amount
						});
						slot.transform.position = position.Value;
						slot.gameObject.Activate();
					}
				}
			}

			// Hides slots left over from an earlier draw with more rewards.
			for (var i = itemsCount; i < _rewards.Count; i++)
				_rewards[i].gameObject.Deactivate();
		}

		Vector3? GetRewardPosition(int totalCount, int index)
		{
			if (totalCount == 0)
				return null;

			// Layouts are indexed by reward count minus one: 3 rewards use _positions[2]. Larger
			// counts reuse the last layout, and rewards beyond that layout's positions get null,
			// so their slots are hidden.
			var positionIndex = totalCount - 1;
			var rewardPosition = positionIndex >= _positions.Length ? _positions[_positions.Length - 1] : _positions[positionIndex];
			if (index >= rewardPosition.Positions.Length)
				return null;

			return rewardPosition.Positions[index].position;
		}
	}
}
