/*
 * Shows the first reward of a daily quests milestone as an item icon. The icon is tinted and
 * marked selected when the milestone is claimed, and the collected and can-collect objects are
 * toggled to match. Tapping the icon calls the callback given to the latest Setup.
 */
using System;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLDailyQuestsRewardIcon : ExtendedMonoBehaviour
	{
		[SerializeField] private GameObject _canBeCollectedObject;
		[SerializeField] private GameObject _collectedObject;
		[SerializeField] private Transform _itemParent;

		private QLItemIcon _spawnedIcon;
		private Action _claimAction;

		public void Setup(QuestsGroupMilestoneTier milestone, Action onClaimCallback)
		{
			_claimAction = onClaimCallback;

			// The icon is created once and reused by later Setup calls on the same component.
			if (_spawnedIcon == null)
			{
				_spawnedIcon = ResourceLoader.CreateIconOptimizedRewardInfo(_itemParent);
			}

			// On null or empty rewards this returns early, so the icon and both state objects keep
			// whatever an earlier Setup left.
			var rewards = milestone.Rewards;
			if (rewards == null)
			{
				GLog.Warning($"Milestone rewards are null");
				return;
			}
			// Only the first reward is shown. Any further rewards in the milestone are ignored.
			var firstReward = rewards.FirstOrDefault();
			if (firstReward == null)
			{
				GLog.Warning($"Milestone rewards first item is null (is collection empty?)");
				return;
			}

			var isClaimed = milestone.IsClaimed();
			Color? color = null;
			if (isClaimed)
			{
				color = new Color(0.34f, 0.8f, 0.93f);
			}

			_spawnedIcon.Set(new QLItemIcon.Config()
			{
				Item = GearItem.CreateItem(firstReward.TemplateId, firstReward.Amount),
				IconSize = 70,
				OverrideIconColor = color,
				OnItemSelected = (x) => Claim()
			});

			_spawnedIcon.IsSelected = isClaimed;

			_collectedObject.SetActive(isClaimed);
			_canBeCollectedObject.SetActive(milestone.CanBeClaimed());
		}

		private void Claim()
		{
			_claimAction?.Invoke();
		}
	}
}
