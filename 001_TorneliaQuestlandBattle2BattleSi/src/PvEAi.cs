/*
 * Chooses a move for a computer-controlled fighter from the skills its spirit grid allows, steered
 * by the battle's Flags bits. It heals at 20% HP or less when it can; otherwise it prefers a
 * hitting skill and picks a target for it, and falls back to the strongest skill. Each of the
 * three slots keeps the first skill with the most required spirits.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public class PvEAi
	{
		public static void GetMove(Fighter attacker, IEnumerable<Fighter> defenders, ref int moveCode, ref int moveTarget)
		{
			int flags = attacker.Battle.Flags;
			// Without flag bit 1, the caller's default move and target stand.
			if ((flags & 1) == 0)
			{
				return;
			}
			List<ActiveSkill> allPossibleActiveSkills = AiHelpers.GetAllPossibleActiveSkills(attacker);
			ActiveSkill hitSkill = null;
			ActiveSkill healSkill = null;
			ActiveSkill strongestSkill = null;
			foreach (ActiveSkill skill in allPossibleActiveSkills)
			{
				if (strongestSkill == null)
				{
					strongestSkill = skill;
				}
				if (skill.RequiredSpirits > strongestSkill.RequiredSpirits)
				{
					strongestSkill = skill;
				}
				if (skill.HasHealEffect)
				{
					if (healSkill == null)
					{
						healSkill = skill;
					}
					if (skill.RequiredSpirits > healSkill.RequiredSpirits)
					{
						healSkill = skill;
					}
				}
				if (skill.HasHitSingleEffect || skill.HasHitAllEffect)
				{
					if (hitSkill == null)
					{
						hitSkill = skill;
					}
					if (skill.RequiredSpirits > hitSkill.RequiredSpirits)
					{
						hitSkill = skill;
					}
				}
			}
			if (attacker.GetHpPct() <= 20 && healSkill != null)
			{
				moveTarget = 0;
				moveCode = healSkill.SpiritsMoveSelection;
				return;
			}
			if (hitSkill != null)
			{
				moveTarget = 0;
				moveCode = hitSkill.SpiritsMoveSelection;
				if ((flags & 2) > 0)
				{
					// With bit 4, a defender marked by an earlier call is reused and all later
					// rules are skipped.
					if ((flags & 4) > 0)
					{
						foreach (Fighter defender in defenders)
						{
							if (defender._aiTaintedTarget == 1)
							{
								moveTarget = defender.Position;
								return;
							}
						}
					}
					Dictionary<Fighter, long> damageByTarget = new Dictionary<Fighter, long>();
					foreach (Fighter defender in defenders)
					{
						// Hits run on clones, so the real defenders are untouched. A target whose
						// HP does not drop scores 1000000000, beating any real loss.
						Fighter clone = defender.Clone(null);
						long hpLoss = clone.GetHp();
						long shieldLoss = clone.GetShield();
                        foreach (EffectBase effect in hitSkill.ListEffects)
						{
							EffectHit effectHit = effect as EffectHit;
							if (effectHit != null)
							{
								effectHit.ExecuteEffect(attacker, clone, null);
							}
						}
						hpLoss -= Math.Max(0L, clone.GetHp());
						shieldLoss -= Math.Max(0L, clone.GetShield());
						long damage = hpLoss + shieldLoss;
						if (hpLoss == 0L)
						{
							damage = 1000000000L;
						}
						damageByTarget.Add(clone, damage);
					}
					long maxDamage = 0L;
                    // Strict > keeps the first of equal scores and leaves target 0 when every
                    // score is 0.
                    foreach (KeyValuePair<Fighter, long> entry in damageByTarget)
					{
						if (entry.Value > maxDamage)
						{
							maxDamage = entry.Value;
							moveTarget = entry.Key.Position;
						}
					}
                    foreach (Fighter defender in defenders)
					{
						// Marks the chosen defender so a later call with bit 4 reuses it.
						if (defender.Position == moveTarget)
						{
							defender._aiTaintedTarget = 1;
						}
					}
				}
				// Bits 8 and 16 each override the earlier target, in that order: bit 8 picks the
				// lowest Wait1 below 100, and bit 16 picks the highest AiAttackOrder above 0.
				if ((flags & 8) > 0)
				{
					long lowestWait = 100L;
                    foreach (Fighter defender in defenders)
					{
						if (defender.Wait1 < lowestWait)
						{
							lowestWait = defender.Wait1;
							moveTarget = defender.Position;
						}
					}
				}
				if ((flags & 16) > 0)
				{
					int highestOrder = 0;
                    foreach (Fighter defender in defenders)
					{
						if (defender.AiAttackOrder > highestOrder)
						{
							highestOrder = defender.AiAttackOrder;
							moveTarget = defender.Position;
						}
					}
					return;
				}
			}
			else
			{
				if (strongestSkill != null)
				{
					moveTarget = 0;
					moveCode = strongestSkill.SpiritsMoveSelection;
				}
			}
		}
	}
}
