/*
 * Lists a mini event's milestone tiers in a recycling loop grid and pairs each tier with the
 * hero's progress in that event. The grid calls back into this popup to create rows from a hidden
 * template and to bind a MiniEventMilestone to each row. Each row receives the popup as an
 * IGearItemsCache, so all reward items resolve through one cache per popup.
 */
using System.Collections.Generic;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using MonoBehaviour = UnityEngine.MonoBehaviour;


namespace Questland
{
	public class QLMiniEventMilestonesPopup : GenericPopupBehaviour, IGearItemsCache
	{
		[SerializeField]
		private QLLoopGrid _tiersLoopGrid;
		[SerializeField]
		private ScrollRectEx _tiersScroll;
		[SerializeField]
		private QLMiniEventMilestoneTierBehaviour _milestoneTemplate;

		/// <summary>
		/// Keyed by template id. The cache lives as long as the popup and Setup does not clear it.
		/// </summary>
		private Dictionary<uint, GearItem> _cachedItems;
		private List<MiniEventMilestone> _milestones;
		private MiniEvent _miniEvent;


		protected override void Awake()
		{
			base.Awake();

			// Created in Awake so the cache exists before any row calls GetItemByTemplateID.
			_cachedItems = new Dictionary<uint, GearItem>();

            // The template is only a clone source and is hidden so it never appears as a row.
            _milestoneTemplate.gameObject.ChangeActive(false);

            _tiersLoopGrid.OnGridItemCreateDelegate += OnGridItemCreateDelegate;
			_tiersLoopGrid.OnUpdateGridItemDelegate += OnUpdateGridItemDelegate;
		}


		public override TweenBase Show(object parameter)
		{
			// A null parameter is also rejected here.
			if (!(parameter is MiniEvent))
			{
				GLog.Info("MiniEventMilestone popup can not be presented without a valid MiniEvent");
				CloseSelf();
				// Returns null without calling base.Show, so no show tween runs.
				return null;
			}

			_miniEvent = parameter as MiniEvent;

			Setup(_miniEvent);

			return base.Show(parameter);
		}


		private void Setup(MiniEvent miniEvent)
		{
			// The list is rebuilt from scratch, and Refresh reuses the same path.
			_milestones = new List<MiniEventMilestone>();

			var heroMiniEvent = GameMaster.World.HeroMiniEvents.Get(miniEvent.ID);
			var tiers = miniEvent.GetMilestones();

			// Old rows are cleared first so repeated Setup calls do not stack tiers.
			_tiersLoopGrid.RemoveAllGridItems();
			for (var i = 0; i < tiers.Count; i++)
			{
				var milestone = new MiniEventMilestone(tiers[i], heroMiniEvent);

				_milestones.Add(milestone);

				_tiersLoopGrid.AddGridItem(milestone);
			}
			_tiersLoopGrid.Reposition(false);
			// A value of 1 is the top of the vertical range, so the list opens at the first tier.
			_tiersScroll.verticalNormalizedPosition = 1f;
		}


		public void Refresh()
		{
			// Depends on the _miniEvent set by an earlier Show.
			Setup(_miniEvent);
		}


		private void OnUpdateGridItemDelegate(object item, MonoBehaviour behaviour, int slotIndex)
		{
			var milestone = item as MiniEventMilestone;
			var uiMilestone = behaviour as QLMiniEventMilestoneTierBehaviour;
			if (uiMilestone == null)
			{
				GLog.Error("Spawned behaviour is not a QLMiniEventMilestoneTierBehaviour");
				return;
			}

			// The row index is passed on together with the milestone.
			uiMilestone.Setup(milestone, slotIndex, this);
		}


		private MonoBehaviour OnGridItemCreateDelegate()
		{
			// Passing false keeps the template's local transform values instead of its world
			// position.
			return Instantiate(_milestoneTemplate, _tiersLoopGrid.transform, false);
		}


		public void OnButtonCloseClicked()
		{
			CloseSelf();
		}


		/// <summary>
		/// Returns the same GearItem instance for a repeated template id for as long as this popup
		/// exists.
		/// </summary>
		public GearItem GetItemByTemplateID(uint templateId)
		{
			GearItem gearItem;
			// Try to return a previously used GearItem for the reward
			if (!_cachedItems.TryGetValue(templateId, out gearItem))
			{
				// Try to get the hero's GearItem
				gearItem = GameMaster.Hero.Gear.GetItemByTemplateId(templateId);

				// If the hero does not have the gear item, make a temporary one
				if (gearItem == null)
				{
					gearItem = GearItem.CreateItem(templateId);
				}

				// Add cached item, this prevents a lot of GearItem instances each time the box is opened
				_cachedItems.Add(templateId, gearItem);
			}
			return gearItem;
		}
	}
}
