namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum PassiveTriggerType
	{
		None,
		Persistent,
		HPBelow20Pct,
		HPBelow30Pct,
		OnHPDrop20Pct,
		OnHPDrop30Pct,
		MeKilled,
		EnemyKilled,
		HitMelee,
		UseSkillDamage,
		UseSkillAOE,
		UseSkillHeal,
		HPBelowNPct,
		HPAboveNPct,
		AfterNTurns,
		BeforeNTurns,
		EveryNTurns
	}
}
