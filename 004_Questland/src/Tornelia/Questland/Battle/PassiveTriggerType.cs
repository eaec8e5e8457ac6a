namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// When a passive effect switches on. Persistent passives stay on for the whole battle.
	/// </summary>
	public enum PassiveTriggerType
	{
		None = 0,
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
