/*
 * One selectable body-part item in the barber shop, shown as the part's item icon. SetSlot stores
 * the part and click callback and builds the icon. Tapping the icon raises DeselectBarberShopLooks
 * for the part's body element, reports the element and part ID to the callback, and then marks
 * this slot selected. Slots of the same element, and any slot without a part, clear their
 * selection on that event.
 */
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public class QLBodyPartSlot : ExtendedMonoBehaviour
    {
        [SerializeField] private int _iconSize = 115;
        [SerializeField] private RectTransform _iconParent;
        [SerializeField] private GameObject _selected;
        [SerializeField] private CanvasGroup _canvasGroup;

        private QLItemIcon _icon;
        private GearItem _item;

        private BodyPart _part;
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                SelectSlot();
            }
        }

        private System.Action<HeroBody.Element, int> _onPartSelectedDelegate;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.DeselectBarberShopLooks);
            base.Awake();
        }

        protected override void OnGameEvent( GameEvent gameEvent )
        {
            switch (gameEvent.Type)
            {
                case GameEventType.DeselectBarberShopLooks:
                    // A slot with no part yet clears on any such event; otherwise it clears only
                    // when the event's element matches. The parameter is cast directly to
                    // HeroBody.Element.
                    if (_part == null || (HeroBody.Element) gameEvent.Parameter == _part.BodyElement)
                    {
                        IsSelected = false;
                    }
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// A null part is logged and leaves the previous part, callback and icon unchanged.
        /// </summary>
        public void SetSlot(BodyPart part, System.Action<HeroBody.Element, int> onBodyPartClicked)
        {
            if (part == null)
            {
                GLog.Error("Given body part is null");
                return;
            }
            _onPartSelectedDelegate = onBodyPartClicked;
            _part = part;
            SetItem(_part.Item());
        }

        private void SelectSlot()
        {
            // A selected slot is dimmed to 60% opacity and shows the selection marker. Both
            // references are optional.
            if (_canvasGroup != null)
                _canvasGroup.alpha = _isSelected ? 0.6f : 1f;
            
            if (_selected != null)
                _selected.ChangeActive(_isSelected);
        }

        private void SetItem(GearItem item)
        {
            if (item == null)
            {
                GLog.Error("Can't set item into QLBarberShop Body Part Slot item is null", "Body part id: ", _part.ID);
                return;
            }

            // The icon is created under _iconParent on first use and only reconfigured later. The
            // amount element is hidden and the hold action is turned off.
            if (_icon == null)
            {
                _icon = ResourceLoader.CreateIcon(_iconParent);
            }
            
            QLItemIcon.Config config = new QLItemIcon.Config
            {
                Item = item,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount,
                IconSize = _iconSize,
                OnItemSelected = OnSlotSelected,
                HoldActionEnabled = false
            };
            _icon.Set(config);
            
        }

        /// <summary>
        /// The deselect event goes out first, then the callback runs, and only then does this slot
        /// mark itself selected.
        /// </summary>
        private void OnSlotSelected(long itemID)
        {
            if (_part == null)
            {
                GLog.Error("_part is null in OnSlotSelected");
                return;
            }

            GameMaster.Events.Rise(GameEventType.DeselectBarberShopLooks, _part.BodyElement);
            if (_onPartSelectedDelegate != null)
            {
                _onPartSelectedDelegate.Invoke(_part.BodyElement, _part.ID);
            }
            IsSelected = true;
        }

        /// <summary>
        /// Returns 0 when no part has been assigned.
        /// </summary>
        public int GetPartId()
        {
            return _part != null ? _part.ID : 0;
        }
    }
}
