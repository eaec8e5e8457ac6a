/*
 * One slot prefab serving two roles: each setup call turns one SwitchBehaviour on and the other
 * off, then forwards the data to the matching child view.
 */
using UnityEngine;

namespace Questland.UniversalRanking
{
	public class BasicRankingPositionSlot : RankingPositionSlotBase
	{
		public override void SetupAsPositionSlot(IRanking ranking, IRankingPosition position)
		{
			
			// Both switches are set on every call, so a slot bound as a tier header and later as a
			// position hides its tier view.
			_positionSlotSwitch.Value = true;
            _tierSlotSwitch.Value = false;

			if (_position != null)
			{
				_position.Setup(ranking, position);
			}
			else
			{
				// The switches are already set, so a missing child view leaves an empty but
				// switched slot.
				GLog.Warning("This slot is not setup to be a position slot");
			}
		}

		public override void SetupAsTierSummary(IRanking ranking, ITier tier)
		{
			_positionSlotSwitch.Value = false;
			_tierSlotSwitch.Value = true;


			if (_tier != null)
			{
				_tier.Setup(ranking, tier);
			}
			else
			{
				GLog.Warning("This slot is not setup to be a tier slot");
			}
		}

		#region Position Switch

		[SerializeField]
		private SwitchBehaviour _positionSlotSwitch;

		#endregion

		#region Tier Switch

		[SerializeField]
		private SwitchBehaviour _tierSlotSwitch;

		#endregion

		#region Position Slot

		[SerializeField]
		private BasicRankingPositionSlotPosition _position;

		#endregion

		#region Tier Slot

		[SerializeField]
		private BasicRankingPositionSlotTier _tier;

		#endregion

	}
}
