/*
 * Shows the progress of the current journey mission on a bar and hides the bar when no mission
 * runs. It refreshes on enable, on HeroStateChanged, and on every frame in Update.
 */
using UnityEngine;

namespace Questland
{
	public class QLJourneyProgressBehaviour : ExtendedMonoBehaviour
	{
		public QLProgressBar ProgressBar;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.HeroStateChanged);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			CheckJourney();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.HeroStateChanged)
			{
				CheckJourney();
			}
			base.OnGameEvent(gameEvent);
		}

		private void CheckJourney()
		{
			if (GameMaster.World == null)
			{
				return;
			}

			Mission currentMission = GameMaster.World.JourneyMissions.CurrentMission;
			if (currentMission != null)
			{
				ProgressBar.gameObject.SetActive(true);
				// The fraction of travel time elapsed: a 600 second trip with 150 seconds left
				// gives (600 - 150) / 600 = 0.75. The float cast keeps the division fractional.
				ProgressBar.Value = ((float)currentMission.TravelTime - Timer.GetSecondsLeft(TimerType.JourneyMission)) / currentMission.TravelTime;
			}
			else
			{
				ProgressBar.gameObject.SetActive(false);
			}
		}

        protected void Update()
        {
			CheckJourney();
		}

	}
}
