/*
 * Shows one gear part in an inventory grid: its item icon, the icon of the wearable set it belongs
 * to, and a "new" badge. Setup stores the part and a delegate that supplies the parts to swipe
 * through, then builds each piece. The icons and the badge are created on first use and reused on
 * later Setups. A HeroInventoryChanged event reruns Setup with the stored part and delegate.
 * Opening the part's popup can mark the part as seen, and that raises the event the badge listens
 * to.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class NewPartsInventoryPanelSlot: ExtendedMonoBehaviour
	{
		[SerializeField] private RectTransform _itemIconParent;
		[SerializeField] private RectTransform _wearableSetParent;
		[SerializeField] private RectTransform _iconBadgeParent;
		
		/// <summary>
		/// These flags serve as the pool key when the icon comes from the pool, and as the elements
		/// stripped from both icons.
		/// </summary>
		public static QLItemIcon.RemovableElement ItemIconPoolType = 
			QLItemIcon.RemovableElement.Enahance 
			| QLItemIcon.RemovableElement.Price
			| QLItemIcon.RemovableElement.Selected
			| QLItemIcon.RemovableElement.Level
			| QLItemIcon.RemovableElement.New
			| QLItemIcon.RemovableElement.Stats;

		private GearItem _currentPart;
		
		private QLItemIcon _itemIcon;
		private QLItemIcon _wearableSetIcon;
		private QLBadge _badgeNew;
		private Func<List<GearItem>> _getPartsToSwipe;
		
		#region LifeCycle

		protected override void Awake()
		{
			ListenToEvents(
				GameEventType.HeroInventoryChanged
			);
			
			base.Awake();
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroInventoryChanged:
					// Reuses the stored part and delegate, so this slot shows fresh data for the
					// same part after an inventory change.
					Setup(_currentPart, _getPartsToSwipe, true);
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		#endregion
		#region Setup
		
		public void Setup(GearItem item, Func<List<GearItem>> getPartsToSwipe, bool force = false)
		{
			_currentPart = item;
			_getPartsToSwipe = getPartsToSwipe;

			if (_currentPart == null)
			{
				GLog.Warning("_currentPart is null");
			}
			
			SetupItemIcon();
			SetupWearableSetId();
			SetupBadge();
		}
		
		private void SetupBadge()
		{
			// The first call creates the badge, which then refreshes on its own events; later
			// calls only refresh it.
			if (_badgeNew == null)
			{
				_badgeNew = QLBadge.CreateBadge(new QLBadge.Config()
				{
					NewTextDelegate = BadgeNewBehaviour,
					Events = new HashSet<GameEventType>()
					{
						GameEventType.HeroInventoryChanged,
						GameEventType.RefreshPartInventoryBadge,
					},
					Parent = _iconBadgeParent,
				});
				return;
			}
			_badgeNew.Refresh();
		}

		private bool BadgeNewBehaviour()
		{
			// Evaluated by the badge whenever it refreshes, so it always reads the part currently
			// stored.
			return BadgeActions.IsPartNew(_currentPart);
		}
		
		private void SetupItemIcon()
		{
			if (_itemIcon == null)
			{
				// The icon source depends on the pooling flag, and the icon is kept for the slot's
				// lifetime.
				_itemIcon = GameMaster.Flags.IsUsingPoolingSystem ? PoolsManagerBehaviour.GetIcon(ItemIconPoolType, _itemIconParent) : ResourceLoader.CreateIcon(_itemIconParent);
			}

			if (_currentPart == null || _itemIcon == null)
			{
				_itemIconParent.gameObject.Deactivate();
				return;
			}

			List<long> parts = null;
			// The delegate is called at setup time, so the popup gets a snapshot of part IDs taken
			// now, not when the icon is clicked.
			var getParts = _getPartsToSwipe?.Invoke();
			if (getParts != null)
			{
				parts = new List<long>();
				for (int i = 0, iMax = getParts.Count; i < iMax; i++)
				{
					parts.Add(getParts[i].ID);	
				}
			}
			
			var conf = new QLItemIcon.Config()
			{
				Item = _currentPart,
				ElementsToRemove = ItemIconPoolType,
				IconSize = (int) _itemIconParent.sizeDelta.x,
				IconType = IconType.Icon,
				OnItemSelected = l =>
				{
					_currentPart.ShowPopup(parts, null, false, CustomSeenAction);
				}
			};
			
			_itemIcon.Set(conf);

			_itemIconParent.gameObject.Activate();
			// A part with fewer pieces than it needs is dimmed. For example, 3 owned of 5 required
			// gives alpha 0.5, and 5 of 5 gives 1.0.
			_itemIcon.SetAlpha(_currentPart.Amount >= _currentPart.PartsRequiredCount ? 1.0f : 0.5f);
		}

		/// <summary>
		/// Passed to the part popup. For a part, it records the template as seen and raises the
		/// event that makes the "new" badge re-check.
		/// </summary>
		private void CustomSeenAction(GearItem gearItem)
		{
			if (gearItem == null)
			{
				return;
			}

			if (!gearItem.IsPart)
			{
				return;
			}

			GameplaySettings.MarkPartAsSeen(gearItem.TemplateID);
			GameMaster.Events.Rise(GameEventType.RefreshPartInventoryBadge);
		}

		private void SetupWearableSetId()
		{
			if (_wearableSetIcon == null)
			{
				_wearableSetIcon = ResourceLoader.CreateIcon(_wearableSetParent);
			}

			// The set icon is hidden when there is no part, when the part has no combine item, or
			// when that item has no positive set ID.
			if (_currentPart == null || _wearableSetIcon == null)
			{
				_wearableSetParent.gameObject.Deactivate();
				return;
			}

			var setItem = _currentPart.ShardCombineItem;
			if (setItem == null)
			{
				_wearableSetParent.gameObject.Deactivate();
				return;
			}

			if (setItem.WearableSetID <= 0)
			{
				_wearableSetParent.gameObject.Deactivate();
				return;
			}
			
			var icon = GameMaster.World.WearableSets.GetSetIconItem(setItem.WearableSetID);
			
			var conf = new QLItemIcon.Config()
			{
				Item = icon,
				ElementsToRemove = ItemIconPoolType,
				IconSize = (int) _wearableSetParent.sizeDelta.x,
				ColliderEnabled = false,
				HoldActionEnabled = false,
			};
			
			_wearableSetIcon.Set(conf);
			
			_wearableSetParent.gameObject.Activate();
		}

		#endregion
	}
}
