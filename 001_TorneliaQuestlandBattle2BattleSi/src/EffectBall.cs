/*
 * Parses a ball effect that either deletes or replaces a random number of the target's spirits of
 * one colour, gated by a level-scaled percent chance. A successful execution returns result
 * strings holding the affected count, the target's spirits after the change and its Id, plus an
 * optional asset tag. FormatDescription fills only #BALL_CHANCE#.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	/// <summary>
	/// Effect for modifying spirit balls
	/// </summary>
	public class EffectBall : EffectBase
	{
		public enum EffectKind
		{
			Replace, Delete
		}

		readonly EffectKind _effectKind;
		readonly int _color;
		readonly int _valueMin;
		readonly int _valueMax;
		readonly int _chance;
		readonly double _chanceDeltaLevel;
		double Chance => CalculateValueForLevel(_chance, _chanceDeltaLevel);

		public override int Times => 1;
		protected override bool WorksOnDead { get { return false; } }

		public EffectBall(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId)
		{
			// "replace,red,2,2,100,0.0000
			// "replace,red,1,3,75,0.5
			if (GetEffectParamsCount() < 6) {
				throw new Exception("Insufficient number of params for effect ball, expecting 6, got: " + args);
			}
			// For the second sample, "replace" maps to Replace, "red" to colour 3, the count range
			// is 1 to 3, the chance is 75 and the chance delta is 0.5.
			var kind = GetNextParam();
			switch (kind) {
				case "replace": _effectKind = EffectKind.Replace; break;
				case "delete": _effectKind = EffectKind.Delete; break;
				default: throw new Exception("Unknown effect for ball effect, got: " + kind);
			}

			var color = GetNextParam();
			// Colours are stored as 1 for blue, 2 for white and 3 for red. 0 marks random and is
			// resolved at execution time.
			switch (color) {
				case "blue": _color = 1; break;
				case "white": _color = 2; break;
				case "red": _color = 3; break;
				// random (pick a spirit colour at random per target)
				case "random": _color = 0; break;
				default: throw new Exception("Unknown color for spirit color, got: " + color);
			}

			int.TryParse(GetNextParam(), out _valueMin);
			int.TryParse(GetNextParam(), out _valueMax);
			int.TryParse(GetNextParam(), out _chance);
			double.TryParse(GetNextParam(), out _chanceDeltaLevel);
		}

		public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
		{
			if ((src.IsBlockedPassiveSkillForDead() || dst.IsDead()) && !WorksOnDead) {
				return null;
			}
			if (!_parentSkill.FighterOwner.Battle.Rand.IsRandPercent(Chance)) {
				return null;
			}
			var res    = new List<string>();
			// The count is drawn on every call, and so is the colour when it is random, so
			// separate calls can affect different amounts and colours.
			var count  = _parentSkill.FighterOwner.Battle.Rand.NextRange(_valueMin, _valueMax);
			var color  = _color;
			if (color == 0) {
				color = _parentSkill.FighterOwner.Battle.Rand.NextRange(1, 3);
			}
			// Exactly one branch runs, because _effectKind holds one of two values. The reported
			// number is what DeleteSpirits or ReplaceSpirits returned, not the requested count.
			if (_effectKind == EffectKind.Delete) {
				var deletedCound = dst.DeleteSpirits(color, count);
				res.Add("ballsdel=" + deletedCound + "," + dst.SpiritsToString() + "," + dst.Id);
			}
			if (_effectKind == EffectKind.Replace) {
				var replacedCound = dst.ReplaceSpirits(color, count);
				res.Add("ballsreplace=" + replacedCound + "," + dst.SpiritsToString() + "," + dst.Id);
			}
			if (_assetId != 0) {
				res.Add("asset=" + _assetId);
			}
			// A failed chance roll returns null, but a successful execution always returns a list.
			return res;
		}

		public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
		{
			if (description.Contains("#BALL_CHANCE#")) {
				string chance = Chance + "%";
				if (showIncrements && _chanceDeltaLevel > 0) {
					chance += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
				}
				description = description.Replace("#BALL_CHANCE#", chance);
			}
		}

	}
}
