/*
 * Chooses an active skill for a computer-controlled fighter and returns the move code for it.
 * Ball-triggered chain passives are first packed into integers. Each active skill then has its
 * AiChance adjusted, its hit and heal effects run on clones of both fighters, and it is scored by
 * damage plus large bonuses. Skills are rolled from the best score down, and a 5% override can
 * switch to a one-spirit skill. AiChance values stay on the skill objects between calls, so
 * unpicked skills climb each turn while skills of the picked color drop.
 */
using Tornelia.Questland.Battle2;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class PvPAi
    {
        public const int CHANCE_DEC_PER_SPIRIT_AFTER_BALL_EFFECT = 5;
        public const int CHANCE_INC_PER_SPIRIT_AFTER_BALL_EFFECT = 10;

        public static void GetMove(Fighter attacker, Fighter defender, out int moveCode)
        {
            // The battle flags raise every per-turn increment. With flags 0, one-spirit skills
            // gain 40 per call, two-spirit skills 25 and four-spirit skills 15.
            int flags = attacker.Battle.Flags;
            int avgBonus1 = 40 + flags;
            int avgBonus2 = 25 + flags;
            int avgBonus4 = 15 + flags;
            ActiveSkill chosenSkill = null;
            Dictionary<ActiveSkill, long> dictRating = new Dictionary<ActiveSkill, long>();
            List<int> ballChancesOfColoredSpirits = new List<int>();
            // Each qualifying passive becomes color + spirits * 16 + chance * 256. For example,
            // color 1, spirits 2 and chance 30 pack to 1 + 32 + 7680 = 7713. The loop at 158
            // unpacks these values.
            foreach (PassiveSkill passive in attacker.PassiveSkills)
            {
                if (passive.Trigger == PassiveTrigger.UseBalls && passive.Effect is EffectChain)
                {
                    int triggerParam = passive.TriggerParam;
                    int ballColor = 0;
                    int ballSpirits = 0;
                    // Later tests overwrite earlier ones, so if several bits are set, bit 4 beats
                    // bit 1, which beats bit 2. Among the spirit bits, 32 beats 16, which beats 8.
                    // A passive without both a color bit and a spirit bit is dropped at 54.
                    if ((triggerParam & 2) > 0)
                    {
                        ballColor = 2;
                    }
                    if ((triggerParam & 1) > 0)
                    {
                        ballColor = 1;
                    }
                    if ((triggerParam & 4) > 0)
                    {
                        ballColor = 3;
                    }
                    if ((triggerParam & 8) > 0)
                    {
                        ballSpirits = 1;
                    }
                    if ((triggerParam & 16) > 0)
                    {
                        ballSpirits = 2;
                    }
                    if ((triggerParam & 32) > 0)
                    {
                        ballSpirits = 4;
                    }
                    if (ballColor > 0 && ballSpirits > 0)
                    {
                        ballChancesOfColoredSpirits.Add(ballColor + (ballSpirits << 4) + (passive.Chance << 8));
                    }
                }
            }
            foreach (ActiveSkill skill in attacker.GetAllActiveSkills())
            {
                // The first listed skill is the fallback when every roll below fails.
                if (chosenSkill == null)
                {
                    chosenSkill = skill;
                }
                // An AiChance of exactly -1 gets a fixed starting value by spirit count instead of
                // the per-turn increment. A skill whose spirit count is not 1, 2 or 4 keeps its
                // value unchanged.
                if (skill.AiChance == -1)
                {
                    if (skill.RequiredSpirits == 1)
                    {
                        skill.AiChance = 466;
                    }
                    if (skill.RequiredSpirits == 2)
                    {
                        skill.AiChance = 200;
                    }
                    if (skill.RequiredSpirits == 4)
                    {
                        skill.AiChance = 7;
                    }
                }
                else
                {
                    if (skill.RequiredSpirits == 1)
                    {
                        skill.AiChance += avgBonus1;
                    }
                    if (skill.RequiredSpirits == 2)
                    {
                        skill.AiChance += avgBonus2;
                    }
                    if (skill.RequiredSpirits == 4)
                    {
                        skill.AiChance += avgBonus4;
                    }
                }
                // The simulated effects act on these objects, not on attacker and defender. The
                // starting hp and shield are read here so they can be compared afterwards.
                Fighter attackerCopy = attacker.Clone(null);
                Fighter defenderCopy = defender.Clone(null);
                long hp = defenderCopy.GetHp();
                long shield = defenderCopy.GetShield();
                bool hasHit = false;
                bool hasHeal = false;
                bool hasStun = false;
                bool hasChain = false;
                long healed = 0L;
                using (List<EffectBase>.Enumerator effects = skill.ListEffects.GetEnumerator())
                {
                    while (effects.MoveNext())
                    {
                        EffectBase effect = effects.Current;
                        hasStun |= (effect is EffectStun);
                        hasChain |= (effect is EffectChain);
                        EffectHit effectHit = effect as EffectHit;
                        if (effectHit != null)
                        {
                            hasHit = true;
                            // Repeated hits build up on the same defenderCopy, so later hits see
                            // the lowered hp and shield.
                            for (int i = 0; i < effectHit.Times; i++)
                            {
                                effectHit.ExecuteEffect(attackerCopy, defenderCopy, null);
                            }
                        }
                        EffectHeal effectHeal = effect as EffectHeal;
                        if (effectHeal != null)
                        {
                            hasHeal = true;
                            // Heals go to a separate clone, so attackerCopy, which is checked at
                            // 150, stays unhealed. Only positive hp gains are added to healed.
                            Fighter healTarget = attackerCopy.Clone(null);
                            for (int j = 0; j < effectHeal.Times; j++)
                            {
                                long hpBefore = healTarget.GetHp();
                                effectHeal.ExecuteEffect(healTarget, healTarget, null);
                                healed += Math.Max(healTarget.GetHp() - hpBefore, 0L);
                            }
                        }
                    }
                }
                // The stun bonus is dropped when the real defender has a PreventStun buff.
                if (hasStun && defender.GetBuffEffect(BuffEffect.PreventStun, 0, 0) > 0.0)
                {
                    hasStun = false;
                }
                // Negative remaining values count as zero, so hp becomes the damage dealt. For
                // example, 500 hp ending at -20 gives 500 - 0 = 500.
                hp -= Math.Max(0L, defenderCopy.GetHp());
                shield -= Math.Max(0L, defenderCopy.GetShield());
                // The bonuses are in the billions, so they outrank any damage and add together.
                // The order is kill, then stun, then heal, then chained hit. A killing stun scores
                // 7,000,000,000 plus damage.
                long rating = hp + shield;
                if (defenderCopy.GetHp() < 1L)
                {
                    rating += 4000000000L;
                }
                if (hasStun)
                {
                    rating += 3000000000L;
                }
                // The heal bonus needs the attacker below 35% hp and healing of at least 9% of
                // GetHp0 after rounding to two places. With GetHp0 at 1000, 86 healed rounds to
                // 0.09 and qualifies, while 84 rounds to 0.08 and does not.
                if (hasHeal && attackerCopy.GetHpPct() < 35 && Math.Round((double)healed / (double)attackerCopy.GetHp0(), 2) >= 0.09)
                {
                    rating += 2000000000L;
                }
                if (hasChain & hasHit)
                {
                    rating += 1000000000L;
                }
                foreach (int ballChance in ballChancesOfColoredSpirits)
                {
                    int ballColor = ballChance & 15;
                    int ballSpirits = ballChance >> 4 & 15;
                    int chance = ballChance >> 8 & 255;
                    // Each matching passive rolls on its own, and every success adds
                    // 1,000,000,000. These rolls draw from the battle's random generator, which
                    // shifts every later roll.
                    if (skill.Color == ballColor && skill.RequiredSpirits == ballSpirits && attacker.Battle.Rand.IsRandPercent(chance))
                    {
                        rating += 1000000000L;
                    }
                }
                // Add throws if GetAllActiveSkills returns the same skill object twice.
                dictRating.Add(skill, rating);
            }
            int selectedChance = 0;
            // Skills are tried from the highest rating down, each with a roll capped at 95%. If
            // every roll fails, chosenSkill stays the first listed skill. A chance of zero or below is
            // expected to fail.
            foreach (KeyValuePair<ActiveSkill, long> entry in from key in dictRating
                                                               orderby key.Value descending
                                                               select key)
            {
                ActiveSkill candidate = entry.Key;
                // selectedChance keeps the last chance tried, so the log shows it even when every
                // roll failed.
                selectedChance = Math.Min(candidate.AiChance, 95);
                if (attacker.Battle.Rand.IsRandPercent(selectedChance))
                {
                    chosenSkill = candidate;
                    break;
                }
            }
            // The color comes from NextRange(1, 3). If no one-spirit skill has that color, the
            // earlier pick stays, but the log still shows 0%.
            if (attacker.Battle.Rand.IsRandPercent(5.0))
            {
                selectedChance = 0;
                int color = attacker.Battle.Rand.NextRange(1, 3);
                foreach (ActiveSkill randomSkill in attacker.GetAllActiveSkills())
                {
                    if (randomSkill.RequiredSpirits == 1)
                    {
                        if (randomSkill.Color == color)
                        {
                            chosenSkill = randomSkill;
                            break;
                        }
                    }
                }
            }
            // This requires at least one active skill, since chosenSkill is otherwise still null here.
            moveCode = attacker.ForceSpiritsForCheatMove(chosenSkill.Color, chosenSkill.RequiredSpirits);
            // Every skill of the chosen color, including the chosen one, loses chance scaled by
            // the chosen skill's spirits. Choosing a four-spirit skill costs one-spirit skills of
            // that color 240, and two- and four-spirit skills 120 each. The result is floored at
            // -10.
            foreach (ActiveSkill sameColorSkill in attacker.GetAllActiveSkills())
            {
                if (sameColorSkill.Color == chosenSkill.Color)
                {
                    switch (sameColorSkill.RequiredSpirits)
                    {
                        case 1:
                            sameColorSkill.AiChance -= 60 * chosenSkill.RequiredSpirits;
                            break;
                        case 2:
                            sameColorSkill.AiChance -= 30 * chosenSkill.RequiredSpirits;
                            break;
                        case 4:
                            sameColorSkill.AiChance -= 30 * chosenSkill.RequiredSpirits;
                            break;
                    }
                    sameColorSkill.AiChance = Math.Max(-10, sameColorSkill.AiChance);
                }
            }
            // The log holds a marker, a header, the colored selection with selectedChance and a
            // separator. Then each skill's spirits and its updated AiChance follow.
            attacker.Battle.AddClientLog(new List<string>()
            {
                "I",
                attacker.Id + " is hitting with new AI",
                ((chosenSkill.Color == 1) ? "<span style='color:blue'>" : ((chosenSkill.Color == 2) ? "<span style='color:white;background:#ddd'>" : "<span style='color:red'>"))
                    + "***SEL" + chosenSkill.RequiredSpirits + " with " + selectedChance + "%***</span>",
                " ||| "
            }.Concat(from skl in attacker.GetAllActiveSkills()
                     select ((skl.Color == 1) ? "<span style='color:blue'>" : ((skl.Color == 2) ? "<span style='color:white;background:#ccc'>" : "<span style='color:red'>")) + "[" + skl.RequiredSpirits + " " + skl.AiChance + "%]</span>").ToList());
        }
    }
}
