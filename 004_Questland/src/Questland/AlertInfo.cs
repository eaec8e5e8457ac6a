using System;

namespace Questland
{
	/// <summary>Which button of an alert was pressed, left to right.</summary>
	public enum AlertButtonType
	{
		Button1,
		Button2,
		Button3
	}

	public delegate void AlertDelegate(AlertButtonType button);

	/// <summary>
	/// What an alert popup shows: title, message, up to three buttons with their colours, the
	/// callback told which button was pressed, and an action run when the alert opens.
	/// </summary>
	public class AlertInfo
	{
		public string Title;
		public string Message;
		public string[] Buttons;
		public QLButtonColor[] QLButtonColors;
		public AlertDelegate AlertDelegate;
		public Action ShowAction;
	}
}
