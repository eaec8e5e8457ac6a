/*
 * Turns a parameter string into one of fifteen attribute kinds. On execution it either puts a
 * timed buff of the matching BuffEffect on the target or directly sets the target's maximum HP or
 * shield. The value and the trigger chance are both scaled by level through
 * CalculateValueForLevel, and the value is also drawn at random between its bounds.
 * FormatDescription fills the #ATTR_…# placeholders in a text template: in battle it shows
 * concrete numbers from the owner's stats, and elsewhere it shows percentage ranges with
 * next-level increments.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	/// <summary>
	/// Effect for modifying fighter attributes, either permanently or temporarily
	/// </summary>
	public class EffectAttribute : EffectBase
	{
		/// <summary>
		/// Parsed from the first parameter. ExecuteEffect maps thirteen of these kinds to
		/// BuffEffect values and handles the two Permanent kinds itself.
		/// </summary>
		enum AttributeKind
		{
			AttackPct,
			ShieldPct,
			ShieldVal,
			MagicPct,
			HpPct,
			HpVal,
			HpByAttackPct,
			HpByMagicPct,
			CritChancePct,
			DodgePct,
			MeleeResistancePct,
			MagicResistancePct,
			PreventStun,
			PermanentHpMaxPct,
			PermanentShieldMaxPct,
		}

		readonly AttributeKind _kind;
		readonly int _valueMin;
		readonly int _valueMax;
		readonly double _valueDeltaLevel;
		readonly int _duration;
		readonly int _chance;
		readonly double _chanceDeltaLevel;
		readonly string _buffAssetCode;

		/// <summary>
		/// Each read draws a fresh random number between the raw bounds before level scaling.
		/// </summary>
		double Value => CalculateValueForLevel(_parentSkill.FighterOwner.Battle.Rand.NextRange(_valueMin, _valueMax), _valueDeltaLevel);
		/// <summary>
		/// ValueMin, ValueMax and ValueMean involve no randomness and feed only FormatDescription.
		/// </summary>
		double ValueMin => CalculateValueForLevel(_valueMin, _valueDeltaLevel);
		double ValueMax => CalculateValueForLevel(_valueMax, _valueDeltaLevel);
		/// <summary>
		/// The midpoint uses integer division, so bounds 10 and 15 give 12 before level scaling.
		/// </summary>
		double ValueMean => CalculateValueForLevel((_valueMin + _valueMax) / 2, _valueDeltaLevel);
		/// <summary>
		/// Percentage tested with Rand.IsRandPercent at the start of every execution, scaled by
		/// _chanceDeltaLevel.
		/// </summary>
		double Chance => CalculateValueForLevel(_chance, _chanceDeltaLevel);
		public override int Times => 1;
		protected override bool WorksOnDead { get { return false; } }

		public EffectAttribute(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId)
		{
			// Parameters are read in order: kind, a target field that is discarded, value min,
			// value max, value delta per level, duration, chance, chance delta per level, then the
			// buff asset code.
			if (GetEffectParamsCount() < 8) {
				throw new Exception("Insufficient number of args for effect attribute, expecting 8, got: " + args);
			}
			var kind = GetNextParam();
			switch (kind) {
				case "attack_pct": _kind = AttributeKind.AttackPct; break;
				case "magic_pct": _kind = AttributeKind.MagicPct; break;
				case "shield_pct": _kind = AttributeKind.ShieldPct; break;
				case "shield_value": _kind = AttributeKind.ShieldVal; break;
				case "hp_by_atk_pct": _kind = AttributeKind.HpByAttackPct; break;
				case "hp_by_mag_pct": _kind = AttributeKind.HpByMagicPct; break;
				case "hp_pct": _kind = AttributeKind.HpPct; break;
				case "hp_value": _kind = AttributeKind.HpVal; break;
				case "crit_pct": _kind = AttributeKind.CritChancePct; break;
				case "dodge_pct": _kind = AttributeKind.DodgePct; break;
				case "melee_resistance_pct": _kind = AttributeKind.MeleeResistancePct; break;
				case "magic_resistance_pct": _kind = AttributeKind.MagicResistancePct; break;
				case "prevent_stun": _kind = AttributeKind.PreventStun; break;
				case "permanent_hp_max_pct": _kind = AttributeKind.PermanentHpMaxPct; break;
				case "permanent_shield_max_pct": _kind = AttributeKind.PermanentShieldMaxPct; break;
				// An unrecognised kind string aborts construction, so every built instance has a
				// _kind from the list above.
				default: throw new Exception("Unknown attribute kind: " + kind);
			}
			GetNextParam(); // skip target
			int.TryParse(GetNextParam(), out _valueMin);
			int.TryParse(GetNextParam(), out _valueMax);
			double.TryParse(GetNextParam(), out _valueDeltaLevel);
			int.TryParse(GetNextParam(), out _duration);
			int.TryParse(GetNextParam(), out _chance);
			double.TryParse(GetNextParam(), out _chanceDeltaLevel);
			_buffAssetCode = GetNextParam();
			// PreventStun takes no magnitude from data. Its range is pinned to 1 before level
			// scaling, whatever the value parameters held.
			if (_kind == AttributeKind.PreventStun) {
				_valueMin = _valueMax = 1;
			}
		}

		/// <summary>
		/// True only for the four HP kinds, and only when the raw lower bound is positive. A
		/// negative HP range therefore does not count as healing.
		/// </summary>
		public bool IsHealingAttribute()
		{
			if (_kind == AttributeKind.HpByAttackPct || _kind == AttributeKind.HpByMagicPct || _kind == AttributeKind.HpPct || _kind == AttributeKind.HpVal) {
				if (_valueMin > 0) {
					return true;
				}
			}
			return false;
		}

		public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
		{
			// Since WorksOnDead is false, nothing happens when the source's passive skills are
			// blocked for being dead or when the target is dead.
			if ((src.IsBlockedPassiveSkillForDead() || dst.IsDead()) && !WorksOnDead) {
				return null;
			}
			// The chance roll comes before any value is drawn. A failed roll returns null with no
			// asset tag.
			if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance)) {
				return null;
			}
			BuffEffect effect;
			switch (_kind) {
				case AttributeKind.AttackPct: effect = BuffEffect.AttackPct; break;
				case AttributeKind.ShieldPct: effect = BuffEffect.ShieldPct; break;
				case AttributeKind.ShieldVal: effect = BuffEffect.ShieldVal; break;
				case AttributeKind.MagicPct: effect = BuffEffect.MagicPct; break;
				case AttributeKind.HpPct: effect = BuffEffect.HpPct; break;
				case AttributeKind.HpVal: effect = BuffEffect.HpVal; break;
				case AttributeKind.HpByAttackPct: effect = BuffEffect.HpByAttackPct; break;
				case AttributeKind.HpByMagicPct: effect = BuffEffect.HpByMagicPct; break;
				case AttributeKind.CritChancePct: effect = BuffEffect.CritPct; break;
				case AttributeKind.DodgePct: effect = BuffEffect.DodgePct; break;
				case AttributeKind.MeleeResistancePct: effect = BuffEffect.MeleeResistancePct; break;
				case AttributeKind.MagicResistancePct: effect = BuffEffect.MagicResistancePct; break;
				case AttributeKind.PreventStun: effect = BuffEffect.PreventStun; break;
				// The permanent kinds bypass the buff system. The level-scaled value goes straight
				// to SetHpMax or SetShieldMax, duration and buff code are ignored, and no asset
				// tag is returned.
				case AttributeKind.PermanentHpMaxPct:
					dst.SetHpMax(Value);
					return null;
				case AttributeKind.PermanentShieldMaxPct:
					dst.SetShieldMax(Value);
					return null;
				default:
					return null;
			}
			if (dst.IsPlayer() && effect == BuffEffect.HpPct && Value < 0) {
				return null; // fix for users' exploit (bug) with hp,player,-57% for multiple player party members
			}
			// Spirit colour and count masks are passed as 0 here, whereas EffectActiveBoost passes
			// its parsed masks.
			dst.PutBuff(_parentSkill, src, triggeringFighter, effect, _buffAssetCode, 0, 0, Value, _duration);
			if (_assetId != 0) {
				return new List<string> { "asset=" + _assetId };
			}
			return null;
		}

		public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
		{
			var fighter = _parentSkill.FighterOwner;
			// The mean value, truncated to long; only the in-battle shield and HP figures below
			// use it.
			var value = (long)ValueMean;
			if (description.Contains("#ATTR_CHANCE#")) {
				string chance = Chance + "%";
				if (showIncrements && _chanceDeltaLevel > 0) {
					chance += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
				}
				description = description.Replace("#ATTR_CHANCE#", chance);
			}
			if (description.Contains("#ATTR_OTHER#")) {
				string attrOther = FormatRange(ValueMin, ValueMax) + "%";
				if (showIncrements && _valueDeltaLevel > 0) {
					attrOther += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
				}
				description = description.Replace("#ATTR_OTHER#", attrOther);
			}
			// In battle, placeholders show concrete numbers. For example, a Self-targeted
			// ShieldPct with GetShield0 of 5000 and a mean of 20 renders FormatKMB of 1000; for
			// other target teams it renders just "20%".
			if (forBattle) {
				if (description.Contains("#ATTR_SHIELD#")) {
					// Kinds other than the two shield kinds leave a question mark in place of
					// #ATTR_SHIELD#.
					string shieldInfo = "?";
					if (_kind == AttributeKind.ShieldPct) {
						var shieldValue = TargetTeam == ActiveTargetTeam.Self ? GMath.FormatKMB((long)GMath.Round(fighter.GetShield0() * value / 100d)) : value + "%";
						shieldInfo = "<color=#f9bc2a>" + shieldValue + "</color>";
					} else if (_kind == AttributeKind.ShieldVal) {
						shieldInfo = "<color=#f9bc2a>" + GMath.FormatKMB(value) + "</color>";
					}
					description = description.Replace("#ATTR_SHIELD#", shieldInfo);
				}
				if (description.Contains("#ATTR_HP#")) {
					string hpInfo;
					if (_kind == AttributeKind.HpVal) {
						hpInfo = GMath.FormatKMB(value);
					} else {
						// max stays 0 for kinds other than HpPct, HpByAttackPct and HpByMagicPct,
						// so a Self target then renders FormatKMB of 0.
						long max = 0;
						if (_kind == AttributeKind.HpPct) {
							max = fighter.GetHp0();
						} else if (_kind == AttributeKind.HpByAttackPct) {
							max = fighter.GetAttack();
						} else if (_kind == AttributeKind.HpByMagicPct) {
							max = fighter.GetMagic();
						}
						hpInfo = TargetTeam == ActiveTargetTeam.Self ? GMath.FormatKMB((long)GMath.Round(max * value / 100d)) : value + "%";
					}
					description = description.Replace("#ATTR_HP#", "<color=#86ff1a>" + hpInfo + "</color>");
				}
			} else {
				// Outside battle, placeholders show level-scaled ranges instead. Kinds other than
				// the shield kinds replace #ATTR_SHIELD# with an empty string.
				if (description.Contains("#ATTR_SHIELD#")) {
					string shieldInfo = "";
					if (_kind == AttributeKind.ShieldPct) {
						shieldInfo += "<color=#f9bc2a>(" + FormatRange(ValueMin, ValueMax) + "%<sprite=\"skill_atlas\" name=\"shd\" color=#f9bc2a>)</color>";
						if (showIncrements && _valueDeltaLevel > 0) {
							shieldInfo += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
						}
					} else if (_kind == AttributeKind.ShieldVal) {
						// ShieldVal bounds are rounded to one decimal place before display, while
						// ShieldPct bounds go to FormatRange unrounded.
						var valueMin = Math.Round(ValueMin, 1);
						var valueMax = Math.Round(ValueMax, 1);
						shieldInfo += "<color=#f9bc2a>(" + FormatRange(valueMin, valueMax) + "%<sprite=\"skill_atlas\" name=\"shd\" color=#f9bc2a>)</color>";
						if (showIncrements && _valueDeltaLevel > 0) {
							shieldInfo += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
						}
					}
					description = description.Replace("#ATTR_SHIELD#", shieldInfo);
				}
				if (description.Contains("#ATTR_HP#")) {
					string hpInfo = "";
					if (_kind == AttributeKind.HpVal) {
						var valueMin = Math.Round(ValueMin, 1);
						var valueMax = Math.Round(ValueMax, 1);
						hpInfo += "<color=#86ff1a>" + FormatRange(valueMin, valueMax) + "%<sprite=\"skill_atlas\" name=\"hp\" color=#86ff1a></color>";
					} else {
						hpInfo += "<color=#86ff1a>" + FormatRange(ValueMin, ValueMax) + "%<sprite=\"skill_atlas\" name=\"hp\" color=#86ff1a></color>";
					}
					// The HP increment is appended for every kind, not just the percentage kinds.
					if (showIncrements && _valueDeltaLevel > 0) {
						hpInfo += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
					}
					description = description.Replace("#ATTR_HP#", hpInfo);
				}
			}
		}

	}
}
