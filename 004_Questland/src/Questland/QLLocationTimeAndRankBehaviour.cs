/*
 * Base widget that shows a countdown timer and the player's ranking place. All its data comes from
 * virtual hooks that subclasses override; the base versions return 0 or false and do nothing. Each
 * frame, Update picks the start timer if active, else the end timer, else hides the timer; the end
 * timer turns _endingColor once at most _secondsWithRedColor seconds remain. UpdateRanking runs
 * from CustomOnEnable. The first time no request timestamp is stored, it shows the rank from init
 * data; afterwards it requests rankings at most once per SecondsBetweenWorldScreenRankingReload.
 * _isEndTimerDisabled, set by Update, hides the ranking while the end timer is not running.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLLocationTimeAndRankBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private string _timerFormat;

        [SerializeField] private string _endTimerTag;
        [SerializeField] private string _startTimerTag;
        [SerializeField] private TextMeshProUGUI _timer;
        [SerializeField] private GameObject _timerPanel;

        [Header("Ranking")]
        [SerializeField] private GameObject _rankingPanel;
        [SerializeField] private TextMeshProUGUI _rankingText;

        [SerializeField] private Color _endingColor = Color.red;
        [SerializeField] private Color _normalColor = Color.white;
        /// <summary>
        /// The default is one day, 86400 seconds.
        /// </summary>
        [SerializeField] private int _secondsWithRedColor = 60 * 60 * 24;

        private int _secondsLeft;
        /// <summary>
        /// Moment, in Timer.Timestamp units, from which a new ranking request may be sent. A value
        /// of 0 means nothing is scheduled yet.
        /// </summary>
        private double _nextUpdateTimestamp;
        /// <summary>
        /// Blocks a second ranking request while one is pending.
        /// </summary>
        private bool _rankingRequestWasSend;
        private bool _initRankingDataWasUsed;
        private bool _isEndTimerDisabled;
        private int _lastPlaceInRanking;

        private void Update()
        {
            // The start timer takes priority when both timers report active.
            if (IsStartTimerActive())
            {
                UpdateTimer(false);
            }
            else if (IsEndTimerActive())
            {
                UpdateTimer(true);
            }
            else
            {
                _timerPanel.Deactivate();
                _timer.gameObject.Deactivate();
                _isEndTimerDisabled = true;
            }
        }

        private void UpdateTimer(bool isEndTimer)
        {
            var newSecondsLeft = isEndTimer ? GetSecondsLeftToEnd() : GetSecondsLeftToStart();
            _isEndTimerDisabled = !isEndTimer;

            // This runs on every frame while the countdown is at or below zero, so an override has
            // to ignore repeats, as the boss challenge override does with its flag.
            if (newSecondsLeft <= 0)
            {
                SendRequest();
            }

            // Text, color and activation are redone only when the whole-second count changes, not
            // on every frame.
            if (_secondsLeft == newSecondsLeft)
            {
                return;
            }

            _secondsLeft = newSecondsLeft;
            ChangeTimerColor(_secondsLeft, isEndTimer);
            _timer.text = FormatTimerText(isEndTimer ? _endTimerTag : _startTimerTag, _timerFormat, _secondsLeft);
            _timer.gameObject.Activate();
            _timerPanel.Activate();
        }

        private string FormatTimerText(string timerTag, string timerFormat, int secondsLeft)
        {
            // The format receives the timer icon as {0} and the formatted remaining time as {1}.
            // The result is passed as an argument to the lexicon tag.
            return Lexicon.GetByTextTag(timerTag, string.Format(timerFormat, QLTextIconGetter.GetIconString(QLTextIconType.Timer),
                StringFormatter.TimeWithSymbols(secondsLeft, false, false, false, false)));
        }

        private void ChangeTimerColor(int secLeft, bool isEndTimer)
        {
            // Red applies only to the end timer. With the one-day default, 3600 seconds left shows
            // _endingColor, while 90000 shows _normalColor.
            var newColor = isEndTimer && secLeft <= _secondsWithRedColor ? _endingColor : _normalColor;
            if (_timer.color != newColor)
            {
                _timer.color = newColor;
            }
        }

        private void UpdateRankingPanel(int place)
        {
            // A positive place is written only when it changed, and 0 or less hides the panel. The
            // new place is stored in either case.
            if (place > 0 && place != _lastPlaceInRanking)
            {
                _rankingPanel.Activate();
                _rankingText.text = "#" + place;
            }
            else if (place <= 0)
            {
                _rankingPanel.Deactivate();
            }
            _lastPlaceInRanking = place;
        }

        private void UpdateRanking()
        {
            // The flag comes from the last Update. On the very first enable Update has not run
            // yet, so the flag is still false.
            if (_isEndTimerDisabled)
            {
                UpdateRankingPanel(0);
                return;
            }

            // With no stored request timestamp, the first call shows the rank from init data and
            // schedules the next reload; later calls wait for that schedule.
            if (GetLastRankingRequestTimestamp() <= 0)
            {
                if (!_initRankingDataWasUsed)
                {
                    UpdateRankingPanel(GetRankFromInit());
                    _nextUpdateTimestamp = GameMaster.Flags.SecondsBetweenWorldScreenRankingReload + Timer.Timestamp();
                    _initRankingDataWasUsed = true;
                }
                else
                {
                    SendRankingRequestAfterWaiting(false);
                }
                return;
            }
            
            // A timestamp exists but nothing is scheduled yet, so the next reload is placed one
            // interval after the last request.
            if (_nextUpdateTimestamp <= 0)
            {
                _nextUpdateTimestamp = GameMaster.Flags.SecondsBetweenWorldScreenRankingReload + GetLastRankingRequestTimestamp();
                _initRankingDataWasUsed = true;
            }
            SendRankingRequestAfterWaiting(true);
        }

        private void SendRankingRequestAfterWaiting(bool previousRequestWasSend)
        {
            if (_rankingRequestWasSend)
            {
                return;
            }
            // When a previous request exists, the deadline is recomputed from its timestamp. For
            // example, a last request at 1000 with a 300 interval gives 1300; otherwise the stored
            // deadline stands.
            _nextUpdateTimestamp = !previousRequestWasSend ? _nextUpdateTimestamp : 
                GameMaster.Flags.SecondsBetweenWorldScreenRankingReload + GetLastRankingRequestTimestamp();
            
            if (Timer.Timestamp() >= _nextUpdateTimestamp)
            {
                _rankingRequestWasSend = true;
                _initRankingDataWasUsed = true;
                SendRankingRequest(delegate
                {
                    // Skips the update if the component was destroyed during the request.
                    // Otherwise it moves the deadline forward from the new request timestamp,
                    // shows the cached place and clears the pending flag.
                    if (this != null)
                    {
                        _nextUpdateTimestamp = GameMaster.Flags.SecondsBetweenWorldScreenRankingReload + GetLastRankingRequestTimestamp();
                        UpdateRankingPanel(GetCachedPlaceInRanking());
                        _rankingRequestWasSend = false;
                    }
                });
            }
        }

        /// <summary>
        /// The hooks below are defaults for a location without timers or ranking. They report 0 or
        /// false, so the timer stays hidden and the ranking panel stays deactivated.
        /// </summary>
        protected virtual int GetRankFromInit()
        {
            return 0;
        }

        protected virtual void SendRankingRequest(Action callback)
        {
            
        }

        protected override void CustomOnEnable()
        {
            UpdateRanking();
        }

        protected virtual int GetCachedPlaceInRanking()
        {
            return 0;
        }

        protected virtual double GetLastRankingRequestTimestamp()
        {
            return 0;
        }

        protected virtual bool IsEndTimerActive()
        {
            return false;
        }

        protected virtual bool IsStartTimerActive()
        {
            return false;
        }

        protected virtual int GetSecondsLeftToEnd()
        {
            return 0;
        }

        protected virtual int GetSecondsLeftToStart()
        {
            return 0;
        }

        protected virtual void SendRequest()
        {
        }
    }
}
