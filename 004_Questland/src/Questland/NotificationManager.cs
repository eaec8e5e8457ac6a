/*
 * Keeps one saved list of pending local notifications, at most one per type, and passes it to a
 * platform implementation chosen once at startup. A timer event maps to a notification type, which
 * supplies its message, target screen and fire time, and every change queues a one-second delayed
 * job. That job drops past entries, sorts the rest by fire time, numbers the badges, cancels all
 * native notifications and sends each enabled one again. Separately, the push token is sent to the
 * server once per session, after the game, hero and token are all ready.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using P31RestKit;
using SceneSwitcher = Questland.SceneSwitcher;

using Newtonsoft.Json;
using UnityEngine;

namespace Questland
{
    public static class NotificationManager
    {
        /// <summary>
        /// Set once in the static constructor to the Android or mock implementation, and read by
        /// every public entry point.
        /// </summary>
        private static readonly INotificationManager _implementation;
        // prevent SendToken being called twice at startup
        private static bool _tokenSend;
        
        // Schedule Job Id, delays and aggregats scheduling notifications action calls
        private static uint _scheduleJobID = 0;
        
        static NotificationManager()
        {
            // Without Play Services the mock is used, so every call becomes a no-op and the token
            // reads as "Mock".
            if (!AndroidExtensions.IsPlayServicesAvailable())
            {
                _implementation = new MockNotificationManager();
                return;
            }

            _implementation = new AndroidNotificationManager();

            if(_implementation == null)
                GLog.Warning("Platform not implemented!!!");
        }

        #region Token

        public static void AskForToken()
        {
            if (_implementation == null)
                return;

            _implementation.AskForToken();
            // The flag is set even when the implementation's call does nothing, and
            // RescheduleAllNotifications and SendToken both do nothing until it is true.
            GameplaySettings.AskedForNotifications.Set(true);
        }

        public static string DeviceNotificationToken()
        {
            if (_implementation == null)
                return string.Empty;

            return _implementation.DeviceNotificationToken();
        }

        #endregion

        #region Notifications

        /// <summary>
        /// If badgeNumber is -1 icon badge won't be set
        /// </summary>
        public static void ResetAppBadgeIcon(int badgeNumber = -1)
        {
            if (_implementation == null)
                return;

            _implementation.ResetAppBadgeIcon();
        }

        public static void CheckForNotifications()
        {
            if (_implementation == null)
                return;

            _implementation.CheckForNotifications();

            // Each check also tries to send the token, but SendToken returns at once after its
            // first success, so calling this often costs little.
            SendToken();
        }

        private static void CancelScheduledNotification(NotificationType type)
        {
            // The saved entry is removed first, so the reschedule that follows cancels every
            // native notification and does not send this one again.
            RemoveNotificationType(type);

            ScheduleAllNotifications();
        }

        public static void ScheduleNotification(TimerType type, int delaySeconds)
        {
            if (!NotificationSettings.NotificationTypes.ContainsKey(type))
                return;
            
            ScheduleTimerNotification(type, delaySeconds);
        }

        #endregion

        public static void DisablePushNotifications(Action onFinished)
        {
            // Both branches reach onFinished, so the caller gets its callback whether or not a
            // request is sent.
            if (!GameplaySettings.DeviceToken.Exists() || string.IsNullOrEmpty(GameplaySettings.DeviceToken.Get()) || !GameplaySettings.HeroCreated.Exists())
            {
                GLog.Warning("cannot disable push notifications, missing device token or hero");
                onFinished?.Invoke();
            }
            else
            {
                // Sends the token request with both token strings empty and the third argument
                // true, while SendToken passes false.
                GameMaster.Network.SendRequest(
                    new UserSetPushNotificationTokenRequest(string.Empty, string.Empty, true),
                    request =>
                    {
                        onFinished?.Invoke();
                    });
            }
        }

        public static void ResendNotificationToken()
        {
            // Only clears the once-per-session flag, so the token goes out on the next
            // CheckForNotifications that finds all of SendToken's conditions met.
            _tokenSend = false;
        }

        [Serializable]
        public class NotificationData
        {
            public NotificationType Type;
            public string Message;
            /// <summary>
            /// Local time, which RemoveOutdated and the Android SendNotification both compare
            /// against DateTime.Now.
            /// </summary>
            public DateTime FireDate;
            // Should the notification increase badge number on icon?
            public bool IncreaseBadge;
            // Value that should the icon badge have when notification will be send
            public int BadgeNumber;
            // Screen to go after notification is clicked
            public SceneSwitcher.GameplayScreen Screen;

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this, Formatting.Indented);
            }
        }

        /// <summary>
        /// The integer values are also the native notification ids, because the Android class
        /// passes (int)type when sending and cancelling, so each type owns one native slot and
        /// renumbering changes which ids CancellAll cancels.
        /// </summary>
        public enum NotificationType
        {
            Unknown = 0,
            // General
            FullEnergy = 1,
            JourneyFinished = 2,
            ArenaOpened = 3,
            BankStorageIsFull = 4,
            // Timed
            NewJourneys = 5,
            NewShopItems = 6,
            ForgeItemUpgraded = 7,
            BossFightAvailable = 8,
            ChestBronze = 9,
            ChestSilver = 10,
            DailyBonus = 11,
            EnergyStewAvailable = 12,
            ChestGold = 13,
            // New
            FullStamina = 14,
            ArenaReload = 15,
            BattleEventNotification1 = 16,
            BattleEventNotification2 = 17,
            BattleEventNotification3 = 18,
            BattleEventNotification4 = 19,
            BattleEventNotification5 = 20,
            BattleEventNotification6 = 21,
            BattleEventNotification7 = 22,
            BattleEventNotification8 = 23,
            BattleEventNotification9 = 24,
            BattleEventNotification10 = 25
        }

        /// <summary>
        /// Schedule notification from preinstalled timers
        /// </summary>
        /// <param name="timer"></param>
        /// <param name="delaySeconds">When the notification should be send - from now</param>
        public static void ScheduleTimerNotification(TimerType timer, int delaySeconds)
        {
            if (!NotificationSettings.NotificationTypes.ContainsKey(timer))
                return;

            // Example: TimerType.ChestBronze maps to ChestBronze, which takes its message from the
            // lexicon and opens World because it has no Screens entry.
            NotificationType type = NotificationSettings.NotificationTypes[timer];
            string message = GetNotificationMessage(type);
            SceneSwitcher.GameplayScreen screen = NotificationSettings.Screens.ContainsKey(type) ? NotificationSettings.Screens[type] : SceneSwitcher.GameplayScreen.World;
            Schedule(type, message, delaySeconds, screen);
        }

        private static string GetNotificationMessage(NotificationType notificationType)
        {
            // A custom message set through SetNotificationMessage wins; otherwise the type gets
            // its lexicon text, or an empty string when it has no Messages entry, as with the
            // battle event types.
            var cutomMessages = GameplaySettings.CustomNotificationMessages.Get();

            if (cutomMessages.TryGetValue(notificationType, out var value))
                return value;

            return NotificationSettings.Messages.ContainsKey(notificationType) ? Lexicon.Get(NotificationSettings.Messages[notificationType]) : string.Empty;
        }

        public static void SetNotificationMessage(NotificationType notificationType, string message)
        {
            // Overwrites any earlier custom text for the type, and takes effect the next time that
            // type is scheduled, because the message is copied into NotificationData at that
            // point.
            GameplaySettings.CustomNotificationMessages.ModifyInPlace((x => x[notificationType] = message));
        }
        
        public static void ScheduleAllNotifications()
        {
            // The pending job is removed before a new one is queued one second out, so a burst of
            // Schedule or cancel calls ends in a single RescheduleAllNotifications.
            GameMaster.Jobs.RemoveDelayedJob(ref _scheduleJobID);
            
            _scheduleJobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1.0, RescheduleAllNotifications));
        }

        /// <summary>
        /// Removes all outdated and schedules all notifications that lie in the future
        /// </summary>
        private static void RescheduleAllNotifications()
        {
            // Outdated entries go first so they get no badge number, sorting then numbers the
            // badges by fire time, and all native notifications are cancelled before the survivors
            // are sent again so none is left stale or doubled.
            RemoveOutdated();
            SortAllNotifications();
            CancelAllNotifications(false);

            // Without permission the saved list is kept, but nothing reaches the native side.
            if (GameplaySettings.AskedForNotifications.Get() == false)
                return;

            var notifications = GameplaySettings.ScheduledNotifications.Get();
            // A null result from the cross-region settings means no type is enabled, so nothing is
            // sent.
            var enabledNotifications = CrossRegionSettings.GetEnabledNotifications() ?? new NotificationType[0]; 
            for (int i = 0; i < notifications.Count; i++)
            {
                var scheduledNotification = notifications[i];
                if (scheduledNotification == null)
                    continue;

                // Check if notification is enabled in cross region settings
                if (enabledNotifications.Contains(scheduledNotification.Type))
                    _implementation.SendNotification(scheduledNotification);
            }
        }

        private static void Schedule(NotificationType type, string message, int delaySeconds, SceneSwitcher.GameplayScreen screen = SceneSwitcher.GameplayScreen.None)
        {
            // Example: delaySeconds 60 gives a FireDate 61 seconds from now, and 0 still gives one
            // second ahead. IncreaseBadge is always false on Android; on other platforms it is
            // true only for types in TypesWithApplicationBadge.
            NotificationData notif = new NotificationData
            {
                Type = type,
                Message = message,
                FireDate = DateTime.Now.AddSeconds(delaySeconds + 1),
                Screen = screen,
                IncreaseBadge = Application.platform != RuntimePlatform.Android && NotificationSettings.TypesWithApplicationBadge.Contains(type),
            };

            // Dropping any saved entry of the same type keeps at most one per type, so
            // rescheduling a timer replaces its old fire date.
            RemoveNotificationType(type);

            GameplaySettings.ScheduledNotifications.ModifyInPlace(saved => saved.Add(notif));

            ScheduleAllNotifications();
        }

        private static void RemoveNotificationType(NotificationType type)
        {
            GameplaySettings.ScheduledNotifications.ModifyInPlace(saved => saved.RemoveAll(notif => notif.Type == type));
        }

        private static void RemoveOutdated()
        {
            GameplaySettings.ScheduledNotifications.ModifyInPlace(saved =>
            {
                DateTime now;
                try
                {
                    now = DateTime.Now;
                }
                catch (Exception e)
                {
                    // If reading the clock fails, the whole list is cleared rather than kept with
                    // unknown ages.
                    GLog.Error("cannot generate DateTime.Now", e.Message);
                    saved.Clear();
                    return;
                }
                
                // An entry due exactly now counts as outdated.
                saved.RemoveAll(notif => notif.FireDate <= now);
            });
        }

        private static void SortAllNotifications()
        {
            GameplaySettings.ScheduledNotifications.ModifyInPlace(saved =>
            {
                saved.Sort((notif1, notif2) => notif1.FireDate.CompareTo(notif2.FireDate));

                // Badge numbers are a running count over the sorted list: entries with
                // IncreaseBadge true, false and true get 1, 1 and 2, so each one carries the value
                // the icon should show when it fires.
                int i = 0;
                for (int j = 0; j < saved.Count; j++)
                {
                    var notification = saved[j];
                    if (notification.IncreaseBadge)
                        i++;
                    notification.BadgeNumber = i;
                }
            });
        }

        public static void StartupTokenRenew()
        {
            //if user aggres
            if (GameplaySettings.AskedForNotifications.Get() || QLTutorialManager.IsTutorialCompleted(TutorialType.Initial))
                AskForToken();
        }

        private static void SendToken()
        {
            // Sent at most once until ResendNotificationToken clears the flag.
            if (_tokenSend) return;

            // do not send token unless ready to send it
            if (!GameMaster.IsPlaying || !GameplaySettings.AskedForNotifications.Get() ||
                !GameplaySettings.DeviceToken.Exists() || GameMaster.Hero.ID == 0 ||
                !GameplaySettings.HeroCreated.Get())
                return;

            string storedToken = DeviceNotificationToken();
            bool useFirebaseToken = GameMaster.Flags.UseFirebaseToken || GameplaySettings.ForceFirebase.Get();

            // The flag is set only after a non-empty token is found, so if the Android token has
            // not arrived yet, the send just waits for a later call.
            if (string.IsNullOrEmpty(storedToken)) return;

            _tokenSend = true;
            GLog.Info($"device notification token: {storedToken}");
            // Exactly one slot carries the token: the second argument when Firebase is forced by
            // flag or setting, otherwise the first, with the other left null.
            GameMaster.Network.SendRequest(new UserSetPushNotificationTokenRequest(useFirebaseToken ? null : storedToken, useFirebaseToken ? storedToken : null, false));
        }

        /// <summary>
        /// Cancel scheduled notification from preinstalled timers
        /// </summary>
        /// <param name="timerType"></param>
        public static void CancelNotification(TimerType timerType)
        {
            if (!NotificationSettings.NotificationTypes.ContainsKey(timerType))
                return;

            CancelScheduledNotification(NotificationSettings.NotificationTypes[timerType]);
        }

        public static TimerType GetEventTimerType(int index)
        {
            const int MIN_TIMER_TYPE = 52;

            // Example: index 0 gives TimerType value 52 and index 9 gives 61, while an
            // out-of-range index logs a warning and falls back to BattleEventNotification10.
            if (index < 0 || index >= GetEventTimerCount())
            {
                GLog.Warning($"Invalid battle event notification index: {index}");
                return TimerType.BattleEventNotification10;
            }

            var result = MIN_TIMER_TYPE;
            result += index;
            return (TimerType)result;
        }

        public static int GetEventTimerCount()
        {
            // Matches the ten BattleEventNotification types and sets the upper bound checked in
            // GetEventTimerType.
            return 10;
        }

        public static void CancelAllNotifications(bool clearSaved)
        {
            // Also drops any pending reschedule job. With clearSaved false, as
            // RescheduleAllNotifications calls it, only native notifications are cancelled and the
            // saved list survives.
            GameMaster.Jobs.RemoveDelayedJob(ref _scheduleJobID);
            
            if (clearSaved)
                GameplaySettings.ScheduledNotifications.Set(new List<NotificationData>());

            if (_implementation != null)
                _implementation.CancellAll();
        }
    }

    /// <summary>
    /// Local notifications go through a static Java class keyed by each type's integer id, while
    /// the push token arrives asynchronously from Firebase Messaging.
    /// </summary>
    public class AndroidNotificationManager : INotificationManager
    {
        private const string NOTIFICATIONS_TITLE = "Questland";
        private AndroidJavaClass _localNotificationManager;
        private string _token;

        public AndroidNotificationManager()
        {
            _localNotificationManager = new AndroidJavaClass("com.tornelia.tornelialocalnotifications.NotificationsManager");
        
            Firebase.Messaging.FirebaseMessaging.TokenRegistrationOnInitEnabled = true;
            // Until TokenReceived fires, _token is null, and DeviceNotificationToken returns null
            // outside the editor.
            Firebase.Messaging.FirebaseMessaging.TokenReceived += delegate(object sender, Firebase.Messaging.TokenReceivedEventArgs args)
            {
                this._token = args?.Token;
                GLog.Info("notification token: ", this._token);
            };
        }

        /// <summary>
        /// Does nothing here, since the token comes from the TokenReceived handler instead.
        /// </summary>
        public void AskForToken()
        {
            return;
        }

        #region getters

        public AndroidJavaClass NativeNotificationManager
        {
            get
            {
                if (_localNotificationManager == null)
                    _localNotificationManager = new AndroidJavaClass("com.tornelia.tornelialocalnotifications.NotificationsManager");

                return _localNotificationManager;
            }
        }

        #endregion getters

        #region notification token
        
        public string DeviceNotificationToken()
        {
            return GameplaySettings.IsEditor() ? "EDITOR" : _token;
        }
        #endregion

        #region Notifications

        public void ResetAppBadgeIcon(int badgeNumber = -1)
        {
            // Android does not support badge icons
            return;
        }

        public void CheckForNotifications()
        {
            return;
        }

        #endregion notifications

        #region local notifications

        public void CancelScheduledNotification(NotificationManager.NotificationType type)
        {
            if (type == NotificationManager.NotificationType.Unknown)
            {
                GLog.Info("Notification type unknown, not cancelling notification");
                return;
            }

            // Cancels by the same integer id that is used when sending, so each type maps to one
            // native notification.
            _localNotificationManager.CallStatic("CancelNotification", (int)type);
        }

        public void SendNotification(NotificationManager.NotificationData data)
        {
            var timeSpan = data.FireDate - DateTime.Now;
            // Seconds are truncated toward zero: a fire date 0.8 s ago gives 0 and 1.5 s ago gives
            // -1, both dropped silently, while 2.3 s ago gives -2 and is dropped with a warning.
            long timeDifference = (long)timeSpan.TotalSeconds;
            if (timeDifference <= 0)
            {
                if (timeDifference < -1)
                    GLog.Warning("Negative time span in notification", "difference: ", timeDifference);
                return;
            }

            SendNotification(data.Type, NOTIFICATIONS_TITLE, data.Message, timeDifference);
        }

        #endregion local notifications

        public void CancellAll()
        {
            // Walks every enum value rather than the saved list, so native notifications no longer
            // tracked there are cancelled too.
            var enumerator = Enum.GetValues(typeof(NotificationManager.NotificationType));
            foreach (NotificationManager.NotificationType n in enumerator)
            {
                if (n == NotificationManager.NotificationType.Unknown)
                    continue;
                
                CancelScheduledNotification(n);
            }
        }

        private void SendNotification(NotificationManager.NotificationType uniqueID, string title, string message, long secondsTillNotification)
        {
            // A second permission check, separate from the one in RescheduleAllNotifications.
            if (!GameplaySettings.AskedForNotifications.Get())
            {
                GLog.Info("Not shedulling notification because user have not been asked for local notifications permission");
                return;
            }

            _localNotificationManager.CallStatic("SendNotification", (int)uniqueID, title, message, secondsTillNotification);
        }
    }

    /// <summary>
    /// Logs each call instead of touching native APIs, and its token is the constant "EDITOR", the
    /// same value the Android class returns in the editor.
    /// </summary>
    public class EditorNotificationManager : INotificationManager
    {
        public void AskForToken()
        {
            Log("Asking for push notification token");
        }

        public string DeviceNotificationToken()
        {
            return "EDITOR";
        }

        public void ResetAppBadgeIcon(int badgeNumber = -1)
        {
            Log("Resetting App icon Badge");
        }

        public void CheckForNotifications()
        {
            return;
        }

        public void CancelScheduledNotification(NotificationManager.NotificationType type)
        {
            Log("Cancelling notification of type: " + type);
        }

        public void SendNotification(NotificationManager.NotificationData data)
        {
            Log("Sending notification: " + data);
        }

        public void CancellAll()
        {
            Log("Cancelled all notifications");
        }

        private void Log(string s)
        {
            GLog.Info($"NOTIFICATIONS IMPLEMENTATION: {s}");
        }
    }

    /// <summary>
    /// Does nothing and is selected when Play Services are missing; its token "Mock" is non-empty,
    /// so SendToken can still send it once its other conditions hold.
    /// </summary>
    public class MockNotificationManager : INotificationManager
    {
        public MockNotificationManager()
        {
            
        }
        public void AskForToken()
        {
        }

        public string DeviceNotificationToken()
        {
            return "Mock";
        }

        public void ResetAppBadgeIcon(int badgeNumber = -1)
        {
            
        }

        public void CheckForNotifications()
        {
        }

        public void CancelScheduledNotification(NotificationManager.NotificationType type)
        {
        }

        public void SendNotification(NotificationManager.NotificationData data)
        {
        }

        public void CancellAll()
        {
        }
    }
}
