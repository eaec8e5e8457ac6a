/*
 * Describes a hero's league change after a PvP recalculation day and decides when to show it.
 * Lower league numbers rank higher, and 0 means unranked. ForcePromotionInfo overrides the checks
 * and makes the change show as a promotion.
 */
using Tornelia.Stone.Network;

namespace Questland
{
	public class PvpLeaguePromotionInfo : DataObject<PvpLeaguePromotionInfoData>
	{
		#region interface

		public int ReloadDay => Data.ReloadDay;

		public int PreviousLeagueNumber => Data.PreviousLeagueNumber;

		public int CurrentLeagueNumber => Data.CurrentLeagueNumber;

		public bool IsReadyToShow
		{
			get
			{
				if( !GameMaster.World.FeaturesUnlock.IsFeatureUnlocked( FeatureType.Arena ) )
				{
					return false;
				}
				// Shows when the recalculation day differs from the stored last day, or when
				// forced.
				int lastDataPvpPointsRecalcs = GameplaySettings.LastPvpRecalculationDay.Get();
				return ReloadDay != lastDataPvpPointsRecalcs || ForcePromotionInfo;
			}
		}

		public bool IsPromoted
		{
			get
			{
				if( ForcePromotionInfo )
				{
					return( true );
				}

				// Moving from unranked (0) into any league counts as a promotion.
				if( PreviousLeagueNumber == 0 && CurrentLeagueNumber > 0 )
				{
					return( true );
				}


				// A smaller number is a higher league. Example: going from 5 to 3 is a promotion,
				// but going from 5 to 0 is not.
				return (PreviousLeagueNumber > CurrentLeagueNumber) && CurrentLeagueNumber != 0;
			}
		}

		public bool IsDegradated
		{
			get
			{
				if( ForcePromotionInfo )
				{
					return( false );
				}

				// Dropping from a league to unranked counts as a demotion.
				if( CurrentLeagueNumber == 0 && PreviousLeagueNumber > 0 )
				{
					return( true );
				}

				// Example: going from 3 to 5 is a demotion. Moving out of 0 is excluded here
				// because it is handled as a promotion.
				return (PreviousLeagueNumber < CurrentLeagueNumber) && PreviousLeagueNumber != 0;
			}
		}

		public bool IsStayingInLeague
		{
			get
			{
				if( ForcePromotionInfo )
				{
					return( false );
				}

				return PreviousLeagueNumber == CurrentLeagueNumber;
			}
		}

		public bool ForcePromotionInfo = false;

		#endregion interface
	}
}
