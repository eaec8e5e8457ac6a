namespace Tornelia.Stone.Network
{
	/// <summary>
	/// The game server region a session plays on; UNKNOWN until it has been chosen.
	/// </summary>
	public enum Region
	{
		UNKNOWN = 0,
		EUROPE,
		VETERANS,
		USA,
		ASIA
	}

	/// <summary>
	/// The region as the player picks it in the game's settings.
	/// </summary>
	public enum RegionType
	{
		Unknown = 0,
		Europe,
		Veterans,
		USA,
		Asia
	}
}
