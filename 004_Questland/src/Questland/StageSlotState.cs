namespace Questland
{
	/// <summary>
	/// A campaign stage for one difficulty: won already, the one to fight now, or not open yet.
	/// </summary>
	public enum StageSlotState
	{
		Blocked = 0,
		Current,
		Done
	}
}
