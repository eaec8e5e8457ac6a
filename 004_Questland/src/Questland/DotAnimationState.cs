namespace Questland
{
	/// <summary>
	/// The "State" value of a dot crystal's animator: idle, or merging one, two or four dots.
	/// </summary>
	public enum DotAnimationState
	{
		Idle = 0,
		MergeOne = 1,
		MergeTwo = 2,
		MergeFour = 4
	}
}
