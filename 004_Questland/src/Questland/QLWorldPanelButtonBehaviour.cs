/*
 * Extends a location button with an optional countdown. SetButton records a timer type and hides
 * the timer. Update then shows and refreshes the remaining time each frame while that timer
 * exists, and hides it again once the timer stops.
 */
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLWorldPanelButtonBehaviour : QLLocationPanelButton
    {
        public TextMeshProUGUI _timer;
        public GameObject _timerContainer;
        
        private TimerType _timerType;

        public virtual void SetButton(string title, TimerType timerType, string info, bool active = true)
        {
            SetButton(title, info, active);
            _timerType = timerType;
            if (_timerContainer != null)
            {
                _timerContainer.SetActive(false);
                _timer.gameObject.Deactivate();
            }
        }

        protected void Update()
        {
            if (_timerType != TimerType.None)
            {
                if(Timer.HasTimer(_timerType))
                {
                    _timerContainer.Activate();
                    _timer.gameObject.Activate();
                    _timer.text = StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(_timerType));
                }
                else if(_timerContainer.activeSelf)
                {
                    _timerContainer.Deactivate();
                    _timer.gameObject.Deactivate();
                }
            }
        }

	}
}
