/*
 * Extension helpers that pull the first defender from an attack model and, for spell attacks only,
 * look up the attacker's spell in the battle.
 */
using System;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;

namespace Questland {
	public static class IAttackModelExtensions {

		public static DefenderInfo GetFirstDefender(this IAttackModel attack) {
			var allDefenders = attack.GetAllDefenders();

			// Returns null instead of throwing when the defender list is missing or empty.
			return allDefenders != null && allDefenders.Count > 0 ? allDefenders[0] : null;
		}

		public static ISpellModel GetAttackerSpell(this IAttackModel attack, BattleInfo battleInfo) {
			if (attack.Type != AttackType.Spell)
				return null;

			var attacker = attack.GetAttacker();
			if (attacker == null)
				return null;

			var attackerWarrior = battleInfo.GetWarrior(attacker.ID);

			// Null when the warrior is not found in the battle.
			return attackerWarrior?.GetSpell(attacker.UsedAttackID);
		}
	}
}
