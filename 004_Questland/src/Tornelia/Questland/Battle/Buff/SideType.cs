namespace Tornelia.Questland.Battle.Buff
{
	/// <summary>
	/// The team numbers of a battle, as the simulator and BattleInfo.Config.FirstTeam count them:
	/// the player's side is team 1, the enemy's team 2.
	/// </summary>
	public static class SideType
	{
		public const int Player = 1;
		public const int Enemy = 2;
	}
}
