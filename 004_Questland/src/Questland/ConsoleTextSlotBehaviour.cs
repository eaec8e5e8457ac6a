/*
 * Sizes one line of console output to fit its text. SetMessage sets the text and a provisional
 * height. The next two LateUpdate calls then read the rendered text bounds and apply that height
 * to the layout element and to both rect transforms.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class ConsoleTextSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private LayoutElement _layout;
        [SerializeField]
        private TextMeshProUGUI _text;

        private RectTransform _rect;
        private RectTransform _textRect;

        private int _update;

        public void SetMessage(string message)
        {
            if (_rect == null)
            {
                _rect = GetComponent<RectTransform>();
            }

            if (_textRect == null)
            {
                _textRect = _text.GetComponent<RectTransform>();
            }

            _text.text = message;
            _text.ForceMeshUpdate();

            // A rough first height based on character count, which LateUpdate replaces with the
            // measured height.
            _layout.preferredHeight = message.Length;
            // The measurement is repeated over the next two LateUpdate calls.
            _update = 2;
        }

        private void LateUpdate()
        {
            if (_update <= 0)
            {
                return;
            }

            --_update;
            var textHeight = _text.bounds.size.y;
            _layout.preferredHeight = textHeight;
            _rect.SetUIHeight(textHeight);
            _textRect.SetUIHeight(textHeight);
        }
    }
}
