/*
 * Updates a battle event craft button every frame. While the craft provider is active, the blocker
 * switch is on and the timer is hidden. Otherwise, if a craft timer is enabled, it shows a timer
 * icon followed by the time left until crafting starts. A click only does something while the
 * provider is active: it opens the event craft challenge place with the event's craft tab
 * preselected.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class CraftProviderButton : MonoBehaviour
    {
        /// <summary>
        /// The first placeholder takes the timer icon string and the second the formatted time.
        /// </summary>
        private const string TIMER_FORMAT = "{0} {1}";
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private SwitchBehaviour _blocker;
        private int _secondsLeft;
        private void Update()
        {
            if (GameMaster.World.BattleEvent.IsCraftButtonProviderActive())
            {
                _blocker.Value = true;
                _timer.gameObject.Deactivate();
                return;
            }
            _blocker.Value = false;


            var timerEnabled = GameMaster.World.BattleEvent.IsCraftTimerEnabled();
            if (!timerEnabled)
            {
                _timer.gameObject.Deactivate();
                return;
            }


            var seconds = GameMaster.World.BattleEvent.GetSecondsLeftTillCraftStart();
            // The text is rebuilt only when the second count changes, so no new string is
            // formatted on frames with the same value.
            if (seconds == _secondsLeft)
            {
                return;
            }
            _secondsLeft = seconds;

            _timer.gameObject.Activate();
            _timer.text = string.Format(TIMER_FORMAT, QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(seconds));
        }

        public void OnClick()
        {
            if(!GameMaster.World.BattleEvent.IsCraftButtonProviderActive())
            {
                return;
            }
            // This static field is set before the place switch and carries the tab id to scroll
            // to.
            CraftChallengesMainPanelBehaviour.TabIdToScroll = GameMaster.World.BattleEvent.CraftTabId;
            GameMaster.Switcher.GoToPlace(Place.EventChallengeCraft4);
        }
    }
}
