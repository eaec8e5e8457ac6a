/// <summary>
/// Permission states the operating system reports for notifications.
/// </summary>
public enum OSNotificationPermission
{
	NotDetermined,
	Denied,
	Authorized,
}
