/*
 * Fades a chat slot in when it receives a message whose ID differs from the last one it showed,
 * and dims or restores the slot when a chat message is held or its popup closes. Setup decides
 * whether a fade is due, and Animate plays a one-second CanvasGroup alpha tween from 0.01 to 1.
 * The static QLChatMessageBehaviour.IsPopableMenuVisible flag is shared state. While it is set,
 * Animate does nothing and UpdateCanvasGroup dims the slot to 0.2 alpha and blocks input.
 */
using DataEntity;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using UnityEngine;

namespace Questland
{
	public class GenericChatSlotBehaviour : ExtendedMonoBehaviour
	{
		private int _lastMessageID;
		private bool _shouldAnimate;
		private bool _initialized;
		private CanvasGroup _canvasGroup;
		private TweenBase _animationTween;

		public Action<string> OnMentionAction { get; set; }

		protected virtual bool ShouldUpdateCanvasGroup()
		{
			return true;
		}

		protected override void Awake()
		{
			ListenToEvents(GameEventType.ChatMessageHold, GameEventType.ChatMessagePopupClosed);
			base.Awake();
			_canvasGroup = GetComponent<CanvasGroup>();
			// _shouldAnimate can be true here only if Setup ran before Awake, so the slot is kept
			// nearly invisible until Start plays the fade.
			if (_canvasGroup != null && _shouldAnimate)
			{
				_canvasGroup.alpha = 0.01f;
			}
			_initialized = true;
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
			case GameEventType.ChatMessageHold:
				if (gameEvent.Parameter is int)
				{
					OnHold((int)gameEvent.Parameter);
				}
				break;
			case GameEventType.ChatMessagePopupClosed:
				OnChatMessagePopupClosed();
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		protected virtual void Start()
		{
			Animate();
		}

		protected virtual void OnHold(int id)
		{
			UpdateCanvasGroup();
		}

		protected virtual void OnChatMessagePopupClosed()
		{
			UpdateCanvasGroup();
		}

		protected override void OnDisable()
		{
			Tornelia.Stone.TweensManager.RemoveAllAnimationsByCreator(this);
			base.OnDisable();
		}

		private void Animate()
		{
			if (QLChatMessageBehaviour.IsPopableMenuVisible)
			{
				return;
			}
			// A Setup call made before Awake stops here and leaves _shouldAnimate set, so the
			// Start call replays the fade once the slot is initialized.
			if (!_initialized)
			{
				return;
			}
			if (!_shouldAnimate)
			{
				if (_canvasGroup != null)
				{
					_canvasGroup.alpha = 1f;
				}
				return;
			}
			StopAnimation();
			// Clearing the flag means a later Animate call, such as the one from Start after
			// Setup, does not restart a fade that is already running.
			_shouldAnimate = false;
			if (_canvasGroup != null)
			{
				_canvasGroup.alpha = 0.01f;
				_animationTween = new TweenCanvasGroupAlpha(_canvasGroup, 0.01f, 1f)
				{
					Time = 1f,
					Creator = this
				};
				_animationTween.Play();
			}
		}

		public void StopAnimation()
		{
			if (_animationTween != null)
			{
				_animationTween.Stop();
				Tornelia.Stone.TweensManager.RemoveAnimation(_animationTween);
				_animationTween = null;
			}
		}

		public virtual void Setup(IChatMessage message, bool startup)
		{
			// If the same message ID arrives twice, the second call sets no new fade. A null
			// message stores ID 0.
			if (startup || message == null)
			{
				_shouldAnimate = false;
			}
			else if (_lastMessageID != message.ID)
			{
				_shouldAnimate = true;
			}
			_lastMessageID = ((message != null) ? message.ID : 0);
			Animate();
		}

		private void UpdateCanvasGroup()
		{
			// Subclasses that return false from ShouldUpdateCanvasGroup skip this dimming.
			if (!ShouldUpdateCanvasGroup() || !(_canvasGroup != null))
			{
				return;
			}
			if (QLChatMessageBehaviour.IsPopableMenuVisible)
			{
				_canvasGroup.alpha = 0.2f;
				_canvasGroup.interactable = false;
				_canvasGroup.blocksRaycasts = false;
			}
			else
			{
				_canvasGroup.alpha = 1f;
				_canvasGroup.interactable = true;
				_canvasGroup.blocksRaycasts = true;
			}
		}
	}
}
