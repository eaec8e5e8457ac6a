/*
 * Shows one of two objects according to a bool, activating one and deactivating the other. Refresh
 * applies the state directly. When animation is on and a canvas group is set, setting Value
 * instead fades the groups and calls Refresh as each fade finishes. Awake refreshes once for the
 * default false.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class SwitchBehaviour : MonoBehaviour
	{
		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				// The first assignment always applies, even when it equals the default false,
				// because _wasSet is still off.
				if (_value.Equals(value) && _wasSet)
				{
					return;
				}

				_wasSet = true;
				_value = value;
				if (_animateCanvasGroup && (_trueObjectCanvasGroup != null || _falseObjectCanvasGroup != null))
				{
					AnimateCanvasGroup(_trueObjectCanvasGroup, ref _fadeAnimationOfTrueObject, _value, true);
					AnimateCanvasGroup(_falseObjectCanvasGroup, ref _fadeAnimationOfFalseObject, !_value, true);
					return;
				}

				Refresh();
			}
		}

		/// <summary>Sets the value with the animate choice made before.</summary>
		public void SetValue(bool value)
		{
			Value = value;
		}

		/// <summary>
		/// The animate choice is stored, so it also applies to later SetValue(bool) calls.
		/// </summary>
		public void SetValue(bool value, bool animate)
		{
			_animateCanvasGroup = animate;
			Value = value;
		}

		[Header("All fields are optional")]
		[SerializeField]
		private GameObject _trueObject;

		[SerializeField]
		private GameObject _falseObject;

		[SerializeField]
		private float _fadeTime = 0.2f;

		[SerializeField]
		private CanvasGroup _trueObjectCanvasGroup;

		[SerializeField]
		private CanvasGroup _falseObjectCanvasGroup;

		[SerializeField]
		private bool _animateCanvasGroup;

		private bool _wasSet;
		private TweenBase _fadeAnimationOfTrueObject;
		private TweenBase _fadeAnimationOfFalseObject;
		private bool _value;

		private void Awake()
		{
			Refresh();
		}

		private void AnimateCanvasGroup(CanvasGroup target, ref TweenBase animationTarget, bool enable, bool refresh = false)
		{
			// A running fade is stopped and dropped first, so an older tween does not keep driving
			// the same alpha.
			if (animationTarget != null)
			{
				animationTarget.Stop();
				TweensManager.RemoveAnimation(animationTarget);
				animationTarget = null;
			}

			if (target == null)
			{
				return;
			}
			if (!enable)
			{
				target.interactable = false;
				target.blocksRaycasts = false;
			}

			// The fade starts from the current alpha, so switching back midway continues from
			// where it is.
			animationTarget = new TweenCanvasGroupAlpha(target, target.alpha, enable ? 1f : 0f);
			animationTarget.Time = _fadeTime;
			animationTarget.UnscaledTime = true;
			animationTarget.Creator = this;
			if (refresh)
			{
				animationTarget.OnFinish = Refresh;
			}
			animationTarget.Play();
		}


		private void Refresh()
		{
			if ((this == null) || this.Destroyed())
			{
				return;
			}

			if (_trueObject != null)
			{
				_trueObject.ChangeActive(_value);
			}
			if (_falseObject != null)
			{
				_falseObject.ChangeActive(!_value);
			}

			if (_trueObjectCanvasGroup != null)
			{
				_trueObjectCanvasGroup.Enable(_value);
			}

			if (_falseObjectCanvasGroup != null)
			{
				_falseObjectCanvasGroup.Enable(!_value);
			}
		}
	}
}
