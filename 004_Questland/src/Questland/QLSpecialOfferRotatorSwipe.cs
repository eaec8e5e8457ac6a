/*
 * Turns a drag into a swipe event. The pointer position is read from Input.mousePosition when
 * dragging starts. When the drag ends, a horizontal travel larger than _swipeDistance (70 by
 * default) consumes the event and invokes _onSwipe, unless isEnabled is false. Vertical travel is
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Questland
{
    public class QLSpecialOfferRotatorSwipe : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private UnityEvent _onSwipe;
        [SerializeField]
        private float _swipeDistance = 70f;
        private Vector2 _startPosition;
        public bool isEnabled = true;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _startPosition = Input.mousePosition;

        }

        public void OnDrag(PointerEventData eventData)
        {

        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!isEnabled)
                return;

            if (Mathf.Abs(_startPosition.x - Input.mousePosition.x) > _swipeDistance)
            {
                eventData.Use();
                _onSwipe.Invoke();
            }
        }
    }
}
