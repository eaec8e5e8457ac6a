using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// The daily demon screen: asks the server for the day's demon boss when shown, and counts
	/// down to the time the daily bosses change, as the daily dungeon screen does.
	/// </summary>
	public class QLDailyDemonPanelBehaviour : QLDailyDungeonPanelBehaviour
	{
		protected override HTTPRequest BossRequest()
		{
			return new BossesGetDailyDemonBossRequest();
		}
	}
}
