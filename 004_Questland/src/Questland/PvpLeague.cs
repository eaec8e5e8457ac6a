/*
 * Wraps one PvP league, identified by its number and index. It provides lookups into its ranked
 * hero table, its ordered places list and its unranked ranking, and each result is turned into a
 * RankingPosition object. It also caches the highest single combat stat among the league's heroes
 * until ResetBestLeagueCachedStats is called. Number 0 with index 0 marks the unranked league.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpLeague : DataObject<PvpLeagueData>
	{
		#region interface

		/// <summary>
		/// Null means not computed yet; AssignStat fills it on first read.
		/// </summary>
		int? _bestLeagueStat = null;
		
		public void ResetBestLeagueCachedStats()
		{
			_bestLeagueStat = null;
		}
		public int BestLeagueStat
		{
			get
			{
				if (_bestLeagueStat.HasValue)
					return _bestLeagueStat.Value;

				AssignStat();
				// AssignStat always leaves a value, so the 0 fallback only guards the nullable
				// type.
				return _bestLeagueStat.HasValue ? _bestLeagueStat.Value : 0;
			}
		}

		void AssignStat()
		{
			// Starting at 0 means stats that are all zero or negative produce 0.
			_bestLeagueStat = 0;

			foreach (KeyValuePair<int, RankingPositionData> kvp in Data.Heroes)
			{
				RankingPosition rp = DataObject<RankingPositionData>.Create<RankingPosition>(kvp.Value);

				if (rp == null)
					continue;


				// Takes the largest of health, attack, defence and magic across all heroes.
				// Example: one hero with health 500 and another with attack 700 gives 700.
				if (_bestLeagueStat != null && _bestLeagueStat.Value < rp.HealthStat)
					_bestLeagueStat = (int)rp.HealthStat;
				if (_bestLeagueStat != null && _bestLeagueStat.Value < rp.AttackStat)
					_bestLeagueStat = (int)rp.AttackStat;
				if (_bestLeagueStat != null && _bestLeagueStat.Value < rp.DefenceStat)
					_bestLeagueStat = (int)rp.DefenceStat;
				if (_bestLeagueStat != null && _bestLeagueStat.Value < rp.MagicStat)
					_bestLeagueStat = (int)rp.MagicStat;
			}
		}

		public string Name => PvpLeagues.GetLeagueName( Number );

		public int Number => Data.Number;

		public int Index => Data.Index;

		public int UnrankedMinimumWins => Data.UnrankedMinimumWins;

		public int UnrankedFirstPositionWinsNumber => Data.UnrankedFirstPositionWinsNumber;

		public int UnrankedHeroWins => Data.UnrankedHeroWins;

		public int UnrankedHeroPosition => Data.UnrankedHeroPosition;

		public int UnrankedFirstPromotedPosition => Data.UnrankedFirstPromotedPosition;

		public int UnrankedPlayersCount => Data.UnrankedPlayersCount;
		
		public RankingPosition GetHeroRankingPosition( int id, bool notifyMissing = true )
		{
			RankingPositionData rpd;
			// Looks the hero up by id in the heroes table; notifyMissing false lets callers probe
			// leagues without logging warnings.
			if( !Data.Heroes.TryGetValue( id, out rpd ) )
			{
				if( notifyMissing )
				{
					Log.Message(MessageType.Warning, "Can't get hero position by hero id: ", id, " in league : (", Number, ".", Index, ")" );
				}
				return( null );
			}

			RankingPosition rankingPosition = DataObject<RankingPositionData>.Create<RankingPosition>( rpd );

			if( rankingPosition == null )
			{
				Log.Message(MessageType.Warning, "ranking position is null" );
				return( null );
			}

			return( rankingPosition );
		}

		public RankingPosition GetUnrankedHeroRankingPositionWithHeroID( int heroID )
		{
			// Linear scan, because the unranked ranking is keyed by position rather than by hero
			// id.
			foreach( RankingPositionData rpd in Data.UnrankedRanking.Values )
			{
				if( rpd.HeroId == heroID )
				{
					return( DataObject<RankingPositionData>.Create<RankingPosition>( rpd ) );
				}
			}

			return( null );
		}

		public RankingPosition GetUnrankedHeroRankingPosition( int positionInRanking )
		{
			RankingPositionData rpd;
			// Here the key is the ranking position, not a hero id.
			if( !Data.UnrankedRanking.TryGetValue( positionInRanking, out rpd ) )
			{
				Log.Message(MessageType.Warning, "Can't get hero rankingPosition by position: ", positionInRanking, " in Unranked LEAGUE" );
				return( null );
			}

			RankingPosition rankingPosition = DataObject<RankingPositionData>.Create<RankingPosition>( rpd );

			if( rankingPosition == null )
			{
				Log.Message(MessageType.Warning, "ranking position is null" );
				return( null );
			}

			return( rankingPosition );
		}

		public List<RankingPosition> GetRanking()
		{
			List<RankingPosition> ranking = new List<RankingPosition>();

			// Places holds hero ids in ranking order. Positions are 1-based from the loop index,
			// so a skipped hero leaves a gap instead of renumbering the rest.
			for( int i = 0, c = Data.Places.Count; i < c; ++i )
			{
				int heroId = Data.Places[ i ];
				RankingPositionData rpd;
				if( !Data.Heroes.TryGetValue( heroId, out rpd ) )
				{
					Log.Message(MessageType.Warning, "Can't get hero position by hero id: ", heroId, " in league : (", Number, ".", Index, ")" );
					continue;
				}

				// Writes the position into the data object before it is wrapped.
				rpd.PositionFromServer = i + 1;
				RankingPosition rankingPosition = DataObject<RankingPositionData>.Create<RankingPosition>( rpd );

				if( rankingPosition == null )
				{
					Log.Message(MessageType.Warning, "ranking position is null" );
					continue;
				}

				ranking.Add( rankingPosition );
			}

			return( ranking );
		}

		public int GetCurrentHeroLeaguePosition()
		{
			// Unranked heroes take their position from the server value instead of the places
			// list.
			if( GameMaster.Hero.Stats.IsUnranked)
			{
				return UnrankedHeroPosition;
			}
			for( int i = 0; i < Data.Places.Count; ++i )
			{
				int hero = Data.Places[ i ];
				if( hero == GameMaster.World.Hero.ID )
				{
					return i + 1; // pozycja zaczyna sie od 1 a nie od zera, zwracam index+1
				}
			}

			// 0 means the current hero was not found in places.
			return 0;
		}

		public RankingPosition GetHeroRankingPositionProfile()
		{
			if( GameMaster.World.Hero.Stats.IsUnranked )
			{
				return null;
			}
			return GetHeroRankingPosition( (int)GameMaster.Hero.ID );
		}

		public List<RankingPosition> GetUnrankedEnemies()
		{
			var rankingPositions = new List<RankingPosition>();

			foreach( var rpd in Data.UnrankedEnemies.Each() )
			{
				rankingPositions.Add( DataObject<RankingPositionData>.Create<RankingPosition>( rpd ) );
			}

			return rankingPositions;
		}

		public int RankingPositionCount => Data.Places.Count;

		public double LastRankingUpdateTimestamp => Data.LastRankingUpdateTimestamp;

		/// <summary>
		/// Number 0 with index 0 is the unranked league, which matches key 0 in the league names
		/// table.
		/// </summary>
		public bool IsUnranked => Number == 0 && Index == 0;

		/// <summary>
		/// Same lookup as GetUnrankedHeroRankingPosition but without warnings and without the null
		/// check on the created object.
		/// </summary>
		public RankingPosition GetUnrankedRankingPosition( int position )
		{
			RankingPositionData rpd;
			if( !Data.UnrankedRanking.TryGetValue( position, out rpd ) )
			{
				return( null );
			}

			return DataObject<RankingPositionData>.Create<RankingPosition>( rpd );
		}

		#endregion interface
	}
}
