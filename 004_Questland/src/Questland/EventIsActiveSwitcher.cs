/*
 * Drives the SwitchBehaviour on the same object to show whether the battle event location can be
 * entered. The switch is on only when battle event data exists, has an EventLocation mode, the
 * event is available, and that mode is unlocked. It re-evaluates on enable and on hero stats or
 * hero state changes. If no switch is found, the refresh does nothing.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// RequireComponent makes Unity add a SwitchBehaviour alongside this component, so GetSwitch
    /// normally finds one.
    /// </summary>
    [RequireComponent(typeof(SwitchBehaviour))]
    public class EventIsActiveSwitcher : ExtendedMonoBehaviour
    {
        private SwitchBehaviour _switchBehaviour;
        protected override void Awake()
        {
            ListenToEvents(GameEventType.HeroStatsChanged, GameEventType.HeroStateChanged);
            base.Awake();
        }

        protected override void OnEnable()
        {
            Refresh();
            base.OnEnable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroStateChanged:
                    Refresh();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private void Refresh()
        {
            var switchBehaviour = GetSwitch();
            if (switchBehaviour != null)
            {
                var data = GameMaster.World.BattleEvent;
                if (data == null)
                {
                    // Missing data or a missing mode turns the switch off rather than leaving its
                    // earlier value.
                    switchBehaviour.Value = false;
                    return;
                }
                var mode = data.GetModeByType(EventMode.EventLocation);
                if (mode == null)
                {
                    switchBehaviour.Value = false;
                    return;
                }
                switchBehaviour.Value = data.IsEventAvailable() && mode.IsUnlocked();
            }
        }

        private SwitchBehaviour GetSwitch()
        {
            // Looked up once with GetComponent and cached for later refreshes.
            return _switchBehaviour ?? (_switchBehaviour = GetComponent<SwitchBehaviour>());
        }
    }
}
