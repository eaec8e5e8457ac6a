/*
 * Works as press-and-hold info: pressing shows the intensity info popup if it is not already
 * visible, and releasing the pointer hides it.
 */
using UnityEngine.EventSystems;

namespace Questland {
    public class QLIntensityInfoBehaviour : ExtendedMonoBehaviour, IPointerUpHandler, IPointerDownHandler {
        public void OnPointerUp(PointerEventData eventData) {
            PopupManager.Instance.HidePopup(PopupType.IntensityInfo);
        }

        public void OnPointerDown(PointerEventData eventData) {
            if (PopupManager.Instance.IsPopupVisible(PopupType.IntensityInfo)) return;
            PopupManager.Instance.ShowPopup(PopupType.IntensityInfo, null, null, null);
        }
    }
}
