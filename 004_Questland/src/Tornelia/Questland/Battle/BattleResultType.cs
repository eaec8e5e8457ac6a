namespace Tornelia.Questland.Battle
{
	/// <summary>
	/// A battle's outcome. UnknownYet is the default, held while the battle is still being played;
	/// Unknown is a result tag the server dictionary does not know.
	/// </summary>
	public enum BattleResultType
	{
		UnknownYet = 0,
		Unknown,
		Win,
		Lost,
		Draw
	}
}
