/*
 * Exposes a PvP reward's league number and ranking reward.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpReward : DataObject<PvpRewardData>
	{
		#region interface

		public int LeagueNumber => Data.LeagueNumber;

		public RankingReward RankingReward => DataObject<RankingRewardData>.Create<RankingReward>( Data.RankingReward );

		#endregion interface
	}
}
