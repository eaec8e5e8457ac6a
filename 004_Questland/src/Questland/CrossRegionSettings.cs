/*
 * Keeps static player settings in a single custom StoredSettings store, and the static constructor
 * builds all of them the first time the class is touched. The two volume settings pass changes to
 * Audio through AfterSet, and Load applies the stored volumes again. At startup, notification
 * preferences move from an older list setting into a per-type dictionary. GetEnabledNotifications
 * reads that dictionary, and SetLocalNotification updates it and then reschedules every
 * notification.
 */
namespace Questland
{
	using System.Collections.Generic;
	using System.Linq;
	using Tornelia.Stone.Utils;

	public static class CrossRegionSettings
	{
		public static readonly Setting<float> MusicVolume;
		public static readonly Setting<float> SoundVolume;

		public static readonly Setting<List<NotificationManager.NotificationType>> LocalNotifications;
		public static readonly Setting<Dictionary<NotificationManager.NotificationType, bool>> LocalNotifications2;
		public static readonly Setting<bool> AppReviewPopupShowed;
		public static readonly Setting<double> AppReviewPopupTimestamp;

		public static readonly Setting<bool> PrivacyPolicyShowed;
		public static readonly Setting<bool> PrivacyPolicyAccepted;

		public static readonly Setting<int> FilesCleaningCounter;
		public static readonly Setting<int> AppReviewTestGroupNumber;
		public static readonly Setting<bool> AppReviewAnalyticWasSent;

		/// <summary>
		/// Runs once, before any member is first used, so the notification migration below always
		/// runs before GetEnabledNotifications or SetLocalNotification can read the dictionary.
		/// </summary>
		static CrossRegionSettings()
		{
			StoredSettings storage = StoredSettings.Custom("cross_region", true, true);
			MusicVolume = new Setting<float>(storage, "crs_music_volume", 1) { AfterSet = Audio.SetMusicVolume };
			SoundVolume = new Setting<float>(storage, "crs_sound_volume", 1) { AfterSet = Audio.SetSoundsVolume };
			// A null default means "no old list", which is what RefreshLocalNotificationsState
			// checks to decide whether to migrate.
			LocalNotifications = new Setting<List<NotificationManager.NotificationType>>(storage, "crs_notifications_enabled", null);
			LocalNotifications2 = new Setting<Dictionary<NotificationManager.NotificationType, bool>>(storage, "crs_notifications_enabled_2", new Dictionary<NotificationManager.NotificationType, bool>());
			AppReviewPopupShowed = new Setting<bool>(storage, "crs_app_review_popup_showed", false);
			AppReviewPopupTimestamp = new Setting<double>(storage, "crs_app_review_popup_timestamp", 0d);
			PrivacyPolicyShowed = new Setting<bool>(storage, "crc_privacy_policy_showed", false);
			PrivacyPolicyAccepted = new Setting<bool>(storage, "crc_privacy_policy_accepted", false);
			FilesCleaningCounter = new Setting<int>(storage, "crs_files_cleaning_counter");
			AppReviewTestGroupNumber = new Setting<int>(storage, "crs_appreviewpopup_test_group");
			AppReviewAnalyticWasSent = new Setting<bool>(storage, "crs_appreviewpopup_was_sent");

			RefreshLocalNotificationsState();
		}

		public static void Load()
		{
			// Reads through Get and calls Audio directly, so no Set runs and AfterSet is not
			// triggered.
			Audio.SetMusicVolume(MusicVolume.Get());
			Audio.SetSoundsVolume(SoundVolume.Get());
		}

		/// <summary>
		/// Makes sure the stored dictionary has an entry for every NotificationType, and moves old
		/// list data into it at most once.
		/// </summary>
		private static void RefreshLocalNotificationsState()
		{
			var notifications = LocalNotifications2.Get();
			if (notifications == null)
			{
				notifications = new Dictionary<NotificationManager.NotificationType, bool>();
			}

			// Migration path: each type in the old list becomes true, and every other type not
			// already present becomes false. For example, an old list of [A] with an enum of {A,
			// B} and an empty dictionary gives A true and B false.
			var old = LocalNotifications.Get();
			if (old != null)
			{
				foreach (var notif in old)
				{
					notifications[notif] = true;
				}

				foreach (NotificationManager.NotificationType notif in System.Enum.GetValues(typeof(NotificationManager.NotificationType)))
				{
					if (!notifications.ContainsKey(notif))
					{
						notifications[notif] = false;
					}
				}

				// Clearing the old setting makes later startups take the else branch, so the
				// migration does not run again.
				LocalNotifications.Set(null);

				// The ten battle event types are forced to true after the migration, whatever the
				// old list held.
				notifications[NotificationManager.NotificationType.BattleEventNotification1] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification2] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification3] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification4] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification5] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification6] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification7] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification8] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification9] = true;
				notifications[NotificationManager.NotificationType.BattleEventNotification10] = true;
			}
			else
			{
				// With no old list, any enum value missing from the dictionary is added as true,
				// so types not seen before start enabled.
				foreach (NotificationManager.NotificationType notif in System.Enum.GetValues(typeof(NotificationManager.NotificationType)))
				{
					if (!notifications.ContainsKey(notif))
					{
						notifications[notif] = true;
					}
				}
			}

			// Written back on every run, even when nothing changed.
			LocalNotifications2.Set(notifications);
		}

		public static NotificationManager.NotificationType[] GetEnabledNotifications()
		{
			// Keeps only the entries whose value is true. The order follows the dictionary's
			// enumeration order.
			return LocalNotifications2.Get().Where(x => x.Value).Select(x => x.Key).ToArray();
		}

		public static void SetLocalNotification(NotificationManager.NotificationType type, bool active)
		{
			// Changes the dictionary returned by Get and stores it again, then reschedules all
			// notifications, not only the one for the changed type.
			var notifications = LocalNotifications2.Get();
			notifications[type] = active;
			LocalNotifications2.Set(notifications);
			NotificationManager.ScheduleAllNotifications();
		}
	}
}
