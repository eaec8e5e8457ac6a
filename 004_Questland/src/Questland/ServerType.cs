namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them. Prod, Live and Production name the one live server: the
	/// default server type is Prod and the worker list is kept under Live.
	/// </summary>
	public enum ServerType
	{
		None,
		Asia,
		Beta,
		Dev,
		Europe,
		Global,
		Prod,
		Live = Prod,
		Production = Prod,
		ProductionDevelopment,
		Stage,
		Test,
		U2017,
		USA,
		Veterans
	}
}
