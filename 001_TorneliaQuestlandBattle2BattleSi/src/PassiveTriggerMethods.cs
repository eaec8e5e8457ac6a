/*
 * Maps trigger names to PassiveTrigger values and tests trigger conditions against a fighter.
 */
namespace Tornelia.Questland.Battle2.BattleSimulator
{
	public static class PassiveTriggerMethods
	{
		/// <summary>
		/// Only these five triggers count as level triggers; GetDeactivateBuffFighters returns null
		/// for all others.
		/// </summary>
		public static bool IsLevelTrigger(this PassiveTrigger trigger)
		{
			return trigger == PassiveTrigger.HpAbove || trigger == PassiveTrigger.HpBelow || trigger == PassiveTrigger.ShieldAbove || trigger == PassiveTrigger.ShieldBelow || trigger == PassiveTrigger.IntensityEqual;
		}

		/// <summary>
		/// Bits 0-2 of param allow intensity colors 1, 2 and 3, and when none is set any color
		/// passes. Bits 4-7 give the exact power required, and both conditions must hold. Example:
		/// param 37 (0x25) allows colors 1 or 3 at power 2.
		/// </summary>
		public static bool IsIntensityTriggerParamFulfilled(Fighter fighter, int param)
		{
			bool colorMatches = ((param & 1) > 0 && fighter.IntensityColor == 1) || ((param & 2) > 0 && fighter.IntensityColor == 2) || ((param & 4) > 0 && fighter.IntensityColor == 3) || (param & 7) == 0;
			int requiredPower = param >> 4 & 15;
			bool powerMatches = fighter.IntensityPower == requiredPower;
			return colorMatches && powerMatches;
		}

		/// <summary>
		/// Null or unknown names give PassiveTrigger.None.
		/// </summary>
		public static PassiveTrigger Parse(string trigger)
		{
			string name = trigger;
			if (name != null)
			{
				if (name == "hp_below")
				{
					return PassiveTrigger.HpBelow;
				}
				if (name == "hp_above")
				{
					return PassiveTrigger.HpAbove;
				}
				if (name == "shield_below")
				{
					return PassiveTrigger.ShieldBelow;
				}
				if (name == "shield_above")
				{
					return PassiveTrigger.ShieldAbove;
				}
				if (name == "use_balls")
				{
					return PassiveTrigger.UseBalls;
				}
				if (name == "hit")
				{
					return PassiveTrigger.Hit;
				}
				if (name == "hit_melee")
				{
					return PassiveTrigger.HitMelee;
				}
				if (name == "hit_magic")
				{
					return PassiveTrigger.HitMagic;
				}
				if (name == "heal")
				{
					return PassiveTrigger.Heal;
				}
				if (name == "killed")
				{
					return PassiveTrigger.Killed;
				}
				if (name == "intensity_equal")
				{
					return PassiveTrigger.IntensityEqual;
				}
				if (name == "on_battle_begin")
				{
					return PassiveTrigger.OnBattleBegin;
				}
			}
			return PassiveTrigger.None;
		}
	}
}
