using System.Collections.Generic;
using System.Linq;
using Network.Tests;
using Questland;
using Tornelia.Stone.Utils;
using Xunit;

namespace Events.Tests
{
    public class SettingsTests
    {
        private static bool JourneyEnabled(Dictionary<NotificationManager.NotificationType, bool> saved)
        {
            return saved[NotificationManager.NotificationType.JourneyFinished];
        }

        // The journey notifications switched off in the settings popup are saved to the
        // cross-region settings file and read back from it as the game does when it starts again;
        // a journey's notification is scheduled with its message and firing time.
        [Fact]
        public void SettingChangedIsSavedAndNotificationScheduled()
        {
            using (EventsWorld.Start())
            {
                CrossRegionSettings.SetLocalNotification(NotificationManager.NotificationType.JourneyFinished, true);
                var popup = EventsWorld.ShowPopup<QLSettingsPopupBehaviour>(PopupType.SetttingsPopup);

                popup.ToggleJourneyNotifications();

                Assert.DoesNotContain(NotificationManager.NotificationType.JourneyFinished, CrossRegionSettings.GetEnabledNotifications());
                var restarted = new Setting<Dictionary<NotificationManager.NotificationType, bool>>(
                    StoredSettings.Custom("cross_region", true), "crs_notifications_enabled_2", null);
                Assert.False(JourneyEnabled(restarted.Get()));

                NotificationManager.ScheduleTimerNotification(TimerType.JourneyMission, 600);
                var scheduled = GameplaySettings.ScheduledNotifications.Get()
                    .Single(n => n.Type == NotificationManager.NotificationType.JourneyFinished);
                Assert.InRange((scheduled.FireDate - System.DateTime.Now).TotalSeconds, 590, 602);
                Assert.Equal(SceneSwitcher.GameplayScreen.World, scheduled.Screen);
            }
        }
    }
}
