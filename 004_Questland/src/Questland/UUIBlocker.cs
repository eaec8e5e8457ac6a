/*
 * Implements screen-wide blocker overlays. Each instance registers with InputBlocker on Awake,
 * stores itself in the static slot for its type, and hides its GameObject. The static Enable,
 * SetSortingOrder and IsBlockerActive calls look up the blocker by type, so a later instance of
 * the same type replaces the earlier one.
 */
using UnityEngine;

namespace Questland
{
    public class UUIBlocker : MonoBehaviour
    {
        [SerializeField]
        private UUIBlockerType _type;

        private Canvas _canvas;

        private static UUIBlocker _popupBlocker;
        private static UUIBlocker _inputBlocker;
        private static UUIBlocker _tutorialBlocker;

        protected void Awake()
        {
            _canvas = GetComponent<Canvas>();
            InputBlocker.RegisterBlocker(_type, this);
            switch (_type)
            {
                case UUIBlockerType.Popup:
                    _popupBlocker = this;
                    break;
                case UUIBlockerType.Input:
                    _inputBlocker = this;
                    break;
                case UUIBlockerType.Tutorial:
                    _tutorialBlocker = this;
                    break;
            }
            // Starts hidden and appears only when Enable turns it on.
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            // The static slot still holds the destroyed object. Unity's overloaded null check
            // treats it as null, so later static calls skip it as if no blocker were registered.
            InputBlocker.UnregisterBlocker(_type);
        }

        private static UUIBlocker GetBlocker(UUIBlockerType type)
        {
            switch (type)
            {
                case UUIBlockerType.Popup:
                    return _popupBlocker;
                case UUIBlockerType.Input:
                    return _inputBlocker;
                case UUIBlockerType.Tutorial:
                    return _tutorialBlocker;
                default:
                    return null;
            }
        }

        public static void Enable(UUIBlockerType type, bool enable)
        {
            var blocker = GetBlocker(type);
            if (blocker != null)
            {
                blocker.gameObject.SetActive(enable);
            }
            else
            {
                Log.Message(MessageType.Warning, "NULL");
            }
        }

        public static void SetSortingOrder(UUIBlockerType type, int order)
        {
            var blocker = GetBlocker(type);
            if (blocker != null)
            {
                blocker._canvas.sortingOrder = order;
            }
        }

        public static bool IsBlockerActive(UUIBlockerType type)
        {
            var blocker = GetBlocker(type);
            // Also false when no blocker of this type has run Awake yet.
            return blocker != null && blocker.gameObject.activeSelf;
        }

        public void CloseCurrentPopup()
        {
            // While any tutorial is running, taps on the blocker do not close popups.
            if (QLTutorialManager.Instance != null && QLTutorialManager.Instance.IsAnyTutorialActive())
            {
                return;
            }
            PopupManager.Instance.OnClickPopupManagerInputBlocker();
        }
    }
}
