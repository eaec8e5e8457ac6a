/*
 * Forwards a UI pointer click to the assignable OnClick callback and does nothing when none is
 * set. The callback is dropped on destroy.
 */
using System;
using UnityEngine.EventSystems;

namespace Questland
{
    public class QLLink : ExtendedMonoBehaviour, IPointerClickHandler
    {
        public Action OnClick { get; set; }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            if (OnClick != null)
            {
                OnClick.Invoke();
            }
        }

        private void OnDestroy()
        {
            OnClick = null;
        }
    }
}
