/*
 * Chooses the move code for an event boss from its spirit grid, aiming at the featured color. A
 * ready 4-spirit skill of that color is used at once. If the grid holds at least four featured
 * spirits with two in each row, it spends another color in the way that leaves the featured
 * spirits most clustered. Otherwise it scores every non-featured move by simulated damage and
 * healing on clones. AiNextHeal acts as a heal cooldown across calls.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public class PvpBattleEventBoss
	{
		public static void GetMove(Fighter attacker, Fighter defender, ref int moveCode)
		{
			int debugLog = 0;
			// Decremented on every call. After a heal sets it to 2, the next call sees 1 and the
			// one after sees 0, so at most one heal happens in any two consecutive calls.
			attacker.AiNextHeal--;
			int[] spiritCounts = new int[4];
			int[] topRowCounts = new int[4];
			int[] bottomRowCounts = new int[4];
			for (int i = 0; i <= 1; i++)
			{
				for (int j = 0; j <= 6; j++)
				{
					if (i == 0)
					{
						// Spirit values index arrays of length 4, so they must lie in 0..3.
						topRowCounts[attacker.Spirits[j, i]]++;
					}
					if (i == 1)
					{
						bottomRowCounts[attacker.Spirits[j, i]]++;
					}
					spiritCounts[attacker.Spirits[j, i]]++;
				}
			}
			int color = attacker.Battle.BeFeaturedColor;
			if (color == 0)
			{
				// With no featured color from the battle, color 1 is used when magic exceeds
				// attack, otherwise 3.
				color = ((attacker.GetMagic() > attacker.GetAttack()) ? 1 : 3);
			}
			if (debugLog == 1)
			{
				attacker.Battle.AddClientLog(new List<string>
				{
					"I",
					"Featured color is " + color
				});
			}
			Dictionary<int, ActiveSkill> allPossibleActiveSkillsNoReps = AiHelpers.GetAllPossibleActiveSkillsNoReps(attacker);
            foreach (KeyValuePair<int, ActiveSkill> entry in allPossibleActiveSkillsNoReps)
			{
				int move = entry.Key;
				ActiveSkill skill = entry.Value;
				if (skill.RequiredSpirits == 4 && skill.Color == color)
				{
					moveCode = move;
					if (debugLog == 1)
					{
						attacker.Battle.AddClientLog(new List<string>
						{
							"I",
							"----- Used 4*: " + moveCode
						});
					}
					return;
				}
			}
			ActiveSkill chosenSkill = null;
			int chosenMove = 0;
			if (spiritCounts[color] >= 4 && topRowCounts[color] >= 2 && bottomRowCounts[color] >= 2)
			{
				int[,] remaining = new int[7, 2];
				double bestConcentration = 1000.0;
                foreach (KeyValuePair<int, ActiveSkill> entry in allPossibleActiveSkillsNoReps)
				{
					int move = entry.Key;
					ActiveSkill skill = entry.Value;
					for (int i = 0; i <= 1; i++)
					{
						for (int j = 0; j <= 6; j++)
						{
							remaining[j, i] = attacker.Spirits[j, i];
						}
					}
					// Only moves of other colors are tried, so featured spirits stay on the grid.
					if (skill.Color != color)
					{
						int topMask = move >> 8 & 255;
						int bottomMask = move & 255;
						// Column i matches mask bit 6-i. Example: 16384>>2 is 4096, whose top byte
						// 16 sets bit 4, clearing column 2.
						for (int i = 6; i >= 0; i--)
						{
							if ((topMask & 1) == 1)
							{
								remaining[i, 0] = 0;
							}
							if ((bottomMask & 1) == 1)
							{
								remaining[i, 1] = 0;
							}
							topMask >>= 1;
							bottomMask >>= 1;
						}
						// Seven passes per row slide the remaining spirits left into emptied
						// cells, so all gaps end up at the right.
						for (int i = 0; i <= 1; i++)
						{
							for (int j = 0; j < 7; j++)
							{
								for (int k = 0; k <= 5; k++)
								{
									if (remaining[k, i] == 0 && remaining[k + 1, i] != 0)
									{
										remaining[k, i] = remaining[k + 1, i];
										remaining[k + 1, i] = 0;
									}
								}
							}
						}
						double concentration = AiHelpers.CalculateSpiritsConcentration(remaining, color);
						if (debugLog == 1)
						{
							BattleSimulator battle = attacker.Battle;
							List<string> list = new List<string>();
							list.Add("I");
							list.Add(string.Concat(new object[]
							{
								"Considering ",
								skill.Color,
								",",
								skill.RequiredSpirits,
								",",
								move,
								", ",
								Math.Round(concentration, 2)
							}));
							battle.AddClientLog(list);
						}
						// A result of -1 (a 2x2 block formed) beats any distance.
						if (concentration < bestConcentration)
						{
							bestConcentration = concentration;
							chosenSkill = skill;
							chosenMove = move;
						}
					}
				}
				if (debugLog == 1)
				{
					attacker.Battle.AddClientLog(new List<string>
					{
						"I",
						"----- Tending to 4*: " + chosenMove
					});
				}
			}
			else
			{
				long bestDamageScore = 0L;
				long bestHealScore = 0L;
				ActiveSkill damageSkill = null;
				ActiveSkill healSkill = null;
				int damageMove = 0;
				int healMove = 0;
                foreach (KeyValuePair<int, ActiveSkill> entry in allPossibleActiveSkillsNoReps)
				{
					int move = entry.Key;
					ActiveSkill skill = entry.Value;
					if (skill.Color != color)
					{
						// A row holding two or fewer featured spirits is scarce, and moves
						// touching it are favored below.
						bool topRowScarce = topRowCounts[color] <= 2;
						bool bottomRowScarce = bottomRowCounts[color] <= 2;
						Fighter attackerClone = attacker.Clone(null);
						Fighter defenderClone = defender.Clone(null);
						long defenderHp = defenderClone.GetHp();
						long defenderShield = defenderClone.GetShield();
						bool stuns = false;
						bool chains = false;
						long healed = 0L;
                        foreach (EffectBase effect in skill.ListEffects)
						{
							stuns |= (effect is EffectStun);
							chains |= (effect is EffectChain);
							EffectHit effectHit = effect as EffectHit;
							if (effectHit != null)
							{
								// Each hit runs Times times on the defender clone.
								for (int t = 0; t < effectHit.Times; t++)
								{
									effectHit.ExecuteEffect(attackerClone, defenderClone, null);
								}
							}
							EffectHeal effectHeal = effect as EffectHeal;
							if (effectHeal != null)
							{
								// Each heal effect starts from a fresh copy of the attacker clone
								// and repeats Times on it; only positive HP gains count.
								Fighter healTarget = attackerClone.Clone(null);
								for (int t = 0; t < effectHeal.Times; t++)
								{
									long hp = healTarget.GetHp();
									effectHeal.ExecuteEffect(healTarget, healTarget, null);
									healed += Math.Max(healTarget.GetHp() - hp, 0L);
								}
							}
						}
						// The score is the HP plus shield removed from the defender clone. It is
						// doubled for a stun, for a chain and for each scarce row touched (65280
						// covers the top-row bits, 255 the bottom). It is then multiplied by 4 or
						// 5 for 2- or 4-spirit moves. Example: a 2-spirit stun hit removing 100
						// scores 100*2*4 = 800.
						long score = defenderHp - Math.Max(0L, defenderClone.GetHp()) + defenderShield - Math.Max(0L, defenderClone.GetShield());
						if (stuns)
						{
							score *= 2L;
						}
						if (chains)
						{
							score *= 2L;
						}
						if (topRowScarce && (move & 65280) > 0)
						{
							score *= 2L;
						}
						if (bottomRowScarce && (move & 255) > 0)
						{
							score *= 2L;
						}
						if (skill.RequiredSpirits == 2)
						{
							score *= 4L;
						}
						if (skill.RequiredSpirits == 4)
						{
							score *= 5L;
						}
						// Strict > keeps the first best move and never picks one scoring 0.
						if (score > bestDamageScore)
						{
							damageSkill = skill;
							damageMove = move;
							bestDamageScore = score;
						}
						// Heal scores take the same stun, chain and row doublings but no
						// spirit-count factor.
						if (stuns)
						{
							healed *= 2L;
						}
						if (chains)
						{
							healed *= 2L;
						}
						if (topRowScarce && (move & 65280) > 0)
						{
							healed *= 2L;
						}
						if (bottomRowScarce && (move & 255) > 0)
						{
							healed *= 2L;
						}
						if (healed > bestHealScore)
						{
							healSkill = skill;
							healMove = move;
							bestHealScore = healed;
						}
					}
				}
				// Heals only when the cooldown has run out, HP is under 35%, and the best heal,
				// rounded to two decimals, is at least 9% of GetHp0. With GetHp0 at 1000, healing
				// 90 qualifies and healing 80 does not.
				if (attacker.AiNextHeal <= 0 && attacker.GetHpPct() < 35 && Math.Round((double)bestHealScore / (double)attacker.GetHp0(), 2) >= 0.09)
				{
					chosenSkill = healSkill;
					chosenMove = healMove;
					attacker.AiNextHeal = 2;
				}
				if (chosenSkill == null)
				{
					chosenSkill = damageSkill;
					chosenMove = damageMove;
				}
				if (debugLog == 1)
				{
					attacker.Battle.AddClientLog(new List<string>
					{
						"I",
						"----- Consuming dots " + chosenMove
					});
				}
			}
			// If no move was chosen, moveCode keeps the value passed in.
			if (chosenSkill != null)
			{
				moveCode = chosenMove;
				if (debugLog == 1)
				{
					BattleSimulator battle = attacker.Battle;
					List<string> list = new List<string>();
					list.Add("I");
					list.Add(string.Concat(new object[]
					{
						"Ending with ",
						chosenSkill.Color,
						",",
						chosenSkill.RequiredSpirits,
						",",
						chosenMove
					}));
					battle.AddClientLog(list);
				}
			}
		}
	}
}
