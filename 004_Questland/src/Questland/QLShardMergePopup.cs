/*
 * Merges an item's shards into whole items. Show reads the item id and merge flags from a
 * dictionary and computes the number of merges and the shards left over. Craft then deducts the
 * shards locally and sends ItemUseExactShardRequest. When a PartCrafted event later carries a
 * Reward, the popup closes itself, hides item comparison and opens the claim-rewards popup with
 * the first crafted item.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using LeTai.Asset.TranslucentImage;
using UnityEngine;

namespace Questland
{
	public class QLShardMergePopup : GenericPopupBehaviour
	{
		#region Editor

		[SerializeField]
		private RectTransform _animationStart;

		[SerializeField]
		private RectTransform _animationTarget;

		[SerializeField]
		private RectTransform _iconParent;
		#endregion

		private QLItemIcon _animationIcon;
		private Reward _reward;
		/// <summary>
		/// Set by Show; both CalcNumberOfMergres and Craft look up the item by this id.
		/// </summary>
		private long _itemID;
		private int _mergeNTimes;
		/// <summary>
		/// Craft checks that the item's amount minus the shards spent equals this value.
		/// </summary>
		private int _amoutLeft;
		private bool _mergeAndBoost;


		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged, GameEventType.PartCrafted);

			base.Awake();
	    }


		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.PartCrafted:
					{
						if (gameEvent.Parameter == null)
						{
							// Returns without calling base.OnGameEvent.
							return;
						}
						_reward = gameEvent.Parameter as Reward;

						ShowReward();

						break;
					}
			}
			base.OnGameEvent(gameEvent);
		}


		public override TweenBase Show(object parameter)
		{
			if (parameter != null)
			{
				// The parameter must be a Dictionary<string, object>. The keys "item" (long),
				// "craftAll" and "craftAndMerge" (bool) are optional, and a missing "item" gives
				// id 0.
				var dictionary = (Dictionary<string, object>)parameter;
				_itemID = dictionary.ContainsKey("item") ? (long)dictionary["item"] : 0;
				var mergeAll = dictionary.ContainsKey("craftAll") && (bool)dictionary["craftAll"];
				// Boosted merging needs both the global flag and the request key.
				_mergeAndBoost = GameMaster.Flags.IsMergingToBoostedItemsEnabled && dictionary.ContainsKey("craftAndMerge") && (bool)dictionary["craftAndMerge"];
				CalcNumberOfMergres(mergeAll);
				Craft();
			}
			// Always returns null, so no show tween runs; the popup's visible result comes from
			// the event handler.
			return null;
		}


		private void CalcNumberOfMergres(bool canMergeAllParts)
		{
			var item = GameMaster.Hero.Gear.GetItem(_itemID);
			if (item == null)
			{
				Log.Message(MessageType.Warning, "Item with id: " + _itemID + " does not exists");
				// Leaves the earlier counts untouched, and Craft's own lookup of the same id then
				// returns as well.
				return;
			}

			if (_mergeAndBoost)
			{
				// With a boost limit of 2 the cap is 3 merges. With 25 shards at 10 per merge, 2
				// merges are possible, so min(3, 2) = 2 and 5 shards are left.
				var bonusAmountLimit = GameMaster.World.Config.GetBoostLimit(item.Quality) + 1;
				var numberAvablePartsToMerge = item.Amount / item.PartsRequiredCount;
				_mergeNTimes = Math.Min(bonusAmountLimit, numberAvablePartsToMerge);
				_amoutLeft = item.Amount - _mergeNTimes * item.PartsRequiredCount;
			}
			else if (canMergeAllParts)
			{
				// With 25 shards at 10 per merge, this gives 2 merges and 5 shards left.
				_mergeNTimes = item.Amount / item.PartsRequiredCount;
				_amoutLeft = item.Amount % item.PartsRequiredCount;
			}
			else
			{
				// Merges at most once. 25 shards give 1 merge with 15 left, while 7 shards give 0
				// merges, which makes Craft close the popup.
				_mergeNTimes = (item.Amount >= item.PartsRequiredCount) ? 1 : 0;
				_amoutLeft = item.Amount - _mergeNTimes * item.PartsRequiredCount;
			}
		}


		private void ShowReward()
		{
			if (this == null || gameObject == null || gameObject.Destroyed() || _reward == null)
			{
				return;
			}

			var gear = _reward.GetFirstItem;
			if (gear == null)
			{
				Log.Message(MessageType.Warning, "Item with id: " + _itemID + " does not exists");
				return;
			}

			var list = new Queue<IItemModel>();
			// FakeAmount is set to the reward item count, so a single queue entry shows the total
			// number crafted.
			gear.FakeAmount = _reward.Items.Count;
			list.Enqueue(gear);
			var config = new QLClaimRewardsPopup.Config
			{
				Items = list
			};

			CloseSelf();
			PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
			PopupManager.Instance.ShowPopup(PopupType.ClaimRewards, config);
		}


		private void Craft()
		{
			var item = GameMaster.Hero.Gear.GetItem(_itemID);
			if (item == null)
			{
				Log.Message(MessageType.Warning, "Item with id: ", _itemID, " does not exists");
				return;
			}

			var spendAmount = _mergeNTimes * item.PartsRequiredCount;
			// Proceeds only with at least one merge, a non-negative remainder and a remainder that
			// matches the precomputed one.
			if (_mergeNTimes <= 0 || item.Amount - spendAmount != _amoutLeft || item.Amount - spendAmount < 0)
			{
			    Log.Message(MessageType.Warning, "Item with id: ", _itemID, " invalid amount after calculate (amount: ",
			        item.Amount, ", spendAmount: ", spendAmount, ", amoutLeft: ", _amoutLeft, ", mergeNTimes: ", _mergeNTimes, ")",
			        ", mergeAndBoost: ", _mergeAndBoost);

			    CloseSelf();
				return;
			}

			if (_animationIcon == null)
			{
				_animationIcon = ResourceLoader.CreateIcon(_iconParent);
			}

			var questItem = new QLItemIcon.Config
			{
				Item = item,
				IconSize = 250,
				ForceAmount = _mergeNTimes
			};
			_animationIcon.Set(questItem);

			// The icon is configured, but its parent is kept hidden.
			_iconParent.gameObject.SetActive(false);

			// Compares the amount before spending with the cost of one merge. At 10 per merge, 19
			// shards gives 9 < 10 and the item leaves the merge-ready set, while 25 shards keeps
			// it there.
			if (item.Amount - item.PartsRequiredCount < item.PartsRequiredCount)
			{
				GameplaySettings.MergeReadyParts.Modify(parts =>
				{
					parts.Remove(item.ID);
					return parts;
				});
			}
			// Shards are deducted locally before the request is sent, so the log line shows the
			// reduced amount.
			GameMaster.World.Items.ChangeItemAmount(item, -spendAmount);
			GLog.Info(string.Format("Spending {0} shards. {1} shards left.", spendAmount, item.Amount));
			GameMaster.Network.SendRequest<ItemUseExactShardRequest>(new ItemUseExactShardRequest(_itemID, _mergeNTimes, _mergeAndBoost));
		}
	}
}
