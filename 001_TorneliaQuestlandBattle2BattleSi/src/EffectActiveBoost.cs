/*
 * Reads seven parameters in order from args: a buff asset code, a spirit colour mask, a spirit
 * count mask, a value range with a per-level delta, and a duration. When executed, it puts an
 * ActiveBoostPct buff on the target that carries both masks and a level-scaled random value.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator {
	/// <summary>
	/// Effect providing a boost for active skills of some spirit color and amount.
	/// </summary>
	public class EffectActiveBoost : EffectBase {
		readonly string _buffAssetCode;
		readonly int _affectsSpiritColorMask;
		readonly int _affectsSpiritCountMask;

		readonly int _valueMin;
		readonly int _valueMax;
		readonly double _valueDeltaLevel;
		readonly int _duration;
		/// <summary>
		/// Each read draws a new number from the battle's Rand between _valueMin and _valueMax,
		/// then scales it by _valueDeltaLevel through CalculateValueForLevel.
		/// </summary>
		double Value => CalculateValueForLevel(_parentSkill.FighterOwner.Battle.Rand.NextRange(_valueMin, _valueMax), _valueDeltaLevel);

		public override int Times => 1;
		protected override bool WorksOnDead { get { return false; } }

		public EffectActiveBoost(SkillBase parentSkill, string args, int assetId) : base(parentSkill, args, assetId)
		{
			// Parameters are positional, so the count check has to come first. A parameter that
			// fails int or double parsing is left at 0 and does not throw.
			if (GetEffectParamsCount() < 7) {
				throw new Exception("Insufficient number of params for effect boost, expecting 7, got: " + args);
			}
			_buffAssetCode = GetNextParam();
			int.TryParse(GetNextParam(), out _affectsSpiritColorMask);
			int.TryParse(GetNextParam(), out _affectsSpiritCountMask);

			int.TryParse(GetNextParam(), out _valueMin);
			int.TryParse(GetNextParam(), out _valueMax);
			double.TryParse(GetNextParam(), out _valueDeltaLevel);
			int.TryParse(GetNextParam(), out _duration);
		}

		public override List<string> ExecuteEffect(Fighter src, Fighter dst, Fighter triggeringFighter = null)
		{
			if ((src.IsBlockedPassiveSkillForDead() || dst.IsDead()) && !WorksOnDead) {
				return null;
			}
			dst.PutBuff(_parentSkill, src, triggeringFighter, BuffEffect.ActiveBoostPct, _buffAssetCode, _affectsSpiritColorMask, _affectsSpiritCountMask, Value, _duration);
			if (_assetId != 0) {
				return new List<string> { "asset=" + _assetId };
			}
			return null;
		}

		public override void FormatDescription(bool forBattle, ref string description, bool showIncrements)
		{
		}

	}
}
