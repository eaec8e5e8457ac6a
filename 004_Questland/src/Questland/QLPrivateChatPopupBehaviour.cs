/*
 * Runs the private chat popup with one contact, whose ID comes in a Config passed to Show. Awake
 * wires the input field's filtering, length counter, send event and pull-to-load of older
 * messages. Show renders cached messages at once, then lazily loads from the server and renders
 * again. Every render goes through SetupPrivateChat, which reuses one slot per message ID, hides
 * slots whose messages are gone, places the new-message delimiter and saves read times. The
 * send-gift button appears only after the contact's profile shows that the contact shares the
 * hero's guild.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

namespace Questland
{
	internal class QLPrivateChatPopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public int ContactID;
		}

		[SerializeField]
		private TMP_InputField _messageInput;
		[SerializeField]
		private TextMeshProUGUI _messageCounter;
		[SerializeField]
		private TextMeshProUGUI _heroName;
		[SerializeField]
		private QLHeroInfoAvatarBehaviour.AvatarConfig _avatar;
		[SerializeField]
		private Transform _privateChatParent;
		[SerializeField]
		private QLCombinedChatMessageBehaviour _messageTemplate;
		[SerializeField]
		private GameObject _newMessageDelimiterTemplate;
		[SerializeField]
		private QLPullScrollBehaviour _scrollPull;
		[SerializeField]
		private GameObject _noMessages;
		[SerializeField]
		private ChatSettings _settings;
		[SerializeField]
		private ScrollRect _scrollRect;
		[SerializeField]
		private TMPInputFieldHelper _inputFieldHelper;

		[SerializeField]
		private QLButtonLoader _buttonSendGift;

		private int _currentMessagesCount;

		/// <summary>
		/// This class never removes entries; slots for messages no longer listed are only
		/// deactivated.
		/// </summary>
		private readonly Dictionary<int, GenericChatSlotBehaviour> _slots = new Dictionary<int, GenericChatSlotBehaviour>();
		private Config _config;
		private int _contactGuildID;
		/// <summary>
		/// 0 when there is no config, which makes ContactIsInMyGuild false.
		/// </summary>
		private long ContactID => _config != null ? _config.ContactID : 0;

		private Chat _chat;

		private GameObject _newMessageDelimiterInstance;

		/// <summary>
		/// Highest message timestamp rendered so far; it only grows and feeds SaveLastRead.
		/// </summary>
		private double _latestTimestamp;

		private int _newDelimilterMessageID;		// ID of first non-red message in the chat, of another user

		public override Rect BackButtonRect()
		{
			return new Rect(-40, -3, -40, -40);
		}

		protected override void Awake()
		{
			Di.TryResolve<Chat>(ref _chat);

			ListenToEvents(GameEventType.ChatMessagesUpdated);
			base.Awake();
			_messageInput.characterLimit = GameMaster.Flags.ChatMaxInput;
			// The first listener rewrites the text through Chat.CheckMessage. The second shows the
			// characters left: with a limit of 200 and 15 typed, it shows 185/200.
			_messageInput.onValueChanged.AddListener(message => _messageInput.text = Chat.CheckMessage(message, _settings));
			_messageInput.onValueChanged.AddListener(
				value => _messageCounter.text = $"{_messageInput.characterLimit - value.Length}/{_messageInput.characterLimit}");
			_messageInput.onValidateInput = (text, index, addedChar) => Chat.ValidateMessageInput(text, index, addedChar, _settings);
			_messageCounter.text = $"{GameMaster.Flags.ChatMaxInput}/{GameMaster.Flags.ChatMaxInput}";

			_scrollPull.Setup(PullChat);

			QLChatPopupBehaviour.ShowMessagesInfo(_scrollPull.gameObject, _noMessages, 0);

			_inputFieldHelper.SendMessageEvent += InputFieldHelperOnSendMessageEvent;
			// Stays hidden until SetupSendGiftButton has seen the contact's profile.
			_buttonSendGift.enabled = false;
			_buttonSendGift.gameObject.Deactivate();
		}

		private void InputFieldHelperOnSendMessageEvent(object sender, System.EventArgs eventArgs)
		{
			// The helper is passed along so that SendPrivateMessage can clear it after a
			// successful send.
			var inputFieldHelper = (TMPInputFieldHelper) sender;
			SendPrivateMessage(inputFieldHelper.Text, inputFieldHelper);
		}

		protected override void OnEnable()
		{
			// Added here and removed in OnDisable, so reopening the popup does not stack
			// listeners; any scroll closes an open message menu.
			_scrollRect.onValueChanged.AddListener(OnScrollChanged);
			base.OnEnable();
		}

		private void OnScrollChanged(Vector2 normalizedPosition)
		{
			DisablePopAbleChatMessagePopup();
		}

		public void DisablePopAbleChatMessagePopup()
		{
			// The closed event is raised only when the static flag was set, so repeated scroll
			// callbacks raise it once.
			if (!QLChatMessageBehaviour.IsPopableMenuVisible)
				return;

			QLChatMessageBehaviour.IsPopableMenuVisible = false;
			GameMaster.Events.Rise(GameEventType.ChatMessagePopupClosed);
		}

		protected override void OnDisable()
		{
			_scrollRect.onValueChanged.RemoveListener(OnScrollChanged);
			QLChatPopupBehaviour.ClearNewDelimiter(ref _newMessageDelimiterInstance);
			_newDelimilterMessageID = 0;
			base.OnDisable();
		}

		private bool PullChat()
		{
			if (_config == null)
				return false;

			// When GetDownloadedMessages returns true, no request is made and SetupAll(false) is
			// handed to it as the callback. Otherwise the result is that of the request for older
			// messages.
			if (QLChatPopupBehaviour.GetDownloadedMessages(gameObject, _scrollRect, _chat, "private", () => SetupAll(false), _config.ContactID))
				return false;

			return _chat.GetOlderPrivateMessages(_config.ContactID, (success, error, newMessagesCount) =>
			{
				// Unity's overloaded equality makes this == null true once the object is
				// destroyed, so late replies do nothing.
				if (this == null || this.Destroyed())
					return;

				_scrollPull.UpdateFinished(newMessagesCount > 0);
				if (!success)
				{
					AlertManager.Instance.ShowUntranslatedAlert(error);
				}
			});
		}

		public override TweenBase Show(object parameter)
		{
			// Cleared before any SetupAll call reads GetCurrentMaxMessages.
			QLChatPopupBehaviour.ClearMaxMessages();

			_config = parameter as Config;
			SetupHero();

			if (_config != null)
			{
				// Cached messages show at once; LazyLoad renders again when its reply arrives,
				// whether it succeeded or not.
				if (_chat.GetMessagesCount("private", _config.ContactID) > 0)
				{
					SetupAll(true);
				}
				_chat.LazyLoad(_config.ContactID, "private", 0.ToString(), true, (success, error, newMessagesCount) =>
				{
					if (this == null || this.Destroyed())
						return;

					SetupAll(true);
				});
			}
			else
				CloseSelf();

			return base.Show(parameter);
		}

		private void SetupAll(bool startup)
		{
			if (this == null || this.Destroyed())
				return;

			SetupPrivateChat(QLChatPopupBehaviour.GetCurrentMaxMessages("private"), startup);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ChatMessagesUpdated:

					SetupAll(false);
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void SendPrivateMessage([NotNull] string message, TMPInputFieldHelper helper)
		{
			if (_config == null)
				return;

			_chat.SendMessage("private", _config.ContactID, message,
				(success, error) =>
				{
					if (success)
						helper.SetText(string.Empty);
					else
						AlertManager.Instance.ShowUntranslatedAlert(error);
				}, _settings);
		}

		private void SetupPrivateChat(int max, bool startup)
		{
			if (_config == null)
			{
				GLog.Warning("cannot setup private chat, null config");
				CloseSelf();
				return;
			}

			QLChatPopupBehaviour.ClearNewDelimiter(ref _newMessageDelimiterInstance);
			// A contact with no stored entry leaves lastRead at 0, so every message from the
			// contact counts as unread.
			GameplaySettings.PrivateContactsLastRead.Get().TryGetValue(_config.ContactID, out var lastRead);
			var heroId = (int) GameMaster.Hero.ID;
			var messages = _chat.GetPrivateMessages(_config.ContactID, true, max);

			if (messages.Count == 0)
			{
				_newDelimilterMessageID = 0;
			}

			if (_currentMessagesCount != messages.Count)
			{
				DisablePopAbleChatMessagePopup();
			}

			_currentMessagesCount = messages.Count;
			QLChatPopupBehaviour.ShowMessagesInfo(_scrollPull.gameObject, _noMessages, messages.Count);
			// Every existing slot starts marked for hiding and is unmarked when its message
			// renders: slots 1, 2 and 3 with messages 2, 3 and 4 leave only slot 1 hidden.
			var messagesToDelete = new HashSet<int>(_slots.Keys);
			for (var i = 0; i < messages.Count; i++)
			{
				var message = messages[i];
				if (message == null) // null check
					continue;

				// Keeps the smallest ID among unread messages from the contact. With lastRead 100
				// and messages ID 5 (time 90), ID 6 (time 110) and ID 7 (time 120), the result is
				// 6.
				if (_newDelimilterMessageID == 0 || _newDelimilterMessageID > message.ID)
				{
					if (message.TimestampNumber > lastRead && message.SenderID != heroId)
					{
						_newDelimilterMessageID = message.ID;
					}
				}

				_latestTimestamp = System.Math.Max(_latestTimestamp, message.TimestampNumber);

				var slot = QLChatPopupBehaviour.GetSlot<GenericChatSlotBehaviour>(message.ID, _slots, _messageTemplate, _privateChatParent);
				if (slot != null)
				{
					messagesToDelete.Remove(message.ID);
					QLChatPopupBehaviour.SetupMentionAction(slot, _messageInput);
					slot.Setup(message, startup);
					slot.gameObject.Activate();
				}
			}

			foreach (var id in messagesToDelete)
			{
				if (_slots.TryGetValue(id, out var slot) && slot != null)
					slot.gameObject.Deactivate();
			}

			// The delimiter uses the ID found above before SaveLastRead moves the read time past
			// these messages. Later renders keep that ID, because it resets only on disable or an
			// empty list.
			QLChatPopupBehaviour.AddNewDelimiter(ref _newMessageDelimiterInstance, _newDelimilterMessageID, _slots, _newMessageDelimiterTemplate, _privateChatParent);
			SaveLastRead();
			SetupHero();
		}

		private void SetupHero()
		{
			if (_config == null)
			{
				_avatar.SetupAvatar(0);
				_heroName.text = string.Empty;
				return;
			}

			var avatars = Di.Resolve<HeroAvatars>();
			
			if (avatars == null)
				return;

			bool avatarRequestSended = false;
			// A cached avatar supplies the name at once. The profile is still requested for the
			// guild ID, and its name is used only when no avatar was cached.
			var avatar = HeroAvatars.Get(_config.ContactID);
			if (avatar != null)
			{
				SetHeroData(avatar.Name);
				avatarRequestSended = true;
			}

			GameMaster.World.HeroProfiles.Get(_config.ContactID, profile =>
			{
				if (profile == null)
					return;

				_contactGuildID = profile.GuildID;
				if (!avatarRequestSended)
				{
					SetHeroData(profile.Name);
				}

				SetupSendGiftButton();
			}, true);
		}

		private void SetHeroData(string heroName)
		{
			if (_heroName != null)
			{
				_heroName.text = heroName ?? string.Empty;
			}

			if (_avatar != null)
			{
				_avatar.SetupAvatar(_config.ContactID);
			}
		}

		private void SaveLastRead()
		{
			if (_config == null)
			{
				GLog.Warning("cannot save last read in private chat, null config");
				return;
			}

			// Nothing is stored for a non-positive contact or before any message has rendered.
			// Adding 0.001 turns 1500 into 1500.001, so the strict > test in SetupPrivateChat
			// treats that message as read. Stored values only move forward.
			if (_config.ContactID > 0 && _latestTimestamp != 0)
			{
				GameplaySettings.PrivateContactsLastRead.Modify(dict =>
				{
					var latestRead = _latestTimestamp + 0.001; //because math
					if (!dict.ContainsKey(_config.ContactID) || dict[_config.ContactID] < latestRead)
						dict[_config.ContactID] = latestRead;
					return dict;
				});
				GameplaySettings.PrivateContactsLastSeen.Modify(dict =>
				{
					var latestSeen = _latestTimestamp + 0.001; //same as latestRead, more safe
					if (!dict.ContainsKey(_config.ContactID) || dict[_config.ContactID] < latestSeen)
						dict[_config.ContactID] = latestSeen;
					return dict;
				});

				GameMaster.Events.Rise(GameEventType.ChatMessagesRead);
			}
		}

		private bool ContactIsInMyGuild()
		{
			// _contactGuildID stays 0 until the profile reply arrives, so this is false before
			// then and for the hero's own ID.
			return ContactID > 0 && ContactID != GameMaster.Hero.ID && _contactGuildID > 0 && _contactGuildID == GameMaster.World.Hero.Stats.GuildID;
		}

		private void SetupSendGiftButton()
		{
			if (_buttonSendGift == null)
			{
				return;
			}

			// The button is shown only when the feature flag is on and the contact is in the
			// hero's guild.
			if (!GameMaster.Flags.SendGiftButtonInPrivateMessages)
			{
				_buttonSendGift.enabled = false;
				_buttonSendGift.gameObject.Deactivate();
				return;
			}

			if (!ContactIsInMyGuild())
			{
				_buttonSendGift.enabled = false;
				_buttonSendGift.gameObject.Deactivate();
				return;
			}

			_buttonSendGift.enabled = true;
			_buttonSendGift.gameObject.Activate();
			_buttonSendGift.UpdateCustomSpriteIconSize(22, 22, true);
		}

		public void OnClickSendGiftButton()
		{
			// The flag is checked again on click; when no gift is available, an alert replaces the
			// gift picker.
			if (!GameMaster.Flags.SendGiftButtonInPrivateMessages)
			{
				return;
			}

			if (!GameMaster.World.Items.IsAnyGiftAvailable)
			{
				AlertManager.Instance.ShowAlert("I_ALERT_YOU_DONT_HAVE_ANY_GIFT_TO_SEND");
				return;
			}
			PopupManager.Instance.ShowPopup(PopupType.ChooseGiftPopup, new ChooseGiftPopupBehaviour.Config() {memberHeroID = (int)ContactID});
		}
	}
}
