namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum ServerType
	{
		None,
		Production,
		Asia,
		Beta,
		Dev,
		Europe,
		Global,
		Live,
		Prod,
		ProductionDevelopment,
		Stage,
		Test,
		U2017,
		USA,
		Veterans
	}
}
