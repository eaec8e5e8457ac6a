namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// What an entry of the battle log does. The parser forces Spell, Wait, Info and Bonus for
	/// their entries; Unknown lets a plain attack entry pick Spell (a skill was used) or Attack.
	/// </summary>
	public enum AttackType
	{
		Unknown = 0,
		Melee,
		/// <summary>
		/// A plain attack of the simulator's log; the views play it as a melee hit.
		/// </summary>
		Attack = Melee,
		Spell,
		Wait,
		Info,
		Bonus
	}
}
