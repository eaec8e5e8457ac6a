/*
 * Reads a PvP reward by passing the same record dictionary to RankingRewardParser, keeping the
 * resulting Data, and then reading the league number.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class PvpRewardParser : Parser<PvpReward, PvpRewardData>
	{
		private const string TAG_LEAGUE = "league";
		private readonly RankingRewardParser _rankingRewardParser = new RankingRewardParser();

		public override void NotifyFinished()
		{
		}
		
		protected override void ParseData(Dictionary<string, object> data, PvpRewardData storage)
		{
			// If the ranking reward parse yields nothing, RankingReward keeps its previous value.
			var rankingRewardObject = _rankingRewardParser.ParseToObject(data) as RankingReward;
			if (rankingRewardObject != null)
			{
				storage.RankingReward = rankingRewardObject.Data;
			}

			TryParseType(TAG_LEAGUE, data, ref storage.LeagueNumber);
		}
	}
}
