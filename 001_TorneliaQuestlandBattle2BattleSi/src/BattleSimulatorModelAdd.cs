/*
 * Defines battle skill effects: a hit, removing intensity, resurrection, a shield gain, a shield
 * revive and a stun. Each constructor reads its settings from the args string through the base
 * class's GetNextParam, in a fixed order after checking GetEffectParamsCount. Each ExecuteEffect
 * checks whether the fighters may act, rolls chances on the owning battle's shared Rand and
 * changes the fighters. It returns message strings such as "-dmg=" or "asset=", or null when
 * nothing happened. FormatDescription replaces placeholder tags in skill text, either with live
 * battle numbers or with level-scaled percentages. Level-dependent values go through
 * CalculateValueForLevel with a base value and its per-level delta.
 */
using System;
using System.Collections.Generic;


namespace Tornelia.Questland.Battle2.BattleSimulator
{



    /// <summary>
    /// Damage effect that splits each hit into a part the target's shield can absorb and a part
    /// that bypasses it. It then applies crit, dodge, ticket multiplier and resistance in that
    /// order before lowering the target's HP.
    /// </summary>
    public class EffectHit : EffectBase
    {
        /// <summary>
        /// The stat a hit scales from; ExecuteEffect can swap it for a single hit.
        /// </summary>
        private enum HitSource
        {
            Attack,
            Magic
        }

        /// <summary>
        /// Parsed from the first parameter and exposed through Times; int.TryParse leaves 0 when
        /// the text does not parse.
        /// </summary>
        private readonly int _times;
        /// <summary>
        /// The configured source; per hit, ExecuteEffect may use the other one, see
        /// _sourceChangeChancePct.
        /// </summary>
        private readonly HitSource _hitSource;
        /// <summary>
        /// True when the third parameter is exactly "1": min and max are then percentages of attack
        /// or magic, otherwise flat damage.
        /// </summary>
        private readonly bool _valueIsPercent;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly double _valueDeltaLevel;
        private double ValueMin
        {
            get { return CalculateValueForLevel(_valueMin, _valueDeltaLevel); }
        }

        private double ValueMax
        {
            get { return CalculateValueForLevel(_valueMax, _valueDeltaLevel); }
        }

        /// <summary>
        /// Percentage of the damage that skips the shield; the rest of the damage is sent through
        /// TakeShieldHit.
        /// </summary>
        private readonly int _skipShieldPercentMin;
        private readonly int _skipShieldPercentMax;

        private readonly double _skipShieldDeltaLevel;
        private double SkipShieldPercentMin
        {
            get { return CalculateValueForLevel(_skipShieldPercentMin, _skipShieldDeltaLevel); }
        }

        private double SkipShieldPercentMax
        {
            get { return CalculateValueForLevel(_skipShieldPercentMax, _skipShieldDeltaLevel); }
        }

        /// <summary>
        /// Percent chance per hit to swap Attack and Magic; 0 disables the roll entirely.
        /// </summary>
        private readonly int _sourceChangeChancePct;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;
        private double Chance
        {
            get { return CalculateValueForLevel(_chance, _chanceDeltaLevel); }
        }

        /// <summary>
        /// Reports the configured source only, not a swap made during a single hit.
        /// </summary>
        public bool IsMeleeHit
        {
            get { return _hitSource == HitSource.Attack; }
        }

        /// <summary>
        /// Optional percentage of the attacker's defence added as flat damage; it stays 0 unless
        /// exactly 14 parameters are given.
        /// </summary>
        private readonly int _valueDefenceToHitPct;
        private readonly double _valueDefenceToHitDeltaLevel;
        private double ValueDefenceToHitPct
        {
            get { return CalculateValueForLevel(_valueDefenceToHitPct, _valueDefenceToHitDeltaLevel); }
        }

        public override int Times
        {
            get { return _times; }
        }

        protected override bool WorksOnDead
        {
            get { return false; }
        }

        /// <summary>
        /// Parameter order: times, source ("attack" or "magic"), percent flag, value min, max,
        /// delta, skip-shield min, max, delta, source-change chance, chance, chance delta, then
        /// optionally defence-to-hit pct and its delta.
        /// </summary>
        public EffectHit(SkillBase parentSkill, string args, int assetId, int assetIdv2)
            : base(parentSkill, args, assetId, assetIdv2)
        {
            // Fewer than 12 parameters is fatal; numeric fields that fail to parse stay 0 instead
            // of throwing.
            if (GetEffectParamsCount() < 12)
                throw new Exception("Insufficient number of params for effect hit, expecting 12, got: " + args);
            int.TryParse(GetNextParam(), out _times);
            var param = GetNextParam();
            // Only the exact lowercase strings are accepted; any other source text throws.
            switch (param)
            {
                case "attack":
                    _hitSource = HitSource.Attack;
                    break;
                case "magic":
                    _hitSource = HitSource.Magic;
                    break;
                default:
                    throw new Exception("Unknown param for hitSource: " + param);
            }
            _valueIsPercent = GetNextParam() == "1";
            int.TryParse(GetNextParam(), out _valueMin);
            int.TryParse(GetNextParam(), out _valueMax);
            double.TryParse(GetNextParam(), out _valueDeltaLevel);
            int.TryParse(GetNextParam(), out _skipShieldPercentMin);
            int.TryParse(GetNextParam(), out _skipShieldPercentMax);
            double.TryParse(GetNextParam(), out _skipShieldDeltaLevel);
            int.TryParse(GetNextParam(), out _sourceChangeChancePct);
            int.TryParse(GetNextParam(), out _chance);
            double.TryParse(GetNextParam(), out _chanceDeltaLevel);
            // The optional pair is read only at exactly 14, so 13 parameters leave the defence
            // bonus at 0.
            if (GetEffectParamsCount() == 14)
            {
                int.TryParse(GetNextParam(), out _valueDefenceToHitPct);
                double.TryParse(GetNextParam(), out _valueDefenceToHitDeltaLevel);
            }
        }

        /// <summary>
        /// Range-only overload for descriptions: both rolled results go into one discarded
        /// variable. The two NextRange draws still run on the battle's Rand.
        /// </summary>
        private void CalculateHitValues(Fighter src, long srcAttribute, out long redDmgMin, out long redDmgMax, out long skipDmgMin, out long skipDmgMax)
        {
            long dummyLong;
            CalculateHitValues(src, srcAttribute, out dummyLong, out dummyLong, out redDmgMin, out redDmgMax, out skipDmgMin, out skipDmgMax);
        }

        /// <summary>
        /// Roll-only overload used by ExecuteEffect; the min and max bounds are dropped.
        /// </summary>
        private void CalculateHitValues(Fighter src, long srcAttribute, out long reductableDamage, out long skipableDamage)
        {
            long redDmgMin, redDmgMax, skipDmgMin, skipDmgMax;
            CalculateHitValues(src, srcAttribute, out reductableDamage, out skipableDamage, out redDmgMin, out redDmgMax, out skipDmgMin, out skipDmgMax);
        }

        /// <summary>
        /// Builds min and max damage, adds the defence bonus, scales by intensity and active boost,
        /// and splits each by the skip-shield percent. It then draws each final part between its
        /// bounds. Example: attribute 200, values 50–100 as percent gives 100–200; 20% intensity
        /// gives 120–240; skip 25% gives reductable 90–180 and skippable 30–60.
        /// </summary>
        private void CalculateHitValues(Fighter src, long srcAttribute, out long outReductableDamage, out long outSkipableDamage, out long outRedDmgMin, out long outRedDmgMax, out long outSkipDmgMin, out long outSkipDmgMax)
        {
            // For a percent value, the attribute is the attack or magic that the caller picked for
            // this hit's source.
            var dmgMin = _valueIsPercent
                ? srcAttribute * ValueMin / 100d
                : ValueMin;
            var dmgMax = _valueIsPercent
                ? srcAttribute * ValueMax / 100d
                : ValueMax;
            // The defence bonus is added before intensity, so intensity multiplies it too.
            if (_valueDefenceToHitPct > 0)
            {
                var defenceHit = src.GetDefence() * ValueDefenceToHitPct / 100d;
                dmgMin += defenceHit;
                dmgMax += defenceHit;
            }
            // Only the attacker's intensity for the skill's colour counts; the ActiveBoostPct buff
            // is added only when the parent is an ActiveSkill.
            double intensifyValuePct = src.GetIntensityValuePct(_parentSkill.Color);
            var ownSkill = _parentSkill as ActiveSkill;
            if (ownSkill != null)
                intensifyValuePct += src.GetBuffEffect(BuffEffect.ActiveBoostPct, ownSkill.Color, ownSkill.RequiredSpirits);
            // A total of zero or below leaves damage unchanged; negative totals never reduce it.
            if (intensifyValuePct > 0)
            {
                dmgMin = (dmgMin * (100 + intensifyValuePct)) / 100;
                dmgMax = (dmgMax * (100 + intensifyValuePct)) / 100;
            }
            // Each bound is rounded separately, so reductable plus skippable can differ by one
            // from the unsplit damage.
            outRedDmgMin = (long)GMath.Round(dmgMin * (100 - SkipShieldPercentMin) / 100);
            outRedDmgMax = (long)GMath.Round(dmgMax * (100 - SkipShieldPercentMax) / 100);
            outSkipDmgMin = (long)GMath.Round(dmgMin * SkipShieldPercentMin / 100);
            outSkipDmgMax = (long)GMath.Round(dmgMax * SkipShieldPercentMax / 100);
            // The shield part and the skip part are drawn independently, so a low roll on one does
            // not imply a low roll on the other.
            outReductableDamage = _parentSkill.FighterOwner.Battle.Rand.NextRange(outRedDmgMin, outRedDmgMax);
            outSkipableDamage = _parentSkill.FighterOwner.Battle.Rand.NextRange(outSkipDmgMin, outSkipDmgMax);
        }

        /// <summary>
        /// Returns null when the effect is blocked or its chance roll fails; otherwise it returns
        /// messages in the order crit/dodge, damage, defence, asset.
        /// </summary>
        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            // The nested if returns null for a blocked source or a dead target only when
            // WorksOnDead is false, which is always the case here.
            if (src.IsBlockedPassiveSkillForDead() || dst.IsDead())
                if (!WorksOnDead)
                    return null;

            // One roll per execution on the shared battle Rand; Chance is a level-scaled
            // percentage, for example 75 passes about three times in four.
            if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance))
                return null;

            var msgs = new List<string>();

            var currentHitSource = _hitSource;
            // The short-circuit skips the random draw when the swap chance is 0, so the battle's
            // random sequence is unchanged in that case.
            var intensifyCurrentHitSource = _sourceChangeChancePct > 0 && _parentSkill.FighterOwner.Battle.Rand.IsRandPercent(_sourceChangeChancePct);
            if (intensifyCurrentHitSource)
                currentHitSource = _hitSource == HitSource.Attack ? HitSource.Magic : HitSource.Attack;

            // The source chosen here decides the stat used, whether crit and dodge can apply, and
            // which resistance is used below.
            var attackOrMagic = currentHitSource == HitSource.Attack ? src.GetAttack() : src.GetMagic();

            long reductableDamage, skipableDamage;
            CalculateHitValues(src, attackOrMagic, out reductableDamage, out skipableDamage);

            long hitDamage, defence;
            // The shield absorbs only the reductable part; hitDamage gets what got through and
            // defence gets what the shield took.
            dst.TakeShieldHit(reductableDamage, out hitDamage, out defence);
            // Skippable damage is added after the shield, so the shield never sees it.
            hitDamage += skipableDamage;


            if (currentHitSource == HitSource.Attack)
            {
                // Crit is rolled only for player attackers on attack-source hits, using base crit
                // chance plus the CritPct buff. It multiplies the damage including the skipped
                // part, and the result is floored.
                if (src.IsPlayer() && _parentSkill.FighterOwner.Battle.Rand.IsRandPercent(src.GetCritChance() + src.GetBuffEffect(BuffEffect.CritPct, 0, 0)))
                {
                    hitDamage = GMath.Floor(hitDamage * src.GetCritValue());
                    msgs.Add("+crit");
                }

                // A dodge gives the target back what the shield hit above took, and zeroes damage
                // and reported defence.
                if (_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(dst.GetDodge()))
                {
                    dst.AlterShield(defence);
                    hitDamage = 0;
                    defence = 0;
                    msgs.Add("-dodge");
                }
            }

            // Multipliers of 1.0 or less are ignored, so this step can only raise damage.
            var ticketMulti = src.GetTicketMultiplier();
            if (ticketMulti > 1.0)
            {
                hitDamage = (long)GMath.Round(hitDamage * ticketMulti);
            }

            double resistancePct = 0;

            // Only one of these branches can match the current source, so melee and magic
            // resistance never stack.
            if (currentHitSource == HitSource.Attack && dst.GetMeleeResistancePct() > 0)
            {
                resistancePct = dst.GetMeleeResistancePct();
            }
            if (currentHitSource == HitSource.Magic && dst.GetMagicResistancePct() > 0)
            {
                resistancePct = dst.GetMagicResistancePct();
            }
            // Resistance is capped at 100%. Example: 1000 damage with 30% gives 1000 − 300 = 700;
            // 150% is capped to 100 and gives 0.
            if (resistancePct > 0)
            {
                resistancePct = Math.Min(100, resistancePct);
                hitDamage -= (long)GMath.Round((resistancePct * hitDamage) / 100.0);
            }

            // Damage is subtracted as a negative HP change and also added to the attacker's
            // InflictedHitDamage total.
            dst.AlterHp(-hitDamage);
            src.InflictedHitDamage += hitDamage;
            msgs.Add("-dmg=" + hitDamage);
            msgs.Add("-def=" + defence);

            // A swapped source reports the second asset id, so a swapped hit can be shown
            // differently.
            msgs.Add("asset=" + (intensifyCurrentHitSource ? _assetIdv2 : _assetId));


            return msgs;
        }

        /// <summary>
        /// Battle text gets actual damage numbers for both sources, whatever the configured source;
        /// other text gets level-scaled percentages.
        /// </summary>
        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
            if (forBattle)
            {
                description = FormatBattleDescription(description, HitSource.Attack, "#MELEE#", "#SKIPMELEE#");
                description = FormatBattleDescription(description, HitSource.Magic, "#MAGIC#", "#SKIPMAGIC#");
            }
            else
            {
                description = FormatInterfaceDescription(description, showIncrements);
            }
        }

        /// <summary>
        /// Fills hitTag with the total damage range (reductable plus skippable) and skipTag with
        /// the skippable range alone. Both are computed from the owner's current attack or magic.
        /// </summary>
        private string FormatBattleDescription(string description, HitSource hitSource, string hitTag, string skipTag)
        {
            long reductableMin, reductableMax, skipableMin, skipableMax;
            var f = _parentSkill.FighterOwner;
            CalculateHitValues(f, hitSource == HitSource.Attack
                ? f.GetAttack()
                : f.GetMagic(), out reductableMin, out reductableMax, out skipableMin, out skipableMax);

            // Min and max are summed across the two parts, so the shown range ignores how the
            // shield will split it.
            var fmin = reductableMin + skipableMin;
            var fmax = reductableMax + skipableMax;
            var colorFormat = hitSource == HitSource.Attack ? "<color=#ff5400>" : "<color=#35cbfc>";
            description = description.Replace(hitTag, colorFormat + GMath.FormatKMB(fmin) + "-" + GMath.FormatKMB(fmax) + "</color>");
            var colorFormatskip = hitSource == HitSource.Attack ? "<color=#f9bc2a>" : "<color=#f9bc2a>";
            description = description.Replace(skipTag, colorFormatskip + GMath.FormatKMB(skipableMin) + "-" + GMath.FormatKMB(skipableMax) + "</color>");
            return description;
        }

        /// <summary>
        /// Each tag is replaced only when present; melee and magic both show the same ValueMin and
        /// ValueMax, labelled ATK or MAG, whatever _hitSource is.
        /// </summary>
        private  string FormatInterfaceDescription(string description, bool showIncrements)
        {
            if (description.Contains("#MELEE#"))
            {
                // Rounded to one decimal for display only; damage calculations use the unrounded
                // value.
                var hitValueMinRounded = Math.Round(ValueMin, 1);
                var hitValueMaxRounded = Math.Round(ValueMax, 1);
                var formattedRange = "<color=#ff5400>(" + FormatRange(hitValueMinRounded, hitValueMaxRounded) + "% ATK<sprite=\"skill_atlas\" name=\"atk\" color=#ff5400>)</color>";
                // An upgrade hint is added only when increments are requested and the level delta
                // is positive.
                if (showIncrements && _valueDeltaLevel > 0)
                {
                    formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }

                if (_valueDefenceToHitPct > 0)
                {
                    var defenceHitRounded = Math.Round(ValueDefenceToHitPct, 1);
                    formattedRange += " + <color=#8aadad>(" + defenceHitRounded + "% DEF<sprite=\"skill_atlas\" name=\"def\" color=#8aadad>)</color>";
                    if (showIncrements && _valueDefenceToHitDeltaLevel > 0)
                    {
                        formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDefenceToHitDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                    }

                }


                description = description.Replace("#MELEE#", formattedRange);
            }

            if (description.Contains("#MAGIC#"))
            {
                var hitValueMinRounded = Math.Round(ValueMin, 1);
                var hitValueMaxRounded = Math.Round(ValueMax, 1);
                var formattedRange = "<color=#35cbfc>(" + FormatRange(hitValueMinRounded, hitValueMaxRounded) + "% MAG<sprite=\"skill_atlas\" name=\"mgk\" color=#35cbfc>)</color>";
                if (showIncrements && _valueDeltaLevel > 0)
                {
                    formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                if (_valueDefenceToHitPct > 0)
                {
                    var defenceHitRounded = Math.Round(ValueDefenceToHitPct, 1);
                    formattedRange += " + <color=#8aadad>(" + defenceHitRounded + "% DEF<sprite=\"skill_atlas\" name=\"def\" color=#8aadad>)</color>";
                    if (showIncrements && _valueDefenceToHitDeltaLevel > 0)
                    {
                        formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDefenceToHitDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                    }

                }

                description = description.Replace("#MAGIC#", formattedRange);

            }



            // Both skip tags show the same skip-shield range, formatted without rounding.
            if (description.Contains("#SKIPMELEE#"))
            {
                var formattedRange = "<color=#f9bc2a>(" + FormatRange(SkipShieldPercentMin, SkipShieldPercentMax) + "%)</color>";
                if (showIncrements && _skipShieldDeltaLevel > 0)
                {
                    formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_skipShieldDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                description = description.Replace("#SKIPMELEE#", formattedRange);
            }


            if (description.Contains("#SKIPMAGIC#"))
            {
                var formattedRange = "<color=#f9bc2a>(" + FormatRange(SkipShieldPercentMin, SkipShieldPercentMax) + "%)</color>";
                if (showIncrements && _skipShieldDeltaLevel > 0)
                {
                    formattedRange += "<color=#86ff1a> " + GetNextLevelIncrement(_skipShieldDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                description = description.Replace("#SKIPMAGIC#", formattedRange);

            }


            // Unlike the damage hints, the chance increment is written without a trailing percent
            // sign.
            if (description.Contains("#HIT_CHANCE#"))
            {
                var chanceFormatted = Chance + "%";
                if (showIncrements && _chanceDeltaLevel > 0)
                {
                    chanceFormatted += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                description = description.Replace("#HIT_CHANCE#", chanceFormatted);
            }


            return description;
        }

    }

    /// <summary>
    /// Clears the target's intensity colour, power and fading counter when a level-scaled chance
    /// roll succeeds.
    /// </summary>
    public class EffectRemoveIntensity : EffectBase
    {
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;
        private double Chance
        {
            get { return CalculateValueForLevel(_chance, _chanceDeltaLevel); }
        }

        public override int Times
        {
            get { return 1; }
        }

        protected override bool WorksOnDead
        {
            get { return false; }
        }

        /// <summary>
        /// Needs at least two parameters: chance, then chance delta.
        /// </summary>
        public EffectRemoveIntensity(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId, 0)
        {
            if (GetEffectParamsCount() < 2)
                throw new Exception("Insufficient number of params for effect remove_intensity, expecting 2, got: " + args);
            int.TryParse(GetNextParam(), out _chance);
            double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }

        /// <summary>
        /// Returns null on a blocked source, a dead target or a failed roll; otherwise an optional
        /// asset message plus "remove_intensity=1".
        /// </summary>
        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            if (src.IsBlockedPassiveSkillForDead() || dst.IsDead())
                if (!WorksOnDead)
                    return null;

            if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance))
                return null;

            // All three fields are zeroed together, so no intensity state is left behind.
            dst.IntensityColor = 0;
            dst.IntensityPower = 0;
            dst.IntensityFadingCounter = 0;

            var msgs = new List<string>();
            // An asset id of 0 means no asset message is sent.
            if (_assetId != 0)
                msgs.Add("asset=" + _assetId);
            msgs.Add("remove_intensity=1");
            return msgs;
        }

        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
            if (description.Contains("#REMOVE_INTENSITY_CHANCE#"))
            {
                var chanceFormatted = Chance + "%";
                if (showIncrements && _chanceDeltaLevel > 0)
                {
                    chanceFormatted += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                description = description.Replace("#REMOVE_INTENSITY_CHANCE#", chanceFormatted);
            }
        }
    }

    /// <summary>
    /// Brings a dead target back with HP that is either a percentage of its GetHp0 or a flat
    /// amount. A self-targeted passive skill can do this only once.
    /// </summary>
    public class EffectResurrection : EffectBase
    {
        private readonly bool _valueIsPercent;
        private readonly int _hpMin;
        private readonly int _hpMax;
        private readonly double _hpDeltaLevel;
        /// <summary>
        /// Each read draws a new random integer between _hpMin and _hpMax before level scaling, so
        /// two reads can differ.
        /// </summary>
        private double HpValue
        {
            get { return CalculateValueForLevel(_parentSkill.FighterOwner.Battle.Rand.NextRange(_hpMin, _hpMax), _hpDeltaLevel); }
        }
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;
        private double Chance
        {
            get { return CalculateValueForLevel(_chance, _chanceDeltaLevel); }
        }

        public override int Times
        {
            get { return 1; }
        }

        protected override bool WorksOnDead
        {
            get { return true; }
        }

        /// <summary>
        /// Parameter order: percent flag ("1" for percent), HP min, HP max, HP delta, chance,
        /// chance delta.
        /// </summary>
        public EffectResurrection(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId, 0)
        {
            if (GetEffectParamsCount() < 6)
                throw new Exception("Insufficient number of params for effect resurrection, expecting 6, got: " + args);
            _valueIsPercent = GetNextParam() == "1";
            int.TryParse(GetNextParam(), out _hpMin);
            int.TryParse(GetNextParam(), out _hpMax);
            double.TryParse(GetNextParam(), out _hpDeltaLevel);
            int.TryParse(GetNextParam(), out _chance);
            double.TryParse(GetNextParam(), out _chanceDeltaLevel);
        }

        /// <summary>
        /// Returns null when the roll fails, the target is alive or the self-resurrection was
        /// already used; otherwise "revive=" with the HP and an optional asset.
        /// </summary>
        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            //no need to check if the target is dead, this is mandatory for this effect
            if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance))
                return null;

            // The chance is rolled before the alive check, so a living target still uses up one
            // random draw.
            if (dst.IsAlive())
                return null;

            // The once-only guard applies only when the parent is a PassiveSkill whose effect is a
            // resurrection.
            var passiveSkill = _parentSkill as PassiveSkill;
            if (passiveSkill != null && passiveSkill.Effect is EffectResurrection)
            {
                if (passiveSkill.SelfResurrecionUsed)
                    return null;
                // The flag is set only for a Self target; other targets check it but never set it
                // here.
                if (passiveSkill.Effect.PassiveTarget == PassiveTarget.Self)
                    passiveSkill.SelfResurrecionUsed = true;
            }


            var msgs = new List<string>();
            // HpValue is read once on either branch, so there is only one random draw. Example:
            // GetHp0 1000, percent value 30 and intensity 10 give 300 × 110 / 100 = 330.
            var resurrectionHP = (long)GMath.Round((_valueIsPercent
                    ? dst.GetHp0() * HpValue / 100
                    : Math.Min(dst.GetHp0(), HpValue))
                * (100 + src.GetIntensityValuePct(_parentSkill.Color)) / 100);
            dst.ResurrectFighter(resurrectionHP);
            msgs.Add("revive=" + resurrectionHP);

            if (_assetId != 0)
                msgs.Add("asset=" + _assetId);
            return msgs;
        }

        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
        }
    }


    /// <summary>
    /// Adds shield to the target, equal to a random level-scaled percentage of its GetShield0 and
    /// boosted by the target's own intensity.
    /// </summary>
    public class EffectShieldAlter : EffectBase
    {
        private readonly int _times;
        private readonly int _valueMin;
        private readonly int _valueMax;
        private readonly double _valueDeltaLevel;
        /// <summary>
        /// Draws a new random integer between min and max on every read, then applies level
        /// scaling.
        /// </summary>
        private double Value
        {
            get { return CalculateValueForLevel(_parentSkill.FighterOwner.Battle.Rand.NextRange(_valueMin, _valueMax), _valueDeltaLevel); }
        }

        private double ValueMin
        {
            get { return CalculateValueForLevel(_valueMin, _valueDeltaLevel); }
        }

        private double ValueMax
        {
            get { return CalculateValueForLevel(_valueMax, _valueDeltaLevel); }
        }

        public override int Times
        {
            get { return _times; }
        }

        protected override bool WorksOnDead
        {
            get { return false; }
        }

        /// <summary>
        /// Parameter order: times, value min, value max, value delta; at least four are required.
        /// </summary>
        public EffectShieldAlter(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId, 0)
        {
            if (GetEffectParamsCount() < 4)
                throw new Exception("Insufficient number of args for effect shield_alter, expecting 6, got: " + args);
            int.TryParse(GetNextParam(), out _times);
            int.TryParse(GetNextParam(), out _valueMin);
            int.TryParse(GetNextParam(), out _valueMax);
            double.TryParse(GetNextParam(), out _valueDeltaLevel);
        }

        /// <summary>
        /// Takes the base shield, intensity and active boost all from dst, not from the caster.
        /// Example: GetShield0 500, Value 20 and 10% intensity give 100 × 110 / 100 = 110.
        /// </summary>
        private long CalculateShieldValue(Fighter dst)
        {
            var intensifyValue = dst.GetShield0() * Value / 100;
            double intensifyValuePct = dst.GetIntensityValuePct(_parentSkill.Color);
            var ownSkill = _parentSkill as ActiveSkill;
            if (ownSkill != null)
                intensifyValuePct += dst.GetBuffEffect(BuffEffect.ActiveBoostPct, ownSkill.Color, ownSkill.RequiredSpirits);
            return (long)GMath.Round(intensifyValue * (100 + intensifyValuePct) / 100);
        }

        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            if (src.IsBlockedPassiveSkillForDead() || dst.IsDead())
                if (!WorksOnDead)
                    return null;
            var msgs = new List<string>();
            var shieldValue = CalculateShieldValue(dst);
            // The result is always positive or zero here, since it comes from a percentage of the
            // base shield.
            dst.AlterShield(shieldValue, false);
            msgs.Add("+shield=" + shieldValue);
            if (_assetId != 0)
                msgs.Add("asset=" + _assetId);
            return msgs;
        }

        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
            if (forBattle)
            {
                if (description.Contains("#SHIELD#"))
                {
                    // The battle description rolls a value for the skill's owner, so it uses one
                    // draw of the battle's Rand and can differ from the amount later applied.
                    var f = "<color=#f9bc2a>" + GMath.FormatKMB(CalculateShieldValue(_parentSkill.FighterOwner)) + "</color>";
                    description = description.Replace("#SHIELD#", f);
                }
            }
            else
            {
                if (description.Contains("#SHIELD#"))
                {
                    // Outside battle, the text shows the level-scaled min–max percentage range.
                    var sv = "<color=#f9bc2a>(" + FormatRange(ValueMin, ValueMax) + "%<sprite=\"skill_atlas\" name=\"shd\" color=#f9bc2a>)</color>";
                    if (showIncrements && _valueDeltaLevel > 0)
                    {
                        sv += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                    }
                    description = description.Replace("#SHIELD#", sv);
                }
            }
        }
    }

    /// <summary>
    /// Refills a broken shield to a level-scaled percentage of the target's GetShield0 when a
    /// chance roll succeeds.
    /// </summary>
    public class EffectShieldRevive : EffectBase
    {
        private readonly int _shieldRevivePctValue;
        private readonly double _shieldRevivePctValueDeltaLevel;
        private double Chance
        {
            get { return CalculateValueForLevel(_chance, _chanceDeltaLevel); }
        }

        private double ShieldRevivePctValue
        {
            get { return CalculateValueForLevel(_shieldRevivePctValue, _shieldRevivePctValueDeltaLevel); }
        }

        private readonly int _chance;
        private readonly double _chanceDeltaLevel;

        public override int Times
        {
            get { return 1; }
        }

        protected override bool WorksOnDead
        {
            get { return false; }
        }

        /// <summary>
        /// Parameter order: chance, chance delta, revive percent, revive percent delta.
        /// </summary>
        public EffectShieldRevive(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId, 0)
        {
            if (GetEffectParamsCount() < 4)
                throw new Exception("Insufficient number of params for shield_revive, expecting 4, got: " + args);
            int.TryParse(GetNextParam(), out _chance);
            double.TryParse(GetNextParam(), out _chanceDeltaLevel);
            int.TryParse(GetNextParam(), out _shieldRevivePctValue);
            double.TryParse(GetNextParam(), out _shieldRevivePctValueDeltaLevel);
        }

        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            if (src.IsBlockedPassiveSkillForDead() || dst.IsDead())
                if (!WorksOnDead)
                    return null;

            // Any remaining shield stops the effect before the chance roll, so no random draw is
            // used then.
            if (dst.GetShield() > 0)
                return null;

            if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance))
                return null;

            var pct = ShieldRevivePctValue;
            // Example: GetShield0 500 with 40% gives 200; the message reports the percentage, not
            // the amount.
            var revivedShield = (long)GMath.Round(dst.GetShield0() * pct / 100);
            dst.AlterShield(revivedShield, true);
            var msgs = new List<string>();
            if (_assetId != 0)
                msgs.Add("asset=" + _assetId);
            msgs.Add("shield_revive=" + pct);
            return msgs;
        }

        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
        }
    }

    /// <summary>
    /// Delays the target's turn and marks it with a Stun buff; it can also add a PreventStun buff
    /// that makes later stuns from this effect fail while it lasts.
    /// </summary>
    public class EffectStun : EffectBase
    {
        private readonly int _value;
        private readonly int _chance;
        private readonly double _chanceDeltaLevel;
        private double Chance
        {
            get { return CalculateValueForLevel(_chance, _chanceDeltaLevel); }
        }

        private readonly string _buffAssetCode;
        /// <summary>
        /// Number of turns for the PreventStun buff; 0 or missing means none is added.
        /// </summary>
        private readonly int _preventStunTurns;

        public override int Times
        {
            get { return 1; }
        }

        protected override bool WorksOnDead
        {
            get { return false; }
        }


        /// <summary>
        /// Parameter order: stun turns, chance, chance delta, buff asset code, then optionally
        /// prevent-stun turns when more than four are given.
        /// </summary>
        public EffectStun(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId, 0)
        {
            if (GetEffectParamsCount() < 3)
                throw new Exception("Insufficient number of params for effect stun, expecting 3, got: " + args);
            int.TryParse(GetNextParam(), out _value);
            int.TryParse(GetNextParam(), out _chance);
            double.TryParse(GetNextParam(), out _chanceDeltaLevel);
            _buffAssetCode = GetNextParam();
            if (GetEffectParamsCount() > 4)
                int.TryParse(GetNextParam(), out _preventStunTurns);
        }

        public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
        {
            if (src.IsBlockedPassiveSkillForDead() || dst.IsDead())
                if (!WorksOnDead)
                    return null;

            if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance))
                return null;


            // The chance roll comes before this check, so a protected target still uses up a
            // random draw and returns null.
            if (dst.GetBuffEffect(BuffEffect.PreventStun, 0, 0) > 0)
                return null;


            var msgs = new List<string>();
            // The wait extension and both Stun buff durations all use _value.
            dst.ProlongWait(_value);
            msgs.Add("stun=" + _value);
            dst.PutBuff(_parentSkill, src, null, BuffEffect.Stun, _buffAssetCode, 0, 0, _value, _value);
            // Example: stun 2 with prevent 3 gives a target stunned for 2 turns and shielded from
            // this effect's stuns for 3.
            if (_preventStunTurns > 0)
                dst.PutBuff(_parentSkill, src, null, BuffEffect.PreventStun, "prevent_stun", 0, 0, _preventStunTurns, _preventStunTurns);
            return msgs;
        }

        public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
        {
            if (description.Contains("#STUN_CHANCE#"))
            {
                var chanceFormatted = Chance + "%";
                if (showIncrements && _chanceDeltaLevel > 0)
                {
                    chanceFormatted += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
                }
                description = description.Replace("#STUN_CHANCE#", chanceFormatted);
            }
        }
    }




}
