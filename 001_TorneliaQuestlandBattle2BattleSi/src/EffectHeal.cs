/*
 * Heals the target by an amount computed from the caster. The base is a percentage of the caster's
 * base HP or magic, or else a flat value, and it is then raised by the caster's intensity for the
 * skill colour and, for active skills, by its ActiveBoostPct buff. The in-battle #HEAL# text uses
 * the same computation, while outside battle the text shows the level-scaled range.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	/// <summary>
	/// Effect for healing: maximum hp or magic power
	/// </summary>
	public class EffectHeal : EffectBase
	{
		public enum HealSource
		{
			MaxHp,
			Magic,
		}

		readonly int _times;
		readonly HealSource _healSource;
		readonly bool _valueIsPercent;
		readonly int _valueMin;
		readonly int _valueMax;
		readonly double _valueDeltaLevel;

		double Value => CalculateValueForLevel(_parentSkill.FighterOwner.Battle.Rand.NextRange(_valueMin, _valueMax), _valueDeltaLevel);
		double ValueMin => CalculateValueForLevel(_valueMin, _valueDeltaLevel);
		double ValueMax => CalculateValueForLevel(_valueMax, _valueDeltaLevel);

		public override int Times => _times;
		protected override bool WorksOnDead { get { return false; } }

		public EffectHeal(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId)
		{
			if (GetEffectParamsCount() < 6) {
				throw new Exception("Insufficient number of args for effect heal, expecting 6, got: " + args);
			}
			int.TryParse(GetNextParam(), out _times);
			// Any source other than "maxhp" falls back to Magic, and only "1" marks the value as a
			// percentage.
			_healSource = GetNextParam() == "maxhp" ? HealSource.MaxHp : HealSource.Magic;
			_valueIsPercent = GetNextParam() == "1";
			int.TryParse(GetNextParam(), out _valueMin);
			int.TryParse(GetNextParam(), out _valueMax);
			double.TryParse(GetNextParam(), out _valueDeltaLevel);
		}

		/// <summary>
		/// Example: with the percentage flag set, GetHp0 of 1000 and a drawn Value of 20, the base
		/// heal is 200. Intensity 10 plus an active boost of 5 gives 200 × 115 / 100 = 230, which
		/// GMath.Round then rounds.
		/// </summary>
		long CalculateHealValue(Fighter src)
		{
			var healBase = _healSource == HealSource.MaxHp ? src.GetHp0() : src.GetMagic();
			var healValue = _valueIsPercent ? (healBase * Value / 100.0) : Value;
			double intensityPct = src.GetIntensityValuePct(_parentSkill.Color);

			var activeSkill = _parentSkill as ActiveSkill;
			if (activeSkill != null) {
				intensityPct += src.GetBuffEffect(BuffEffect.ActiveBoostPct, activeSkill.Color, activeSkill.RequiredSpirits);
			}
			var enhancedHealValue = healValue * (100.0 + intensityPct) / 100;
			return (long)GMath.Round(enhancedHealValue);
		}

		public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
		{
			if ((src.IsBlockedPassiveSkillForDead() || dst.IsDead()) && !WorksOnDead) {
				return null;
			}
			var res = new List<string>();
			var healValue = CalculateHealValue(src);
			// The heal is computed from src's stats but applied to dst, and the same number is
			// reported in the +heal result.
			dst.AlterHp(healValue);
			res.Add("+heal=" + healValue);
			if (_assetId != 0) {
				res.Add("asset=" + _assetId);
			}
			return res;
		}

		public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
		{
			if (forBattle) {
				if (description.Contains("#HEAL#")) {
					// The owner serves as the source, and each render draws a fresh random Value,
					// so the shown number can change between renders.
					string healInfo = "<color=#86ff1a>" + GMath.FormatKMB(CalculateHealValue(_parentSkill.FighterOwner)) + "</color>";
					description = description.Replace("#HEAL#", healInfo);
				}
			} else {
				if (description.Contains("#HEAL#")) {
					string healInfo = "<color=#86ff1a>";
					if (_healSource == HealSource.MaxHp) {
						healInfo += "(" + FormatRange(ValueMin, ValueMax) + "% max HP<sprite=\"skill_atlas\" name=\"hp\" color=#86ff1a>)";
					} else {
						// Magic-based bounds are rounded to one decimal place, while max-HP bounds
						// go to FormatRange unrounded.
						var valueMin = Math.Round(ValueMin, 1);
						var valueMax = Math.Round(ValueMax, 1);
						healInfo += "(" + FormatRange(valueMin, valueMax) + "% MAG<sprite=\"skill_atlas\" name=\"mgk\" color=#35cbfc>)";
					}
					healInfo += "</color>";
					if (showIncrements && _valueDeltaLevel > 0) {
						healInfo += "<color=#86ff1a> " + GetNextLevelIncrement(_valueDeltaLevel) + "%<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
					}
					description = description.Replace("#HEAL#", healInfo);
				}
			}
		}

	}
}
