namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// Who drives a warrior in battle, as named by the server ("mob_boss", "player_attacker", …).
	/// </summary>
	public enum WarriorAI
	{
		Unknown = 0,
		MobBoss,
		MobCampaign,
		MobCampaignBoss,
		PlayerAttacker,
		PlayerDefender,
		PlayerCampaign,
		BattleEventBossAttack,
		BattleEventBossMagic,
		PlayerEventBoss
	}
}
