/*
 * Hands out proposed nicknames from the "proposed_nicks" data node one at a time, in order. It
 * returns null when the name generator flag is off or the list is used up. ResetLastNickIndex
 * starts the sequence again.
 */
using DataEntity;

using Zenject;

namespace Questland
{
	public class ProposedNicks
	{
		const string PROPOSED_NICKS_TAG = "proposed_nicks";
		
		int _lastProposedNickIndex;

		[Inject]
		public ProposedNicks( IDataRoot root )
		{
		}

		string[] GetProposedNicks()
		{
			if( !GameMaster.Flags.UseNameGenerator )
			{
				return( null );
			}

			// The list is read again on every call, so changes to the data node show up
			// immediately.
			var proposedNicks = new InterEntity( false, "data", PROPOSED_NICKS_TAG ).GetChildren( entity => entity.Value<string>() );
			if( proposedNicks == null )
			{
				return( null );
			}

			return( proposedNicks.ToArray() );
		}

		public string GetNextProposedNick()
		{
			string[] proposedNicks = GetProposedNicks();
			if( null == proposedNicks || 0 == proposedNicks.Length )
			{
				return( null );
			}

			// Once every name has been handed out, further calls return null until
			// ResetLastNickIndex is called.
			if( _lastProposedNickIndex >= proposedNicks.Length )
			{
				return( null );
			}

			string nickToReturn = proposedNicks[ _lastProposedNickIndex ];
			++_lastProposedNickIndex;

			return( nickToReturn );
		}

		public void ResetLastNickIndex()
		{
			_lastProposedNickIndex = 0;
		}

		public bool HasAnyNicksToPropose()
		{
			if( !GameMaster.Flags.UseNameGenerator )
			{
				return( false );
			}

			string[] proposedNicks = GetProposedNicks();
			return( null != proposedNicks && proposedNicks.Length > 0 );
		}
	}
}
