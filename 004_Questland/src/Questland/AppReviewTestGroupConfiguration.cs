/*
 * The requirement set for one review test group, checked against the current session state in
 * GameMaster.World.AppReview.
 */
using System;

namespace Questland
{
	[Serializable]
	public class AppReviewTestGroupConfiguration
	{
		public int TestGroup;
		public int Level;
		public int MinPotential;
		public bool FirstPayment;
		public bool ButtonOnLeft;

		/// <summary>
		/// A zero Level, a zero MinPotential or a false FirstPayment turns that check off, and
		/// every active check must pass. Example: Level 10 needs a level-up shown this session and
		/// a hero at level 10 or higher.
		/// </summary>
		public bool IsMeetingRequirement()
		{
			if (Level == 0 || Level != 0 && GameMaster.World.AppReview.IsPlayerLeveledUp &&
			    GameMaster.Hero.Stats.Level >= Level)
			{
				if (MinPotential == 0 || MinPotential != 0 &&
				    GameMaster.World.AppReview.BestRewardPotential >= MinPotential)
				{
					return !FirstPayment || FirstPayment && GameMaster.World.AppReview.PaymentDone;
				}
			}

			return false;
		}
	}
}
