/*
 * Shows a popup listing the championship ranking reward tiers. Show stores the Config passed to it
 * and fills the slots before the base popup is shown. Each tier index gets one slot instance,
 * which is reused when it already exists and created under the layout group when it does not. Each
 * slot receives its tier, the points that tier requires in the current ranking list, and the
 * ranking source. Slots created for earlier shows stay in the cache and are hidden until a tier
 * claims them again.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class QLChampionshipsRankingRewardsPopupBehaviour : GenericPopupBehaviour {
		public class Config {
			public IRankingSource QuestsGroup;
		}

		[SerializeField]
		private VerticalLayoutGroup _parent;
		
		[SerializeField]
		private QLChampionshipsRewardsRankingSlotBehaviour _slotPrefab;

		private Config _config;
		
		/// <summary>
		/// Slots keyed by tier index, kept across Show calls so that reopening the popup reuses the
		/// same instances.
		/// </summary>
		private readonly Dictionary<int, QLChampionshipsRewardsRankingSlotBehaviour> _spawnedSlots = new Dictionary<int, QLChampionshipsRewardsRankingSlotBehaviour>();

		public override TweenBase Show(object parameter) {
			_config = parameter as Config;
			
			// Runs before base.Show, so the rows are filled before the popup's show tween starts.
			Setup();
			
			return base.Show(parameter);
		}

		private void Setup() {
			// Without a Config, for example when the parameter is null or another type, the popup
			// still opens, but its rows stay as they were.
			if (_config == null || _config.QuestsGroup == null) {
				GLog.Error("Could not set up championships rewards popup");
				return;
			}
			
			SetupRankingSlots();
		}
		
		private void SetupRankingSlots() {
			// Hiding every slot first means any slot left over from an earlier, longer tier list
			// stays hidden. For example, with 5 cached slots and 3 tiers now, slots 3 and 4 remain
			// off.
			DisableAllSlots();
			
			IRankingList rankingList = _config.QuestsGroup.GetRanking();
			MiniEventRewards[] rankingTiers = _config.QuestsGroup.RankingRewardsTiers;

			if (rankingList == null || rankingTiers == null) {
				return;
			}

			for (int i = 0, count = rankingTiers.Length; i < count; ++i) {
				QLChampionshipsRewardsRankingSlotBehaviour slot = GetSlot(i);

				if (slot == null) {
					continue;
				}

				MiniEventRewards targetTier = rankingTiers[i];

				// A null tier leaves its slot hidden, so there is a gap in that row.
				if (targetTier == null) {
					continue;
				}
				
				slot.gameObject.Activate();
				slot.Setup(targetTier, targetTier.GetRequiredPoints(rankingList), _config.QuestsGroup);
			}
		}

		private void DisableAllSlots() {
			foreach (var pair in _spawnedSlots.Each()) {
				pair.Value.gameObject.Deactivate();
			}
		}
		
		private QLChampionshipsRewardsRankingSlotBehaviour GetSlot(int i) {
			QLChampionshipsRewardsRankingSlotBehaviour slot = null;
			
			if (_spawnedSlots.TryGetValue(i, out slot)) {
				return slot;
			}

			// The slot is parented under the vertical layout group. Creation runs in tier order
			// from 0, so the row order follows the tier index.
			slot = Instantiate(_slotPrefab, _parent.transform);

			if (slot == null) {
				GLog.Warning("Can't instantiate ranking slot behaviour in rewards popup");
				return null;
			}
			
			_spawnedSlots[i] = slot;
			
			return slot;
		}
		
		public void OnClickCloseButton() {
			PopupManager.Instance.HidePopup(PopupType);
		}
	}
}
