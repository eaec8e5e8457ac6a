/*
 * Base class for UI panels. Subclasses set flags for the back button, menu visibility and layout,
 * and override hooks for back, forward and battery mode. Enable and Disable switch the whole
 * object on or off, while QuickShow and QuickHide only switch the canvas. ShowAnimation and
 * HideAnimation pick a scale or alpha tween by AnimationType. Each tween names the panel as its
 * creator, so OnDisable can remove it along with delayed jobs.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;


namespace Questland
{
	public abstract class GenericPanel : ExtendedMonoBehaviour
	{
		public enum ShowAnimationType
		{
			Alpha,
			Elastic,
		}

		public virtual float BackButtonScale
		{
			get { return 1; }
		}

		public bool HasBackButton;
		public bool IsUsingExpandedLayout;
		public bool SkipForBackButtonFunctionality;
		public GUIVisibility TopMenuVisibility;
		public GUIVisibility BottomMenuVisibility;
		public bool DisableLoadingScreenOnEnable = false;
		public UnityEngine.Color TopMenuGradientColor = UnityEngine.Color.clear;
		public ShowAnimationType AnimationType = ShowAnimationType.Alpha;
		protected Canvas MainCanvas;
		protected CanvasGroup MainCanvasGroup;


		protected bool DisableColliders = true;

		private List<Collider> _disabledColliders = null;

		private static readonly Rect BackButtonRectSize = new Rect(-107, -22, -215, -155);

		public virtual Rect BackButtonRect()
		{
			return BackButtonRectSize;
		}

		protected override void Awake()
		{
			base.Awake();
			InitMainRect();
		}

		public virtual BatterySavingMode GetBatterySavingMode()
		{
			return BatterySavingMode.Low;
		}


		/// <summary>
		/// Looks up the Canvas and CanvasGroup lazily, so methods called while the object is still
		/// inactive, before Awake has run, still find them.
		/// </summary>
		void InitMainRect()
		{
			if (MainCanvas == null)
			{
				MainCanvas = GetComponent(typeof(Canvas)) as Canvas;
			}

			if (MainCanvasGroup == null)
			{
				MainCanvasGroup = GetComponent(typeof(CanvasGroup)) as CanvasGroup;
			}
		}

		public bool IsEnabled()
		{
			return gameObject.activeSelf;
		}

		public virtual void Enable()
		{
			InitMainRect();
			gameObject.Activate();
		}

		public virtual void Disable()
		{
			InitMainRect();
			gameObject.Deactivate();
		}

		/// <summary>
		/// Shows the panel again at once by turning its canvas back on; the object stays active.
		/// </summary>
		public void QuickShow()
		{
			InitMainRect();
			if (MainCanvas != null)
			{
				MainCanvas.enabled = true;
			}
		}

		/// <summary>
		/// Hides the panel at once by turning its canvas off, without deactivating the object, so
		/// its scripts keep running.
		/// </summary>
		public void QuickHide()
		{
			InitMainRect();
			if (MainCanvas != null)
			{
				MainCanvas.enabled = false;
			}
		}

		/// <summary>
		/// Goes ahead only when the panel has a back button and OnBackAction returns true. The
		/// switcher then returns to the previous screen and calls OnScreenClosedWithBackButton.
		/// </summary>
		public void Back()
		{
			if (!HasBackButton)
			{
				Log.Message(MessageType.Warning, "should not call back, HasBackButton = false, type: " + GetType());
				return;
			}

			if (!OnBackAction())
			{
				return;
			}

			GameMaster.Switcher.SwitchToPreviousScreen(OnScreenClosedWithBackButton);
		}

		/// <summary>
		/// Subclasses return false to handle back themselves and stay on this screen.
		/// </summary>
		protected virtual bool OnBackAction()
		{
			return true;
		}

		protected virtual void OnScreenClosedWithBackButton()
		{
		}

		/// <summary>
		/// By default, returns false to report that forward was not handled.
		/// </summary>
		public virtual bool Forward()
		{
			Log.Message(MessageType.Debug, "forward button action not defined");
			return false;
		}


		protected override void OnDisable()
		{
			// Without a game master instance, the method returns before removing tweens and jobs,
			// and before base.OnDisable runs.
			if (!GameMaster.IsInstanceCreated())
			{
				return;
			}
			TweensManager.RemoveAllAnimationsByCreator(this);
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);

			base.OnDisable();
		}

		protected TweenBase ShowAnimation()
		{
			switch (AnimationType)
			{
				case ShowAnimationType.Elastic:
					return ShowElastic();
				case ShowAnimationType.Alpha:
					return ShowWidgetAlpha();
				default:
					return null;
			}
		}

		protected TweenBase HideAnimation()
		{
			switch (AnimationType)
			{
				case ShowAnimationType.Elastic:
					return HideElastic();
				case ShowAnimationType.Alpha:
					return HideWidgetAlpha();
				default:
					return null;
			}
		}

		private TweenBase ShowElastic()
		{
			// The scale is zeroed at once, matching the tween's start value.
			transform.localScale = Vector3.zero;
			var tween = new TweenScale(transform, Vector3.zero, Vector3.one)
			{
				Time = PopupManager.Instance.ElasticDuration,
				Easing = TweenEasing.CreateFromCurve(PopupManager.Instance.ElasticCurve),
				UnscaledTime = true,
				Creator = this
			};

			tween.Play();

			return tween;
		}

		private TweenBase HideElastic()
		{
			// Builds and starts the show tween, then flips it to run backward over 0.1 seconds.
			var hide = ShowElastic();
			hide.Reversed = true;
			hide.Time = 0.1f;
			return hide;
		}

		private TweenBase ShowWidgetAlpha()
		{
			// this == null uses Unity's check for a destroyed object. Without a CanvasGroup, the
			// method returns null and nothing fades.
			if ((this == null) || this.Destroyed() || (MainCanvasGroup == null))
			{
				return null;
			}

			MainCanvasGroup.alpha = 0;
			var tween = new TweenCanvasGroupAlpha(MainCanvasGroup, 0, 1)
			{
				Time = 0.1f,
				UnscaledTime = true,
				Creator = this,
				OnFinish = () =>
				{
					// Checks MainCanvasGroup before using it.
					if ((this == null) || this.Destroyed() || (MainCanvasGroup == null))
					{
						return;
					}
					// Input is enabled again only when the fade-in finishes, since HideWidgetAlpha
					// turns it off.
					MainCanvasGroup.interactable = true;
					MainCanvasGroup.blocksRaycasts = true;
				},
			};

			tween.Play();

			return tween;
		}

		private TweenBase HideWidgetAlpha()
		{
			if ((this == null) || this.Destroyed() || (MainCanvasGroup == null))
			{
				return null;
			}

			// Input is cut before the fade starts, so a fading panel takes no clicks.
			MainCanvasGroup.interactable = false;
			MainCanvasGroup.blocksRaycasts = false;

			var tween = new TweenCanvasGroupAlpha(MainCanvasGroup, 1, 0)
			{
				Time = 0.1f,
				UnscaledTime = true,
				Creator = this,
			};

			tween.Play();


			return tween;
		}
	}
}
