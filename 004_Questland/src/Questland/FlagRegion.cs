namespace Questland
{
	/// <summary>The parts of the world the guild flag picker groups the country flags by.</summary>
	public enum FlagRegion
	{
		Europe,
		Asia,
		Africa,
		NorthAmerica,
		SouthAmerica,
		Oceania,
		Other
	}
}
