/*
 * Shows a maintenance countdown and returns to the loading screen when it ends. Each frame Update
 * reads the Maintenance timer. At every 15-second mark of the countdown it sends a ping, and
 * reloads early if the server reports no maintenance time left. Title and info texts are set again
 * when the language changes.
 */
using Tornelia.Stone;
using Tornelia.Stone.Network;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLMaintenancePanelBehaviour : GenericPanel
    {
        private const string TAG_T_MAINTENANCE_TITLE = "T_MAINTENANCE_TITLE";
        private const string TAG_I_MAINTENANCE_INFO = "I_MAINTENANCE_INFO";
        private const string TAG_I_MAINTENANCE_TIMER = "I_MAINTENANCE_TIMER";
        private const string TAG_I_MAINTENANCE_RELOADING = "I_MAINTENANCE_RELOADING";

        private const int REQUEST_SECONDS_DELAY = 15;

        /// <summary>
        /// Seconds value at the last ping, so each 15-second mark sends at most one ping even
        /// though Update runs many frames within that second.
        /// </summary>
        private int _lastCheck;

        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _info;
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private TextMeshProUGUI _time;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void OnDisable()
        {
            Timer.RemoveTimer(TimerType.Maintenance);
            base.OnDisable();
        }

        protected void Update()
        {
            var secondsLeft = Timer.GetSecondsLeft(TimerType.Maintenance);

            if (secondsLeft <= 0)
            {
                GameMaster.Switcher.ShowLoadingScreen();
                return;
            }

            // Example: at 45 seconds left, the first frame with no request in progress pings and
            // stores 45; later frames in that second skip because _lastCheck equals 45.
            if (secondsLeft % REQUEST_SECONDS_DELAY == 0)
            {
                if (GameMaster.Network.IsRequestInProgress() == false)
                {
                    if (_lastCheck == 0 || _lastCheck > 0 && _lastCheck != secondsLeft)
                    {
                        _lastCheck = secondsLeft;
                        GameMaster.Network.SendRequest(new PingRequest(), (PingRequest request) =>
                        {
                            // A ping reply reporting zero maintenance time ends the wait early,
                            // before the local timer runs out.
                            if (HTTPRequest.MaintenanceTimeLeftSec == 0)
                            {
                                Timer.RemoveTimer(TimerType.Maintenance);
                                GameMaster.Switcher.ShowLoadingScreen();
                            }
                        });
                    }
                }
            }

            _time.text = secondsLeft > 0 ? StringFormatter.Clock(secondsLeft) : Lexicon.GetByTextTag(TAG_I_MAINTENANCE_RELOADING);
        }

        protected override void UpdateLocalization()
        {
            _title.text = Lexicon.GetByTextTag(TAG_T_MAINTENANCE_TITLE);
            _info.text = Lexicon.GetByTextTag(TAG_I_MAINTENANCE_INFO);
            _timer.text = Lexicon.GetByTextTag(TAG_I_MAINTENANCE_TIMER);

            base.UpdateLocalization();
        }
    }
}
