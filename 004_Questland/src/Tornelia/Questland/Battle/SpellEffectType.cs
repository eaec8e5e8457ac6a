namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// What a spell does to its targets.
	/// </summary>
	public enum SpellEffectType
	{
		None = 0,
		MeleeHit,
		MagicHit,
		Heal,
		Stun,
		Ressurect,
		LeachHeal
	}
}
