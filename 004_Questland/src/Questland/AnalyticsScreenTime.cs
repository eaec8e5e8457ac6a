/*
 * Adds up the time that Timer.LastTimestampUpdateDiff reports and, on each UI change, credits it
 * to a key for the view that was showing: the open popup if there is one, otherwise the gameplay
 * screen, with its tab appended when one is set. UIChanged and UIChangedTab must be called on
 * every transition, because SaveTime charges all time since the last save to the state held before
 * the switch. SendEvents reports each positive total as a design event and then clears the totals.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;

// ReSharper disable CheckNamespace
namespace Questland
// ReSharper restore CheckNamespace
{
    public class AnalyticsScreenTime
    {
        /// <summary>
        /// Totals are whole units, because each save casts _currentTimer to int and drops its
        /// fraction.
        /// </summary>
        private readonly Dictionary<string, int> _times = new Dictionary<string, int>();

        private double _currentTimer;
        private SceneSwitcher.GameplayScreen _currentScreen;
        private PopupType _currentPopup;
        private string _tabName;

        private const int MAX_KEY_LENGTH = 16;
        private const int MAX_KEY_WITH_TAB = 8;
        
        public AnalyticsScreenTime()
        {
            Timer.LastTimestampUpdateDiff += OnTimerUpdate;
        }

        ~AnalyticsScreenTime()
        {
            Timer.LastTimestampUpdateDiff -= OnTimerUpdate;
        }

        private void OnTimerUpdate(double timerDiff)
        {
            _currentTimer += timerDiff;
        }

        private void SaveTime()
        {
            string name = null;
            if (_currentPopup != PopupType.None)
            {
                name = _currentPopup.ToString();
            }
            else if (_currentScreen != SceneSwitcher.GameplayScreen.None)
            {
                name = _currentScreen.ToString();

                if (!string.IsNullOrEmpty(_tabName))
                {
                    // The screen name is cut to 8 characters before the tab is added, so a
                    // 12-character screen with tab "Gear" gives 8+1+4 = 13 characters, within the
                    // 16 limit.
                    name = name.Length <= MAX_KEY_WITH_TAB ? name : name.Substring(0, MAX_KEY_WITH_TAB);
                    name += "_" + _tabName;
                }
            }

            if (name != null)
            {
                name = name.Length <= MAX_KEY_LENGTH ? name : name.Substring(0, MAX_KEY_LENGTH);
                var time = 0;
                _times.TryGetValue(name, out time);
                time += (int)_currentTimer;
                _times[name] = time;
            }
            
            // This also runs when no key applies, so time with no screen and no popup is dropped.
            _currentTimer = 0;
        }
        
        public void SendEvents()
        {
            foreach (var record in _times.Each())
            {
                if (record.Value <= 0) continue;

                GameMaster.Analytics.DesignEvent(new[] { "ui", "time", record.Key }, record.Value);
            }
            
            _times.Clear();
        }
        
        public void UIChanged()
        {
            SaveTime();

            var oldScreen = _currentScreen;
            
            _currentScreen = GameMaster.Switcher.CurrentScreen;

            // A tab is kept only while the screen stays the same.
            if (oldScreen != _currentScreen)
            {
                _tabName = null;
            }

            _currentPopup = PopupManager.Instance.CurrentPopupType();
        }

        public void UIChangedTab(string tabName)
        {
            if (_tabName == tabName) return;
            
            SaveTime();
            _tabName = tabName;
        }

        public override string ToString()
        {
            return JsonHelper.Serialize(_times, true);
        }
    }
}
