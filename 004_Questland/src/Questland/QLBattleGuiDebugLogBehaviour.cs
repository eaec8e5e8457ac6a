/*
 * Battle GUI behaviour that holds inspector references for a debug log panel (text container,
 * entry template, entries parent, button and scroll rect) and exposes public Toggle and
 * clipboard-copy entry points.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLBattleGuiDebugLogBehaviour : QLBattleGuiBehaviour {
        [SerializeField] private GameObject _textContainer;
        [SerializeField] private QLDebugLogEntryBehaviour _logEntry;
        [SerializeField] private Transform _logsParent;
        [SerializeField] private GameObject _button;
        [SerializeField] private ScrollRect _scrollRect;

        public void Toggle() {
        }

        public void CopyToClipboardAll() {
        }

        public void CopyToClipboardInit() {
        }
    }
}
