namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum PassiveEffectType
	{
		None,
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
		AddActionPoints,
		Invalid,
		NONE
	}
}
