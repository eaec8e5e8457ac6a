using System;
using Tornelia.Stone;

namespace Questland
{
	/// <summary>
	/// The game's alerts: each one is logged and handed to the popup manager, which shows them one
	/// after another.
	/// </summary>
	public class AlertQueue
	{
		public void AddAlert(string title, string message, string button, AlertDelegate onButton = null, Action onShow = null)
		{
			AddAlert(new AlertInfo
			{
				Title = title,
				Message = message,
				Buttons = button != null ? new[] { button } : null,
				AlertDelegate = onButton,
				ShowAction = onShow
			});
		}

		public void AddAlert(AlertInfo alert)
		{
			if (alert == null)
			{
				return;
			}
			GLog.Info("alert: " + alert.Title + " - " + alert.Message);
			PopupManager.Instance.ShowAlert(alert);
		}
	}
}
