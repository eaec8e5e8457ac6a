/*
 * Rebuilds the PvP league battle history. BeforParseMultiple cleans the container, and ParseData
 * fills each entry with its timestamp, its result and the hero's ranking data. NotifyFinished
 * stamps the container's update time.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class PvpLeagueBattleHistoryParser : Parser<PvpBattleHistoryEntry, PvpBattleHistoryEntryData>
	{
		private const string TAG_TIMESTAMP = "ts";
		private const string TAG_RESULT = "result";
		private const string TAG_HERO_RANKING = "hero";

		private readonly RankingPositionParser _rankingPositionParser = new RankingPositionParser();
		
		protected override MultiDataContainer<PvpBattleHistoryEntry, PvpBattleHistoryEntryData> GetMultipleContainer()
		{
			return GameMaster.World.PvpLeagueBattleHistory;
		}

		public override void NotifyFinished()
		{
			GameMaster.World.PvpLeagueBattleHistory.UpdateTimestamp = Timer.Timestamp();
		}

		protected override void BeforParseMultiple()
		{
			GameMaster.World.PvpLeagueBattleHistory.Clean();
		}
		
		protected override void ParseData(Dictionary<string, object> data, PvpBattleHistoryEntryData storage)
		{
			TryParseType(TAG_TIMESTAMP, data, ref storage.BattleTimestamp);
			// The result string is mapped through GetBattleResultType and stored in Win.
			TryParseEnum(TAG_RESULT, data, ref storage.Win, ServerDictionary.GetBattleResultType);

			var heroRankingData = ConvertToDict(TAG_HERO_RANKING, data);
			if (heroRankingData != null)
			{
				// The nested "hero" dictionary is parsed by RankingPositionParser, and only its
				// Data is kept. If parsing yields no RankingPosition, HeroProfile is left
				// unchanged.
				var heroProfileParsingResult = _rankingPositionParser.ParseToObject(heroRankingData) as RankingPosition;
				if (heroProfileParsingResult != null)
				{
					storage.HeroProfile = heroProfileParsingResult.Data;
				}
			}
		}
	}
}
