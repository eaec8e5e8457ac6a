/*
 * Notification contract that covers requesting and reading the device token, resetting the app
 * badge, checking for notifications, sending NotificationData, and cancelling one notification
 * type or all of them.
 */
namespace Questland
{
    public interface INotificationManager
    {
        void AskForToken();

        string DeviceNotificationToken();

        void ResetAppBadgeIcon( int badgeNumber = -1 );

        void CheckForNotifications();

        void CancelScheduledNotification( NotificationManager.NotificationType type );

        void SendNotification( NotificationManager.NotificationData data );

        void CancellAll();
    }
}
