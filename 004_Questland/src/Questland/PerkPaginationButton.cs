/*
 * Page button that reports its Level to a callback. Set stores the callback, rewires the button
 * and writes Level into every label, so Level must be assigned before Set is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland
{
    public class PerkPaginationButton : MonoBehaviour
    {
        public int Level;
        private Action<int> _onClick;

        public SwitchBehaviour IsActive;
        public SwitchBehaviour IsLastSlot;

        [SerializeField] private Button _button;
        [SerializeField] private TextMeshProUGUI[] _lvlLabels;

        public void Set(Action<int> action)
        {
            _onClick = action;
            // Old listeners are removed first so calling Set again does not make one click fire
            // the callback more than once.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(OnClickButton);
            
            for (int i = 0, len = _lvlLabels.Length; i < len; i++)
            {
                var label = _lvlLabels[i];
                label.text = Level.ToString();
            }
        }

        public void OnClickButton()
        {
            // Clicks before Set has been called are ignored.
            if (_onClick != null)
            {
                _onClick(Level);
            }
        }
    }
}
