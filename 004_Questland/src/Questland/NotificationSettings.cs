/*
 * Static lookup tables that drive NotificationManager: a timer maps to a notification type, and
 * the type selects its lexicon message, the screen opened on tap and whether it counts toward the
 * icon badge. A type missing from a table gets that table's fallback instead of an error. A new
 * type therefore only needs entries in the tables whose fallback is wrong for it.
 */
using System.Collections.Generic;
using Tornelia.Stone;

namespace Questland
{
	public class NotificationSettings
	{
		/// <summary>
		/// Read only by GetNotificationMessage, after custom messages have been checked; a type
		/// with no entry here, such as Unknown or any BattleEventNotification, gets an empty
		/// message unless a custom one is set.
		/// </summary>
		public static readonly Dictionary<NotificationManager.NotificationType, LexiconTags> Messages = new Dictionary<NotificationManager.NotificationType, LexiconTags>()
		{
			{ NotificationManager.NotificationType.ArenaOpened, LexiconTags.I_NOTIFICATION_MESSAGE_ARENA_OPENED },
			{ NotificationManager.NotificationType.BankStorageIsFull, LexiconTags.I_NOTIFICATION_MESSAGE_BANK_STORGE_IS_FULL },
			{ NotificationManager.NotificationType.FullEnergy, LexiconTags.I_NOTIFICATION_MESSAGE_FULL_ENERGY },
			{ NotificationManager.NotificationType.FullStamina, LexiconTags.I_NOTIFICATION_MESSAGE_FULL_STAMINA },
			{ NotificationManager.NotificationType.JourneyFinished, LexiconTags.I_NOTIFICATION_MESSAGE_JOURNEY_FINISHED },
			{ NotificationManager.NotificationType.NewJourneys, LexiconTags.I_NOTIFICATION_MESSAGE_NEW_JOURNEYS },
			{ NotificationManager.NotificationType.NewShopItems, LexiconTags.I_NOTIFICATION_MESSAGE_NEW_SHOP_ITEMS },
			{ NotificationManager.NotificationType.ForgeItemUpgraded, LexiconTags.I_NOTIFICATION_MESSAGE_FORGE_ITEM_UPGRADED },
			{ NotificationManager.NotificationType.BossFightAvailable, LexiconTags.I_NOTIFICATION_MESSAGE_BOSS_AVAILABLE },
			{ NotificationManager.NotificationType.ChestBronze, LexiconTags.I_NOTIFICATION_MESSAGE_CHEST_BRONZE },
			{ NotificationManager.NotificationType.ChestSilver, LexiconTags.I_NOTIFICATION_MESSAGE_CHEST_SILVER },
			{ NotificationManager.NotificationType.ChestGold, LexiconTags.I_NOTIFICATION_MESSAGE_CHEST_GOLDEN },
			{ NotificationManager.NotificationType.DailyBonus, LexiconTags.I_NOTIFICATION_MESSAGE_DAILY_BONUS },
			{ NotificationManager.NotificationType.EnergyStewAvailable, LexiconTags.I_NOTIFICATION_MESSAGE_ENERGY_STEW_AVAILABLE },
			{ NotificationManager.NotificationType.ArenaReload, LexiconTags.I_NOTIFICATION_MESSAGE_ARENA_RELOAD },
		};

		/// <summary>
		/// Types without an entry, including the chests, daily bonus, boss fight and battle events,
		/// open World when scheduled through ScheduleTimerNotification.
		/// </summary>
		public static readonly Dictionary<NotificationManager.NotificationType, SceneSwitcher.GameplayScreen> Screens = new Dictionary<NotificationManager.NotificationType, SceneSwitcher.GameplayScreen>()
		{
			{ NotificationManager.NotificationType.ArenaOpened, SceneSwitcher.GameplayScreen.League },
			{ NotificationManager.NotificationType.BankStorageIsFull, SceneSwitcher.GameplayScreen.BankNew },
			{ NotificationManager.NotificationType.FullEnergy, SceneSwitcher.GameplayScreen.World },
			{ NotificationManager.NotificationType.FullStamina, SceneSwitcher.GameplayScreen.World },
			{ NotificationManager.NotificationType.JourneyFinished, SceneSwitcher.GameplayScreen.World },
			{ NotificationManager.NotificationType.NewJourneys, SceneSwitcher.GameplayScreen.World },
			{ NotificationManager.NotificationType.NewShopItems, SceneSwitcher.GameplayScreen.ItemShop },
			{ NotificationManager.NotificationType.ForgeItemUpgraded, SceneSwitcher.GameplayScreen.World },
			{ NotificationManager.NotificationType.EnergyStewAvailable, SceneSwitcher.GameplayScreen.Tavern },
			{ NotificationManager.NotificationType.ArenaReload, SceneSwitcher.GameplayScreen.League },
		};

		/// <summary>
		/// The only gate for timer-driven calls: ScheduleNotification, ScheduleTimerNotification
		/// and CancelNotification do nothing for a timer missing here. The collection initializer
		/// throws on a duplicate key when the class loads, so each timer appears once. If two
		/// timers were mapped to one type, they would replace each other's saved entry.
		/// </summary>
		public static readonly Dictionary<TimerType, NotificationManager.NotificationType> NotificationTypes = new Dictionary<TimerType, NotificationManager.NotificationType>()
		{
			{ TimerType.Arena, NotificationManager.NotificationType.ArenaOpened },
			{ TimerType.BankStorage, NotificationManager.NotificationType.BankStorageIsFull },
			{ TimerType.HeroEnergy, NotificationManager.NotificationType.FullEnergy },
			{ TimerType.HeroStamina, NotificationManager.NotificationType.FullStamina },
			{ TimerType.JourneyMission, NotificationManager.NotificationType.JourneyFinished },
			{ TimerType.JourneyReload, NotificationManager.NotificationType.NewJourneys },
			{ TimerType.ShopReload, NotificationManager.NotificationType.NewShopItems },
			{ TimerType.ItemUpgrade, NotificationManager.NotificationType.ForgeItemUpgraded },
			{ TimerType.BossFightAvailable, NotificationManager.NotificationType.BossFightAvailable },
			{ TimerType.ChestBronze, NotificationManager.NotificationType.ChestBronze },
			{ TimerType.ChestSilver, NotificationManager.NotificationType.ChestSilver },
			{ TimerType.ChestGold, NotificationManager.NotificationType.ChestGold },
			{ TimerType.DailyBonus, NotificationManager.NotificationType.DailyBonus },
			{ TimerType.EnergyStewTimeFrom, NotificationManager.NotificationType.EnergyStewAvailable },
			{ TimerType.ArenaReloadIn1Hour, NotificationManager.NotificationType.ArenaReload },
			{ TimerType.BattleEventNotification1, NotificationManager.NotificationType.BattleEventNotification1 },
			{ TimerType.BattleEventNotification2, NotificationManager.NotificationType.BattleEventNotification2 },
			{ TimerType.BattleEventNotification3, NotificationManager.NotificationType.BattleEventNotification3 },
			{ TimerType.BattleEventNotification4, NotificationManager.NotificationType.BattleEventNotification4 },
			{ TimerType.BattleEventNotification5, NotificationManager.NotificationType.BattleEventNotification5 },
			{ TimerType.BattleEventNotification6, NotificationManager.NotificationType.BattleEventNotification6 },
			{ TimerType.BattleEventNotification7, NotificationManager.NotificationType.BattleEventNotification7 },
			{ TimerType.BattleEventNotification8, NotificationManager.NotificationType.BattleEventNotification8 },
			{ TimerType.BattleEventNotification9, NotificationManager.NotificationType.BattleEventNotification9 },
			{ TimerType.BattleEventNotification10, NotificationManager.NotificationType.BattleEventNotification10 },
		};

		/// <summary>
		/// Consulted only when IncreaseBadge is computed, which never happens on Android; each
		/// listed type raises the running BadgeNumber by one for itself and for every notification
		/// that fires after it.
		/// </summary>
		public static readonly List<NotificationManager.NotificationType> TypesWithApplicationBadge = new List<NotificationManager.NotificationType>()
		{
			NotificationManager.NotificationType.JourneyFinished,
			NotificationManager.NotificationType.BankStorageIsFull,
			NotificationManager.NotificationType.ChestBronze,
			NotificationManager.NotificationType.ChestGold,
			NotificationManager.NotificationType.ChestSilver,
			NotificationManager.NotificationType.DailyBonus,
			NotificationManager.NotificationType.EnergyStewAvailable,
		};
	}
}
