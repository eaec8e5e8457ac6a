/*
 * Fills one reward-tier row with the tier image, the tier name, the formatted required score and
 * up to one icon per entry of _itemIconParents. When the tier is the player's current rewards
 * tier, the row is highlighted and it also shows progress info. Item icons are created lazily, one
 * under each parent index, and cached. A parent is hidden when it has no matching item or when its
 * item is not a GearItem.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class QLChampionshipsRewardsRankingSlotBehaviour : MonoBehaviour {
		[SerializeField]
		private List<LayoutElement> _itemIconParents;

		[SerializeField]
		private SpriteLoader _tierImage;

		[SerializeField]
		private TextMeshProUGUI _tierName;
		[SerializeField]
		private TextMeshProUGUI _requiredScore;

		[SerializeField]
		private QLChampionshipsProgressInfo _progressInfo;

		[SerializeField]
		private GameObject _topParent;
		[SerializeField]
		private Image _backgroundImage;
		[SerializeField]
		private RectTransform _backgroundImageTransform;
		
		[SerializeField]
		private Color _bgNormalColor = Color.white;
		[SerializeField]
		private Color _bgCurrentTierColor = Color.white;

		/// <summary>
		/// Icons keyed by parent index. Each icon lives under the _itemIconParents entry that has
		/// the same index.
		/// </summary>
		private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

		private MiniEventRewards _targetTier;

		public void Setup(MiniEventRewards targetTier, long requiredScore, IRankingSource questsGroup) {
			if (targetTier == null) {
				GLog.Warning("targetTier is null");
				return;
			}

			_targetTier = targetTier;
			
			_tierImage.LoadSprite(targetTier.TierImageGraphicsId);
			_tierName.text = targetTier.Name;
			_requiredScore.text = StringFormatter.StatNumber(requiredScore);
			
			SetupRewards();
			
			// The row counts as the player's tier only when the tier it got is the one the ranking
			// source returns as the player's rewards tier.
			bool isPlayerRankTier = targetTier == questsGroup.GetMyRewardsTier();
			// The current tier's background uses a height delta of -2 instead of -4, so it is 2
			// units taller than the other rows.
			_backgroundImageTransform.sizeDelta = new Vector2(-4, isPlayerRankTier ? -2 : -4);
			_backgroundImage.color = isPlayerRankTier ? _bgCurrentTierColor : _bgNormalColor;
			_topParent.SetActive(isPlayerRankTier);
			
			if (isPlayerRankTier) {
				_progressInfo.Setup(questsGroup.GetRanking(), questsGroup.RankingRewardsTiers);
			}
		}

		private void SetupRewards() {
			// A missing reward at either level, or an empty item list, hides every icon parent, so
			// the icons of a previously shown tier are not left visible.
			RewardInfo reward = _targetTier.GetReward();

			if (reward == null) {
				DisableAllItemIconParents();
				return;
			}

			Reward rewards = reward.GetReward();

			if (rewards == null) {
				DisableAllItemIconParents();
				return;
			}

			List<IItemModel> itemList = rewards.GetAllItemsIncludingCurrencies(false);

			if (itemList == null || itemList.Count <= 0) {
				DisableAllItemIconParents();
				return;
			}
			
			// The loop runs over the parents, not the items. Items past the parent count are never
			// shown. For example, 3 parents and 5 items show items 0 to 2, while 3 parents and 2
			// items hide parent 2.
			for (int i = 0, count = _itemIconParents.Count; i < count; ++i) {
				LayoutElement parent = _itemIconParents[i];
				
				if (i >= itemList.Count) {
					parent.gameObject.Deactivate();
					continue;
				}

				QLItemIcon icon = GetIcon(i);

				if (icon == null) {
					parent.gameObject.Deactivate();
					continue;
				}

				// Only GearItem entries can be shown. Any other item type hides its parent and
				// leaves a gap at that position.
				GearItem item = itemList[i] as GearItem;

				if (item == null) {
					parent.gameObject.Deactivate();
					continue;
				}
				
				QLItemIcon.Config config = new QLItemIcon.Config {
					Item = item,
					IconSize = (int)parent.preferredWidth,
					OnItemSelected = l => { item.ShowPopup(); },
					ColliderEnabled = true,
					ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
					                   QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level |
					                   QLItemIcon.RemovableElement.New,
					HoldActionEnabled = true,
					IconType = IconType.Icon
				};

				icon.Set(config);
				
				parent.gameObject.Activate();
			}
		}

		private void DisableAllItemIconParents() { 
			for (int i = 0, count = _itemIconParents.Count; i < count; ++i) {
				_itemIconParents[i].gameObject.Deactivate();
			}
		}

		private QLItemIcon GetIcon(int index) {
			QLItemIcon icon;
			if (_spawnedIcons.TryGetValue(index, out icon)) {
				return _spawnedIcons[index];
			}
			
			// Reached only when the index is past the parent list. SetupRewards never asks for
			// such an index.
			if (_itemIconParents.Count <= index) {	
				Log.Message(MessageType.Error, "too small amount of parents");
				return null;
			}
			
			icon = ResourceLoader.CreateIconOptimizedRewardInfo(_itemIconParents[index].transform);

			if (icon == null) {
				return null;
			}
			
			_spawnedIcons[index] = icon;
			
			return icon;
		}
	}
}
