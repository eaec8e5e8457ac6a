/*
 * Exposes one PvP battle history record: its timestamp, the opponent ranking profile and whether
 * the battle was won or drawn.
 */
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpBattleHistoryEntry : DataObject<PvpBattleHistoryEntryData>
	{
		#region interface

		public double BattleTimestamp => Data.BattleTimestamp;

		public RankingPosition HeroProfile => DataObject<RankingPositionData>.Create<RankingPosition>( Data.HeroProfile );

		public bool IsWon => Data.Win == BattleResultType.Win;

		public bool IsDraw => Data.Win == BattleResultType.Draw;

		#endregion interface
	}
}
