/*
 * Builds the rich-text lines of one battle log slot from battle data, covering attacks, heals,
 * passive activations and passive expiry. Each public Set method first resets the slot's shared
 * state (warrior, player flag, line count and the Output buffer) through InitialSetup. It then
 * appends formatted lines through Append and reports whether any text was written. SetAttack sends
 * melee and spell attacks to a single-target or multi-target builder, which writes a header line
 * followed by one row per defender. Each row joins an attack breakdown, a defense breakdown and
 * chains of passive percentages. Format strings that contain localized text are built from Lexicon
 * on first use and cached in static fields.
 */
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System;
using Tornelia.Questland.Battle;
using static Tornelia.Questland.Battle.Attack;
using Tornelia.Questland.MVC;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// One instance is reused: every Set call overwrites what the previous call wrote, so callers
    /// must read Output and Lines before setting the slot again.
    /// </summary>
    public class QLBattleLogAttackSlotLogic
    {
        #region Const
        /// <summary>
        /// These colors are placed inside rich-text color tags; COLOR_ATTACK serves both damage
        /// text and the death line.
        /// </summary>
        const string COLOR_ATTACK = "#D43524FF";
        const string COLOR_HEAL = "#A5CE56FF";
        const string COLOR_DEFENSE = "#FFD800FF";
        const string COLOR_CRIT = "#E37428FF";
        const string COLOR_PASSIVE = "#22C3D9FF";
        #endregion

        #region Attack Sequence Formats
        /// <summary>
        /// The slots are the uppercased attacker name, the action icon, the action phrase (already
        /// formatted), the defender name, and the crit text or an empty string.
        /// </summary>
        const string SINGLE_TARGET = "{0} {1} {2} {3} {4}";
        /// <summary>
        /// Null means the string has not been built yet; once built from Lexicon, the cached text
        /// is not rebuilt by this class.
        /// </summary>
        static string _meleeFormat = null;
        static string _spellFormat = null;
        static string _healFormat = null;
        static string _critText = null;
        /// <summary>
        /// This stays a compile-time constant because it holds no localized text: {0} is the
        /// defender name and {1} is the defence text from Lexicon.GetDefence.
        /// </summary>
        const string TARGET_DEFENSE = "{0} <color=" + COLOR_DEFENSE + ">{1}</color>";
        static string _multiTarget = null;
        static string _isDead = null;
        static string _passiveActivated = null;
        static string _passiveFades = null;

        /// <summary>
        /// Unlike the spell and heal formats, this one has no placeholder, so it goes straight into
        /// slot {2} of SINGLE_TARGET.
        /// </summary>
        static string GetMeleeFormat()
        {
            if (_meleeFormat == null)
            {
                _meleeFormat = "<color=" + COLOR_ATTACK + ">" +
                    Lexicon.GetByTextTag("T_MELEE_ATTACK") + "</color> HITS";
            }

            return _meleeFormat;
        }

        static string GetSpellFormat()
        {
            // The {0} left here receives the spell name through string.Format in the callers. The
            // filled result is then passed as an argument, not as a format, so its text is not
            // parsed again.
            if (_spellFormat == null)
            {
                _spellFormat = "<color=" + COLOR_ATTACK + ">" +
                               "{0}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_HITS");
            }

            return _spellFormat;
        }

        static string GetHealFormat()
        {
            if (_healFormat == null)
            {
                _healFormat = "<color=" + COLOR_HEAL + ">" +
                               "{0}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_HEALS");
            }

            return _healFormat;
        }

        static string GetCritText()
        {
            if (_critText == null)
            {
                _critText = "<color=" + COLOR_CRIT + ">" +
                        Lexicon.GetByTextTag("I_BATTLE_LOG_CRITHIT") + "</color>";
            }

            return _critText;
        }

        static string GetMultiTarget()
        {
            if (_multiTarget == null)
            {
                // {0} is the uppercased attacker name, {1} the spell icon and {2} the filled hit
                // or heal phrase, followed by the localized text for all targets.
                _multiTarget = "{0} {1} {2} " + Lexicon.GetByTextTag("I_BATTLE_LOG_TARGET_ALL");
            }

            return _multiTarget;
        }

        static string GetIsDeadFormat()
        {
            if (_isDead == null)
            {
                _isDead = "<color=" + COLOR_ATTACK + ">" +
                            Lexicon.GetByTextTag("I_BATTLE_LOG_IS_DEAD") + "</color>";
            }

            return _isDead;
        }

        static string GetPassiveActivated()
        {
            if (_passiveActivated == null)
            {
                // {0} receives the passive's name and {1} the name of the warrior it acts on.
                _passiveActivated = "<color=" + COLOR_PASSIVE + ">" +
                                    "{0}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_PASSIVE_AFFECTS") +
                                    " {1}";
            }

            return _passiveActivated;
        }

        static string GetPassiveFadesFormat()
        {
            if (_passiveFades == null)
            {
                // {0} receives the effect's icon and {1} its name.
                _passiveFades = "{0} <color=" + COLOR_PASSIVE + ">" +
                     "{1}</color> " + Lexicon.GetByTextTag("I_BATTLE_LOG_PASSIVE_FADES");
            }

            return _passiveFades;
        }

        /// <summary>
        /// Builds the row for a heal spell the caster aims at itself. The heal amount comes from
        /// attackerInfo.Heal, and the bracket shows how the figure is reached: round((Magic + magic
        /// passive value) * multiplier). For example, Magic 200 with an active +10% passive gives
        /// 20 extra, so 220, and a 1.5 multiplier makes 330.
        /// </summary>
        static string GetTargetHealsFormat(IAttackModel attack, IWarriorModel attacker,
            AttackerInfo attackerInfo, DefenderInfo defenderInfo, ISpellModel spell,
            Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            string damageIcon = GetAttackIconInSequence(spell, "ADA899FF");
            string attackText = Lexicon.GetByTextTag("T_MAGIC");

            string healAcquired = StringFormatter.StatNumber(attackerInfo.Heal);

            // A null battleInfo is passed, so the chain lists only the caster's entries in
            // allActivePassives and leaves out its battle Bonuses.
            string passives = GetAttackerPassivesChain(null, attack, attacker.InitialStats.ID, spell, allActivePassives);
            var isSpell = spell != null;
            var attackValue = attacker.InitialStats.Magic;
            var passiveValue = GetMagicPassiveValue(attacker, spell, allActivePassives);
            var attackWithPassive = attackValue + passiveValue;
            // Without a spell the multiplier is skipped and the value with passives is shown as it
            // is; slot {3} below then prints 0.
            string totalAttack =
                StringFormatter.StatNumber(isSpell ? GMath.Round(attackWithPassive * spell.Stats.Multiplier)
                    : attackWithPassive);
            string attackWithPassiveText = StringFormatter.StatNumber(attackWithPassive);
            string attackValueText = StringFormatter.StatNumber(attackValue);
            string dmgTaken = StringFormatter.StatNumber(attacker.InitialStats.Magic);

            // Without passives the bracket reads "total (multiplier * Magic icon)". With passives
            // the base is expanded to "value-with-passives (Magic chain)" so the percentages can
            // be seen.
            if (string.IsNullOrEmpty(passives))
            {
                return string.Format("{0} <color=" + COLOR_HEAL + ">+{1} " + Lexicon.GetStatAbbreviation(GearItem.StatType.Health) + "</color>" +
                                     "<color=#ADA899FF> [ <color=#F1CF5FFF>{2}</color> " +
                                     "({3} * {4} {5}{6})]</color>",
                    attacker.InitialStats.Name, healAcquired, totalAttack,
                    spell != null ? spell.Stats.Multiplier : 0, dmgTaken,
                    damageIcon, attackText);
            }
            else
            {
                return string.Format("{0} <color=" + COLOR_HEAL + ">+{1} " + Lexicon.GetStatAbbreviation(GearItem.StatType.Health) + "</color>" +
                                        "<color=#ADA899FF> [ <color=#F1CF5FFF>{2}</color> " +
                                        "({3} * {4} ({5}{6} {7}{8}))]</color>",
                                        attacker.InitialStats.Name, healAcquired,
                                        totalAttack, spell != null ? spell.Stats.Multiplier : 0, 
                                        attackWithPassiveText,
                                        attackValueText,
                                        passives, damageIcon, attackText);
            }
        }

        /// <summary>
        /// Builds one defender's damage row: the name, the damage taken as "-N HP", and a bracket
        /// made of the attack half followed by the defense half. When the combined passives or a
        /// crit bonus add text, the two halves are wrapped in parentheses and that text follows
        /// them.
        /// </summary>
        static string GetAttakSequenceForamt(DefenderInfo defenderInfo, IAttackModel attack, BattleInfo battleInfo,
            IWarriorModel defender, ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            var attacker = battleInfo.GetAttacker(attack);
            string passivesChain = GetGlobalPassiveChain(battleInfo, attacker, defender, spell);

            // The crit percentage is added only for a defender hit critically. GetCritPctText
            // returns empty for an attacker with zero Attack, so the chain may still be empty.
            passivesChain += defenderInfo.IsCritical ? GetCritPctText(attacker) : string.Empty;

            string attackFormat = GetAttackForamt(battleInfo, attack, defenderInfo, attacker, spell, allActivePassives);
            string defenseFormat = GetDefenseForamt(battleInfo, defender, spell, allActivePassives);

            string result = string.Empty;

            if (!string.IsNullOrEmpty(passivesChain))
            {
                result = string.Format(
                    "{0} <color=" + COLOR_ATTACK + ">-{1} {2}</color> <color=#ADA899FF>[ ({3}) {4}]</color>",
                    defender.InitialStats.Name, StringFormatter.StatNumber(defenderInfo.DamageAcquired),
                    Lexicon.GetStatAbbreviation(GearItem.StatType.Health),
                    attackFormat + defenseFormat, passivesChain);
            }
            else
            {
                result = string.Format("{0} <color=" + COLOR_ATTACK + ">-{1} {2}</color> " + 
                        "<color=#ADA899FF>[ {3}]</color>",
                    defender.InitialStats.Name, StringFormatter.StatNumber(defenderInfo.DamageAcquired),
                    Lexicon.GetStatAbbreviation(GearItem.StatType.Health),
                    attackFormat + defenseFormat);
            }

            return result;
        }

        /// <summary>
        /// Returns the attack half of a damage row, ending in " - " so that the defense half reads
        /// as a subtraction. For spells the value is round((Magic + magic passives) * multiplier).
        /// For example, Magic 100 with +20% gives 120, and a multiplier of 2 gives 240, shown as
        /// "240 (2 * 120 (100 + 20%) icon)". With no passive value it is shown as "(2 * 100 icon)".
        /// </summary>
        static string GetAttackForamt(BattleInfo battleInfo, IAttackModel attack, DefenderInfo defenderInfo, IWarriorModel attacker, ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            var isSpell = spell != null;
            string damageIcon = GetAttackIconInSequence(spell, "ADA899FF");
            var attackValueWithIcon = isSpell ? Lexicon.GetByTextTag("T_MAGIC") : Lexicon.GetByTextTag("T_ATTACK");
            string dmgDones = StringFormatter.StatNumber(attacker.Damage);
            // battleInfo is passed here, so the attacker's battle Bonuses are listed together with
            // its entries in allActivePassives.
            string passives = GetAttackerPassivesChain(battleInfo, attack, attacker.InitialStats.ID, spell, allActivePassives);
            
            var attackValue = attacker.InitialStats.Magic;
            var passiveValue = GetMagicPassiveValue(attacker, spell, allActivePassives);
            var attackWithPassive = attackValue + passiveValue;
            var damage = isSpell ? GMath.Round(attackWithPassive * spell.Stats.Multiplier) : attackWithPassive;

            string spellAttackFormatedString = isSpell
                ? passiveValue == 0 ? string.Format("<color=#F1CF5FFF>{0}</color> ({1} * {2} {3}{4}) - ",
                        StringFormatter.StatNumber(damage), spell.Stats.Multiplier,
                        StringFormatter.StatNumber(attackValue), damageIcon, attackValueWithIcon) 
                      : string.Format("<color=#F1CF5FFF>{0}</color> ({1} * {2} ({3}{4} {5}{6})) - ",
                        StringFormatter.StatNumber(damage), spell.Stats.Multiplier,
                        StringFormatter.StatNumber(attackWithPassive), StringFormatter.StatNumber(attackValue),
                        passives, damageIcon, attackValueWithIcon)
                : string.Empty;

            string totalDmgAfterPassives = StringFormatter.StatNumber(GetTotalAttackValue(battleInfo, attack, attacker.InitialStats.ID, spell, allActivePassives));

            // Spell rows return here. Melee rows show the attacker's Damage alone, or the
            // passive-adjusted Attack with Damage and the chain inside the parentheses.
            if (isSpell)
                return spellAttackFormatedString;

            return string.IsNullOrEmpty(passives)
                ? string.Format("<color=#F1CF5FFF>{0}</color> {1} {2} - ",
                    dmgDones, damageIcon, attackValueWithIcon)
                : string.Format("<color=#F1CF5FFF>{0}</color> ({1} {2} {3}{4}) - ", totalDmgAfterPassives,
                    dmgDones, damageIcon, attackValueWithIcon, passives);
        }

        /// <summary>
        /// Returns the defense half of a damage row. For spells it shows the defender's Magic plus
        /// its magic passive value. For melee it shows Defense, or with passives the adjusted
        /// total: Defense 200 with +25% is shown as "250 (200 icon + 25%)".
        /// </summary>
        static string GetDefenseForamt(BattleInfo battleInfo, IWarriorModel defender, ISpellModel spell, 
            Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            var isSpell = spell != null;
            string defenseIcon = GetDefenseIconInSequence(spell, "ADA899FF");
            var dmgReducedWithIcon = isSpell ? Lexicon.GetByTextTag("T_MAGIC") : Lexicon.GetByTextTag("T_DEFENSE");
            string dmgTaken = StringFormatter.StatNumber(isSpell ? defender.InitialStats.Magic : defender.InitialStats.Defense);
            // This chain is empty whenever allActivePassives has no entry for the defender, even
            // if the warrior has battle Bonuses.
            string passives = GetDefenderPassivesChain(battleInfo, defender.InitialStats.ID, spell, allActivePassives);
            string totalReducedDmg = StringFormatter.StatNumber(isSpell ? 
                defender.InitialStats.Magic : GetTotalDefenceValue(battleInfo, defender.InitialStats.ID, allActivePassives));

            var magicValue = defender.InitialStats.Magic;
            var passiveValue = GetMagicPassiveValue(defender, spell, allActivePassives);
            var magicWithPassive = magicValue + passiveValue;

            var defenceValue = magicWithPassive;

            // Only the spell branch returns this string; the melee branch below builds its own.
            var spellDefFormatedString = string.IsNullOrEmpty(passives)
                ? string.Format("<color=#F1CF5FFF>{0}</color> {1}{2}", 
                    defenceValue, defenseIcon, dmgReducedWithIcon)
                : string.Format("<color=#F1CF5FFF>{0}</color> ({1}{2} {3}{4})", 
                    defenceValue, magicValue, passives, defenseIcon, dmgReducedWithIcon);

            if(isSpell)
                return spellDefFormatedString;

            return string.IsNullOrEmpty(passives)
                ? string.Format("<color=#F1CF5FFF>{0}</color> {1} {2} ",
                    dmgTaken, defenseIcon, dmgReducedWithIcon)
                : string.Format("<color=#F1CF5FFF>{0}</color> ({1} {2} {3}{4}) ", totalReducedDmg,
                    dmgTaken, defenseIcon, dmgReducedWithIcon, passives);
        }

        /// <summary>
        /// Lists the attack-side passives as " ± N%" fragments. The sources are the attacker's
        /// battle Bonuses, used only when both attack and battleInfo are given, and the entries
        /// under warriorID. A passive found in both sources is listed twice.
        /// </summary>
        static string GetAttackerPassivesChain(BattleInfo battleInfo, IAttackModel attack, int warriorID, 
            ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            string passivesChain = string.Empty;
            List<IPassiveEffectModel> passivesToShow = new List<IPassiveEffectModel>();
            if (attack != null && battleInfo != null)
            {
                passivesToShow.AddRange(battleInfo.GetWarrior(attack.GetAttacker().ID).Bonuses);
            }
            if(allActivePassives.ContainsKey(warriorID))
            {
                passivesToShow.AddRange(allActivePassives[warriorID]);
            }
            for (int i = 0; i < passivesToShow.Count; i++)
            {
                var passive = passivesToShow[i];
                // Skips passives that don't affect attack and those that are both offensive and
                // defensive, because GetGlobalPassiveChain shows those. Melee skips magic passives
                // and spells skip melee passives.
                if (!passive.Stats.IsAffectingAttack() || passive.Stats.IsOffensiveAndDefensive() ||
                    (spell == null && passive.Stats.IsAffectingMagic() ||
                     spell != null && passive.Stats.IsAffectingMelee()))
                {
                    continue;
                }

                passivesChain += AddPassiveToChain(passive);
            }

            return passivesChain;
        }

        /// <summary>
        /// Melee attack after passives. Each passive adds or subtracts its share of base Attack: Attack 300 with
        /// a 10% passive adds 30, giving 330.
        /// </summary>
        static long GetTotalAttackValue(BattleInfo battleInfo, IAttackModel attack, int warriorID, ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            // Each passive's share is rounded on its own before it is summed, so several small
            // passives may not total the same as one passive of their combined percentage.
            int passivesApplied = 0;
            // Base Attack is read from the warrior with warriorID, while Bonuses come from the
            // warrior behind attack.GetAttacker().ID; callers pass the attacker's own ID.
            IWarriorModel attacker = battleInfo.GetWarrior(warriorID);
            List<IPassiveEffectModel> passivesToShow = new List<IPassiveEffectModel>();
            if (attack != null && battleInfo != null)
            {
                passivesToShow.AddRange(battleInfo.GetWarrior(attack.GetAttacker().ID).Bonuses);
            }

            if(allActivePassives.ContainsKey(warriorID))
            { 
                passivesToShow.AddRange(allActivePassives[warriorID]);
            }
            for (int i = 0; i < passivesToShow.Count; i++)
            {
                var passive = passivesToShow[i];

                if (!passive.Stats.IsAffectingAttack() || passive.Stats.IsOffensiveAndDefensive() ||
                    (spell == null && passive.Stats.IsAffectingMagic() ||
                     spell != null && passive.Stats.IsAffectingMelee()))
                {
                    continue;
                }
                var appliedValue = GMath.Round(attacker.InitialStats.Attack * (passive.Stats.Value / 100.0f));
                // A sign of "+" adds the share; any other sign subtracts it.
                passivesApplied = passive.Stats.GetSign() == "+" ? passivesApplied + appliedValue : passivesApplied - appliedValue;
            }

            return attacker.InitialStats.Attack + passivesApplied;
        }

        /// <summary>
        /// Gives the crit bonus as a percentage of Attack, which works out to (CritMultiplier - 1)
        /// * 100. For example, Attack 400 with a 1.5 multiplier gives 600 - 400 = 200, and 200 /
        /// 400 * 100 = 50, shown as " + 50%".
        /// </summary>
        static string GetCritPctText(IWarriorModel warrior)
        {
            // A zero Attack returns empty before the division by Attack below.
            if (warrior.InitialStats.Attack == 0)
            {
                return string.Empty;
            }

            var crit = warrior.InitialStats.CritMultiplier;
            var critDamageValue = warrior.InitialStats.Attack * crit - warrior.InitialStats.Attack;
            var critPercentage = GMath.Round((critDamageValue / warrior.InitialStats.Attack) * 100);
            
            return " <color=" + COLOR_CRIT +"> + " + critPercentage + "%</color>";
        }

        /// <summary>
        /// Works like the attacker chain but keeps defense-affecting passives. It starts from the
        /// entries in allActivePassives and then adds battle Bonuses, and returns empty at once
        /// when the ID has no entry.
        /// </summary>
        static string GetDefenderPassivesChain(BattleInfo battleInfo, int warriorID, ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            string passivesChain = string.Empty;
            if(!allActivePassives.ContainsKey(warriorID))
            {
                return passivesChain;
            }
            List<IPassiveEffectModel> passivesToShow = new List<IPassiveEffectModel>(allActivePassives[warriorID]);
            var warrior = battleInfo.GetWarrior(warriorID);
            if (warrior != null)
            {
                passivesToShow.AddRange(warrior.Bonuses);
            }

            for (int i = 0; i < passivesToShow.Count; i++)
            {
                var passive = passivesToShow[i];

                if(!passive.Stats.IsAffectingDefense() || passive.Stats.IsOffensiveAndDefensive() || 
                   (spell == null && passive.Stats.IsAffectingMagic() || spell != null && passive.Stats.IsAffectingMelee()))
                {
                    continue;
                }

                passivesChain += AddPassiveToChain(passive);
            }

            return passivesChain;
        }

        /// <summary>
        /// Lists the passives that are both offensive and defensive. From the attacker, it takes
        /// those not marked to display during an enemy attack. From the defender, it takes those
        /// that affect defense and work on the caster itself. Both sets are filtered by melee or
        /// magic, and attacker fragments come first.
        /// </summary>
        static string GetGlobalPassiveChain(BattleInfo battleInfo, IWarriorModel attacker, IWarriorModel defender, ISpellModel spell)
        {
            string passivesChain = string.Empty;
            // These lists start from each model's own PassivesActive, not from the
            // allActivePassives dictionary that the other helpers use.
            var attackerPassives = new List<IPassiveEffectModel>(attacker.PassivesActive);
            var defenderPassives = new List<IPassiveEffectModel>(defender.PassivesActive);

            // A warrior not found in battleInfo contributes only its PassivesActive.
            var battleAttacker = battleInfo.GetWarrior(attacker.InitialStats.ID);
            var battleDefender = battleInfo.GetWarrior(defender.InitialStats.ID);
            if (battleAttacker != null)
            {
                attackerPassives.AddRange(battleAttacker.Bonuses);
            }
            if (battleDefender != null)
            {
                defenderPassives.AddRange(battleDefender.Bonuses);
            }

            for (int i = 0; i < attackerPassives.Count; i++)
            {
                var passive = attackerPassives[i];

                if(!passive.Stats.IsOffensiveAndDefensive() || 
                   passive.Stats.DisplayDuringEnemyAttack() ||
                   spell == null && passive.Stats.IsAffectingMagic() ||
                   spell != null && passive.Stats.IsAffectingMelee())
                {
                    continue;
                }

                passivesChain += AddPassiveToChain(passive);
            }

            for (int i = 0; i < defenderPassives.Count; i++)
            {
                var passive = defenderPassives[i];

                if(!passive.Stats.IsAffectingDefense() || !passive.Stats.IsWorkingOnSelf() || 
                   !passive.Stats.IsOffensiveAndDefensive() ||
                   (spell == null && passive.Stats.IsAffectingMagic() ||
                   spell != null && passive.Stats.IsAffectingMelee()))
                {
                    continue;
                }

                passivesChain += AddPassiveToChain(passive);
            }

            return passivesChain;
        }

        static string AddPassiveToChain(IPassiveEffectModel effect)
        {
            // The leading space lets fragments be joined directly; sign "+" with Value 15 gives "
            // + 15%" in the passive color.
            return " <color=" + COLOR_PASSIVE + "> " + effect.Stats.GetSign() + " " + effect.Stats.Value + "%</color>";
        }

        /// <summary>
        /// Sums signed, rounded percentages of the warrior's Magic, taking only its entries in
        /// allActivePassives and not its battle Bonuses. It returns 0 when there is no entry. For
        /// example, Magic 250 with +10% (25) and -4% (10) gives 15.
        /// </summary>
        static int GetMagicPassiveValue(IWarriorModel warrior, ISpellModel spell, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            int value = 0;
            if (!allActivePassives.ContainsKey(warrior.InitialStats.ID))
            {
                return 0;
            }

            List<IPassiveEffectModel> passives = allActivePassives[warrior.InitialStats.ID];
            for (int i = 0; i < passives.Count; i++)
            {
                var passive = passives[i];
                // The same filter as the attacker chain, so the passives counted here match the
                // attack-side percentages from that same source.
                if (!passive.Stats.IsAffectingAttack() || passive.Stats.IsOffensiveAndDefensive() ||
                    (spell == null && passive.Stats.IsAffectingMagic() ||
                     spell != null && passive.Stats.IsAffectingMelee()))
                {
                    continue;
                }
                var appliedValue = GMath.Round(warrior.InitialStats.Magic * (passive.Stats.Value / 100.0f));
                value = passive.Stats.GetSign() == "+" ? value + appliedValue : value - appliedValue;
            }

            return value;
        }

        /// <summary>
        /// Defense plus signed, rounded percentage shares of defense passives from battle Bonuses
        /// and active entries; for example, Defense 180 with +20% adds 36, giving 216. Unlike the
        /// other filters, it makes no melee or magic check here.
        /// </summary>
        static long GetTotalDefenceValue(BattleInfo battleInfo, int warriorID, Dictionary<int, List<IPassiveEffectModel>> allActivePassives)
        {
            int passivesApplied = 0;
            IWarriorModel defender = battleInfo.GetWarrior(warriorID);
            List<IPassiveEffectModel> passivesToShow = new List<IPassiveEffectModel>();
            if (defender != null)
            {
                passivesToShow.AddRange(defender.Bonuses);
            }
            if(allActivePassives.ContainsKey(warriorID))
            {
                passivesToShow.AddRange(allActivePassives[warriorID]);
            }
            for (int i = 0; i < passivesToShow.Count; i++)
            {
                var passive = passivesToShow[i];

                if (!passive.Stats.IsAffectingDefense() || passive.Stats.IsOffensiveAndDefensive()) 
                {
                    continue;
                }

                var appliedValue = GMath.Round(defender.InitialStats.Defense * (passive.Stats.Value / 100.0f));
                passivesApplied = passive.Stats.GetSign() == "+" ? passivesApplied + appliedValue : passivesApplied - appliedValue;
            }

            return defender.InitialStats.Defense + passivesApplied;
        }
        #endregion

        #region Body
        /// <summary>
        /// Lines counts the lines appended since the last reset; Output holds rich text with a line
        /// break after each line; warriorModel is the warrior the slot was last set for.
        /// </summary>
        public int Lines;
        public bool IsPlayer;
        public readonly StringBuilder Output = new StringBuilder();
        public IWarriorModel warriorModel;

        /// <summary>
        /// Returns false on null input or an unknown attacker before anything is reset, so earlier
        /// content is kept. Otherwise it resets and returns whether any line was written. Attack
        /// types other than melee and spell, or a spell that can't be resolved, leave Output empty
        /// and give false.
        /// </summary>
        public bool SetAttack(BattleInfo battleInfo, IAttackModel attack, Dictionary<int, List<IPassiveEffectModel>> activePassives)
        {
            if (battleInfo == null || attack == null)
            {
                return false;
            }

            var attacker = battleInfo.GetAttacker(attack);

            if (attacker == null)
            {
                return false;
            }

            InitialSetup(attacker);

            switch (attack.Type)
            {
                case AttackType.Melee:
                    AddSingleTargetAttackLog(battleInfo, attack, activePassives);
                    break;
                case AttackType.Spell:
                    // This lookup only decides between single and multi target; the single-target
                    // builder resolves the spell again through attacker.GetSpell with the used
                    // attack ID.
                    var spell = attack.GetAttackerSpell(battleInfo);
                    if (spell == null)
                    {
                        break;
                    }

                    // Only spells aimed at all enemies take the multi-target path; every other
                    // spell target uses the single-target layout.
                    if (spell.Stats.Target == SpellTargetType.AllEnemies)
                        AddMultiTargetAttackLog(battleInfo, attack, activePassives);
                    else
                        AddSingleTargetAttackLog(battleInfo, attack, activePassives);
                    break;
                default:
                    break;
            }

            return LayoutSetup();
        }

        /// <summary>
        /// Resets first, so an effect ID that can't be found leaves Output empty and returns false
        /// after the warning is logged.
        /// </summary>
        public bool SetPassive(BattleInfo battleInfo, IWarriorModel warrior, int passiveID)
        {
            InitialSetup(warrior);
            AddActivatedPassives(battleInfo, warrior, passiveID);
            return LayoutSetup();
        }

        /// <summary>
        /// Unlike SetPassive, the effect is checked before the reset, so an unknown ID keeps the
        /// previous contents while still returning false.
        /// </summary>
        public bool SetDeactivatedPassive(BattleInfo battleInfo, IWarriorModel warrior, int passiveID)
        {
            IPassiveEffectModel effect = battleInfo.GetPassiveEffect(passiveID);
            if (effect == null)
            {
                Log.Message(MessageType.Warning, "Can't get passive with id: " + passiveID);
                return false;
            }

            InitialSetup(warrior);
            Append(GetPassiveFadesFormat(), effect.GetIcon(COLOR_PASSIVE), effect.Stats.Name);

            return LayoutSetup();
        }

        /// <summary>
        /// True for melee or spell attacks, or when the attacker healed or activated any passive.
        /// SetAttack itself writes text only for melee and spell attacks.
        /// </summary>
        public static bool ShouldShowAttackInfo(IAttackModel attack)
        {
            return
                attack.Type == AttackType.Melee ||
                attack.Type == AttackType.Spell ||
                attack.GetAttacker().Heal > 0 ||
                attack.GetAttacker().PassivesActivated.Count > 0;
        }

        /// <summary>
        /// Each Set method must call this before appending; setting Length to 0 empties the buffer
        /// so that it can be reused.
        /// </summary>
        void InitialSetup(IWarriorModel warrior)
        {
            warriorModel = warrior;
            IsPlayer = warrior.IsPlayer;
            Lines = 0;
            Output.Length = 0;
        }

        /// <summary>
        /// Success means only that at least one line was written.
        /// </summary>
        bool LayoutSetup()
        {
            return Output.Length > 0;
        }

        /// <summary>
        /// A null format is ignored and not counted. Rows built beforehand and passed without
        /// arguments still go through AppendFormat, so their text must contain no unescaped braces.
        /// </summary>
        void Append(string format, params object[] args)
        {
            if (format == null)
            {
                return;
            }

            Output.AppendFormat(format, args);
            Output.AppendLine();
            Lines++;
        }
        #endregion

        #region Attack builder
        /// <summary>
        /// Writes one header line for an all-enemies spell and then a row for each defender. It
        /// checks the spell target again, so it returns without writing anything if it is called
        /// for another kind of spell.
        /// </summary>
        void AddMultiTargetAttackLog(
            BattleInfo battleInfo,
            IAttackModel attack,
            Dictionary<int, List<IPassiveEffectModel>> activePassives)
        {
            if (battleInfo == null || attack == null)
            {
                return;
            }

            ISpellModel spell = attack.GetAttackerSpell(battleInfo);
            IWarriorModel attacker = battleInfo.GetAttacker(attack);
            if (attacker == null || spell == null || spell.Stats.Target != SpellTargetType.AllEnemies)
            {
                return;
            }
            // The header holds the uppercased caster name, the spell icon, and the heal or hit
            // phrase filled with the spell name.
            Append(
                GetMultiTarget(),
                attacker.InitialStats.Name.ToUpperInvariant(),
                GetAttackIcon(spell),
                string.Format(
                    spell.Stats.Effect == SpellEffectType.Heal ? GetHealFormat() : GetSpellFormat(),
                    spell.Stats.Name));

            // Each defender gets its own damage or defence row, followed by its death line if it
            // died. Defenders whose warrior can't be found are skipped.
            var deffendersAttackInfo = attack.GetAllDefenders();
            for(int i = 0; i < deffendersAttackInfo.Count; i++)
            {
                var defenderInfo = deffendersAttackInfo[i];
                var defender = battleInfo.GetWarrior(defenderInfo.ID); 
                if (defender == null)
                {
                    continue;
                }

                AddDefenderInfo(battleInfo, defender, defenderInfo, spell, attack, activePassives);
            }
        }


        /// <summary>
        /// Writes the header line for one attacker and its first defender. Any missing attacker,
        /// defender or defender warrior returns before anything is appended, which makes SetAttack
        /// return false.
        /// </summary>
        void AddSingleTargetAttackLog(
            BattleInfo battleInfo,
            IAttackModel attack,
            Dictionary<int, List<IPassiveEffectModel>> activePassives)
        {
            var attackerInfo = attack.GetAttacker();
            var attacker = battleInfo.GetAttacker(attack);
            if (attacker == null)
            {
                return;
            }

            var defenderInfo = attack.GetFirstDefender();
            if (defenderInfo == null)
            {
                return;
            }

            var defender = battleInfo.GetWarrior(defenderInfo.ID);
            if (defender == null)
            {
                return;
            }

            ISpellModel spell = null;
            if (attack.Type == AttackType.Spell)
            {
                // For spells, the spell is taken from the attacker by the attack ID it used; melee
                // keeps spell null, which selects the melee icon and phrase.
                spell = attacker.GetSpell(attackerInfo.UsedAttackID);
            }

            Append(
                SINGLE_TARGET,
                attacker.InitialStats.Name.ToUpperInvariant(),
                GetAttackIcon(spell),
                spell == null ? GetMeleeFormat() : string.Format(spell.Stats.Effect == SpellEffectType.Heal ? GetHealFormat() : GetSpellFormat(), spell.Stats.Name),
                defender.InitialStats.Name,
                defenderInfo.IsCritical ? GetCritText() : string.Empty);

            // A heal the caster aims at itself gets the heal row instead of a damage row, and no
            // death check follows.
            if (spell != null && spell.Stats.Effect == SpellEffectType.Heal && spell.Stats.Target == SpellTargetType.Self)
            {
                Append(GetTargetHealsFormat(attack, attacker, attackerInfo, defenderInfo, spell, activePassives));
            }
            else
            {
                AddDefenderInfo(battleInfo, defender, defenderInfo, spell, attack, activePassives);
            }
        }
        /// <summary>
        /// A nonzero Defense value gets a short defence line from Lexicon instead of the damage
        /// breakdown. In both cases the death check follows.
        /// </summary>
        void AddDefenderInfo(BattleInfo battleInfo, IWarriorModel defender, DefenderInfo defenderInfo, ISpellModel spell, IAttackModel attack, Dictionary<int,List<IPassiveEffectModel>> activePassives)
        {
            if (defenderInfo.Defense != 0)
            {
                Append(TARGET_DEFENSE, defender.InitialStats.Name, Lexicon.GetDefence(defenderInfo.Defense));
            }
            else
            {
                Append(GetAttakSequenceForamt(defenderInfo, attack, battleInfo, defender, spell, activePassives));
            }

            AddDefenderDied(battleInfo, defenderInfo);
        }

        /// <summary>
        /// Without a spell these helpers return the Attack or Defence stat icon, and with a spell
        /// the Magic icon, in the given color.
        /// </summary>
        static string GetAttackIconInSequence(ISpellModel spell, string customColor)
        {
            return spell == null ? QLTextIconGetter.GetStatString(QLTextStatType.Attack,customColor) : QLTextIconGetter.GetStatString(QLTextStatType.Magic, customColor);
        }
        static string GetDefenseIconInSequence(ISpellModel spell, string customColor)
        {
            return spell == null ? QLTextIconGetter.GetStatString(QLTextStatType.Defence, customColor) : QLTextIconGetter.GetStatString(QLTextStatType.Magic, customColor);
        }

        /// <summary>
        /// Heal spells use the Heal icon, and a magic hit aimed at a single enemy uses FireBall.
        /// Every other spell, such as a magic hit on all enemies, uses Blizzard.
        /// </summary>
        static string GetAttackIcon(ISpellModel spell, string customColor = null)
        {
            if(spell == null)
                return QLTextIconGetter.GetIconString(QLBattleLogIconType.Attack, spell);

            return spell.Stats.Effect == SpellEffectType.Heal ? 
                QLTextIconGetter.GetIconString(QLBattleLogIconType.Heal, spell) : 
                spell.Stats.Effect == SpellEffectType.MagicHit && spell.Stats.Target == SpellTargetType.Enemy ? 
                    QLTextIconGetter.GetIconString(QLBattleLogIconType.FireBall, spell) : 
                    QLTextIconGetter.GetIconString(QLBattleLogIconType.Blizzard, spell);
        }

        /// <summary>
        /// Writes two lines: which passive acted on which warrior, then the action text that
        /// Lexicon builds from the effect type and value.
        /// </summary>
        void AddActivatedPassives(
            BattleInfo battleInfo,
            IWarriorModel warrior,
            int passiveID)
        {
            IPassiveEffectModel effect = battleInfo.GetPassiveEffect(passiveID);
            if (effect == null)
            {
                Log.Message(MessageType.Warning, "Can't get passive info from battleinfo, passiveid: " + passiveID);
                return;
            }

            Append(GetPassiveActivated(), effect.Stats.Name, warrior.InitialStats.Name);
            Append(Lexicon.GetPassiveEffectAction(effect.Stats.Effect, effect.Stats.Value));
        }

        /// <summary>
        /// Looks the defender up again and writes the death line only when its HP percentage after
        /// the attack is 0 or below; null inputs or an unknown warrior add nothing.
        /// </summary>
        void AddDefenderDied(BattleInfo battleInfo, DefenderInfo defenderInfo)
        {
            if (battleInfo == null ||
                defenderInfo == null)
            {
                return;
            }

            IWarriorModel defender = battleInfo.GetWarrior(defenderInfo.ID);
            if (defender == null)
            {
                return;
            }

            if (defenderInfo.HPAfterAttackPct(defender) > 0)
            {
                return;
            }

            Append(GetIsDeadFormat(), defender.InitialStats.Name);
        }
        #endregion
    }
}
