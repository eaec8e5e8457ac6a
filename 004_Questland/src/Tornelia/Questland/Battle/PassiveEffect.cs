/*
 * Holds one passive battle effect as a plain stats record, along with predicates that sort its
 * effect type into groups. Battle code and the UI use these groups for attack, defense, melee,
 * magic and self-targeting. InitialStats carries all the data, and PassiveEffect wraps it behind
 * IPassiveEffectModel. Two effects count as equal when their stats share an ID, which is also the
 * key Warrior uses for its passive dictionaries and its de-duplication.
 */
using Tornelia.Questland.MVC;
using Tornelia.Stone;

namespace Tornelia.Questland.Battle
{
    public class PassiveEffect : IPassiveEffectModel
    {
        /// <summary>
        /// Data for one passive. Every predicate below reads only Effect, so changing a passive's
        /// type changes how it is grouped everywhere.
        /// </summary>
        public class InitialStats
        {
            /// <summary>
            /// Warrior uses this ID to match passives between its active set and attack snapshots,
            /// and Equals compares only this field.
            /// </summary>
            public int ID;
            public string Name = string.Empty;
            public string Description = string.Empty;
            public PassiveEffectType Effect;
            public Battle2.BattleSimulator.BuffEffect Buff;
            /// <summary>
            /// When non-empty, GetDescription builds the text through the battle simulator instead
            /// of returning Description unchanged.
            /// </summary>
            public string EffectAttributes;
            public PassiveTriggerType Trigger;
            public float Chance;
            public float Value;
            /// <summary>
            /// Warrior.GetPassiveDuration reports the largest Duration among matching active
            /// passives. It ignores Duration for passives with a Persistent trigger.
            /// </summary>
            public int Duration;
            /// <summary>
            /// Warrior.CanUseBonus allows a bonus only when this cost is at most the warrior's
            /// BonusPoints; for example, cost 2 with 2 points is allowed.
            /// </summary>
            public int Cost;
            public int AnimationAssetID;
            
            /// <summary>
            /// True for the two damage boosts and the two AoE debuffs on damage and magic. MagicPct
            /// is also in the defense group, so one passive can answer true to both.
            /// </summary>
            public bool IsAffectingAttack()
            {
                switch (Effect)
                {
                    case PassiveEffectType.DebuffAoeDamagePct:
                    case PassiveEffectType.DebuffAoeMagicPct:
                    case PassiveEffectType.DamagePct:
                    case PassiveEffectType.MagicPct:
                        return true;
                }

                return false;
            }
            
            /// <summary>
            /// Covers the three Red reductions, DefensePct, the AoE defense debuff and MagicPct.
            /// </summary>
            public bool IsAffectingDefense()
            {
                switch (Effect)
                {
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.RedMagicPct:
                    case PassiveEffectType.MagicPct:
                    case PassiveEffectType.DefensePct:
                    case PassiveEffectType.DebuffAoeDefensePct:
                        return true;
                }
                
                return false;
            }
            
            /// <summary>
            /// True for the three Hit types, the three Red types and ActiveSkillsValuePct. No plain
            /// Pct boost and no AoE debuff is in this group.
            /// </summary>
            public bool IsOffensiveAndDefensive()
            {
                switch (Effect)
                {
                    case PassiveEffectType.HitAllPct:
                    case PassiveEffectType.HitMeleePct:
                    case PassiveEffectType.HitMagicPct:
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.RedMagicPct:
                    case PassiveEffectType.ActiveSkillsValuePct:
                        return true;
                }
                return false;
            }

            /// <summary>
            /// The Hit and Red families plus DamagePct and DefensePct act on the owner. MagicPct,
            /// ActiveSkillsValuePct and every DebuffAoe type fall outside this group.
            /// </summary>
            public bool IsWorkingOnSelf()
            {
                switch (Effect)
                {
                    case PassiveEffectType.HitAllPct:
                    case PassiveEffectType.HitMeleePct:
                    case PassiveEffectType.HitMagicPct:
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.RedMagicPct:
                    case PassiveEffectType.DamagePct:
                    case PassiveEffectType.DefensePct:
                        return true;
                }

                return false;
            }

            /// <summary>
            /// Only the three Red reductions qualify, because they are the ones that apply while
            /// this side is being hit.
            /// </summary>
            public bool DisplayDuringEnemyAttack()
            {
                switch (Effect)
                {
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.RedMagicPct:
                        return true;
                }
                return false;
            }
            
            /// <summary>
            /// RedAllPct appears in both the melee and the magic group, while HitAllPct appears
            /// only here.
            /// </summary>
            public bool IsAffectingMelee()
            {
                switch (Effect)
                {
                    case PassiveEffectType.DefensePct:
                    case PassiveEffectType.DebuffAoeDamagePct:
                    case PassiveEffectType.DebuffAoeDefensePct:
                    case PassiveEffectType.HitAllPct:
                    case PassiveEffectType.HitMeleePct:
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.DamagePct:
                        return true;
                }

                return false;
            }
            
            /// <summary>
            /// Magic-side counterpart of IsAffectingMelee. The two groups share only RedAllPct.
            /// </summary>
            public bool IsAffectingMagic()
            {
                switch (Effect)
                {
                    case PassiveEffectType.DebuffAoeMagicPct:
                    case PassiveEffectType.HitMagicPct:
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMagicPct:
                    case PassiveEffectType.MagicPct:
                    case PassiveEffectType.ActiveSkillsValuePct:
                        return true;
                }

                return false;
            }
            
            /// <summary>
            /// The text shown for the passive. A passive given as simulator effect attributes gets
            /// its description template filled by the simulator; otherwise the server's text is
            /// shown as it came.
            /// </summary>
            public string GetDescription()
            {
                if (string.IsNullOrEmpty(EffectAttributes))
                {
                    return Description;
                }

                return Battle2.BattleSimulator.BattleSimulator.ExecuteGetPassiveDescriptionForInterface(EffectAttributes, 1, Description);
            }

            /// <summary>
            /// Boosts give "+", while debuffs and reductions give "-". Any type not listed, for
            /// example one added later, gives an empty string.
            /// </summary>
            public string GetSign()
            {
                switch (Effect)
                {
                    case PassiveEffectType.DamagePct:
                    case PassiveEffectType.ActiveSkillsValuePct:
                    case PassiveEffectType.DefensePct:
                    case PassiveEffectType.HitAllPct:
                    case PassiveEffectType.HitMeleePct:
                    case PassiveEffectType.HitMagicPct:
                    case PassiveEffectType.MagicPct:
                        return "+";
                    case PassiveEffectType.DebuffAoeDamagePct:
                    case PassiveEffectType.DebuffAoeDefensePct:
                    case PassiveEffectType.DebuffAoeMagicPct:
                    case PassiveEffectType.RedAllPct:
                    case PassiveEffectType.RedMeleePct:
                    case PassiveEffectType.RedMagicPct:
                        return "-";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// A null stats argument is logged and replaced by a default record with ID 0, so Stats is
        /// never null afterwards.
        /// </summary>
        public PassiveEffect(InitialStats stats)
        {
            if (stats == null)
            {
                GLog.Error("trying create PassiveEffect without stats");
                stats = new InitialStats();
            }

            Stats = stats;
        }

        public InitialStats Stats { get; private set; }

        /// <summary>
        /// Holds no events or references, so there is nothing to release.
        /// </summary>
        public void Clear()
        {
        }
        
        #region Equality Members

        /// <summary>
        /// Compares only Stats.ID. Two effects with the same ID but different values count as
        /// equal.
        /// </summary>
        public bool Equals(IPassiveEffectModel other)
        {
            if (other == null)
            {
                return false;   
            }
            
            return Stats.ID == other.Stats.ID;
        }
        
        #endregion
    }
}
