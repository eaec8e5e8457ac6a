/*
 * Enables an info button only when the world's qmark lookup for the stored type and name returns
 * an entry with a non-empty description. Clicking the button opens the qmark description popup for
 * that type and name. SetupType stores the identity and re-checks at once, and OnEnable re-checks
 * it.
 */
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLQmarkButtonBehaviour : MonoBehaviour
    {
        private QmarkType _qmarkType;
        private string _qmarkName;

        private Button _button;
        private void OnEnable()
        {
            CheckVisibility();
        }

        private void CheckVisibility()
        {
            Qmark qmark = GameMaster.World.Qmarks.Get(_qmarkType, _qmarkName);
            bool hasDescription = qmark != null && !string.IsNullOrEmpty(qmark.Description);

            // The Button is fetched lazily because SetupType may call this before or after
            // OnEnable.
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            if (_button != null)
            {
                _button.interactable = hasDescription;
            }
        }

        public void SetupType(QmarkType type, string qmarkName)
        {
            _qmarkType = type;
            _qmarkName = qmarkName;
            CheckVisibility();
        }

        public void OnClickInfoButton()
        {
            // An unknown type together with an empty name leaves nothing to identify a qmark by.
            if(_qmarkType ==  QmarkType.Unknown && string.IsNullOrEmpty(_qmarkName))
            {
                //nothing to show, return
                return; 
            }

            var config = new QLQmarkPopupBehaviour.Config { QmarkTypeToShow = _qmarkType, QmarkName = _qmarkName };
            PopupManager.Instance.ShowPopup(PopupType.QmarkDescription, config);
        }
    }
}
