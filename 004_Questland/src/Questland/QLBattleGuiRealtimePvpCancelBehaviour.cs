/*
 * Sends a realtime PvP cancel request, and once the response comes back, raises the battle-ended
 * event and leaves the realtime PvP battle with an unknown location.
 */
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
	public class QLBattleGuiRealtimePvpCancelBehaviour : QLBattleGuiBehaviour
	{
		public void CancelBattle()
		{
			GameMaster.Network.SendRequest(new RealtimePvpCancelRequest(), request =>
			{
				GameMaster.Events.Rise(GameEventType.BattleEnded);
				GameMaster.Switcher.ExitBattle(BattleModeType.RealtimePvp, Tornelia.Questland.Battle.BattleLocationType.Unknown);
			});
		}
	}
}
