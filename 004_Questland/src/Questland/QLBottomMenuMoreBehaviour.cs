/*
 * Drives an expandable menu whose buttons fly out of one anchor point and back. Awake records each
 * button's layout position as a target, parks every button on _initialAnim, hides the backdrop and
 * hands HideButtons and ShowButtons to a ToggleAnimation, which ShowMenu, HideMenu and ToggleMenu
 * drive. Showing animates only buttons that pass the availability checks and packs them into the
 * first target slots. Hiding sends every active button back to the anchor and deactivates it.
 * Buttons stay non-interactable during tweens and are re-enabled only when the show tween
 * finishes.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
	public partial class QLBottomMenuMoreBehaviour : ExtendedMonoBehaviour
	{
		// ---- editor

		[SerializeField]
		private float _moveTime = 0.3f;

		[SerializeField]
		private float _buttonDelay = 0.05f;

		[SerializeField]
		private Transform _background;

		[SerializeField]
		private Transform _btnMenuMoreArrow;

		[SerializeField]
		private Transform[] _buttons;

		[SerializeField]
		private Transform _initialAnim;

		[SerializeField]
		private AnimationCurve _moveXCurve;

		[SerializeField]
		private AnimationCurve _moveYCurve;

		[SerializeField]
		private Transform jungleButton = null;

		[SerializeField]
		private Transform[] _buttonFollowObjects;

		// ---- protected/private

		private Vector3[] _positions;
		private ToggleAnimation _toggle;

		// ---- base

		protected override void Awake()
		{
#pragma warning disable 0618
			ListenToEvents(GameEventType.LocalizationChanged);
#pragma warning restore 0618

			base.Awake();

			SwithButtons(false);
			_positions = new Vector3[_buttons.Length];
			for (var i = 0; i < _buttons.Length; i++)
			{
				// Reading localPosition before overwriting it captures each button's authored
				// slot; ShowButtons reads these by packed slot index, not by button index.
				_positions[i] = _buttons[i].transform.localPosition;
				_buttons[i].transform.localPosition = _initialAnim.localPosition;
			}

			HideBackground();
			// The toggle starts hidden, matching the parked buttons and hidden background set up
			// just above.
			_toggle = new ToggleAnimation(HideButtons, ShowButtons, showed: false);
		}

		// ---- private

		private Tornelia.Stone.TweenBase ShowButtons()
		{
			var list = new List<Tornelia.Stone.TweenBase>();
			// count advances only for buttons that get a tween, so skipped buttons leave no gap:
			// with buttons 0 to 3 and button 1 disabled, button 2 takes slot 1 and button 3 takes
			// slot 2.
			var count = 0;
			for (var i = 0; i < _buttons.Length; i++)
			{
				// A follow object's position is the target when one exists for this slot;
				// otherwise the position recorded in Awake is used.
				var itemPos = _buttonFollowObjects.Length > count ? _buttonFollowObjects[count].localPosition : _positions[count];
				// Later buttons start sooner: with 4 buttons and a 0.05 delay, button 0 waits 0.2
				// and button 3 waits 0.05.
				var showTween = AnimateShowButton(_buttons[i], itemPos, _buttonDelay * (_buttons.Length - i));
				if (showTween == null)
				{
					continue;
				}

				count++;
				list.Add(showTween);
			}

			var orderedConcurrentTweens = new Tornelia.Stone.TweenConcurrent(list)
			{
				OnFinish = () => SwithButtons(true)
			};
			ShowBackground();

			orderedConcurrentTweens.Play();
			return orderedConcurrentTweens;
		}

		private Tornelia.Stone.TweenBase AnimateShowButton(Transform buttonWidget, Vector3 finalPosition, float delay)
		{
			// A null return makes ShowButtons skip the button without using up a target slot.
			if (buttonWidget == null || QLBottomMenuBehaviour.IsButtonDisabledInMenuMore(buttonWidget))
			{
				return null;
			}

			if (!GameplaySettings.WatchAdSpinEnabled && buttonWidget == jungleButton)
			{
				return null;
			}

			// Activated before tweening so it is visible while moving from wherever it currently
			// sits.
			buttonWidget.gameObject.Activate();

			var result = new List<Tornelia.Stone.TweenBase>();
			// X and Y run as separate tweens with their own curves; the combined tween is not
			// played here but by the concurrent tween in ShowButtons.
			result.Add(new Tornelia.Stone.TweenPositionProperty(buttonWidget.transform, Tornelia.Stone.TweenPositionProperty.TransformProperty.x, buttonWidget.transform.localPosition.x, finalPosition.x) { Time = _moveTime, Easing = Tornelia.Stone.TweenEasing.CreateFromCurve(_moveXCurve), Delay = delay });
			result.Add(new Tornelia.Stone.TweenPositionProperty(buttonWidget.transform, Tornelia.Stone.TweenPositionProperty.TransformProperty.y, buttonWidget.transform.localPosition.y, finalPosition.y) { Time = _moveTime, Easing = Tornelia.Stone.TweenEasing.CreateFromCurve(_moveYCurve), Delay = delay });

			return new Tornelia.Stone.TweenConcurrent(result);
		}

		/// <summary>
		/// Moves a shown button from where it is back onto the initial anim point and hides it there;
		/// null for a missing button or one already hidden.
		/// </summary>
		private Tornelia.Stone.TweenBase AnimateHideButton(Transform buttonWidget, float delay)
		{
			if (buttonWidget == null || !buttonWidget.gameObject.activeSelf)
			{
				return null;
			}

			var target = _initialAnim.localPosition;
			var result = new List<Tornelia.Stone.TweenBase>();
			result.Add(new Tornelia.Stone.TweenPositionProperty(buttonWidget.transform, Tornelia.Stone.TweenPositionProperty.TransformProperty.x, buttonWidget.transform.localPosition.x, target.x) { Time = _moveTime, Easing = Tornelia.Stone.TweenEasing.CreateFromCurve(_moveXCurve), Delay = delay });
			result.Add(new Tornelia.Stone.TweenPositionProperty(buttonWidget.transform, Tornelia.Stone.TweenPositionProperty.TransformProperty.y, buttonWidget.transform.localPosition.y, target.y) { Time = _moveTime, Easing = Tornelia.Stone.TweenEasing.CreateFromCurve(_moveYCurve), Delay = delay });

			return new Tornelia.Stone.TweenConcurrent(result)
			{
				OnFinish = () => buttonWidget.gameObject.Deactivate()
			};
		}

		private void SwithButtons(bool enable)
		{
			// unity issue with interactable shadows inside tweened object
			for (var i = 0; i < _buttons.Length; i++)
			{
				// Only the first Button found on or under each entry is toggled.
				var button = _buttons[i].transform.GetComponentInChildren<Button>();
				if (button != null)
				{
					button.interactable = enable;
				}
			}
		}

		private Tornelia.Stone.TweenBase HideButtons()
		{
			SwithButtons(false);

			var result = new List<Tornelia.Stone.TweenBase>();
			for (var i = 0; i < _buttons.Length; i++)
			{
				// Reverse of the show order: button 0 leaves first and each next one 0.05 later
				// with the default delay.
				var delay = _buttonDelay * i;
				var hideTween = AnimateHideButton(_buttons[i], delay);
				if (hideTween != null)
				{
					result.Add(hideTween);
				}
			}

			var orderedConcurrentTweens = new Tornelia.Stone.TweenConcurrent(result);

			// The background and arrow disappear at once, not after the buttons have returned.
			HideBackground();

			orderedConcurrentTweens.Play();
			return orderedConcurrentTweens;
		}

		private void HideBackground()
		{
			_btnMenuMoreArrow.gameObject.Deactivate();
			_background.gameObject.Deactivate();
		}

		private void ShowBackground()
		{
			_background.gameObject.Activate();
			_btnMenuMoreArrow.gameObject.Activate();
		}

		// ---- public

		public void ShowMenu()
		{
			// _toggle is created in Awake; calls arriving before that are ignored.
			if (_toggle == null)
			{
				return;
			}

			_toggle.AnimateShow(null);
		}

		public void HideMenu()
		{
			if (_toggle == null)
			{
				return;
			}

			_toggle.AnimateHide(null);
		}

		public void ToggleMenu()
		{
			if (_toggle == null)
			{
				return;
			}

			_toggle.Switch();
		}
	}
}
