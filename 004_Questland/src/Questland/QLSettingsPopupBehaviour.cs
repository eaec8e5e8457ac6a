/*
 * Drives a settings popup: Show fills in the version text, the sound toggles and the notification
 * toggles from stored settings, and each click handler flips one setting and redraws its widgets.
 * Local notifications are switched per group: every notification type maps to a group, and one
 * checkbox stands for the whole group, showing on if any member type is enabled. Toggling a group
 * writes one value to all its members and reschedules notifications. Private chat and guild
 * options are stored in hero options and are redrawn whenever HeroStatsChanged arrives. Region
 * switching and guild notifications are gated by flags, both in what OnEnable shows and in the
 * click handlers.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Linq;
using UnityEngine;
using TMPro;

namespace Questland {

	/// <summary>Behaviour of settings popup. It allows switching different game settings as notifications or sound volume.</summary>
	public class QLSettingsPopupBehaviour : GenericPopupBehaviour {
		[SerializeField] TextMeshProUGUI _labelPopupTitle;
		[SerializeField] TextMeshProUGUI _labelNotifications;
		[SerializeField] TextMeshProUGUI _labelSoundMusic;

		[SerializeField] TextMeshProUGUI _labelCity;
		[SerializeField] TextMeshProUGUI _labelChests;
		[SerializeField] TextMeshProUGUI _labelJourney;
		[SerializeField] TextMeshProUGUI _labelEnergy;
		[SerializeField] TextMeshProUGUI _labelSoundOn;
		[SerializeField] TextMeshProUGUI _labelSoundOff;
		[SerializeField] TextMeshProUGUI _labelMusicOn;
		[SerializeField] TextMeshProUGUI _labelMusicOff;

		[SerializeField] TextMeshProUGUI _labelCurrentRegion;

		// widgets
		[SerializeField] ToggleButton _cityCheckbox;
		[SerializeField] ToggleButton _chestCheckbox;
		[SerializeField] ToggleButton _journeyCheckbox;
		[SerializeField] ToggleButton _energyCheckbox;
		[SerializeField] ToggleButton _eventCheckbox;
		[SerializeField] ToggleButton _musicCheckbox;
		[SerializeField] ToggleButton _soundCheckbox;
		[SerializeField] ToggleButton _privateChatCheckbox;
		[SerializeField] TextMeshProUGUI _version;
		[SerializeField] GameObject _regionSwitchingButton;

		[SerializeField] string _privacyPolicyUrl;

		// guild
		[Header("Guild notifications")]
		[SerializeField] ToggleButton _guildCheckbox;
		[SerializeField] GameObject _guildCheckboxParent;

		// badge
		[Space]
		[SerializeField] RectTransform _accountNotAssignedBadgeParent;
		/// <summary>
		/// Created once by SetBadge, using the ExclemationDelegate
		/// BadgeActions.IsHeroNotAssignedToGameCenter, and re-evaluated on HeroStatsChanged.
		/// </summary>
		private QLBadge _accountNotAssignedBadge;

		protected override void Awake() {
			ListenToEvents(GameEventType.LocalizationChanged, GameEventType.HeroStatsChanged);
			this.SetBadge();
			base.Awake();
		}

		private void SetBadge() {
			// Guard keeps at most one badge if SetBadge runs more than once.
			if (this._accountNotAssignedBadge != null) {
				return;
			}

			this._accountNotAssignedBadge =
				QLBadge.CreateBadge(new QLBadge.Config {
					Parent = this._accountNotAssignedBadgeParent,
					ExclemationDelegate = BadgeActions.IsHeroNotAssignedToGameCenter,
					Events = new System.Collections.Generic.HashSet<GameEventType> { GameEventType.HeroStatsChanged }
				});
		}

		protected override void OnEnable() {
			base.OnEnable();

			// The button is optional; when present it is visible on any non-production build, and
			// on production only while the RegionSwitchingEnabled flag is set.
			if (this._regionSwitchingButton != null) {
				this._regionSwitchingButton.ChangeActive(!GameplaySettings.IsProd() || GameMaster.Flags.RegionSwitchingEnabled);
			}

			// This only ever hides the guild row; with the flag on, the row keeps whatever active
			// state it already had.
			if (!GameMaster.Flags.GuildNotifications && this._guildCheckboxParent) {
				this._guildCheckboxParent.ChangeActive(false);
			}
		}

		protected override void OnGameEvent(GameEvent gameEvent) {
			switch (gameEvent.Type) {
				// Re-reads every notification checkbox, including the hero-option ones, so they
				// match changes made outside this popup.
				case GameEventType.HeroStatsChanged:
					this.SetNotificationWidgets();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected override void UpdateLocalization() {
			this._labelPopupTitle.text = Lexicon.GetByTextTag("B_SETTINGS");
			this._labelNotifications.text = Lexicon.GetByTextTag("T_NOTIFICATIONS");
			this._labelSoundMusic.text = Lexicon.GetByTextTag("T_SOUND_AND_MUSIC");

			this._labelCity.text = Lexicon.GetByTextTag("T_NOTIFICATIONS_CITY");
			this._labelChests.text = Lexicon.GetByTextTag("T_NOTIFICATIONS_CHESTS");
			this._labelJourney.text = Lexicon.GetByTextTag("T_NOTIFICATIONS_JOURNEY");
			this._labelEnergy.text = Lexicon.GetByTextTag("T_NOTIFICATIONS_ENERGY");
			this._labelSoundOn.text = Lexicon.GetByTextTag("T_ON");
			this._labelSoundOff.text = Lexicon.GetByTextTag("T_OFF");
			this._labelMusicOn.text = Lexicon.GetByTextTag("T_ON");
			this._labelMusicOff.text = Lexicon.GetByTextTag("T_OFF");

			// The region label is optional; its text is T_REGION_SERVER_INFO filled with the
			// localized name of the stored region.
			if (_labelCurrentRegion != null) {
				this._labelCurrentRegion.text = Lexicon.GetByTextTag("T_REGION_SERVER_INFO", Lexicon.GetRegion(GameplaySettings.Region.Get()));
			}

			base.UpdateLocalization();
		}

		/// <summary>
		/// Widgets are refreshed on every show, and ShowAnimation is returned directly instead of
		/// going through base.Show.
		/// </summary>
		public override TweenBase Show(object parameter) {
			_version.text = GameMaster.GetVersionWithRegion();
			SetSoundsWidgets();
			SetNotificationWidgets();
			return ShowAnimation();
		}

		#region Widgets setup

		private void SetSoundsWidgets() {
			// Any positive volume counts as on, so a stored volume of 0.4 shows the checkbox as
			// checked.
			_musicCheckbox.Toggle(CrossRegionSettings.MusicVolume.Get() > 0);
			_soundCheckbox.Toggle(CrossRegionSettings.SoundVolume.Get() > 0);
		}

		private void SetNotificationWidgets() {
			ToggleCityNotifications(refreshOnly: true);
			ToggleChestsNotifications(refreshOnly: true);
			ToggleJourneyNotifications(refreshOnly: true);
			ToggleEnergyRefillNotifications(refreshOnly: true);
			ToggleEventNotifications(refreshOnly: true);
			// Unlike the grouped toggles, private chat and guild state come from hero options, not
			// from CrossRegionSettings.
			_privateChatCheckbox.Toggle(GameMaster.Hero.Stats.Options.Get(HeroOptions.OptionType.PrivateChatNotification));
			if (GameMaster.Flags.GuildNotifications && _guildCheckbox != null) {
				_guildCheckbox.Toggle(GameMaster.Hero.Stats.Options.Get(HeroOptions.OptionType.GuildNotification));
			}
		}

		#endregion

		#region Notification groups handling

		/// <summary>
		/// None collects the types that no checkbox controls.
		/// </summary>
		private enum NotificationGroup { None, City, Chest, Journey, Energy, Event }

		/// <summary>
		/// Unlisted types log a warning and fall into None, so a notification type without a case
		/// here is left out of every checkbox group.
		/// </summary>
		private static NotificationGroup GetNotificationGroup(NotificationManager.NotificationType type) {
			switch (type) {
				case NotificationManager.NotificationType.ArenaOpened:
				case NotificationManager.NotificationType.BankStorageIsFull:
				case NotificationManager.NotificationType.NewShopItems:
				case NotificationManager.NotificationType.ForgeItemUpgraded:
				case NotificationManager.NotificationType.DailyBonus:
				case NotificationManager.NotificationType.ArenaReload:
					return NotificationGroup.City;
				case NotificationManager.NotificationType.ChestBronze:
				case NotificationManager.NotificationType.ChestSilver:
				case NotificationManager.NotificationType.ChestGold:
					return NotificationGroup.Chest;
				case NotificationManager.NotificationType.JourneyFinished:
				case NotificationManager.NotificationType.NewJourneys:
					return NotificationGroup.Journey;
				case NotificationManager.NotificationType.FullEnergy:
				case NotificationManager.NotificationType.EnergyStewAvailable:
				case NotificationManager.NotificationType.FullStamina:
					return NotificationGroup.Energy;
				case NotificationManager.NotificationType.BossFightAvailable:
				case NotificationManager.NotificationType.Unknown:
					return NotificationGroup.None;
				case NotificationManager.NotificationType.BattleEventNotification1:
				case NotificationManager.NotificationType.BattleEventNotification2:
				case NotificationManager.NotificationType.BattleEventNotification3:
				case NotificationManager.NotificationType.BattleEventNotification4:
				case NotificationManager.NotificationType.BattleEventNotification5:
				case NotificationManager.NotificationType.BattleEventNotification6:
				case NotificationManager.NotificationType.BattleEventNotification7:
				case NotificationManager.NotificationType.BattleEventNotification8:
				case NotificationManager.NotificationType.BattleEventNotification9:
				case NotificationManager.NotificationType.BattleEventNotification10:
					return NotificationGroup.Event;
				default:
					GLog.Warning("undefined notification type to notification group conversion", type);
					return NotificationGroup.None;
			}
		}

		/// <summary>
		/// In refresh mode the group state is re-written to every member, so a mixed group (for
		/// example ChestBronze on, ChestSilver and ChestGold off) becomes fully enabled and its
		/// checkbox shows on. In toggle mode the state flips: any enabled member turns the whole
		/// group off, while none enabled turns it all on.
		/// </summary>
		private static void SetupLocalNotificationGroup(NotificationGroup group, bool refreshOnly, ToggleButton button) {
			var shouldBeIncluded = new System.Collections.Generic.HashSet<NotificationManager.NotificationType>();
			// Scans every enum value and keeps those whose group matches the requested one.
			foreach (NotificationManager.NotificationType t in System.Enum.GetValues(typeof(NotificationManager.NotificationType))) {
				NotificationGroup notificationGroup = GetNotificationGroup(t);
				if (notificationGroup == group) {
					shouldBeIncluded.Add(t);
				}
			}
			NotificationManager.NotificationType[] enabledNotifications = CrossRegionSettings.GetEnabledNotifications();
			// Becomes true as soon as at least one member type is in the enabled list.
			bool enabled = false;
			foreach (NotificationManager.NotificationType include in shouldBeIncluded) {
				if (enabledNotifications.Contains(include)) {
					enabled = true;
				}
			}
			foreach (NotificationManager.NotificationType include in shouldBeIncluded) {
				// Writes even in refresh mode, which is what normalizes a partially enabled group.
				CrossRegionSettings.SetLocalNotification(include, refreshOnly ? enabled : !enabled);
			}
			if (refreshOnly) {
				if (button != null) {
					button.Toggle(enabled);
				}
			}
			else {
				if (button != null) {
					button.Toggle(!enabled);
				}
				// Rescheduling happens only on a real toggle, not on refresh.
				NotificationManager.ScheduleAllNotifications();
			}
		}

		/// <summary>
		/// Called with no argument, each of these flips its group; SetNotificationWidgets passes
		/// refreshOnly true to redraw the group without flipping it.
		/// </summary>
		public void ToggleCityNotifications(bool refreshOnly = false) {
			SetupLocalNotificationGroup(NotificationGroup.City, refreshOnly: refreshOnly, button: _cityCheckbox);
		}

		public void ToggleChestsNotifications(bool refreshOnly = false) {
			SetupLocalNotificationGroup(NotificationGroup.Chest, refreshOnly: refreshOnly, button: _chestCheckbox);
		}

		public void ToggleJourneyNotifications(bool refreshOnly = false) {
			SetupLocalNotificationGroup(NotificationGroup.Journey, refreshOnly: refreshOnly, button: _journeyCheckbox);
		}

		public void ToggleEnergyRefillNotifications(bool refreshOnly = false) {
			SetupLocalNotificationGroup(NotificationGroup.Energy, refreshOnly: refreshOnly, button: _energyCheckbox);
		}

		public void ToggleEventNotifications(bool refreshOnly = false) {
			SetupLocalNotificationGroup(NotificationGroup.Event, refreshOnly: refreshOnly, button: _eventCheckbox);
		}

		#endregion

		#region Hero options handling

		/// <summary>
		/// Flips the stored option, then redraws every notification widget.
		/// </summary>
		public void TogglePrivateChatNotifications() {
			GameMaster.Hero.Stats.Options.Toggle(HeroOptions.OptionType.PrivateChatNotification);
			SetNotificationWidgets();
		}

		public void ToggleGuildNotifications() {
			// Mirrors the visibility gate in OnEnable, so the option cannot change while the flag
			// is off.
			if (!GameMaster.Flags.GuildNotifications) {
				return;
			}

			GameMaster.Hero.Stats.Options.Toggle(HeroOptions.OptionType.GuildNotification);
			SetNotificationWidgets();
		}

		#endregion

		#region Sound controlling

		public void ToggleMusic() {
			// Music is binary here: any positive volume becomes 0 and 0 becomes 1, so a previous
			// level such as 0.4 is not restored.
			CrossRegionSettings.MusicVolume.Set(CrossRegionSettings.MusicVolume.Get() > 0 ? 0 : 1);
			SetSoundsWidgets();
		}

		public void ToggleSounds() {
			CrossRegionSettings.SoundVolume.Set(CrossRegionSettings.SoundVolume.Get() > 0 ? 0 : 1);
			SetSoundsWidgets();
		}

		#endregion

		public void OnClickManageAccount() {
			PopupManager.Instance.ShowPopup(PopupType.AccountManagement);
		}

		public void OnClickChangeLanguage() {
			PopupManager.Instance.ShowPopup(PopupType.Languages);
		}

		public void OnClickChangeRegion() {
			// Same condition that hides the region button in OnEnable.
			if (GameplaySettings.IsProd() && !GameMaster.Flags.RegionSwitchingEnabled) {
				return;
			}
			// Even when switching is allowed, the stored server type must be Production, and that
			// alert text is not localized.
			if (GameplaySettings.StoredServerType.Get() != ServerType.Production) {
				AlertManager.Instance.ShowUntranslatedAlert("works only for prod servers");
				return;
			}
			// The hero must be the current game center hero before region choices are offered.
			if (!GameMaster.World.PlayerHeroes.IsCurrentGameCenterHero()) {
				AlertManager.Instance.ShowAlert("I_CANNOT_SWITCH_REGION_HERO_UNASSINGED");
				return;
			}

			ServerRegions.ShowRegionChoices();
		}

		public void OnClickPrivacyPolicy() {
			// The address is taken from Lexicon.
			Application.OpenURL(Lexicon.GetPrivacyPolicyURL());
		}
	}
}
