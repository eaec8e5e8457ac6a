namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum CollectionsType
	{
		Unknown,
		Collection1,
		Collection2,
		Collection3,
		Magic,
		Secondary
	}
}
