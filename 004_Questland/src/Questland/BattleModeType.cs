namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum BattleModeType
	{
		None,
		Arena,
		BetaTestBoss,
		BossChallenge,
		CCBossHunt,
		Campaign,
		CampaignBoss,
		CampaignPVP,
		CampaignPvE,
		ClanWarStage,
		CustomInstance,
		Dungeon,
		DungeonBrutal,
		DungeonExtreme,
		Event2019Arena,
		Event2019Boss,
		EventBoss,
		GuildBattle,
		GuildBossHunt,
		GuildBrawl,
		GuildFrontier,
		GuildMonsterStage,
		League,
		PartyTower,
		Raid,
		RealtimePvp,
		Tutorial,
		Unranked,
		WildRaid,
		Winstreak,
		WorldBossPVP,
		Yearevent2019Map,
		Yearevent2019Stage
	}
}
