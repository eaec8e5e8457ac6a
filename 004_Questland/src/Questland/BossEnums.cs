namespace Questland
{
	/// <summary>
	/// The kind of an event boss as the server names it ("mage", "warrior", "guild_…").
	/// </summary>
	public enum BossType
	{
		Unknown = 0,
		BOSS_None = Unknown,
		Mage,
		Warrior,
		Guild
	}

	/// <summary>
	/// Whether a boss hits with attack or with magic.
	/// </summary>
	public enum BossProffesion
	{
		Attack = 0,
		Magic
	}

	/// <summary>
	/// A boss's state on the server: "alive", "claim" (killed, reward waiting) or "runaway".
	/// </summary>
	public enum BossStatus
	{
		Unkown = 0,
		Living,
		Killed,
		RanAway
	}

	/// <summary>
	/// A fight against an event boss: a normal one or a power fight at a higher cost.
	/// </summary>
	public enum BossFightType
	{
		NONE = 0,
		Normal,
		Power
	}
}
