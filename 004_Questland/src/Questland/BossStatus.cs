namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum BossStatus
	{
		Killed,
		Living,
		RanAway,
		// A server value the dictionary does not know.
		Unkown
	}
}
