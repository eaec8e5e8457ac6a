namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them. Normal, Hard and Hell are 1 to 3, the numbers the server's
	/// battle configs give and the casts read.
	/// </summary>
	public enum BattleDifficulty
	{
		Unknown,
		Normal,
		Hard,
		Hell,
		None,
		Average,
		Extreme
	}
}
