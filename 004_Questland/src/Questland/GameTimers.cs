/*
 * Exposes two reload intervals from timer data. Refresh registers a timer for each one, using the
 * intervals from GameMaster.World.Timers: the journey timer clears journey missions, raises an
 * event and requests the list, and the tower timer requests both daily boss entries.
 */
namespace Questland
{
	using Tornelia.Stone.Network;

	public class GameTimers : DataObject<TimersData>
	{
		public int TowerReload
		{
			get { return this.Data.TowerReload; }
		}

		public int JourneyReload
		{
			get { return this.Data.JourneyReload; }
		}

		public void Refresh()
		{
			Timer.AddOrUpdateTimer(TimerType.JourneyReload, GameMaster.World.Timers.JourneyReload, () =>
			{
				GameMaster.World.JourneyMissions.Clean();
				GameMaster.Events.Rise(GameEventType.NewJourneyMissions);

				GameMaster.Network.SendRequest(new JourneyListRequest());
			});

			Timer.AddOrUpdateTimer(TimerType.TowerReload, GameMaster.World.Timers.TowerReload, () =>
			{
				GameMaster.Network.SendRequest(new BossesGetDailyDungeonBossRequest());
				GameMaster.Network.SendRequest(new BossesGetDailyDemonBossRequest());
			});
		}
	}
}
