namespace Questland
{
	/// <summary>
	/// Which button of an alert popup was pressed; Button1 is the first (left, usually the
	/// confirming) button.
	/// </summary>
	public enum AlertButtonType
	{
		Button1,
		Button2,
		Button3
	}
}
