/*
 * Shows a popup announcing that a feature is now open, then sends the player to it or past its
 * tutorial. Show checks that the parameter is a FeatureType and plays a jingle. SetupContent then
 * sets every element to zero scale, fills the buttons and labels, loads the feature's widget
 * asynchronously into the sprite container and starts staggered scale and alpha tweens. Every
 * tween goes into _animations, so ResetAnimations and OnDisable can stop them, and OnDisable also
 * destroys the spawned widget. A wrong parameter, the Tavern screen or a failed widget load closes
 * the popup one frame later.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLFeatureUnlockPopup : GenericPopupBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _title;
		[SerializeField]
		private TextMeshProUGUI _description;
		[SerializeField]
		private TextMeshProUGUI _unlockType;
		[SerializeField]
		private TextMeshProUGUI _unlocked;
		[SerializeField]
		private RectTransform _spriteContainer;
		[SerializeField]
		private CanvasGroup _popupContainer;
		[SerializeField]
		private RectTransform _buttonSkip;
		[SerializeField]
		private QLButtonLoader _buttonVisit;
		[SerializeField]
		private RectTransform _lockIcon;
		
		private FeatureType _type;
		private GameObject _currentFeatureObject;
		private readonly List<TweenBase> _animations = new List<TweenBase>();

		public override TweenBase Show(object parameter)
		{
			// The base Show still runs on a bad parameter so the caller gets a tween, while the
			// close waits a frame instead of happening inside Show.
			if (parameter == null || !(parameter is FeatureType))
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
				{
					CloseSelf();
				}, this));
				Log.Message(MessageType.Warning, "Can't open FeaturesUnlockPopup, parameter is equal null");
				return base.Show(null);
			}
			_type = (FeatureType) parameter;
			Audio.PlayJingle("feature_unlock_appear");
			SetupContent();
			return base.Show(parameter);
		}

		protected override void OnDisable()
		{
			// In Unity, enabled is still true here when the GameObject was deactivated rather than
			// the component switched off, so cleanup runs only in that case.
			if (enabled)
			{
				if (_currentFeatureObject != null)
					Destroy(_currentFeatureObject);
				ResetAnimations();
				_animations.Clear();
			}
			base.OnDisable();
		}

		private void SetupContent()
		{
			// In the Tavern screen the popup closes on the next frame and no content or animation is built.
			if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.Tavern)
			{
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
				return;
			}
			// Stops tweens from a previous showing and returns everything to zero scale and alpha,
			// the start values that AnimateContent tweens from.
			ResetAnimations();
			SetButtons();
			SetLabels();
			SetFeatureSprite();
			AnimateContent();
		}

		private void ResetAnimations()
		{
			foreach (var tween in _animations.Each())
			{
				tween.Stop();
			}
			_popupContainer.alpha = 0;
			_unlockType.transform.localScale = Vector3.zero;
			_unlocked.transform.localScale = Vector3.zero;
			_title.transform.localScale = Vector3.zero;
			_description.transform.localScale = Vector3.zero;
			_spriteContainer.localScale = Vector3.zero;
			_lockIcon.localScale = Vector3.zero;
			_buttonVisit.transform.localScale = Vector3.zero;
			_buttonSkip.localScale = Vector3.zero;

		}

		private void SetButtons()
		{
			var tutorialType = GameMaster.World.FeaturesUnlock.GetFeatureTutorial(_type);
			// The visit button reads "learn more" when the feature has a tutorial and "visit" when
			// it has none, matching when Skip is shown.
			var vButtonText = tutorialType == TutorialType.None ? Lexicon.Get(LexiconTags.B_VISIT) : Lexicon.Get(LexiconTags.B_LEARN_MORE);
			
			_buttonSkip.gameObject.SetActive(CanSkipTutorial());
			_buttonVisit.UpdateContent(vButtonText);
		}

		private void SetLabels()
		{
			_title.text = FeaturesUnlock.GetTitle(_type).ParseTags(_title.color);
			_description.text = FeaturesUnlock.GetDescription(_type).ParseTags(_description.color);
			_unlockType.text = FeaturesUnlock.GetUnlockType(_type);
		}

		private void SetFeatureSprite()
		{
			ResourceLoader.LoadFeatureUnlockWidget(_type, prefab =>
			{
				// The widget arrives asynchronously, so the popup may already be gone by then.
				if (this == null || Destroyed())
					return;
				if (prefab == null)
				{
					Log.Message(MessageType.Warning, "Can't get feature unlock widget, type: ", _type);
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
					return;
				}
				var spawned = Instantiate(prefab);
				if (spawned == null)
				{
					Log.Message(MessageType.Warning, "Spawned widget is null");
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, CloseSelf, this));
					return;
				}
				// Kept so that OnDisable can destroy it. It stays at unit scale inside
				// _spriteContainer, which does the pop-in.
				_currentFeatureObject = spawned;
				spawned.transform.SetParent(_spriteContainer);
				spawned.transform.localPosition = Vector3.zero;
				spawned.transform.localScale = Vector3.one;
				spawned.transform.localEulerAngles = Vector3.zero;

			});
		}

		/// <summary>
		/// Delays stagger the entries: unlocked 0.1 s, unlock type 0.2, title 0.4, description 0.5,
		/// lock 0.55, both buttons 0.65. The sprite container starts at once and stops at 1.2
		/// scale.
		/// </summary>
		private void AnimateContent()
		{
			AnimateAlpha(_popupContainer, 0.9f);
			AnimateScale(_unlockType.transform, 0.5f, 0.2f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
			AnimateScale(_unlocked.transform, 0.5f, 0.1f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
			AnimateScale(_title.transform, 0.5f, 0.4f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
			AnimateScale(_description.transform, 0.5f, 0.5f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
			AnimateScale(_spriteContainer, 1.4f, 0f, 0f,  true, EasingType.ExponentialOut, EasingType.Linear, true);
			AnimateScale(_lockIcon, 0.5f, 0.55f, 0.7f, true, EasingType.ExponentialOut, EasingType.BounceOut);
			AnimateScale(_buttonVisit.transform, 0.5f, 0.65f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
			AnimateScale(_buttonSkip, 0.5f, 0.65f, 0f, true, EasingType.EaseIn, EasingType.ExponentialOut);
		}

		/// <summary>
		/// Two phases: with fallBack it grows 0 to 1.2 over time after delay, then OnFinish calls
		/// itself with fallBack false to shrink 1.2 to 1 over backTime. A backTime of 0 means half
		/// of time, so the title (0.5 s) settles in 0.25 s; the lock uses 0.7. stopInMiddle skips
		/// the second phase.
		/// </summary>
		private void AnimateScale(Transform trans, float time, float delay, float backTime = 0f,
			bool fallBack = true, EasingType easing = EasingType.EaseIn, EasingType easingBack = EasingType.ExponentialOut, bool stopInMiddle = false)
		{
			var to = fallBack ? new Vector3(1.2f, 1.2f, 1.2f) : Vector3.one;
			var from = fallBack ? Vector3.zero : new Vector3(1.2f, 1.2f, 1.2f);
			if (fallBack)
				trans.localScale = Vector3.zero;
			if (backTime == 0f)
				backTime = time / 2f;

			var tweenScale = new TweenScale(trans, from, to)
			{
				OnFinish = () =>
				{
					if (fallBack && !stopInMiddle)
						AnimateScale(trans, backTime, 0f, 0f, false, easingBack, EasingType.ExponentialOut);
				},
				Easing = TweenEasing.CreateSimple(easing, 10),
				Delay = delay,
				Time = time,
				Creator = this
			};

			tweenScale.Play();
			// The settle phase is added here too when it starts, so ResetAnimations also stops it.
			// The list is emptied only in OnDisable.
			_animations.Add(tweenScale);
		}

		private void AnimateAlpha( CanvasGroup target, float time)
		{
			var tweenAlpha = new TweenCanvasGroupAlpha(target, 0f, 1f) {Time = time};

			tweenAlpha.Play();
			_animations.Add(tweenAlpha);
		}

		private bool CanSkipTutorial()
		{
			var tut = GameMaster.World.FeaturesUnlock.GetFeatureTutorial(_type);
			// Skip is offered only when the feature has a tutorial.
			return tut != TutorialType.None;
		}

#region OnClick

		public void OnClickVisit()
		{
			CloseSelf();
			PopupManager.Instance.CleanQueuedPopups();

			// Queued popups are dropped first. After the switch, the feature's tutorial starts if
			// it has one.
			GameMaster.Switcher.GoToFeature(_type, () =>
			{
				var tut = GameMaster.World.FeaturesUnlock.GetFeatureTutorial(_type);
				if (tut != TutorialType.None)
					QLTutorialManager.Instance.StartTutorial(GameMaster.World.FeaturesUnlock.GetFeatureTutorial(_type));
			});
		}

		public void OnClickSkip()
		{
			CloseSelf();
			PopupManager.Instance.CleanQueuedPopups();
			// The tutorial type is looked up again from _type after the popup has been closed.
			QLTutorialManager.Instance.SkipTutorial(GameMaster.World.FeaturesUnlock.GetFeatureTutorial(_type));
		}
#endregion OnClick
	}
}
