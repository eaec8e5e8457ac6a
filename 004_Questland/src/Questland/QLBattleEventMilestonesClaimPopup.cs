/*
 * Lists battle-event milestone tiers in a recycling loop grid and scrolls to the first unclaimed
 * tier. Each time the popup is enabled it starts a new gear-item cache and loads the milestones
 * from the resolved BattleEvent. Grid slots are cloned from a hidden template. Each slot receives
 * its milestone, its index and this popup as the IGearItemsCache, so all tiers resolve reward
 * items through the same cache.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Tornelia.Questland;
using Questland;
using Tornelia.Stone;

namespace Questland
{
	public class QLBattleEventMilestonesClaimPopup : GenericPopupBehaviour, IGearItemsCache
	{
		[SerializeField] private QLLoopGrid _tiersLoopGrid;
		[SerializeField] private ScrollRectEx _tiersScroll;
		[SerializeField] private BattleEventMilestoneTierBehaviour _milestoneTemplate;
		
		/// <summary>
		/// Maps gear template ids to items; it is recreated on every enable, so lookups persist
		/// only while the popup stays open.
		/// </summary>
		private Dictionary<uint, GearItem> _cachedItems;
		
		#region Behaviour API
		protected override void Awake()
		{
			base.Awake();
			
			// The template is only a clone source, so it is hidden in place.
			_milestoneTemplate.gameObject.SetActive(false);
			
			// setup extended loop grid
			_tiersLoopGrid.OnGridItemCreateDelegate += OnGridItemCreateDelegate;
			_tiersLoopGrid.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
		}
		#endregion
		
		
		#region callbacks
		void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
		{
			BattleEventMilestone battleEventMilestone = item as BattleEventMilestone;
			BattleEventMilestoneTierBehaviour battleEventMilestoneTierBehaviour = behaviour as BattleEventMilestoneTierBehaviour;
			if (battleEventMilestoneTierBehaviour == null) {
				GLog.Error("Spawned behaviour is not a BattleEventMilestoneTierBehaviour");
				return;
			}
			
			battleEventMilestoneTierBehaviour.Setup(battleEventMilestone, slotIndex, this);
		}
		
		MonoBehaviour OnGridItemCreateDelegate()
		{
			return Instantiate(_milestoneTemplate, _tiersLoopGrid.transform, false);
		}
		#endregion
		
		#region onClick
		public void OnButtonCloseClicked()
		{
			CloseSelf();
		}
		#endregion

		#region methods
		protected override void OnEnable()
		{
			base.OnEnable();
			
			// The cache must exist before Initialize, because grid slots may call
			// GetItemByTemplateID while they are being set up.
			_cachedItems = new Dictionary<uint, GearItem>();
			
			Initialize();
		}
		
		private void Initialize()
		{
			BattleEvent battleEvent = Di.Resolve<BattleEvent>();
			if (battleEvent == null || battleEvent.BattleEventMilestones == null) {
				GLog.Warning("Could not initialize battle event milestones: no data");
				return;
			}
			
			Initialize(battleEvent.BattleEventMilestones.ToArray());
		}
		
		public void Initialize(BattleEventMilestone[] milestones)
		{
			_tiersLoopGrid.RemoveAllGridItems();
			_tiersLoopGrid.AddGridItems(milestones);
			
			// With an empty array the grid is just cleared and no scroll happens. If every tier is
			// claimed, targetIndex stays 0 and the view goes to position 1, the top.
			if (milestones.Length > 0) {
				int targetIndex = 0;
				for (int i = 0; i < milestones.Length; ++i) {
					if (!milestones[i].IsClaimed) {
						targetIndex = Math.Max(i, 0);
						break;
					}
				}
				
				// Example: 10 milestones with the first unclaimed at index 3 gives 1 - 0.3 = 0.7.
				float target = 1 - (targetIndex / (float)milestones.Length);
				
				// The scroll is applied one frame later through the job queue, and the null check
				// covers a scroll rect destroyed in the meantime.
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => {
					if (_tiersScroll != null) {
						_tiersScroll.verticalNormalizedPosition = target;
					}
				}, this));
			}
		}
		
		public void Refresh()
		{
			Initialize();
		}
		
		/// <summary>
		/// Prefers the hero's owned item for the template and otherwise builds one at level 0;
		/// either result is cached under the id.
		/// </summary>
		public GearItem GetItemByTemplateID(uint templateId)
		{
			GearItem item;
			if (!_cachedItems.TryGetValue(templateId, out item))
			{
				item = GameMaster.Hero.Gear.GetItemByTemplateId(templateId);
				if (item == null)
				{
					int errorLevel = 0;
					item = GearItem.CreateItem(templateId, errorLevel);
				}
				_cachedItems.Add(templateId, item);
			}
			return item;
		}
		#endregion
		
	}
}
