using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// The chat popup with its tabs (global, guild, private conversations), and the helpers every
	/// chat popup shares: how many messages are shown, slots kept per message id, the "new
	/// messages" line, the empty-chat note and mentions.
	/// </summary>
	public class QLChatPopupBehaviour : GenericPopupBehaviour
	{
		/// <summary>The tab order is the page order of the chat scroll and is saved as a number.</summary>
		public enum Tab
		{
			Global = 0,
			Guild = 1,
			Private = 2
		}

		/// <summary>How many more messages each pull shows from those already downloaded.</summary>
		private const int PAGE_SIZE = 25;

		/// <summary>Per chat kind, how many of the newest messages are shown now.</summary>
		private static readonly Dictionary<string, int> MaxMessages = new Dictionary<string, int>();

		[SerializeField] private TMP_InputField _messageInput;
		[SerializeField] private Transform _chatParent;
		[SerializeField] private GenericChatSlotBehaviour _messageTemplate;
		[SerializeField] private GameObject _newMessageDelimiterTemplate;
		[SerializeField] private GameObject _scroll;
		[SerializeField] private GameObject _noMessages;
		[SerializeField] private ChatSettings _settings;

		private readonly Dictionary<int, GenericChatSlotBehaviour> _slots = new Dictionary<int, GenericChatSlotBehaviour>();
		private GameObject _newMessageDelimiterInstance;
		private Chat _chat;

		public Tab CurrentTab { get; private set; }

		protected override void Awake()
		{
			Di.TryResolve<Chat>(ref _chat);
			ListenToEvents(GameEventType.ChatMessagesUpdated);
			base.Awake();
		}

		public override TweenBase Show(object parameter)
		{
			ClearMaxMessages();
			SelectTab((Tab)GameplaySettings.ChatTab.Get());
			return base.Show(parameter);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.ChatMessagesUpdated)
			{
				Refresh();
			}

			base.OnGameEvent(gameEvent);
		}

		/// <summary>The guild tab needs a guild; without one the global tab opens.</summary>
		public void SelectTab(Tab tab)
		{
			if (tab == Tab.Guild && GameMaster.Hero.Stats.GuildID <= 0)
			{
				tab = Tab.Global;
			}

			CurrentTab = tab;
			GameplaySettings.ChatTab.Set((int)tab);
			Refresh();
		}

		public static string KindOf(Tab tab)
		{
			return tab == Tab.Guild ? Chat.KIND_GUILD : tab == Tab.Private ? Chat.KIND_PRIVATE : Chat.KIND_GLOBAL;
		}

		/// <summary>Shows the tab's newest messages; the private tab lists the conversations.</summary>
		private void Refresh()
		{
			if (_chat == null)
			{
				return;
			}

			List<ChatMessage> messages = CurrentTab == Tab.Private
				? new List<ChatMessage>(_chat.GetPrivateContacts(false))
				: _chat.GetMessages(KindOf(CurrentTab), true, GetCurrentMaxMessages(KindOf(CurrentTab)));

			ShowMessagesInfo(_scroll, _noMessages, messages.Count);
			ClearNewDelimiter(ref _newMessageDelimiterInstance);
			if (_messageTemplate == null || _chatParent == null)
			{
				return;
			}

			var unused = new HashSet<int>(_slots.Keys);
			for (int i = 0; i < messages.Count; i++)
			{
				GenericChatSlotBehaviour slot = GetSlot(messages[i].ID, _slots, _messageTemplate, _chatParent);
				unused.Remove(messages[i].ID);
				SetupMentionAction(slot, _messageInput);
				slot.Setup(messages[i], false);
				slot.gameObject.Activate();
			}

			foreach (int id in unused)
			{
				_slots[id].gameObject.Deactivate();
			}

			if (CurrentTab != Tab.Private && messages.Count > 0)
			{
				_chat.SaveLastChatSeen(KindOf(CurrentTab), messages[messages.Count - 1].TimestampNumber);
			}
		}

		public void SendChatMessage()
		{
			if (_chat == null || _messageInput == null || CurrentTab == Tab.Private)
			{
				return;
			}

			string kind = KindOf(CurrentTab);
			_chat.SendMessage(kind, CurrentTab == Tab.Guild ? GameMaster.Hero.Stats.GuildID : 0, _messageInput.text, (success, error) =>
			{
				if (success)
				{
					_messageInput.text = string.Empty;
				}
				else
				{
					AlertManager.Instance.ShowUntranslatedAlert(error);
				}
			}, _settings);
		}

		#region Shared helpers

		/// <summary>Back to the first page for every chat.</summary>
		public static void ClearMaxMessages()
		{
			MaxMessages.Clear();
		}

		public static int GetCurrentMaxMessages(string kind)
		{
			int max;
			return MaxMessages.TryGetValue(kind, out max) ? max : Math.Max(1, GameMaster.Flags.ChatMaxMessagesOnStartup);
		}

		/// <summary>
		/// On a pull: when more messages are held than shown, one more page of them is shown
		/// (keeping the scroll at the top) and true is returned; false means older ones must be
		/// loaded from the server.
		/// </summary>
		public static bool GetDownloadedMessages(GameObject owner, ScrollRect scrollRect, Chat chat, string kind, Action refresh, int contactId)
		{
			if (chat == null)
			{
				return false;
			}

			int shown = GetCurrentMaxMessages(kind);
			int held = chat.GetMessagesCount(kind, contactId);
			if (held <= shown)
			{
				return false;
			}

			MaxMessages[kind] = Math.Min(held, shown + PAGE_SIZE);
			if (refresh != null)
			{
				refresh();
			}

			if (scrollRect != null && owner != null && owner.activeInHierarchy)
			{
				scrollRect.verticalNormalizedPosition = 1f;
			}

			return true;
		}

		/// <summary>The scroll shows when there are messages, the empty-chat note when there are none.</summary>
		public static void ShowMessagesInfo(GameObject scroll, GameObject noMessages, int count)
		{
			if (scroll != null)
			{
				scroll.ChangeActive(count > 0);
			}

			if (noMessages != null)
			{
				noMessages.ChangeActive(count == 0);
			}
		}

		/// <summary>The slot kept for a message id, made from the template the first time.</summary>
		public static T GetSlot<T>(int messageId, Dictionary<int, T> slots, T template, Transform parent) where T : GenericChatSlotBehaviour
		{
			T slot;
			if (slots.TryGetValue(messageId, out slot) && slot != null)
			{
				return slot;
			}

			if (template == null)
			{
				return null;
			}

			slot = Instantiate(template, parent, false);
			slots[messageId] = slot;
			return slot;
		}

		/// <summary>Tapping a sender's name writes "@Name " into the input.</summary>
		public static void SetupMentionAction(GenericChatSlotBehaviour slot, TMP_InputField input)
		{
			if (slot == null || input == null)
			{
				return;
			}

			slot.OnMentionAction = name =>
			{
				if (string.IsNullOrEmpty(name))
				{
					return;
				}

				string mention = "@" + name + " ";
				if (!input.text.Contains(mention))
				{
					input.text = mention + input.text;
				}
			};
		}

		public static void ClearNewDelimiter(ref GameObject delimiter)
		{
			if (delimiter != null)
			{
				Destroy(delimiter);
			}

			delimiter = null;
		}

		/// <summary>Puts the "new messages" line just above the first unread message's slot.</summary>
		public static void AddNewDelimiter<T>(ref GameObject delimiter, int firstNewMessageId, Dictionary<int, T> slots, GameObject template, Transform parent) where T : GenericChatSlotBehaviour
		{
			ClearNewDelimiter(ref delimiter);
			T slot;
			if (firstNewMessageId == 0 || template == null || !slots.TryGetValue(firstNewMessageId, out slot) || slot == null)
			{
				return;
			}

			delimiter = Instantiate(template, parent, false);
			delimiter.transform.SetSiblingIndex(slot.transform.GetSiblingIndex());
			delimiter.Activate();
		}

		#endregion
	}
}
