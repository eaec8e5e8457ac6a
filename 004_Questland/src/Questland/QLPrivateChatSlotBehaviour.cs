using System.Collections.Generic;
using TMPro;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLPrivateChatSlotBehaviour : QLChatSlotBehaviour
	{
		[SerializeField]
		private GameObject _newBadge;
		[SerializeField]
		private GameObject _buttonMessage;
		[SerializeField]
		private GameObject _buttonRemove;

		[SerializeField]
		private Image _newImage;
		[SerializeField]
		private Color _newMessagesColor;
		[SerializeField]
		private Color _noNewMessagesColor;

		private int _senderID;

		public void Setup(PrivateChatMessage chatMessage, bool startup)
		{
			base.Setup(chatMessage, startup);
			if (chatMessage == null)
			{
				_newBadge.Deactivate();
			}
			else
			{
				Dictionary<int, double> lastRead = GameplaySettings.PrivateContactsLastRead.Get();

				lastRead.TryGetValue(chatMessage.SenderID, out var notReadTime);

				_newBadge.ChangeActive(!chatMessage.FromMe && chatMessage.TimestampNumber > notReadTime);

				_senderID = chatMessage.SenderID;
			}

			if (_newImage != null)
			{
				_newImage.color = _newBadge != null && _newBadge.activeSelf ? _newMessagesColor : _noNewMessagesColor;
			}
		}

		public void ShowHero()
		{
			if (ChatMessage != null
				&& ChatMessage.SenderID > 0)
			{
				GameMaster.World.HeroProfiles.Show(ChatMessage.SenderID);
			}
		}

		public void OpenChat()
		{
			if (ChatMessage == null || ChatMessage.SenderID == 0)
			{
				Log.Message(MessageType.Warning, 
					"cannot open private chat",
					"chat message is null: ", ChatMessage == null,
					"\nsender id: " + (ChatMessage != null ? ChatMessage.SenderID : 0));
				return;
			}

			var currentPopup = PopupManager.Instance.GetCurrentPopup();
			bool currentStayOnScreen = false;
			if (currentPopup != null && currentPopup.PopupType == PopupType.Chat)
			{
				currentStayOnScreen = currentPopup.ForceStayOnScreen;
				currentPopup.ForceStayOnScreen = false;
			}
			else
			{
				currentPopup = null;
			}

			PopupManager.Instance.ShowPopup(PopupType.ChatPrivate, new QLPrivateChatPopupBehaviour.Config() { ContactID = ChatMessage.SenderID },
			onClosed: () =>
			{
				if (currentPopup != null)
				{
					currentPopup.ForceStayOnScreen = currentStayOnScreen;
				}
			});
		}

		public void Remove()
		{
			if (!GameMaster.Flags.ChatDeletePrivateContactsEnabled)
			{
				return;
			}

			if (_senderID <= 0)
				return;

			GameMaster.Network.SendRequest(new DeletePrivateConversation(_senderID));
			Chat chat = Di.Resolve<Chat>();
			chat.RemovePrivateContact(_senderID);
			AlertManager.Instance.ShowAlert(LexiconTags.I_PRIVATE_CONTACT_REMOVED);
		}

		public void SetRemoveState(bool removeState)
		{
			_buttonMessage.ChangeActive(!removeState);
			_buttonRemove.ChangeActive(removeState);
		}
	}
}
