/*
 * Holds the settings of a chain link and exposes them through public properties: the spirit colour
 * (1–3) and count (1, 2 or 4) to trigger, an optional if-colour and if-count condition, and a
 * level-scaled chance. ExecuteEffect changes no fighter state. It only returns a chain result
 * string naming the triggered colour and count, with the passive skill's source appended when
 * there is one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
	/// <summary>
	/// Effect for activating linked skills based upon spirit colors (without removing spirits) 
	/// during triggering active skill effects, with passive skill as a source of linkage.
	/// </summary>
	public class EffectChain : EffectBase
	{
		readonly int _triggeredSpiritColor;
		readonly int _triggeredSpiritsCount;
		readonly int _ifColor;
		readonly int _ifSpiritsCount;
		readonly int _chance;
		readonly double _chanceDeltaLevel;
		public double Chance => CalculateValueForLevel(_chance, _chanceDeltaLevel);
		public int IfColor => _ifColor;
		public int IfSpiritsCount => _ifSpiritsCount;
		public int TriggeredSpiritColor => _triggeredSpiritColor;
		public int TriggeredSpiritsCount => _triggeredSpiritsCount;

		public override int Times => 1;
		protected override bool WorksOnDead { get { return false; } }

		public EffectChain(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId)
		{
			// Parameters in order are chance, chance delta, triggered colour and triggered count,
			// then optionally if-colour and if-count. The optional pair is read only when exactly
			// six parameters are given; with four, five or more than six, both stay 0.
			if (GetEffectParamsCount() < 4) {
				throw new Exception("Insufficient number of params for effect chain, expecting 4+2, got: " + args);
			}

			int.TryParse(GetNextParam(), out _chance);
			double.TryParse(GetNextParam(), out _chanceDeltaLevel);
			int.TryParse(GetNextParam(), out _triggeredSpiritColor);
			if (_triggeredSpiritColor < 1 || _triggeredSpiritColor > 3) {
				throw new Exception("TriggeredColor for chain effect out of range (1-3), got:" + _triggeredSpiritColor);
			}
			int.TryParse(GetNextParam(), out _triggeredSpiritsCount);
			if (_triggeredSpiritsCount != 1 && _triggeredSpiritsCount != 2 && _triggeredSpiritsCount != 4) {
				throw new Exception("TriggeredSpirits number for chain effect differs of 1 or 2 or 4, got:" + _triggeredSpiritsCount);
			}
			if (GetEffectParamsCount() == 6) {
				int.TryParse(GetNextParam(), out _ifColor);
				if (_ifColor < 0 || _ifColor > 3) {
					throw new Exception("IfColor for chain effect out of range (0-3), got:" + _ifColor);
				}
				int.TryParse(GetNextParam(), out _ifSpiritsCount);
				// The condition accepts colour 0 and count 0, which are also the values these
				// fields hold when the pair is absent.
				if (_ifSpiritsCount != 0 && _ifSpiritsCount != 1 && _ifSpiritsCount != 2 && _ifSpiritsCount != 4) {
					throw new Exception("IfSpirits number for chain effect differs of 0 or 1 or 2 or 4, got:" + _ifSpiritsCount);
				}
			}
		}

		/// <summary>
		/// There is no dead check and no chance roll here. The result is built the same way on
		/// every call.
		/// </summary>
		public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
		{
			var res = new List<string>();
			if (_assetId != 0) {
				res.Add("asset=" + _assetId);
			}
			var passiveSkilSource = "";
			var passiveSkill = _parentSkill as PassiveSkill;
			// For example, triggered colour 2, count 4 and a passive skill with source S give
			// "chain=2,4,S"; a parent that is not a PassiveSkill gives "chain=2,4".
			if (passiveSkill != null && passiveSkill.SkillSource != "") {
				passiveSkilSource = "," + passiveSkill.SkillSource;
			}
			res.Add("chain=" + _triggeredSpiritColor + "," + _triggeredSpiritsCount + passiveSkilSource);
			return res;
		}

		public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
		{
			if (description.Contains("#CHAIN_CHANCE#")) {
				string chance = Chance + "%";
				if (showIncrements && _chanceDeltaLevel > 0) {
					chance += "<color=#86ff1a> " + GetNextLevelIncrement(_chanceDeltaLevel) + "<sprite=\"skill_atlas\" name=\"upg\" color=#86ff1a></color>";
				}
				description = description.Replace("#CHAIN_CHANCE#", chance);
			}
		}

	}
}
