namespace Questland
{
	/// <summary>
	/// Who plays the hero's turns: the player (Manual) or the AI (FullAuto). Off is sent with the
	/// auto-attack event when auto play is switched off.
	/// </summary>
	public enum BattleAttackMode
	{
		Off = 0,
		Manual,
		FullAuto
	}
}
