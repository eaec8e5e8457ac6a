using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The hero's idle state: picks the idle animation that fits what the hero holds in his off hand
	/// (nothing, a shield or a second weapon) and whether he is in a battle.
	/// </summary>
	public class HeroIdleStateMachine : StateMachineBehaviour
	{
		public enum OffHandAnimationType
		{
			NoOffHand,
			Shield,
			Weapon,
		}

		private const string OFF_HAND_PARAMETER = "off_hand";
		private const string IN_BATTLE_PARAMETER = "in_battle";
		private const string IN_PVP_BATTLE_PARAMETER = "in_pvp_battle";

		public OffHandAnimationType OffHandAnimation = OffHandAnimationType.NoOffHand;
		public bool DuringBattle;
		public bool DuringPvpBattle;

		/// <summary>Sets the animator's parameters to the idle that matches the hero's state.</summary>
		public void ChooseAnimation(Animator animator)
		{
			if (animator == null)
				return;
			animator.SetInteger(OFF_HAND_PARAMETER, (int)OffHandAnimation);
			animator.SetBool(IN_BATTLE_PARAMETER, DuringBattle);
			animator.SetBool(IN_PVP_BATTLE_PARAMETER, DuringPvpBattle);
		}
	}
}
