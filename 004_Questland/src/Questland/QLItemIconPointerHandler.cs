/*
 * Forwards pointer down and up events on this object to the assigned QLItemIcon, so the icon
 * reacts to presses here.
 */
using UnityEngine.EventSystems;

namespace Questland
{
    public class QLItemIconPointerHandler : UnityEngine.MonoBehaviour, IPointerUpHandler, IPointerDownHandler
    {
        [UnityEngine.SerializeField] private QLItemIcon _icon;

        public void OnPointerDown(PointerEventData eventData)
        {
			_icon.OnPointerDown(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
			_icon.OnPointerUp(eventData);
        }
    }
}
