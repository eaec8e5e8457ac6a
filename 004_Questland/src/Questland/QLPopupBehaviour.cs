/*
 * Alert popup that fills a title, a message and its serialized buttons from an AlertInfo passed to
 * Show. Each button press reports its AlertButtonType to the stored delegate and then hides the
 * popup through PopupManager.
 */
using TMPro;
using UnityEngine;
using Tornelia.Stone.Extensions;
using Tornelia.Stone;

namespace Questland
{
    public class QLPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _message;
        [SerializeField] private QLButtonLoader[] _buttons;
        [SerializeField] private RectTransform _grid;

        private AlertDelegate _delegate;

        public override TweenBase Show(object parameter)
        {
            if (parameter == null)
            {
                GLog.Warning("Alert popup parameter is null");
                // A null parameter still opens the popup, with the text and buttons left as they
                // were.
                return base.Show(null);
            }

            // Any other parameter type makes this cast throw. Content is filled and ShowAction is
            // invoked before the base show runs.
            AlertInfo alertInfo = (AlertInfo)parameter;
            Show(alertInfo);
            alertInfo.ShowAction?.Invoke();

            return base.Show(parameter);
        }

        protected override void Awake()
        {
            foreach (var button in _buttons)
            {
                // Buttons are moved under the grid once, in Awake, keeping their local layout
                // because worldPositionStays is false.
                button.transform.SetParent(_grid, false);
            }
            
            base.Awake();
        }

        private void Show(AlertInfo info)
        {
            if (_title != null)
            {
                _title.text = string.IsNullOrEmpty(info.Title) ? string.Empty : info.Title;
            }

            if (_message.text != null)
            {
                string message = string.Empty;
                // With both title and message set, the label shows the title at 120% size and a
                // taller line break before the message. With only one of them set, that one is
                // shown plain.
                if (!string.IsNullOrEmpty(info.Title) && !string.IsNullOrEmpty(info.Message))
                {
                    message =
                        $"<size=120%>{info.Title}<size=100%><line-height=150%>\n<line-height=100%>{info.Message}";
                }
                else if (!string.IsNullOrEmpty(info.Title))
                {
                    message = info.Title;
                }
                else if (!string.IsNullOrEmpty(info.Message))
                {
                    message = info.Message;
                }

                _message.text = message;
            }

            // Buttons beyond the length of info.Buttons are hidden. A color is applied only when
            // QLButtonColors has an entry at that index.
            for (int i = 0; i < _buttons.Length; i++)
            {
                if (info.Buttons == null)
                {
                    _buttons[i].gameObject.SetActive(false);
                }
                else if (i < info.Buttons.Length)
                {
                    _buttons[i].gameObject.SetActive(true);
                    _buttons[i].UpdateContent(info.Buttons[i]);

                    if (info.QLButtonColors != null && info.QLButtonColors.Length > i)
                    {
                        _buttons[i].SetColor(info.QLButtonColors[i]);
                    }
                }
                else
                {
                    _buttons[i].gameObject.SetActive(false);
                }
            }

            // Stored for the press handlers. A null delegate means a press only hides the popup.
            _delegate = info.AlertDelegate;
        }

        private void ButtonPressed(AlertButtonType type)
        {
            if (_delegate != null)
            {
                _delegate(type);
            }

			PopupManager.Instance.HidePopup(PopupType);
        }

		public void Button1Pressed()
		{
			ButtonPressed(AlertButtonType.Button1);
		}

		public void Button2Pressed()
		{
			ButtonPressed(AlertButtonType.Button2);
		}

		public void Button3Pressed() 
		{
			ButtonPressed(AlertButtonType.Button3);
		}
	}
}
