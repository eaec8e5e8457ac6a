/*
 * Checkbox view with two separate flags: IsActive (checked) and IsEnabled (interactable look). The
 * selected mark is visible only when both flags are true. Disabling fades the background, the
 * check image and the label to a shared alpha.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLCheckbox : MonoBehaviour
    {
        #region Private fields
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _checkboxImage;
        [SerializeField] private GameObject _selected;
        [SerializeField] private TextMeshProUGUI _text;

        private bool _isActive;
        /// <summary>
        /// Starts as true, and the IsEnabled setter returns early when the value is unchanged. So
        /// SetCorrectColor first runs when IsEnabled is set to false, and the images keep their
        /// scene alpha until then.
        /// </summary>
        private bool _isEnabled = true;
        #endregion

        #region Constants
        private const float DISABLED_ALPHA = 0.4f;
        #endregion

        #region Properties
        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                
                _isEnabled = value;
                SetCorrectColor();
                // Re-evaluated here so that re-enabling a checked box shows its mark again.
                _selected.ChangeActive(_isActive && _isEnabled);
            }
        }        
        
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                {
                    return;
                }
                
                _isActive = value;
                // The new active state updates the mark. Changing IsEnabled later also
                // shows or hides it again.
                _selected.ChangeActive(_isActive && _isEnabled);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Alpha is 1 when enabled and DISABLED_ALPHA (0.4) when disabled. The null checks run in
        /// order and each one returns, so a missing background image leaves the checkbox image and
        /// the text untouched.
        /// </summary>
        private void SetCorrectColor()
        {
            var alpha = _isEnabled ? 1f : DISABLED_ALPHA;

            if (_backgroundImage == null)
            {
                Log.Message(MessageType.Warning, "checkbox background image is null");
                return;
            }
            _backgroundImage.SetAlpha(alpha);

            if (_checkboxImage == null)
            {
                Log.Message(MessageType.Warning, "checkbox image is null");
                return;
            }
            _checkboxImage.SetAlpha(alpha);

            if (_text == null)
            {
                Log.Message(MessageType.Warning, "checkbox text is null");
                return;
            }
            _text.SetAlpha(alpha);
        }
        #endregion
    }
}
