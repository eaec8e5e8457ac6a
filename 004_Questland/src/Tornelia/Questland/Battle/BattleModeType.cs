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
		Yearevent2019Map,
		Yearevent2019Stage,
		Event2019Arena,
		Event2019Boss,
		Arena,
		League,
		Unranked,
		Winstreak,
		RealtimePvp
	}
}
