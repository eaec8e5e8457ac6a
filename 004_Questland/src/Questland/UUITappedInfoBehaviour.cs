/*
 * Whenever enabled, shows localized info text from a tag and resets the switch to its default
 * without animation. SwitchOnOff toggles the switch with animation.
 */
using UnityEngine;
using TMPro;

namespace Questland
{
    public class UUITappedInfoBehaviour : MonoBehaviour
    {
        [SerializeField]
        private SwitchBehaviour _switch;

        [SerializeField]
        private string _infoTag;

        [SerializeField]
        private TextMeshProUGUI _text;

        [SerializeField]
        private bool _defaultValue;

        private void OnEnable()
        {
            _text.text = Lexicon.GetByTextTag(_infoTag);
            _switch.SetValue(_defaultValue, false);
        }

        public void SwitchOnOff()
        {
            _switch.SetValue(!_switch.Value, true);
        }
    }
}
