/*
 * Drives the minimized chat panel. It fills fixed slot arrays with the newest global and guild
 * messages and shows it only on the listed screens while none of the listed popups is open. It
 * also keeps the snapped page in step with the saved chat tab. Screen and popup events re-check
 * visibility, and ChatMessagesUpdated refills the slots without the startup flag, so new messages
 * fade in.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLChatMinimizedBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private List<string> _showOnScreens;

		[SerializeField]
		private List<string> _hideOnPopups;

		[SerializeField]
		private CanvasGroup _canvasGroup;

		[SerializeField]
		private QLChatSlotBehaviour[] _globalChat;

		[SerializeField]
		private QLChatSlotBehaviour[] _guildChat;

		[SerializeField]
		private Transform _chatBadgeAnchor;

		[SerializeField]
		private ScrollRectSnap _snap;

		[SerializeField]
		private GameObject _noGlobalMessages;

		[SerializeField]
		private GameObject _noGuildMessages;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.ScreenChanged, GameEventType.ChatMessagesUpdated, GameEventType.PopupOpened, GameEventType.PopupClosed);
			base.Awake();
			CheckVisibility();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Setup(true);
			_snap.OnDragEndIndexEvent += OnTabSelected;
			SnapToLastTab();
			CheckVisibility();
		}

		private void SnapToLastTab()
		{
			if (!GameplaySettings.ChatTab.Exists())
			{
				// On first use, the panel defaults to the Guild tab when the hero has a guild and
				// to the Global tab otherwise.
				GameplaySettings.ChatTab.Set((GameMaster.Hero.Stats.GuildID > 0) ? (int)QLChatPopupBehaviour.Tab.Guild : (int)QLChatPopupBehaviour.Tab.Global);
			}
			else
			{
				QLChatPopupBehaviour.Tab tab = (QLChatPopupBehaviour.Tab)GameplaySettings.ChatTab.Get();
				// A saved Private tab is replaced the same way, so the panel snaps to Guild or
				// Global.
				if (tab == QLChatPopupBehaviour.Tab.Private)
				{
					GameplaySettings.ChatTab.Set((GameMaster.Hero.Stats.GuildID > 0) ? (int)QLChatPopupBehaviour.Tab.Guild : (int)QLChatPopupBehaviour.Tab.Global);
				}
			}
			// The snap runs one frame later. It uses the tab's enum value directly as the page
			// index.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate
			{
				_snap.Snap(GameplaySettings.ChatTab.Get(), true);
			}, this));
		}

		public Transform GetChatBadge()
		{
			return _chatBadgeAnchor;
		}

		protected override void OnDisable()
		{
			_snap.OnDragEndIndexEvent -= OnTabSelected;
			base.OnDisable();
		}

		/// <summary>
		/// Dragging to a page saves that page's index as the chat tab.
		/// </summary>
		private static void OnTabSelected(int index)
		{
			GameplaySettings.ChatTab.Set(index);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.PopupOpened:
			case GameEventType.PopupClosed:
			case GameEventType.ScreenChanged:
				CheckVisibility();
				break;
			case GameEventType.ChatMessagesUpdated:
				Setup(false);
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		protected void CheckVisibility()
		{
			bool isVisible = _showOnScreens.Contains(GameMaster.Switcher.CurrentScreen.ToString());
			if (isVisible)
			{
				for (int i = 0; i < _hideOnPopups.Count; i++)
				{
					// Entries that yield PopupType.None are skipped.
					PopupType popupType = EnumHelper.FromString<PopupType>(_hideOnPopups[i]);
					if (popupType != PopupType.None && PopupManager.Instance.IsPopupVisible(popupType))
					{
						isVisible = false;
						break;
					}
				}
			}
			// The panel detects a change by comparing against the current interactable state.
			// Showing or hiding the panel re-snaps it to the saved tab.
			bool visibilityChanged = isVisible != _canvasGroup.interactable;
			_canvasGroup.alpha = (isVisible ? 1 : 0);
			_canvasGroup.interactable = isVisible;
			_canvasGroup.blocksRaycasts = isVisible;
			if (visibilityChanged)
			{
				SnapToLastTab();
			}
		}

		protected void Setup(bool startup)
		{
			Chat chat = Di.Resolve<Chat>();
			List<ChatMessage> globalMessages = chat.GetMessages("global", true);
			int count = globalMessages.Count;
			for (int i = 0; i < _globalChat.Length; i++)
			{
				// The last slot always gets the newest message. Example: 10 messages and 3 slots
				// use indices 7, 8 and 9. With 2 messages, the indices are -1, 0 and 1, so the
				// first slot is set up with null.
				int messageIndex = count - _globalChat.Length + i;
				if (messageIndex < 0 || messageIndex >= count)
				{
					_globalChat[i].Setup(null, startup);
				}
				else
				{
					_globalChat[i].Setup(globalMessages[messageIndex], startup);
				}
			}
			// The "no messages" marker depends only on the list being empty, not on how many slots
			// there are.
			_noGlobalMessages.ChangeActive(globalMessages.Count == 0);
			List<ChatMessage> guildMessages = chat.GetMessages("guild", true);
			count = guildMessages.Count;
			for (int j = 0; j < _guildChat.Length; j++)
			{
				int messageIndex = count - _guildChat.Length + j;
				if (messageIndex < 0 || messageIndex >= count)
				{
					_guildChat[j].Setup(null, startup);
				}
				else
				{
					_guildChat[j].Setup(guildMessages[messageIndex], startup);
				}
			}
			_noGuildMessages.ChangeActive(guildMessages.Count == 0);
		}

		/// <summary>
		/// The tab is saved before the popup opens.
		/// </summary>
		public void OpenGlobalChat()
		{
			OnTabSelected((int)QLChatPopupBehaviour.Tab.Global);
			PopupManager.Instance.ShowPopup(PopupType.Chat);
		}

		public void OpenGuildChat()
		{
			OnTabSelected((int)QLChatPopupBehaviour.Tab.Guild);
			PopupManager.Instance.ShowPopup(PopupType.Chat);
		}
	}
}
