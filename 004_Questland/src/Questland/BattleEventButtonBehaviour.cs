/*
 * Keeps a battle event button's blocker and countdown label in step with the battle event, polling
 * every frame. While any mode is available the blocker is off. Otherwise the label shows a timer
 * icon and the seconds until the first mode begins, rebuilt only when that number changes.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;

namespace Questland
{
    public class BattleEventButtonBehaviour : MonoBehaviour
    {
        private const string TIMER_FORMAT = "{0} {1}";
        
        [SerializeField] TextMeshProUGUI _timer;
        [SerializeField] SwitchBehaviour _blocker;
        
        private int _secondsLeft;

        private void Update()
        {
            var isAvailable = GameMaster.World.BattleEvent.IsAnyGameModeCurrentlyAvailable();
            if (isAvailable)
            {
                _blocker.Value = false;
                return;
            }

            var secondsLeft = GameMaster.World.BattleEvent.GetSecondsLeftTillFirstModeBegin();
            // _secondsLeft starts at 0 and is not updated while a mode is available, so an
            // unchanged value skips both the blocker and the label work.
            if (secondsLeft == _secondsLeft)
                return;

            _secondsLeft = secondsLeft;

            // A countdown that has reached zero or gone negative drops the blocker even before the
            // event reports a mode as available.
            if (secondsLeft <= 0)
            {
                _blocker.Value = false;
                return;
            }

            _blocker.Value = true;
            _timer.gameObject.Activate();
            _timer.text = string.Format(TIMER_FORMAT, QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(secondsLeft));
        }
        
        public void Setup()
        {
            gameObject.ChangeActive(true);
        }
    }
}
