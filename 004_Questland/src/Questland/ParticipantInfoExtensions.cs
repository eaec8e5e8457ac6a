/*
 * Converts a battle participant's hit points into percentages of the warrior's initial maximum HP,
 * both after the attack and as reconstructed before it.
 */
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using UnityEngine;

namespace Questland {

	public static class ParticipantInfoExtensions {

		public static float HPBeforeAttackPct(this ParticipantInfo info, IWarriorModel warrior) {
			var defender = info as DefenderInfo;
			// Pre-attack HP adds back damage taken and subtracts heal and leach; e.g. 300 after
			// plus 200 damage against 1000 max gives 50.
			long hpBeforeAttack = 0;

			if (defender != null)
				hpBeforeAttack += defender.DamageAcquired;

			var attacker = info as AttackerInfo;
			if (attacker != null) {
				hpBeforeAttack -= attacker.Heal;
				hpBeforeAttack -= attacker.Leach;
			}

			// Negative results are clamped to 0.
			return Mathf.Max(0, 100f * ((float)(info.HPAfterAttack + hpBeforeAttack) / warrior.InitialStats.HPMax));
		}

		public static float HPAfterAttackPct(this ParticipantInfo info, IWarriorModel warrior) {
			return Mathf.Max(0, 100f * ((float)info.HPAfterAttack / warrior.InitialStats.HPMax));
		}
	}

}
