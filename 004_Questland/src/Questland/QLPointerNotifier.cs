/*
 * Raises two optional delegates on each pointer down on this object: first the parameterless one,
 * then the one taking the event data.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Questland
{
    public class QLPointerNotifier : MonoBehaviour, IPointerDownHandler
    {
        [HideInInspector]
        public Action<PointerEventData> OnPointerDownDataDelegate;

        [HideInInspector]
        public Action OnPointerDownDelegate;

        public void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDownDelegate?.Invoke();
            OnPointerDownDataDelegate?.Invoke(eventData);
        }
    }
}
