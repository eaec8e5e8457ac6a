/*
 * Slides a panel's bottom edge toward one of two heights depending on whether an input field has
 * focus, and hides a chat button while the field is focused.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLInputWithScrollBehaviour : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _input;
        [SerializeField] private int _positionHiddenKeyboard;
        [SerializeField] private IntPlatformSetting _positionWithKeyboardVisible;
        [SerializeField] private float _namePanelMoveSpeed;
        [SerializeField] private RectTransform _panel;
        [SerializeField] private GameObject _openChatButton;
        /// <summary>
        /// Refreshed at the start of each Update for subclasses to read.
        /// </summary>
        protected bool InputIsFocused;

        protected virtual void Update()
        {
            InputIsFocused = _input.isFocused;

            // animate moving name panel
            Vector2 positionMin = _panel.offsetMin;
            // The focused height is a per-platform value, while the unfocused height is a single
            // integer.
            int targetPosition = (_input.isFocused == true ? _positionWithKeyboardVisible.Get() : _positionHiddenKeyboard);
            // The Lerp moves a fraction of the remaining gap each frame: with speed 10 at 60 fps,
            // about a sixth of the gap, easing out as it nears the target; a speed of 0 never
            // moves the panel.
            positionMin.y = Mathf.Lerp(positionMin.y, targetPosition, Time.deltaTime * _namePanelMoveSpeed);
            _panel.offsetMin = positionMin;

            // hide open chat buttons
            if (_openChatButton != null)
            {
                _openChatButton.ChangeActive(!InputIsFocused);
            }
        }
    }
}
