/*
 * Holds the PvP battle history entries in a container and returns them as a new list sorted newest
 * first by battle timestamp.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class PvpLeagueBattlesHistory : MultiDataContainer<PvpBattleHistoryEntry, PvpBattleHistoryEntryData>
	{
		#region interface

		public double UpdateTimestamp;

		public List<PvpBattleHistoryEntry> Battles
		{
			get
			{
				List<PvpBattleHistoryEntry> battles = new List<PvpBattleHistoryEntry>( Objects );

				// Comparing e2 to e1 sorts by timestamp in descending order, so the most recent
				// battle comes first.
				Sort.InsertionSort( battles, ( e1, e2 ) => e2.BattleTimestamp.CompareTo( e1.BattleTimestamp ) );

				return battles;
			}
		}

		#region overrides

		protected override bool AreSame( PvpBattleHistoryEntryData a, PvpBattleHistoryEntryData b )
		{
			// No two entries are ever reported as the same, so identical records are still treated
			// as separate.
			return( false );
		}

		protected override PvpBattleHistoryEntry Create( PvpBattleHistoryEntryData data )
		{
			return( DataObject<PvpBattleHistoryEntryData>.Create<PvpBattleHistoryEntry>( data ) );
		}

		#endregion overrides

		#endregion interface
	}
}
