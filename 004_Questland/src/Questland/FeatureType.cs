namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum FeatureType
	{
		Unknown,
		Docks,
		HeroTrain,
		DailyTasks,
		GearShop,
		Bank,
		Tavern,
		BarberShop,
		TradeShop,
		Smelt,
		Extract,
		Divide,
		Merge,
		ItemBoost,
		Collection1,
		Collection2,
		Collection3,
		Arena,
		TowerBoss,
		DailyDemon,
		DailyDungeon,
		PowerTrial,
		Survival,
		Orbs,
		SecretCode,
		CityBarrelShop,
		CityStampShop,
		ForgeReforge,
		BattleHard,
		BattleHell,
		Guild,
		BossChallenge,
		Raid,
		Pets,
		QuestEvents,
		BattleEvent,
		Event,
		Forge,
		Pvp,
		PvpLeague,
		QuestsChampionships,
		SummoningLair,
		Tower,
		Undefined
	}
}
