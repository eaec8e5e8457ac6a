using System;

namespace Questland
{
	/// <summary>
	/// Content of an alert popup: title, message, the button labels with their colours, and what
	/// to do when a button is pressed. A null Buttons array hides every button.
	/// </summary>
	public class AlertInfo
	{
		public string Title;
		public string Message;
		public string[] Buttons;

		/// <summary>
		/// Palette colours of the buttons, in the order of Buttons.
		/// </summary>
		public PaletteColors[] ButtonColors;

		/// <summary>
		/// Button styles of the alert popup, in the order of Buttons; entries past the button
		/// count are ignored.
		/// </summary>
		public QLButtonColor[] QLButtonColors;

		public AlertDelegate AlertDelegate;

		/// <summary>
		/// Runs once the popup has taken this content.
		/// </summary>
		public Action ShowAction;
	}
}
