/*
 * Shows one of two background objects according to IsActive, which is set through Toggle. It also
 * carries a notification type for other code to read.
 */
using UnityEngine;

public class ToggleButton : MonoBehaviour
{
	public bool IsActive { get; private set; }

	[SerializeField]
	private GameObject _notToggled = null;

	[SerializeField]
	private GameObject _toggled = null;

	[SerializeField]
	private Questland.NotificationManager.NotificationType _notification;


	private void SetBackground()
	{
		bool b = true;
		// Both objects have to be assigned, since neither is checked for null.
		_toggled.SetActive(IsActive == b);
		_notToggled.SetActive(!IsActive);
	}

	public void Toggle(bool activate)
	{
		IsActive = activate;
		SetBackground();
	}

	public Questland.NotificationManager.NotificationType GetNotification()
	{
		return _notification;
	}
}
