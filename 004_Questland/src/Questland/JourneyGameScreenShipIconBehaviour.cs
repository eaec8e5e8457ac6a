/*
 * Shows the ship icon only while the player is not on a journey. Awake sets the visibility once,
 * and it is recomputed whenever one of the four journey events it listens to arrives, so the icon
 * follows journey state without polling.
 */
using UnityEngine;

namespace Questland
{
    public class JourneyGameScreenShipIconBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private GameObject _shipIcon;
        
        protected override void Awake()
        {
            ListenToEvents(GameEventType.JourneyFinished, GameEventType.NewJourneyMissions, GameEventType.CurrentJourneyMissionChanged, GameEventType.NewJourneyShips);
            // Applied right away so the icon is correct before any of the listened events arrives.
            SetupShip();
            
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewJourneyMissions: 
                case GameEventType.NewJourneyShips:
                case GameEventType.CurrentJourneyMissionChanged: 
                case GameEventType.JourneyFinished:
                    SetupShip();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        private void SetupShip()
        {
            _shipIcon.SetActive(!GameMaster.World.JourneyMissions.IsOnJourney());
        }
    }
}
