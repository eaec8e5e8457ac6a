/*
 * Replaces a TextMeshPro input field's caret with a separate text element that sits after the last
 * rendered character and blinks. Start makes the built-in caret fully transparent. Update then
 * moves the custom caret, shows it only while the field has focus, and switches its alpha on and
 * off about three times a second.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLCustomCarret : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _input;
        [SerializeField] private TextMeshProUGUI _carret;
        [SerializeField] private Vector3 _carretOffset;
        private bool _carretVisible = true;

        private void Start()
        {
            _input.customCaretColor = true;
            // A fully transparent colour hides the native caret while the input field keeps
            // handling input as usual.
            _input.caretColor = new Color(0f, 0f, 0f, 0f);
        }

        private void Update()
        {
            if ((_input == null) || (_input.textComponent == null))
            {
                EnableCarret(false);
                return;
            }
            
            TMP_TextInfo textInfo = _input.textComponent.textInfo;
            // With no rendered characters there is nothing to anchor the caret to, so it is
            // hidden.
            if ((textInfo == null) || (textInfo.characterCount == 0))
            {
                EnableCarret(false);
                return;
            }
            
            // For the text "ab" the caret sits at the bottom-right corner of 'b', shifted by the
            // serialized offset.
            _carret.rectTransform.localPosition = textInfo.characterInfo[textInfo.characterCount - 1].bottomRight + _carretOffset;
            // Focus turns the component on or off, while blinking only changes the alpha.
            _carret.enabled = _input.isFocused;
            
            // blinking
            if (Mathf.RoundToInt(Time.time * 3f) % 2 == 1)
            {
                // The phase comes from rounding Time.time * 3: at 0.4 s, 1.2 rounds to 1 (odd), so
                // the caret is hidden; at 0.7 s, 2.1 rounds to 2, so it is shown.
                if (_carretVisible)
                {
                    EnableCarret(false);
                }
            }
            else
            {
                if (_carretVisible == false)
                {
                    EnableCarret(true);
                }
            }
        }

        private void EnableCarret(bool enable)
        {
            if (_carret == null)
            {
                return;
            }
            
            Color color = _carret.color;
            // Only the alpha changes, so the colour set on the text element is kept; the flag
            // means Update writes the colour only when visibility changes.
            color.a = (enable == true) ? 1 : 0;
            _carret.color = color;
            _carretVisible = enable;
        }
    }
}
