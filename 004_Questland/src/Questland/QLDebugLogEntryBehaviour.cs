/*
 * Shows one debug log line in a TextMeshPro label and writes an empty string when the log is null
 * or empty.
 */
using TMPro;
using UnityEngine;

namespace Questland {
    public class QLDebugLogEntryBehaviour : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI _text;

        public void Setup(string log) {
            _text.text = string.IsNullOrEmpty(log) ? string.Empty : log;
        }
    }
}
