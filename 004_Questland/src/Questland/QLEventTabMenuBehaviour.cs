/*
 * Shows the remaining time of an event tab and hosts the bottom buttons of its sub events. Setup
 * must hand it the tab before the timer shows anything, and Update rebuilds the label only when
 * the whole-second count changes. InsertButton keeps one button per sub event type under the
 * horizontal layout.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLEventTabMenuBehaviour : ExtendedMonoBehaviour
    {
        [Header("Time Counting")]
        [SerializeField] private TextMeshProUGUI _timerLabel;
        [SerializeField] private CanvasGroup     _timerCanvasGroup;

        [Header("Horizontal Layout")]
        [SerializeField] private RectTransform _parentForButtons;

        private EventTab _eventTab;
        private          bool _isActive;
        private          int                      _lastTimerSeconds;
        [SerializeField] private int              _secondsWithRedColor = 3600;
        [SerializeField] private Color            _endingColor         = Color.red;
        [SerializeField] private Color            _normalColor         = Color.white;

        private readonly Dictionary<SubeventType, QLEventBottomButtonBehaviour> _insertedButtons = new Dictionary<SubeventType, QLEventBottomButtonBehaviour>();

        public void Setup(EventTab tab)
        {
            _eventTab = tab;
        }

        private void Update()
        {
            // With no tab or during a noob week the label is cleared once; later frames return at
            // the next check.
            if (_eventTab == null || _eventTab.HasNoobWeek)
            {
                if (_timerLabel.text != string.Empty)
                {
                    _timerLabel.text = string.Empty;
                    return;
                }
            }
            if (_eventTab == null || _eventTab.HasNoobWeek)
            {
                return;
            }
            // Seconds are truncated to an int and compared with the last shown value, so the text
            // is rebuilt at most once per second.
            var seconds = (int)_eventTab.SecondsLeft;
            if (_lastTimerSeconds == seconds)
            {
                return;
            }
            _lastTimerSeconds = seconds;
            if (_lastTimerSeconds <= 0)
            {
                _timerLabel.text = Lexicon.GetByTextTag("I_SUBEVENT_ENDED");
                return;
            }
            // The text turns to the ending color once at most _secondsWithRedColor are left (3600
            // by default), while the timer icon keeps the normal color.
            Color color = seconds <= _secondsWithRedColor ? _endingColor : _normalColor;
            _lastTimerSeconds   = seconds;
            _timerLabel.text    = QLTextIconGetter.GetIconString(QLTextIconType.Timer, _normalColor) + $" {StringFormatter.TimeWithSymbols(_lastTimerSeconds)}";
            if (_timerLabel.color != color)
            {
                _timerLabel.color = color;
            }
        }

        public void InsertButton(QLEventBottomButtonBehaviour button, SubEvent sub, int sortingOrder)
        {
            if (button == null)
            {
                return;
            }
            // The same object again is only moved to sortingOrder; a different button for the same
            // type destroys the old one before the new one is placed.
            if (_insertedButtons.TryGetValue(sub.Type, out var insertedButton) && insertedButton != null)
            {
                if (insertedButton.gameObject == button.gameObject)
                {
                    insertedButton.transform.SetSiblingIndex(sortingOrder);

                    return;
                }
                Destroy(insertedButton.gameObject);
                _insertedButtons.Remove(sub.Type);
            }
            button.transform.SetParent(_parentForButtons);
            button.transform.localScale    = Vector3.one;
            button.transform.localPosition = Vector3.zero;
            _insertedButtons[sub.Type]     = button;
            button.transform.SetSiblingIndex(sortingOrder);
        }
    }
}
