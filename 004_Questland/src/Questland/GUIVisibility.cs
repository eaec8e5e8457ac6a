namespace Questland
{
	/// <summary>
	/// What a screen does with the top or bottom menu when it opens: leave it as it is, show it
	/// (only once a hero exists) or hide it.
	/// </summary>
	public enum GUIVisibility
	{
		Unchanged,
		Show,
		Hide
	}
}
