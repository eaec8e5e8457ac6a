/*
 * Tracks whether an element is shown, hidden, showing or hiding, and runs the caller's show and
 * hide tween factories to move between these states. AnimateHide and AnimateShow stop any running
 * tween and set the in-progress flag. They chain onto the tween's own OnFinish so the final state
 * is set before the caller's callback runs, and a null tween finishes at once. CancelAnimation
 * stops a tween midway and falls back to the state it was leaving. Switch flips visibility unless
 * an animation is in progress.
 */
using System;
using Tornelia.Stone;
using UnityEngine;

namespace Questland {
	/// <summary>
	/// Animation toggle state.
	/// </summary>
	public class ToggleAnimation {
		/// <summary>
		/// Factory for a show or hide tween; returning null makes the change apply at once.
		/// </summary>
		public delegate TweenBase OnAnimation();

		private bool _isShowed = true;
		private bool _isHidden;
		private bool _isHidding;
		private bool _isShowing;

		private readonly OnAnimation _hideAnimationDelegate;
		private readonly OnAnimation _showAnimationDelegate;

		private TweenBase _animation;

		public ToggleAnimation(OnAnimation hideAnimation, OnAnimation showAnimation, bool showed) {
			_hideAnimationDelegate = hideAnimation;
			_showAnimationDelegate = showAnimation;
			_isShowed = showed;
			_isHidden = !_isShowed;
		}

		public void AnimateHide(Action onFinish, bool force = false) {
			if (!force) {
				// Unforced calls that would change nothing, or that have no hide factory, still
				// call onFinish right away.
				if (_isHidden || _isHidding || _hideAnimationDelegate == null) {
					if (onFinish != null) {
						onFinish();
					}
					return;
				}
			}

			// Stops the current tween and clears all four flags, so a forced hide can interrupt a
			// running show.
			RemoveAnimation();

			_isHidding = true;
			_animation = _hideAnimationDelegate();

			if (_animation == null) {
				AfterHideAnimationFinishes(onFinish);
				return;
			}

			// Keeps the tween's existing finish action and runs it before the state update.
			var animationFinishAction = _animation.OnFinish;
			_animation.OnFinish = () => {
				if (animationFinishAction != null) {
					animationFinishAction();
				}
				AfterHideAnimationFinishes(onFinish);
			};
		}

		private void AfterHideAnimationFinishes(Action onFinish)
		{
			_isHidding = false;
			_isHidden = true;
			_isShowed = false;
			_isShowing = false;
			_animation = null;

			if (onFinish != null)
			{
				onFinish();
			}
		}
			
		public void AnimateShow(Action onFinish, bool force = false)
		{
			if (!force)
			{
				if (_isShowed || _isShowing || _showAnimationDelegate == null)
				{
					if (onFinish != null)
					{
						onFinish();
					}
					return;
				}
			}

			RemoveAnimation();

			_isShowing = true;
			_animation = _showAnimationDelegate();

			if (_animation == null)
			{
				AfterShowAnimationFinishes(onFinish);
				return;
			}

			var animationFinishAction = _animation.OnFinish;
			_animation.OnFinish = () =>
			{
				if (animationFinishAction != null)
				{
					animationFinishAction();
				}
				AfterShowAnimationFinishes(onFinish);
			};
		}

		private void AfterShowAnimationFinishes(Action onFinish)
		{
			_isShowing = false;
			_isShowed = true;
			_isHidden = false;
			_isHidding = false;
			_animation = null;

			if (onFinish != null)
			{
				onFinish();
			}
		}

		private void RemoveAnimation()
		{
			TweensManager.RemoveAnimation(_animation);
			_animation = null;

			// Leaves every flag false; the caller sets the new in-progress flag right after.
			_isHidden = false;
			_isShowed = false;
			_isHidding = false;
			_isShowing = false;
		}

		public void CancelAnimation()
		{
			TweensManager.RemoveAnimation(_animation);
			_animation = null;

			// An interrupted hide counts as still shown, and an interrupted show as still hidden.
			if (_isHidding)
			{
				_isShowed = true;
			}

			if (_isShowing)
			{
				_isHidden = true;
			}

			_isHidding = false;
			_isShowing = false;
		}

		public bool IsVisible()
		{
			return _isShowed;
		}

		public bool IsShowingOrShowed()
		{
			return _isShowed || _isShowing;
		}

		public bool IsHidden()
		{
			return _isHidden;
		}

		public bool IsAnimating()
		{
			return _isShowing || _isHidding;
		}

		public void Switch(Action onFinish = null)
		{
			// Ignored while animating, and in that case onFinish is not called.
			if (IsAnimating())
			{
				return;
			}

			if (IsVisible())
			{
				AnimateHide(onFinish);
			}
			else
			{
				AnimateShow(onFinish);
			}
		}
	}
}
