namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// The kind of fight a battle belongs to (campaign stage, boss, arena league, event …).
	/// </summary>
	public enum BattleModeType
	{
		None = 0,
		Tutorial,
		Campaign,
		CampaignBoss,
		CampaignPvE,
		CampaignPVP,
		CustomInstance,
		Dungeon,
		DungeonBrutal,
		DungeonExtreme,
		Event,
		EventBoss,
		BossChallenge,
		BetaTestBoss,
		CCBossHunt,
		GuildBattle,
		GuildBossHunt,
		GuildBrawl,
		GuildFrontier,
		GuildMonsterStage,
		ClanWarStage,
		PartyTower,
		Raid,
		WildRaid,
		WorldBossPVP,
		Yearevent,
		Arena,
		League,
		Unranked,
		Winstreak,
		RealtimePvp
	}
}
