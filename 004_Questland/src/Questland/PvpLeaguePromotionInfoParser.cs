/*
 * Reads the daily league promotion info into the single world PvpLeaguePromotionInfo object. It
 * stores the previous and current league numbers, then raises NewPvpPromotionLeagueInfo.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpLeaguePromotionInfoParser : Parser<PvpLeaguePromotionInfo, PvpLeaguePromotionInfoData>
	{
		private const string TAG_PREV_LEAGUE = "league_prev";
		private const string TAG_CURRENT_LEAGUE = "league_today";
		private const string TAG_ID = "yday";
		
		public override void NotifyFinished()
		{
			GameMaster.Events.Rise(GameEventType.NewPvpPromotionLeagueInfo);
		}
		public override PvpLeaguePromotionInfo GetTargetObject()
		{
			return GameMaster.World.PvpLeaguePromotionInfo;
		}
		
		protected override void ParseData(Dictionary<string, object> data, PvpLeaguePromotionInfoData storage)
		{
			// ReloadDay is read from the "yday" key.
			TryParseType(TAG_ID, data, ref storage.ReloadDay);
			TryParseType(TAG_CURRENT_LEAGUE, data, ref storage.CurrentLeagueNumber);
			TryParseType(TAG_PREV_LEAGUE, data, ref storage.PreviousLeagueNumber);
		}
	}
}
