/*
 * Lays out a full chat message bubble and runs its hold menu. The bubble is sized from its text
 * bounds, both now and two frames later. Holding a message raises ChatMessageHold with its ID, and
 * every slot that hears it either shows its menu (the held one) or fades to 0.2 alpha. Copy,
 * tapping outside the menu and popup close all go through ChatMessagePopupClosed, which restores
 * every slot and clears the shared flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public sealed class MentionEventArgs : EventArgs
	{
		public IChatMessage Message { get; private set; }

		public MentionEventArgs(IChatMessage message)
		{
			Message = message;
		}
	}

	public class QLChatMessageBehaviour : QLChatSlotBehaviour
	{
		[SerializeField]
		private RectTransform _messageRect;

		[SerializeField]
		private Vector2 _offsetMessageRect;

		[SerializeField]
		private Vector2 _minMessageRectSize;

		[SerializeField]
		private Vector2 _maxMessageRectSize;

		[SerializeField]
		private LayoutElement _layout;

		[SerializeField]
		private CanvasGroup _fadeCanvas;

		[SerializeField]
		private SwitchBehaviour _popableMenu;

		/// <summary>
		/// This flag is static, so it is shared by every message slot. GenericChatSlotBehaviour
		/// reads it to suppress fades and to dim slots.
		/// </summary>
		public static bool IsPopableMenuVisible;

		public event EventHandler<MentionEventArgs> MentionEvent = delegate(object sender, MentionEventArgs args)
		{
		};

		protected override bool ShouldUpdateCanvasGroup()
		{
			return false;
		}

		protected override void OnDisable()
		{
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			base.OnDisable();
		}

		public override void Setup(IChatMessage message, bool startup)
		{
			if (_popableMenu != null)
			{
				_popableMenu.Value = false;
			}
			base.Setup(message, startup);
			if (IsPopableMenuVisible)
			{
				StopAnimation();
			}
			UpdateMessageRect();
			// The size is measured again two frames later, so a size taken before the text bounds
			// update gets corrected.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, UpdateMessageRect, this));
		}

		private void UpdateMessageRect()
		{
			// Width is the text width minus the x offset, and height is the text height plus the y
			// offset, each clamped. Example: text 300x40, offset (20,10), min (50,30) and max
			// (250,200) give 280, clamped to 250, by 50.
			_messageRect.sizeDelta = new Vector2(Mathf.Clamp(Message.textInfo.textComponent.textBounds.size.x - _offsetMessageRect.x, _minMessageRectSize.x, _maxMessageRectSize.x), Mathf.Clamp(_offsetMessageRect.y + Message.textInfo.textComponent.textBounds.size.y, _minMessageRectSize.y, _maxMessageRectSize.y));
			_layout.preferredHeight = _messageRect.sizeDelta.y;
		}

		protected override void OnHold(int id)
		{
			// With no message or no fade canvas, the shared flag is cleared instead of set.
			if (ChatMessage == null || _fadeCanvas == null)
			{
				IsPopableMenuVisible = false;
				return;
			}
			IsPopableMenuVisible = true;
			if (_popableMenu != null)
			{
				_popableMenu.Value = id == ChatMessage.ID;
			}
			if (id != ChatMessage.ID)
			{
				_fadeCanvas.alpha = 0.2f;
				_fadeCanvas.interactable = false;
				_fadeCanvas.blocksRaycasts = false;
			}
			else
			{
				_fadeCanvas.alpha = 1f;
				_fadeCanvas.interactable = true;
				_fadeCanvas.blocksRaycasts = true;
			}
			base.OnHold(id);
		}

		protected override void OnChatMessagePopupClosed()
		{
			if (_fadeCanvas != null)
			{
				_fadeCanvas.alpha = 1f;
				_fadeCanvas.interactable = true;
				_fadeCanvas.blocksRaycasts = true;
				if (_popableMenu != null)
				{
					_popableMenu.Value = false;
				}
				IsPopableMenuVisible = false;
			}
			base.OnChatMessagePopupClosed();
		}

		/// <summary>
		/// The public OnHold() raises the event with this message's ID. That event then reaches
		/// OnHold(int) on every listening slot.
		/// </summary>
		public void OnHold()
		{
			if (ChatMessage != null)
			{
				GameMaster.Events.Rise(GameEventType.ChatMessageHold, ChatMessage.ID);
			}
		}

		public void OnTapOutsidePopableMenu()
		{
			GameMaster.Events.Rise(GameEventType.ChatMessagePopupClosed);
		}

		public void OnClickCopy()
		{
			if (ChatMessage == null)
			{
				GLog.Warning("Cant copy message to cliboard message is null");
				return;
			}
			ClipBoardManager.ExportString(ChatMessage.Message);
			GameMaster.Events.Rise(GameEventType.ChatMessagePopupClosed);
			AlertManager.Instance.ShowAlert("MESSAGE_EXPORTED_TO_CLIPBOARD");
		}

		public void OnClickMention()
		{
			if (ChatMessage == null)
			{
				GLog.Warning("Cannot mention player - messasge is null");
			}
			else
			{
				this.MentionEvent(this, new MentionEventArgs(ChatMessage));
			}
		}
	}
}
