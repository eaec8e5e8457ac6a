namespace Questland
{
	/// <summary>
	/// A quality in four steps; the default is the highest, as the High preset keeps its defaults.
	/// </summary>
	public enum FourStepsQuality
	{
		High,
		Medium,
		Low,
		VeryLow
	}
}
