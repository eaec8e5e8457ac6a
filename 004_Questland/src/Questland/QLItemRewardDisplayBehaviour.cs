/*
 * Shows one item reward icon, built from a serialized template id or, when a sub-event panel is
 * assigned, from the template at a slot index of that panel's sub-event. Without a panel, the icon
 * is set up when the component is enabled; with a panel, setup waits for the
 * RefreshItemRewardIcons game event. _alreadySet limits setup to once per enable. The icon is
 * created lazily under this RectTransform and reused, and any failure in the chain hides it.
 */
#region

using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

#endregion

namespace Questland
{
	[RequireComponent(typeof(Canvas))]
	[RequireComponent(typeof(GraphicRaycaster))]
	public class QLItemRewardDisplayBehaviour: ExtendedMonoBehaviour
	{
		[SerializeField]
		private QLNewSubEventBehaviour _subEventPanel;

		[SerializeField]
		private int _indexOfSlot;

		[SerializeField]
		private uint _templateId;

		[SerializeField]
		private bool _showEventEmblem;

		[Tooltip("Should Item Icon be presented as Preview")]
		[SerializeField]
		private bool _usePreview;
        
		private RectTransform _parent;
        
		private QLItemIcon _itemIcon;

		/// <summary>
		/// Reset in OnEnable; set on the first SetupIcon call so later refresh events are ignored
		/// until the next enable.
		/// </summary>
		private bool _alreadySet;
        
		protected override void Awake()
		{
			_parent = GetComponent(typeof(RectTransform)) as RectTransform;
			ListenToEvents(
				GameEventType.RefreshItemRewardIcons);
			base.Awake();
		}
        
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.RefreshItemRewardIcons:
				{
					SetupIcon();
					break;
				}
			}
			base.OnGameEvent(gameEvent);
		}

		protected override void OnEnable()
		{
			_alreadySet = false;
			base.OnEnable();

			// With a panel the sub-event may not be available yet, so setup is left to the refresh
			// event.
			if (_subEventPanel != null)
			{
				return;
			}
			SetupIcon();
		}

		private void SetupIcon()
		{
			if (_alreadySet)
			{
				return;
			}
			_alreadySet = true;
            
			if (_subEventPanel != null)
			{
				SubEvent subEvent = _subEventPanel.GetSubEvent();
				if (subEvent == null)
				{
					DeactivateIcon();
					return;
				}
				// Overwrites the serialized template id with the slot's template; a template id of
				// 0 hides the icon.
				_templateId = subEvent.GetTemplateByIndex(_indexOfSlot);
				if (_templateId <= 0)
				{
					DeactivateIcon();
					GLog.Info("Returned template id is smaller or equal 0");
					return;
				}
			}
            
			GearItem itensToDisplay = GearItem.CreateItem(_templateId);
			if (itensToDisplay == null)
			{
				DeactivateIcon();
				return;
			}

			QLItemIcon icon = GetIcon();
			if (icon == null)
			{
				DeactivateIcon();
				return;
			}
            
			if (_parent == null)
			{
				DeactivateIcon();
				return;
			}
            
			icon.gameObject.Activate();
			
			// Strips the overlay elements from the icon and sizes it to the parent width,
			// truncated to int (a sizeDelta.x of 120.7 gives 120). Selecting the icon opens the
			// item's popup.
			QLItemIcon.Config config = new QLItemIcon.Config
			{
				Item = itensToDisplay,
				ColliderEnabled = true,
				ElementsToRemove =
					QLItemIcon.RemovableElement.Enahance |
					QLItemIcon.RemovableElement.Price |
					QLItemIcon.RemovableElement.Selected |
					QLItemIcon.RemovableElement.Amount|
					QLItemIcon.RemovableElement.Level |
                    QLItemIcon.RemovableElement.New|
                    QLItemIcon.RemovableElement.Stats,
				HoldActionEnabled = true,
				ShowEmblem = _showEventEmblem,
				IconSize =
					(int)_parent.sizeDelta.x,
				OnItemSelected = (id) => { itensToDisplay.ShowPopup(); },
				IconType = _usePreview ? IconType.Preview : IconType.Icon
			};
			
			icon.Set(config);
		}

		private void DeactivateIcon()
		{
			if (_itemIcon != null)
			{
				_itemIcon.gameObject.Deactivate();
			}
		}

		private QLItemIcon GetIcon()
		{
			if (_itemIcon != null)
			{
				return _itemIcon;
			}
			_itemIcon = ResourceLoader.CreateIcon(_parent);
			return _itemIcon;
		}

	}
}
