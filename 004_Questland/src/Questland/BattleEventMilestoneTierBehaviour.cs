/*
 * Drives the UI row for one battle-event milestone tier. Setup fills the required-item and reward
 * rows from a hidden template, reusing slots spawned by earlier calls, forces both layouts to
 * rebuild, and sets the claimed state, the claim button and the tier number. A claim click sends
 * one collect request, and when the reply comes the popup is refreshed a frame later if it still
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class BattleEventMilestoneTierBehaviour : MonoBehaviour
	{
		[SerializeField]
		private BattleEventMilestoneItemSlot _itemTemplate;

		[SerializeField]
		private GameObject _requiredItemsParent;

		[SerializeField]
		private GameObject _rewardsItemsParent;

		[SerializeField]
		private QLButtonLoader _claimButton;

		[SerializeField]
		private GameObject _fakeClaimedButton;

		[SerializeField]
		private GameObject _blocker;

		[SerializeField]
		private TMPro.TextMeshProUGUI _number;

		[SerializeField]
		private HorizontalLayoutGroup _requiredItemsLayoutGroup;

		[SerializeField]
		private HorizontalLayoutGroup _rewardItemsLayoutGroup;

		private QLBattleEventMilestonesClaimPopup _claimPopup;
		private BattleEventMilestone _milestone;
		private List<BattleEventMilestoneItemSlot> _spawnedRequiredItems = new List<BattleEventMilestoneItemSlot>();
		private List<BattleEventMilestoneItemSlot> _spawnedRewardsItems = new List<BattleEventMilestoneItemSlot>();

		private bool _claimClicked;



		public void Awake()
		{
			// The template serves only as a clone source, so it is hidden here; SetupSlots shows
			// each clone it uses.
			_itemTemplate.gameObject.SetActive(false);
		}

		public void Setup(BattleEventMilestone milestone, int milestoneIndex, QLBattleEventMilestonesClaimPopup claimPopup)
		{
			_milestone = milestone;
			_claimPopup = claimPopup;

			SetupSlots(_spawnedRequiredItems, milestone.RequiredItems, _requiredItemsParent.transform, true);
			SetupSlots(_spawnedRewardsItems, milestone.Rewards, _rewardsItemsParent.transform, false);

			// Forcing the horizontal layouts now places the slots that were just enabled or
			// hidden, instead of waiting for the next layout pass.
			_requiredItemsLayoutGroup.CalculateLayoutInputHorizontal();
			_requiredItemsLayoutGroup.SetLayoutHorizontal();
			_rewardItemsLayoutGroup.CalculateLayoutInputHorizontal();
			_rewardItemsLayoutGroup.SetLayoutHorizontal();

			_blocker.SetActive(milestone.IsClaimed);

			var canBeClaimed = milestone.CanBeClaimed(claimPopup);


			// A claimed tier shows the fake claimed button under the blocker; otherwise the real
			// button is enabled only when the milestone reports it can be claimed against the
			// popup's items.
			if (milestone.IsClaimed)
			{
				_fakeClaimedButton.SetActive(true);
			}
			else if (canBeClaimed)
			{
				_fakeClaimedButton.SetActive(false);
				_claimButton.IsEnabled = true;
			}
			else
			{
				_fakeClaimedButton.SetActive(false);
				_claimButton.IsEnabled = false;
			}

			// milestoneIndex is zero-based, so index 0 is labelled "1.".
			_number.text = milestoneIndex + 1 + ".";
		}

		private int GetCurrentAmount(uint itemId)
		{
			var item = _claimPopup.GetItemByTemplateID(itemId);
			// Wearable items are counted through the world's item store by id, and other items use
			// the amount on the popup's item.
			return item.IsWearable() ? GameMaster.World.Items.WearableAmount(itemId) : item.Amount;
		}

		private void SetupSlots(List<BattleEventMilestoneItemSlot> slots, Dictionary<uint, int> itemsData, Transform targetParent, bool isRequireItem)
		{
			// Setup new items
			var itemsCount = itemsData.Count;

			var i = 0;

			for (; i < itemsCount; i++)
			{
				var item = itemsData.ElementAt(i);
				BattleEventMilestoneItemSlot slot;

				// Slots from earlier calls are reused by position, and new ones are cloned only
				// past the end. With 3 entries and 5 slots, the last two are hidden below. Entries
				// are taken in the dictionary's enumeration order.
				if (slots.Count > i)
				{
					slot = slots[i];
				}
				else
				{
					slot = Instantiate(_itemTemplate, targetParent, false);
					slots.Add(slot);
				}

				if (isRequireItem)
				{
					slot.SetupAsRequiredItem(_claimPopup, item.Key, item.Value, GetCurrentAmount(item.Key));
				}
				else
				{
					slot.SetupAsReward(_claimPopup, item.Key, item.Value);
				}

				slot.gameObject.SetActive(true);
			}

			// Hide exceed items
			for (; i < slots.Count; i++)
			{
				slots[i].gameObject.SetActive(false);
			}
		}

		public void OnClaimButtonClicked()
		{
			// The flag is set once and not cleared in this class, so each instance sends at most
			// one collect request.
			if (_claimClicked)
			{
				return;
			}
			_claimClicked = true;
			var request = new CollectBattleEventMilestoneRequest(_milestone.Inedx + 1);

			GameMaster.Network.SendRequest(request, (fourthRequest) =>
			{
				// Unity's == null is true for a destroyed popup, so a reply that arrives after the
				// popup is gone does nothing.
				if (_claimPopup == null) { return; }

				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					if (_claimPopup != null)
					{
						_claimPopup.Refresh();
					}
				}, this));
			});
		}
	}
}
