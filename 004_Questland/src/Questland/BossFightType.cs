namespace Questland
{
	/// <summary>
	/// A fight against an event boss: a normal one or a power fight at a higher cost.
	/// </summary>
	public enum BossFightType
	{
		NONE = 0,
		Normal,
		Power
	}
}
