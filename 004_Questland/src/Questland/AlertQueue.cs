using System;

namespace Questland
{
	/// <summary>
	/// The game's alerts. Each alert goes to the popup manager's alert queue, which shows one
	/// alert at a time in the order they were added.
	/// </summary>
	public class AlertQueue
	{
		public void AddAlert(AlertInfo info)
		{
			if (info == null)
			{
				return;
			}

			PopupManager.Instance.ShowAlert(info);
		}

		/// <summary>
		/// A single-button alert; onButton gets the pressed button, onShow runs when it appears.
		/// </summary>
		public void AddAlert(string title, string message, string button, AlertDelegate onButton = null, Action onShow = null)
		{
			AddAlert(new AlertInfo
			{
				Title = title,
				Message = message,
				Buttons = button != null ? new[] { button } : null,
				ButtonColors = new[] { PaletteColors.Button_Confirm },
				AlertDelegate = onButton,
				ShowAction = onShow
			});
		}
	}
}
