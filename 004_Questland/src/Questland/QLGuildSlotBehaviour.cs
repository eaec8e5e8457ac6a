/*
 * One guild entry in a guild search list. Setup shows name, level, power, member count, private or
 * public type, banner, flag and the apply button. It uses 0, empty text or Private when the guild
 * is null. Guild updates refresh the button and hide the requirements widget. SendJoinRequest
 * disables the button while a join request is in flight. ShowPreview fetches the guild from the
 * server before opening the preview popup.
 */
using DataEntity;
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLGuildSlotBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _name;
		[SerializeField]
		private TextMeshProUGUI _level;
		[SerializeField]
		private TextMeshProUGUI _power;
		[SerializeField]
		private TextMeshProUGUI _membersCount;
		[SerializeField]
		private TextMeshProUGUI _guildType;
		[SerializeField]
		private QLFlagComponent _flagComponent;
		[SerializeField]
		private QLButtonLoader _actionButton;

		[SerializeField]
		private GuildRequirementWidget _guildReqWidget;

        [SerializeField]
        private Transform _guildBannerParent;
        private QLGuildBannerAvatarBehaviour _guildBanner;

		private Guild _guild;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.GuildsUpdated);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GuildsUpdated:
					{
						SetActionButton();
						_guildReqWidget.Hide();
					}
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void Setup(Guild guild)
		{
			_guild = guild;

			// A null guild shows an empty name and Private as its type.
			_name.text = guild == null || (guild.Name == null) ? string.Empty : Guild.FormatNameWithShortcut(_name, guild.Name, guild.Shortcut, Guild.SHORTCUT_COLOR_DARK);
			_level.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", guild == null ? 0 : guild.Level);
			_power.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_POWER", guild == null ? "0" : StringFormatter.StatNumber(guild.Power));

			// Members as count over capacity, for example 12/30.
			_membersCount.text = string.Format("{0}/{1}", guild == null ? 0 : guild.MembersCount, guild == null ? 0 : guild.MaxMembersCount);
			_guildType.text = guild == null || guild.IsPrivate ? Lexicon.GetByTextTag("I_GUILD_TYPE_PRIVATE") : Lexicon.GetByTextTag("I_GUILD_TYPE_PUBLIC");

            // The banner is created once and reused on every later Setup.
            if (_guildBanner == null)
            {
                _guildBanner = ResourceLoader.CreateBannerAvatar(_guildBannerParent);
            }

            // The banner is set up only when the guild has banner templates. Otherwise any earlier
            // banner stays as it was.
            if (_guild != null && _guild.BannerTemplateIDs.Count > 0)
            {
                _guildBanner.Setup(guild);
            }

			SetActionButton();
			SetFlag();
		}

		private void SetActionButton()
		{
			QLGuildPreviewBehaviour.SetupApplyButton(_guild, _actionButton);
		}

		private void SetFlag()
		{
			// An empty country leaves the current flag in place, because QLFlagComponent.Load
			// ignores empty names.
			_flagComponent.Load(_guild != null ? _guild.Country : string.Empty);
		}

		public void ToggleRequirements()
		{
			_guildReqWidget.Toggle(_guild);
		}

		public void SendJoinRequest()
		{
			if (_guild == null)
			{
				GLog.Warning("Tried to send GuildSendJoinRequest while given guild is null");
				return;
			}

			// When a join request is not allowed, the method returns without any message.
			if (!_guild.CanPerformJoinRequest())
			{
				return;
			}

			_actionButton.IsEnabled = false;

			// The privacy flag is captured before the request, so the callback uses the value from
			// send time.
			bool isPrivate = _guild.IsPrivate;

			_guild.SendJoinRequest(delegate (bool success, string error)
			{
				// The button is enabled again on both success and failure.
				_actionButton.IsEnabled = true;

				if (success)
				{
					// A private guild re-runs Setup to refresh this slot. A public guild raises a
					// member-info event instead.
					if (isPrivate)
					{
						Setup(_guild);
					}
					else
					{
						GameMaster.Events.Rise(GameEventType.GuildMemberInfoChanged);
					}
				}
				else
				{
					AlertManager.Instance.ShowUntranslatedAlert(error);
				}
			});
		}

		public void ShowPreview()
		{
			if (_guild == null)
			{
				Log.Message(MessageType.Warning, "Given guild is equal null");
				return;
			}

			// The preview opens only after the guild request completes. The popup receives the
			// _guild object held here; the request object is not read.
			GameMaster.Network.SendRequest(new GuildGetGuildRequest(_guild.ID), (GuildGetGuildRequest request) =>
			{
				PopupManager.Instance.ShowPopup(PopupType.GuildPreview, _guild);
			});
		}
	}
}
