namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// Whom a spell is cast on.
	/// </summary>
	public enum SpellTargetType
	{
		None = 0,
		Self,
		Enemy,
		AllEnemies,
		FriendBoss,
		FriendMinion,
		FriendLowHP
	}
}
