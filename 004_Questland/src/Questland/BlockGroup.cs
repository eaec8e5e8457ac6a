namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum BlockGroup
	{
		Console,
		Download,
		Loading,
		Request,
		ScreensTransition,
		Transaction
	}
}
