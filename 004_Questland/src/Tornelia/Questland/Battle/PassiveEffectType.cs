namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// What a passive effect or battle bonus changes. None is an effect the server dictionary does
	/// not know (NONE is the same value); Invalid marks a tooltip that shows no bonus.
	/// </summary>
	public enum PassiveEffectType
	{
		Invalid = -1,
		None = 0,
		NONE = None,
		DodgePct,
		HealPct,
		HealVal,
		DamagePct,
		ActiveSkillsValuePct,
		AOECritPct,
		ReviveOnceWithHealthPct,
		ProlongWait,
		DefensePct,
		DebuffAoeDamagePct,
		DebuffAoeDefensePct,
		DebuffAoeMagicPct,
		HitAllPct,
		HitMeleePct,
		HitMagicPct,
		RedAllPct,
		RedMeleePct,
		RedMagicPct,
		MeleCritChancePct,
		RedMeleeCritHitPct,
		MagicPct,
		AddActionPoints
	}
}
