/*
 * Combines the daily spend and daily top-up sub-events into one tab entry, looking each one up by
 * type from the world every time it is read. Setup and SetScrollToDrag forward to both child
 * panels. Update replaces the base expiry check with one that also counts down to the daily reset
 * and updates every reset label. It fades in the ended blocker once, when either the tab expires
 * or the countdown reaches zero.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class SpendAndTopupBehaviour : QLNewSubEventBehaviour
    {
        [SerializeField]
        private NewSpendPremiumEvent _topupDaily = null;
        [SerializeField]
        private NewSpendPremiumEvent _spendDaily = null;
        [SerializeField] 
        private TextMeshProUGUI[] _dailyResetTimers;

        private int _lastCalculatedSeconds;

        private SubEvent SpendDaily => GameMaster.World.EventNew.GetSubEventByType(SubeventType.SpendPremiumDaily);
        private SubEvent TopupDaily => GameMaster.World.EventNew.GetSubEventByType(SubeventType.TopupPremiumDaily);
        

        public override void Setup(SubEvent subEvent)
        {
            base.Setup(subEvent);
            
            _spendDaily.Setup(SpendDaily);
            _topupDaily.Setup(TopupDaily);
            
            _spendDaily.SetCanvasGroupVisible();
            _topupDaily.SetCanvasGroupVisible();
        }

        /// <summary>
        /// The base version is not called, so only the two child panels are linked to the outer
        /// scroll, not this panel's own ScrollRectEx.
        /// </summary>
        public override void SetScrollToDrag(ScrollRectEx horizontallScroll, ScrollRectSnap horizontalSnap)
        {
            _spendDaily.SetScrollToDrag(horizontallScroll, horizontalSnap);
            _topupDaily.SetScrollToDrag(horizontallScroll, horizontalSnap);
        }

        /// <summary>
        /// Turns the base Update into a no-op, so only the logic below runs.
        /// </summary>
        protected override bool UseNewSubEventUpdate() => false;

        protected override void Update()
        {
            base.Update();
            
            // Once the panel has ended, the timer labels are no longer refreshed.
            if (_hasEnded || EventTab == null)
            {
                return;
            }
            
            // The label shows whichever comes first. With 5000 s left in the event and 1200 s to
            // the daily reset, it shows 1200 s.
            int seconds = Mathf.Min(GameMaster.World.EventNew.GetSecondsLeft(), Timer.GetSecondsLeft(TimerType.DailyFeaturesReset));

            // Labels are rewritten only when the whole-second value changes, not every frame.
            if (seconds != _lastCalculatedSeconds)
            {
                _lastCalculatedSeconds = seconds;
                for (int i = 0, count = _dailyResetTimers.Length; i < count; i++)
                {
                    TextMeshProUGUI textMeshProUGUI = _dailyResetTimers[i];
                    textMeshProUGUI.text = Lexicon.GetByTextTag("I_SUBEVENT_DAILY_TIMER", StringFormatter.TimeWithSymbols(seconds));
                }
            }

            if (_subEventEndedBlocker == null)
            {
                return;
            }
            
            if (!EventTab.IsExpired && seconds > 0 && _subEventEndedBlocker.IsActive())
            {
                _subEventEndedBlocker.Disable();
            }

            // While the tab is live and time remains, the blocker stays hidden. Otherwise it is
            // faded in once.
            if (!EventTab.IsExpired && seconds > 0)
            {
                return;
            }

            if (EventTab.IsExpired || seconds <= 0)
            {
                if (!_hasEnded)
                {
                    _hasEnded = true;
                    FadeInBlocker();
                }
            }
        }
    }
}
