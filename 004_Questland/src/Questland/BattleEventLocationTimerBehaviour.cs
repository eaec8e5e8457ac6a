/*
 * Drives two countdown labels for the event location mode every frame: one counts down to the
 * mode's start, the other to its end. The start timer shows only while the mode has not begun. The
 * end timer shows only once the mode has begun and is not finished, and only while the start
 * switch is off. Both labels share _secondsLeft, so text is rebuilt only when the second count
 * changes. The end label turns _endingColor once no more than _secondsWithRedColor seconds remain.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland
{
    public class BattleEventLocationTimerBehaviour : MonoBehaviour
    {
        [SerializeField]
        SwitchBehaviour _eventLocationEndTimerIsActive;
        [SerializeField]
        TextMeshProUGUI _endTimer;
        [SerializeField]
        SwitchBehaviour _eventLocationStartTimerIsActive;
        [SerializeField]
        TextMeshProUGUI _startTimer;
        /// <summary>
        /// Last second count written to a label, shared by both timers. In a steady state only one
        /// of them gets past its guards.
        /// </summary>
        int _secondsLeft;
        [SerializeField]
        Color _endingColor = Color.red;
        [SerializeField]
        Color _normalColor = Color.white;
        /// <summary>
        /// 24 hours in seconds (86400). With 90000 seconds left the end label stays _normalColor;
        /// at 86400 or fewer it turns _endingColor.
        /// </summary>
        [SerializeField] int _secondsWithRedColor = 1 * 60 * 60 * 24;
        private const string TIMER_FORMAT = "{0} {1}";
        private const string TIMER_END_STRING = "I_ENDS_IN_TIMER";
        private const string TIMER_START_STRING = "I_EVENT_START_IN_TIMER";
        void Update()
        {
            // The end timer runs first, so it reads the start switch as the previous frame's
            // UpdateToStartTimer left it.
            UpdateToEndTimer();
            UpdateToStartTimer();
        }
        void UpdateToStartTimer()
        {
            if (_eventLocationStartTimerIsActive == null)
            {
                return;
            }
            if (_startTimer == null || GameMaster.World.BattleEvent == null || !GameMaster.World.BattleEvent.IsBattleEventReceived())
            {
                _eventLocationStartTimerIsActive.Value = false;
                return;
            }
            var eventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation, true);
            if (eventMode == null || eventMode.HaveStarted)
            {
                _eventLocationStartTimerIsActive.Value = false;
                return;
            }
            _eventLocationStartTimerIsActive.SetValue(true, true);
            var value = eventMode.SecondsLeftToStart();
            // Same second as the last update: localisation and formatting are skipped.
            if (value == _secondsLeft)
            {
                return;
            }
            _secondsLeft = value;
            // The timer icon and the formatted time are joined by TIMER_FORMAT and passed as the
            // argument of the localised start text.
            _startTimer.text = Lexicon.GetByTextTag(TIMER_START_STRING, string.Format(TIMER_FORMAT, QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(_secondsLeft)));
        }
        void UpdateToEndTimer()
        {
            if (_eventLocationEndTimerIsActive == null)
            {
                return;
            }
            // A visible start countdown means the mode has not begun, so the end countdown is
            // hidden.
            if (_eventLocationStartTimerIsActive != null && _eventLocationStartTimerIsActive.Value)
            {
                _eventLocationEndTimerIsActive.Value = false;
                return;
            }

            if (_endTimer == null || GameMaster.World.BattleEvent == null || !GameMaster.World.BattleEvent.IsBattleEventReceived())
            {
                _eventLocationEndTimerIsActive.Value = false;
                return;
            }
            var eventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.EventLocation);
            if (eventMode == null || eventMode.IsFinished || !eventMode.HaveStarted)
            {
                _eventLocationEndTimerIsActive.Value = false;
                return;
            }
            _eventLocationEndTimerIsActive.SetValue(true, true);
            var value = eventMode.SecondsLeftToEnd();
            if (value == _secondsLeft)
            {
                return;
            }
            _secondsLeft = value;
            // The comparison is inclusive: exactly _secondsWithRedColor seconds left already uses
            // _endingColor.
            var color = _secondsLeft <= _secondsWithRedColor ? _endingColor : _normalColor;
            _endTimer.text = Lexicon.GetByTextTag(TIMER_END_STRING, string.Format(TIMER_FORMAT, QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(_secondsLeft)));
            if (_endTimer.color != color)
            {
                _endTimer.color = color;
            }
        }
    }
}
