/*
 * Holds all PvP leagues in a container, where a league is identified by its number and index. It
 * maps league numbers to lexicon names and computes how many subleagues a number has. It finds a
 * league or a hero's ranking position by scanning leagues in container order, checking the ranked
 * table before the unranked ranking.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpLeagues : MultiDataContainer<PvpLeague, PvpLeagueData>
	{
		#region interface

		public static int GetSubleaguesCount( int leagueNumber )
		{
			if( leagueNumber <= 0 )
			{
				return( 0 );
			}

			// Subleagues double with each number: 1 gives 1, 2 gives 2 and 3 gives 4. Numbers of 0
			// or below give 0.
			return (int)Math.Pow( 2.0d, leagueNumber - 1 );
		}

		/// <summary>
		/// Keys 1 to 17 are the ranked leagues, and key 0 is the unranked league.
		/// </summary>
		static readonly Dictionary<int, LexiconTags> LeagueNames = new Dictionary<int, LexiconTags>
		{
			{ 1, LexiconTags.T_PVP_LEAGUE_ONE },
			{ 2, LexiconTags.T_PVP_LEAGUE_TWO },
			{ 3, LexiconTags.T_PVP_LEAGUE_THREE },
			{ 4, LexiconTags.T_PVP_LEAGUE_FOUR },
			{ 5, LexiconTags.T_PVP_LEAGUE_FIVE },
			{ 6, LexiconTags.T_PVP_LEAGUE_SIX },
			{ 7, LexiconTags.T_PVP_LEAGUE_SEVEN },
			{ 8, LexiconTags.T_PVP_LEAGUE_EIGHT },
			{ 9, LexiconTags.T_PVP_LEAGUE_NINE },
			{ 10, LexiconTags.T_PVP_LEAGUE_TEN },
			{ 11, LexiconTags.T_PVP_LEAGUE_ELEVEN },
			{ 12, LexiconTags.T_PVP_LEAGUE_TWELVE },
			{ 13, LexiconTags.T_PVP_LEAGUE_THIRTEEN },
			{ 14, LexiconTags.T_PVP_LEAGUE_FOURTEEN },
			{ 15, LexiconTags.T_PVP_LEAGUE_FIVETEEN },
			{ 16, LexiconTags.T_PVP_LEAGUE_SIXTEEN },
			{ 17, LexiconTags.T_PVP_LEAGUE_SEVENTEEN },
			{ 0, LexiconTags.T_PVP_LEAGUE_UNRANKED }
		};

		public static string GetLeagueName( int number )
		{
			LexiconTags lexiconTag;
			if( !LeagueNames.TryGetValue( number, out lexiconTag ) )
			{
				// Unknown numbers fall back to the unranked league name.
				return( Lexicon.Get( LeagueNames[ 0 ] ) );
			}
			return( Lexicon.Get( lexiconTag ) );
		}

		#region overrides
		
		protected override bool AreSame( PvpLeagueData a, PvpLeagueData b )
		{
			// Number and index together identify a league.
			return( a.Number == b.Number && a.Index == b.Index );
		}

		protected override PvpLeague Create( PvpLeagueData data )
		{
			return( DataObject<PvpLeagueData>.Create<PvpLeague>( data ) );
		}

		public PvpLeague GetLeague( int number, int index )
		{
			// Returns the first league with a matching number and index, or null if there is none.
			foreach( PvpLeague league in Objects )
			{
				if( league.Number == number && league.Index == index )
				{
					return( league );
				}
			}

			return( null );
		}

		public PvpLeague GetHeroLeague() //in Coliseum
		{
			int leagueNumber = GameMaster.Hero.Stats.LeagueNumber;
			int leagueIndex = GameMaster.Hero.Stats.LeagueIndex;
			return GetLeague( leagueNumber, leagueIndex );
		}

		// returns RankingPosition for hero if hero is in this league
		public RankingPosition GetPositionForHero( long heroID, PvpLeague league )
		{
			if( league == null )
			{
				// With no league given, the search covers every league.
				return GetPositionForHero( heroID );
			}

			RankingPosition ranking = league.GetHeroRankingPosition( (int)heroID, false );
			// Probes the given league without warnings, then falls back to the search over all
			// leagues.
			return ranking ?? GetPositionForHero( heroID );
		}

		// returns RankingPosition for hero searching in all leagues
		public RankingPosition GetPositionForHero( long heroID )
		{
			// Returns the first match in container order, checking each league's ranked table
			// before its unranked ranking.
			foreach( PvpLeague league in Objects )
			{
				RankingPosition rankingPosition = league.GetHeroRankingPosition( (int)heroID, false );
				if( rankingPosition != null )
				{
					return( rankingPosition );
				}
				rankingPosition = league.GetUnrankedHeroRankingPositionWithHeroID( (int)heroID );
				if( rankingPosition != null )
				{
					return( rankingPosition );
				}
			}

			return( null );
		}

		/// <summary>
		/// Follows the same search order as GetPositionForHero but returns the league that contains
		/// the hero.
		/// </summary>
		public PvpLeague GetHeroLeague( long heroID )
		{
			foreach( PvpLeague league in Objects )
			{
				RankingPosition rankingPosition = league.GetHeroRankingPosition( (int)heroID, false );
				if( rankingPosition != null )
				{
					return( league );
				}
				rankingPosition = league.GetUnrankedHeroRankingPositionWithHeroID( (int)heroID );
				if( rankingPosition != null )
				{
					return( league );
				}
			}

			return null;
		}
		#endregion overrides

		#endregion interface
	}
}
