/*
 * Fills PvP league records, keyed by league number and index, in the world's Leagues container.
 * GetTargetObject needs both keys, finds or creates the league, and resets its cached best-league
 * stats. ParseData then reads each optional section: ranked heroes, the unranked position summary,
 * places, unranked enemies and the unranked ranking. Unranked ranking entries go to league (0, 0),
 * not to the league being parsed. After everything, NotifyFinished raises NewUnrankedPositions.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class PvpLeagueParser : Parser<PvpLeague, PvpLeagueData>
	{
		private const string TAG_LEAGUE_NUMBER = "league_no";
		private const string TAG_LEAGUE_INDEX = "league_idx";
		
		private const string TAG_PLACES = "places";
		private const string TAG_HEROES = "heroes";
		private const string TAG_UNRANKED_POSITIONS = "unranked_positions";
		private const string TAG_UNRANKED_ENEMIES = "unranked_league_enemies";
		private const string TAG_UNRANKED_RANKING = "unranked_ranking";
		
		private const string TAG_UNRANKED_POSITION = "pos";

		private const string TAG_UNRANKED_POSITIONS_WINS_HERO = "wins_hero";
		private const string TAG_UNRANKED_POSITIONS_WINS_MIN = "wins_min";
		private const string TAG_UNRANKED_POSITIONS_WINS_MAX = "wins_max";
		private const string TAG_UNRANKED_POSITIONS_POS_MIN = "pos_min";
		private const string TAG_UNRANKED_POSITIONS_POS_HERO = "pos_hero";
		private const string TAG_UNRANKED_POSITIONS_PLAYERS_COUNT = "count";
		
		private readonly RankingPositionParser _rankingPositionParser = new RankingPositionParser();

		public override void NotifyFinished()
		{
			GameMaster.Events.Rise(GameEventType.NewUnrankedPositions);
		}
		
		protected override PvpLeague GetTargetObject(Dictionary<string, object> data)
		{
			// -1 is kept only until both keys parse; if either key is missing, no league is
			// returned.
			var number = -1;
			var index = -1;

			if (!TryParseType(TAG_LEAGUE_INDEX, data, ref index))
			{
				return null;
			}
			
			if (!TryParseType(TAG_LEAGUE_NUMBER, data, ref number))
			{
				return null;
			}
			
			var league = GameMaster.World.Leagues.GetLeague(number, index);
			if (league == null)
			{
				// A new league starts with empty data; its Index and Number are filled later by
				// ParseData.
				league = DataObject<PvpLeagueData>.Create<PvpLeague>(new PvpLeagueData());
				GameMaster.World.Leagues.AddObject(league);
			}

			// The reset applies to both found and newly created leagues, before the new data is
			// parsed.
			league.ResetBestLeagueCachedStats();
			
			return league;
		}

		protected override void ParseData(Dictionary<string, object> data, PvpLeagueData storage)
		{
			TryParseType(TAG_LEAGUE_INDEX, data, ref storage.Index);
			TryParseType(TAG_LEAGUE_NUMBER, data, ref storage.Number);

			// Heroes is not cleared here, so heroes missing from this record stay in storage.
			var heroes = ConvertToList(TAG_HEROES, data);
			if(heroes != null)
			{
				ParseRankingPositions(heroes, storage);
			}

			var unrankedPositions = ConvertToDict(TAG_UNRANKED_POSITIONS, data);
			if (unrankedPositions != null)
			{
				ParseUnrankedPositions(unrankedPositions, storage);
			}

			var places = ConvertToList(TAG_PLACES, data);
			if (places != null)
			{
				ParsePlaces(places, storage);
			}
			
			var unrankedEnemies = ConvertToList(TAG_UNRANKED_ENEMIES, data);
			if (unrankedEnemies != null)
			{
				ParseUnrankedEnemies(unrankedEnemies, storage);
			}
			
			var unrankedRanking = ConvertToList(TAG_UNRANKED_RANKING, data);
			if (unrankedRanking != null)
			{
				ParseUnrankedRanking(unrankedRanking, storage);
			}
			
			storage.LastRankingUpdateTimestamp = Timer.Timestamp();
		}

		/// <summary>
		/// Only keys that are present overwrite storage; any missing summary field keeps its
		/// previous value.
		/// </summary>
		private static void ParseUnrankedPositions(Dictionary<string, object> data, PvpLeagueData storage)
		{
			TryParseType(TAG_UNRANKED_POSITIONS_POS_HERO, data, ref storage.UnrankedHeroPosition);
			TryParseType(TAG_UNRANKED_POSITIONS_POS_MIN, data, ref storage.UnrankedFirstPromotedPosition);
			TryParseType(TAG_UNRANKED_POSITIONS_WINS_MAX, data, ref storage.UnrankedFirstPositionWinsNumber);
			TryParseType(TAG_UNRANKED_POSITIONS_WINS_MIN, data, ref storage.UnrankedMinimumWins);
			TryParseType(TAG_UNRANKED_POSITIONS_WINS_HERO, data, ref storage.UnrankedHeroWins);
			TryParseType(TAG_UNRANKED_POSITIONS_PLAYERS_COUNT, data, ref storage.UnrankedPlayersCount);
		}

		private void ParseUnrankedEnemies(List<object> unrankedEnemies, PvpLeagueData storage)
		{
			// Enemies are rebuilt from scratch. Elements that are not dictionaries, or that do not
			// parse to a RankingPosition with data, are skipped.
			storage.UnrankedEnemies.Clear();

			if(unrankedEnemies == null)
			{
				return;
			}

			foreach (var rawDocument in unrankedEnemies.Each())
			{
				var document = rawDocument as Dictionary<string, object>;
				if(document == null)
				{
					continue;
				}

				var positionObject = _rankingPositionParser.ParseToObject(document) as RankingPosition;
				if(positionObject == null)
				{
					continue;
				}
				
				var data = positionObject.Data;
				if (data == null)
				{
					continue;
				}
				
				storage.UnrankedEnemies.Add(data);
			}
		}

		private void ParseUnrankedRanking(List<object> ranking, PvpLeagueData storage)
		{
			if(ranking == null || storage == null)
			{
				return;
			}

			// The storage argument is only checked for null; entries are written into league (0,
			// 0) through GetUnrankedPositionTarget.
			for (int i = 0, length = ranking.Count; i < length; i++)
			{
				var document = ranking[i] as Dictionary<string, object>;
				if(document == null)
				{
					continue;
				}
				
				var position = 0;
				// A missing "pos" leaves position at 0, so that entry targets slot 0.
				TryParseType(TAG_UNRANKED_POSITION, document, ref position);
				
				// For example, pos 5 selects UnrankedRanking[5] of league (0, 0), creating it if
				// needed, and RankingPositionParser fills that object in place.
				var targetData = GetUnrankedPositionTarget(position);
				if(targetData == null)
				{
					continue;
				}
				
				_rankingPositionParser.ParseToObject(document, targetData);
				
				// Assigned after parsing, so PositionFromServer is always the record's "pos"
				// value.
				targetData.PositionFromServer = position;
			}
		}

		private RankingPositionData GetUnrankedPositionTarget(int position)
		{
			// If league (0, 0) is not loaded, every unranked ranking entry is dropped.
			var league = GameMaster.World.Leagues.GetLeague(0, 0);
			if(league == null)
			{
				return null;
			}

			RankingPositionData targetData;
			if (!league.Data.UnrankedRanking.TryGetValue(position, out targetData))
			{
				targetData = new RankingPositionData();
				league.Data.UnrankedRanking[position] = targetData;
			}

			return targetData;
		}

		private void ParsePlaces(List<object> places, PvpLeagueData storage)
		{
			// Places is rebuilt each time; elements that TryConvert rejects are skipped, so the
			// list can be shorter than the input.
			storage.Places.Clear();
			
			if(places != null)
			{
				foreach(var element in places.Each())
				{
					int value = 0;
					if(Converter.TryConvert(element, ref value))
					{
						storage.Places.Add(value);
					}
				}
			}
		}

		private void ParseRankingPositions(List<object> rankingPositions, PvpLeagueData storage)
		{
			if (rankingPositions == null)
			{
				return;
			}
			
			for (int i = 0; i < rankingPositions.Count; i++)
			{
				var document = rankingPositions[i] as Dictionary<string, object>;
				if(document == null)
				{
					continue;
				}
				
				var rankingPositionObject = _rankingPositionParser.ParseToObject(document) as RankingPosition;
				if (rankingPositionObject == null)
				{
					continue;
				}

				var rankingPositionData = rankingPositionObject.Data;
				if (rankingPositionData == null)
				{
					continue;
				}
				
				// The position comes from the element's index in the list, not from a parsed
				// field. Skipped elements still use up an index, so the third element gets 3 even
				// if the first was dropped.
				rankingPositionData.PositionFromServer = i + 1;
				// Keyed by HeroId, so a duplicate hero later in the list replaces the earlier one.
				storage.Heroes[rankingPositionData.HeroId] = rankingPositionData;
			}
		}
	}
}
