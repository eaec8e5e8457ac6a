using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DataEntity;
using Zenject;

namespace Questland
{
	/// <summary>
	/// The chats: global, guild, guild info board and private conversations. Messages arrive in the
	/// synced data under /data/chat (every request sends the newest timestamp seen, so the server
	/// adds what came since); older pages are loaded on demand. Also keeps what the hero has seen.
	/// </summary>
	public class Chat
	{
		public const string KIND_GLOBAL = "global";
		public const string KIND_GUILD = "guild";
		public const string KIND_GUILD_INFO = "guild_info";
		public const string KIND_PRIVATE = "private";

		public const string TAG_CHAT = "chat";
		public const string CHAT_SEND_STATUS = "chat_send_status";
		public const string CHAT_LIKE_STATUS = "chat_like_status";

		public delegate void LazyLoadDelegate(bool success, string error, int newMessagesCount);

		[Inject]
		public Chat(IDataRoot root)
		{
			// Any new or changed message tells the chat screens to redraw.
			root.Policies.Add(DataRoot.CreatePolicyPath(TAG_CHAT, true),
				new Policy(new Policy.ExecuteOnCreate(() => GameMaster.Events.RiseNextFrame(GameEventType.ChatMessagesUpdated)),
				           new Policy.ExecuteOnUpdate(() => GameMaster.Events.RiseNextFrame(GameEventType.ChatMessagesUpdated))));
		}

		/// <summary>The newest message time held, sent with every request; empty with no messages.</summary>
		public string LastTimestamp
		{
			get
			{
				string last = string.Empty;
				double lastNumber = 0d;
				foreach (ChatMessage message in AllMessages())
				{
					double number = message.TimestampNumber;
					if (number > lastNumber)
					{
						lastNumber = number;
						last = message.Timestamp;
					}
				}

				return last;
			}
		}

		#region Reading

		private static InterEntity KindEntity(string kind)
		{
			return new InterEntity(false, DataRoot.TagData, TAG_CHAT, kind);
		}

		private IEnumerable<ChatMessage> AllMessages()
		{
			foreach (string kind in new[] { KIND_GLOBAL, KIND_GUILD, KIND_GUILD_INFO })
			{
				foreach (ChatMessage message in ReadKind(kind))
				{
					yield return message;
				}
			}

			foreach (int contact in ContactIds())
			{
				foreach (PrivateChatMessage message in ReadPrivate(contact))
				{
					yield return message;
				}
			}
		}

		private static int TargetOf(string kind)
		{
			// Before the hero is loaded there is no guild to read.
			var hero = GameMaster.World != null ? GameMaster.Hero : null;
			return kind == KIND_GLOBAL || hero == null || hero.Stats == null ? 0 : hero.Stats.GuildID;
		}

		private static List<ChatMessage> ReadKind(string kind)
		{
			int target = TargetOf(kind);
			return KindEntity(kind).GetMyChildren(e => new ChatMessage(e, kind, target));
		}

		private static List<PrivateChatMessage> ReadPrivate(int contactId)
		{
			return new InterEntity(false, DataRoot.TagData, TAG_CHAT, KIND_PRIVATE, contactId)
				.GetMyChildren(e => new PrivateChatMessage(e, contactId));
		}

		private static List<int> ContactIds()
		{
			var ids = new List<int>();
			List<object> keys = KindEntity(KIND_PRIVATE).ChildrenKeys();
			if (keys == null)
			{
				return ids;
			}

			for (int i = 0; i < keys.Count; i++)
			{
				int id;
				if (int.TryParse(Convert.ToString(keys[i], CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
				{
					ids.Add(id);
				}
			}

			return ids;
		}

		/// <summary>Oldest first by time, then id; of the list only the newest max stay.</summary>
		private static List<T> Arrange<T>(List<T> messages, bool sorted, int max) where T : ChatMessage
		{
			if (sorted)
			{
				messages.Sort((a, b) =>
				{
					int byTime = a.TimestampNumber.CompareTo(b.TimestampNumber);
					return byTime != 0 ? byTime : a.ID.CompareTo(b.ID);
				});
			}

			if (max >= 0 && messages.Count > max)
			{
				messages.RemoveRange(0, messages.Count - max);
			}

			return messages;
		}

		public List<ChatMessage> GetMessages(string kind, bool sorted, int max = int.MaxValue)
		{
			return Arrange(ReadKind(kind), sorted, max);
		}

		public List<PrivateChatMessage> GetPrivateMessages(int contactId, bool sorted, int max = int.MaxValue)
		{
			return Arrange(ReadPrivate(contactId), sorted, max);
		}

		/// <summary>Messages held for a chat; for private chats, those with the contact.</summary>
		public int GetMessagesCount(string kind, int contactId)
		{
			return kind == KIND_PRIVATE
				? new InterEntity(false, DataRoot.TagData, TAG_CHAT, KIND_PRIVATE, contactId).ChildrenCount()
				: KindEntity(kind).ChildrenCount();
		}

		/// <summary>
		/// The last message of each conversation, newest conversation first. Conversations whose
		/// last message is the hero's own are left out when onlyIncoming is set.
		/// </summary>
		public List<PrivateChatMessage> GetPrivateContacts(bool onlyIncoming)
		{
			var contacts = new List<PrivateChatMessage>();
			foreach (int contact in ContactIds())
			{
				List<PrivateChatMessage> messages = GetPrivateMessages(contact, true);
				if (messages.Count == 0)
				{
					continue;
				}

				PrivateChatMessage last = messages[messages.Count - 1];
				if (onlyIncoming && last.FromMe)
				{
					continue;
				}

				contacts.Add(last);
			}

			contacts.Sort((a, b) => b.TimestampNumber.CompareTo(a.TimestampNumber));
			return contacts;
		}

		#endregion

		#region Seen

		public double ChatLastSeen(string kind)
		{
			double seen;
			Dictionary<string, double> all = GameplaySettings.ChatLastSeen.Get();
			return all != null && all.TryGetValue(kind, out seen) ? seen : 0d;
		}

		/// <summary>Only moves forward: an older time than the one saved is ignored.</summary>
		public void SaveLastChatSeen(string kind, double timestamp)
		{
			if (timestamp <= ChatLastSeen(kind))
			{
				return;
			}

			GameplaySettings.ChatLastSeen.Modify(all =>
			{
				all = all ?? new Dictionary<string, double>();
				all[kind] = timestamp;
				return all;
			});
			GameMaster.Events.RiseNextFrame(GameEventType.ChatMessagesUpdated);
		}

		/// <summary>Messages of others newer than the last time the hero looked at the chat.</summary>
		public int GetUnseenMessagesCount(string kind)
		{
			double seen = ChatLastSeen(kind);
			int me = (int)GameMaster.Hero.ID;
			int count = 0;
			List<ChatMessage> messages = ReadKind(kind);
			for (int i = 0; i < messages.Count; i++)
			{
				if (messages[i].SenderID != me && messages[i].TimestampNumber > seen)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>Conversations whose last message came from the contact after it was last read.</summary>
		public int GetUnseenPrivateMessagesCount()
		{
			Dictionary<int, double> lastRead = GameplaySettings.PrivateContactsLastRead.Get() ?? new Dictionary<int, double>();
			int count = 0;
			List<PrivateChatMessage> contacts = GetPrivateContacts(true);
			for (int i = 0; i < contacts.Count; i++)
			{
				double read;
				lastRead.TryGetValue(contacts[i].ContactID, out read);
				if (contacts[i].TimestampNumber > read)
				{
					count++;
				}
			}

			return count;
		}

		#endregion

		#region Sending and loading

		/// <summary>Officers and the owner write on the guild info board.</summary>
		public static bool CanMyHeroSendGuildInfoMessages()
		{
			HeroInfo me = Di.Resolve<Guilds>().Me();
			return me != null && Guild.GetRankPriority(me.GuildRank) >= Guild.GetRankPriority(GuildRankType.Officer);
		}

		/// <summary>
		/// Sends a message after cleaning it; an empty or too long one is refused here without a
		/// request. The server's verdict is in /data/chat_send_status.
		/// </summary>
		public void SendMessage(string kind, int targetId, string text, DataRoot.NetworkActionDelegate actionDelegate, ChatSettings settings = null)
		{
			string message = CheckMessage(text, settings).Trim();
			string error = null;
			if (message.Length == 0)
			{
				error = Lexicon.GetByTextTag("I_CHAT_EMPTY_MESSAGE");
			}
			else if (message.Length > GameMaster.Flags.ChatMaxInput)
			{
				error = Lexicon.GetByTextTag("I_CHAT_MESSAGE_TOO_LONG");
			}
			else if (kind == KIND_GUILD_INFO && !CanMyHeroSendGuildInfoMessages())
			{
				error = Lexicon.GetByTextTag("I_GUILD_NO_PERMISSION");
			}

			if (error != null)
			{
				if (actionDelegate != null)
				{
					actionDelegate(false, error);
				}

				return;
			}

			GameMaster.Network.SendRequest(new ChatSendMessageRequest(targetId, kind, message),
				request => DataRoot.HandleReturnStatus(actionDelegate, DataRoot.TagData, CHAT_SEND_STATUS));
		}

		/// <summary>
		/// Loads a page of messages from a time on ("0" for the newest), older or newer; the callback
		/// gets how many messages were added.
		/// </summary>
		public void LazyLoad(int targetId, string kind, string timestamp, bool older, LazyLoadDelegate onLoaded)
		{
			int before = GetMessagesCount(kind, targetId);
			GameMaster.Network.SendRequest(new ChatLazyLoadRequest(targetId, kind, timestamp, older), request =>
			{
				if (onLoaded == null)
				{
					return;
				}

				int added = Math.Max(0, GetMessagesCount(kind, targetId) - before);
				onLoaded(!request.IsError, request.IsError ? Lexicon.GetByTextTag("I_CONNECTION_ERROR") : null, added);
			});
		}

		/// <summary>Loads the page before the oldest board message held; false when none is held.</summary>
		public bool GetOlderGuildInfoMessages(LazyLoadDelegate onLoaded)
		{
			List<ChatMessage> messages = GetMessages(KIND_GUILD_INFO, true);
			if (messages.Count == 0)
			{
				return false;
			}

			LazyLoad(GameMaster.Hero.Stats.GuildID, KIND_GUILD_INFO, messages[0].Timestamp, true, onLoaded);
			return true;
		}

		public bool GetOlderPrivateMessages(int contactId, LazyLoadDelegate onLoaded)
		{
			List<PrivateChatMessage> messages = GetPrivateMessages(contactId, true);
			if (messages.Count == 0)
			{
				return false;
			}

			LazyLoad(contactId, KIND_PRIVATE, messages[0].Timestamp, true, onLoaded);
			return true;
		}

		public void StartPrivateChat(int heroId)
		{
			if (heroId <= 0 || heroId == (int)GameMaster.Hero.ID)
			{
				return;
			}

			PopupManager.Instance.ShowPopup(PopupType.ChatPrivate, new QLPrivateChatPopupBehaviour.Config { ContactID = heroId });
		}

		/// <summary>Forgets a conversation on this device.</summary>
		public void RemovePrivateContact(int heroId)
		{
			var contact = new InterEntity(false, DataRoot.TagData, TAG_CHAT, KIND_PRIVATE, heroId);
			if (contact.IsValid)
			{
				contact.Remove();
			}

			GameplaySettings.PrivateContactsLastRead.Modify(all =>
			{
				all = all ?? new Dictionary<int, double>();
				all.Remove(heroId);
				return all;
			});
			GameMaster.Events.RiseNextFrame(GameEventType.ChatMessagesUpdated);
		}

		/// <summary>Outside a guild the guild chats held from before are dropped.</summary>
		public void CheckGuildMessages()
		{
			if (GameMaster.Hero.Stats.GuildID > 0)
			{
				return;
			}

			foreach (string kind in new[] { KIND_GUILD, KIND_GUILD_INFO })
			{
				InterEntity entity = KindEntity(kind);
				if (entity.IsValid)
				{
					entity.Remove();
				}
			}
		}

		#endregion

		#region Input

		/// <summary>
		/// The text without forbidden characters and with no more line breaks than the settings
		/// allow (extra ones become spaces).
		/// </summary>
		public static string CheckMessage(string message, ChatSettings settings)
		{
			if (string.IsNullOrEmpty(message))
			{
				return string.Empty;
			}

			string forbidden = settings != null ? settings.ForbiddenCharacters ?? string.Empty : string.Empty;
			int maxLines = settings != null ? settings.MaxNewLines : int.MaxValue;
			var sb = new StringBuilder(message.Length);
			int lines = 0;
			for (int i = 0; i < message.Length; i++)
			{
				char c = message[i];
				if (c == '\r' || forbidden.IndexOf(c) >= 0)
				{
					continue;
				}

				if (c == '\n' && ++lines > maxLines)
				{
					c = ' ';
				}

				sb.Append(c);
			}

			return sb.ToString();
		}

		/// <summary>The typed character, or '\0' to refuse it (forbidden, or one line break too many).</summary>
		public static char ValidateMessageInput(string text, int index, char addedChar, ChatSettings settings)
		{
			if (settings == null)
			{
				return addedChar;
			}

			if (!string.IsNullOrEmpty(settings.ForbiddenCharacters) && settings.ForbiddenCharacters.IndexOf(addedChar) >= 0)
			{
				return '\0';
			}

			if (addedChar == '\n')
			{
				int lines = 0;
				for (int i = 0; text != null && i < text.Length; i++)
				{
					if (text[i] == '\n')
					{
						lines++;
					}
				}

				if (lines >= settings.MaxNewLines)
				{
					return '\0';
				}
			}

			return addedChar;
		}

		#endregion
	}
}
