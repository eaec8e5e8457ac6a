namespace Questland
{
	/// <summary>
	/// Called with the button the player pressed on an alert popup, before the popup hides.
	/// </summary>
	public delegate void AlertDelegate(AlertButtonType button);
}
