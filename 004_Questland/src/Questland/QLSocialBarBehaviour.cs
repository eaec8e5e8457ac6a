/*
 * Rotates social-feed messages through a pool of two strip instances, fading the outgoing strip
 * out and the incoming one in. A repeating TryShowNextStrip call, scheduled in Start and
 * rescheduled whenever the bar becomes visible, dequeues the next message from
 * GameMaster.World.SocialBarContainer into the strip that is not current and swaps them.
 * Visibility depends on the current gameplay screen being listed in _showOnScreens; the IsVisible
 * setter toggles strip input and fades in or hides the canvas group.
 */
using System;
using Tornelia.Stone.Extensions;
using PygmyMonkey.ColorPalette;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Questland
{
	[RequireComponent(typeof(CanvasGroup))]
	public class QLSocialBarBehaviour : ExtendedMonoBehaviour
	{
		// --- public

		public bool IsVisible
		{
			get { return _isVisible; }
			private set
			{
				// Assigning the current value again does nothing, so fades and the repeat timer
				// are not restarted.
				if (value == _isVisible || _myCanvasGroup == null)
				{
					return;
				}

				_isVisible = value;

				foreach (var strip in _pool)
				{
					strip.TouchEnabled = value;
				}

				// Before any strip has been shown, the alpha jumps straight to the new value.
				if (_firstDisplay)
				{
					_myCanvasGroup.alpha = value ? 1 : 0;
				}

				if (value)
				{
					ShowGently();
				}
				else
				{
					if (_showGently != null && _showGently.IsPlaying())
					{
						_showGently.Stop();
					}

					_myCanvasGroup.alpha = 0;
				}
			}
		}

		// --- protected

		private const int POOL_SIZE = 2;
		private const double MAX_VISIBLE_TIME_OF_STRIP = 3600;

		private CanvasGroup _myCanvasGroup;
		private bool _isVisible;
		private Tornelia.Stone.TweenBase _showGently;
		private double _lastAssignTimeStamp;
		private bool _firstDisplay = true;

		[SerializeField]
		private SceneSwitcher.GameplayScreen[] _showOnScreens;

		[SerializeField]
		private QLSocialBarStripBehaviour _socialStripPrefab;

		// --- private

		private QLSocialBarStripBehaviour[] _pool { get; set; }

		private int _currentSocialStripIndex { get; set; }

		private QLSocialBarStripBehaviour _current
		{
			get { return _pool[_currentSocialStripIndex]; }
		}

		private QLSocialBarStripBehaviour _next
		{
			// With two strips the index alternates: current 0 gives next 1, current 1 gives next
			// 0.
			get { return _pool[(_currentSocialStripIndex + 1) % _pool.Length]; }
		}

		// --- base

		protected override void Awake()
		{
			_myCanvasGroup = GetComponent<CanvasGroup>();

#pragma warning disable 0618
			_pool = new QLSocialBarStripBehaviour[POOL_SIZE];
			for (var i = 0; i < POOL_SIZE; ++i)
			{
				var item = Instantiate(_socialStripPrefab);
				item.CachedRectTransform.SetParent(transform, false);
				item.CachedRectTransform.anchoredPosition = Vector2.zero;
				_pool[i] = item;
			}

			_currentSocialStripIndex = 0;
			ListenToEvents(GameEventType.LocalizationChanged, GameEventType.ScreenChanged);
#pragma warning restore 0618

			base.Awake();

			// The bar starts inactive; Start runs once it is activated, then checks for a strip at
			// once and every 5 seconds.
			gameObject.Deactivate();
		}

		protected void Start()
		{
			_myCanvasGroup.alpha = 0;

			CancelInvoke();
			InvokeRepeating("TryShowNextStrip", 0f, 5f);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ScreenChanged:
					if (gameEvent.Parameter is SceneSwitcher.GameplayScreen)
					{
						var screen = (SceneSwitcher.GameplayScreen)gameEvent.Parameter;
						OnScreenChanged(screen);
					}

					break;
			}

			base.OnGameEvent(gameEvent);
		}

		private void OnScreenChanged(SceneSwitcher.GameplayScreen screen)
		{
			// A listed screen alone is not enough; the current strip must also hold data, which
			// RemoveOldStripes can clear.
			IsVisible = Array.IndexOf(_showOnScreens, screen) >= 0 && _current.Assigned;
		}

		protected override void OnEnable()
		{
			if (this == null || this.Destroyed() || _showOnScreens == null || GameMaster.Switcher == null || GameMaster.World == null || GameMaster.World.SocialBarContainer == null)
			{
				// Writes the field directly, bypassing the setter, so no fade or touch change
				// happens.
				_isVisible = false;
			}

			base.OnEnable();
		}

		// --- private

		private void ShowGently()
		{
			CancelInvoke();
			// Restarts the cycle so the first swap after becoming visible comes 5 seconds later.
			InvokeRepeating("TryShowNextStrip", 5f, 5f);

			_showGently = new Tornelia.Stone.TweenCanvasGroupAlpha(_myCanvasGroup, 0, 1);
			_showGently.Time = 1;
			_showGently.UnscaledTime = true;
			_showGently.Play();
		}

		private void TweenFinished()
		{
			_currentSocialStripIndex++;
			_currentSocialStripIndex %= _pool.Length;
		}

		private void TryShowNextStrip()
		{
			// The compound OR only ever turns visibility on here; hiding happens through screen
			// changes or OnEnable.
			IsVisible |= Array.IndexOf(_showOnScreens, GameMaster.Switcher.CurrentScreen) >= 0 && GameMaster.World.SocialBarContainer.Count > 0;
			if (!IsVisible)
			{
				return;
			}

			// Clears the current strip's Assigned flag once MAX_VISIBLE_TIME_OF_STRIP
			// Timer.Timestamp units have passed since the last assignment.
			RemoveOldStripes();

			var socialBarData = GameMaster.World.SocialBarContainer.Dequeue();
			if (socialBarData == null)
			{
				return;
			}

			_next.Assign(socialBarData);

			_lastAssignTimeStamp = Timer.Timestamp();

			if (_firstDisplay)
			{
				ShowNextStrip();
				_firstDisplay = false;
			}
			else
			{
				// The outgoing strip fades out over 0.2 first, and only then does ShowNextStrip
				// bring in the new one.
				var removeCurrent = new Tornelia.Stone.TweenCanvasGroupAlpha(_current.CachedCanvasGroup, 1, 0);
				SetupTween(removeCurrent);
				removeCurrent.OnFinish = ShowNextStrip;
				removeCurrent.Play();
			}
		}

		private void RemoveOldStripes()
		{
			if ((Timer.Timestamp() - _lastAssignTimeStamp < MAX_VISIBLE_TIME_OF_STRIP) || _current == null)
			{
				return;
			}

			_current.Reset();
		}

		private void ShowNextStrip()
		{
			_next.gameObject.Activate();
			// _current still names the outgoing strip here because the index moves only in
			// TweenFinished, after the fade-in.
			_current.gameObject.Deactivate();
			var showNext = new Tornelia.Stone.TweenCanvasGroupAlpha(_next.CachedCanvasGroup, 0f, 1f);
			SetupTween(showNext);
			showNext.OnFinish = TweenFinished;
			showNext.Play();
		}

		private void SetupTween(Tornelia.Stone.TweenBase tween)
		{
			tween.UnscaledTime = true;
			tween.Time = 0.2f;
		}
	}
}
