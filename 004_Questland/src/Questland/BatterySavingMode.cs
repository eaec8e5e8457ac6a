namespace Questland
{
	/// <summary>
	/// How much the frame rate is lowered to save the battery while a screen or popup shows: None keeps
	/// it, Low halves it, High divides it by three.
	/// </summary>
	public enum BatterySavingMode
	{
		None,
		Low,
		High
	}
}
