namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum BattleLocationType
	{
		Unknown,
		Arena,
		BattleEventBossLocation,
		BossChallenge,
		Canyon,
		Canyon2,
		Cave,
		Cave2,
		Cemetery,
		Cemetery2,
		Custom,
		Desert,
		Desert2,
		Event,
		Forest,
		Forest2,
		Island,
		Island2,
		Island3,
		Jungle,
		Jungle2,
		Jungle3,
		Ruins,
		Ruins2,
		Shore,
		Shore2,
		Swamp,
		Swamp2,
		Volcano,
		Volcano2,
		Volcano3,
		Winter,
		Winter2
	}
}
