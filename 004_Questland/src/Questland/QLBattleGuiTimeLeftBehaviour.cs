/*
 * Each frame, reads the seconds left on the battle fight timer and, once the value falls between 0
 * and _secondsToStart, writes it to the label and turns on the animator's showing flag.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLBattleGuiTimeLeftBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _label;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private int _secondsToStart;

        private const string SHOW = "showing";

        private int _showingSeconds;

        private void Update()
        {
            int secondsLeft = Timer.GetSecondsLeft(TimerType.BattleFight);
            // The text is only rewritten when the second changes. Because _showingSeconds starts
            // at 0, a first reading of 0 makes no change.
            if (secondsLeft != _showingSeconds)
            {
                _showingSeconds = secondsLeft;
                // Example: with _secondsToStart at 10, a value of 10 down to 0 shows the
                // countdown, while 11 or a negative value leaves the label untouched.
                if (_showingSeconds >= 0 && _showingSeconds <= _secondsToStart)
                {
                    _label.text = StringFormatter.Stopper(_showingSeconds);
                    _animator.SetBool(SHOW, true);
                }
            }
        }
    }
}
