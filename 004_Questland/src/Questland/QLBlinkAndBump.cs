/*
 * Plays a highlight effect on an icon: a blink object sweeps diagonally across the icon inside the
 * icon's Mask, optionally with a bump that scales the icon to 1.2 and back. Setup computes the
 * sweep endpoints once from the icon's rect. EnableMask turns the mask and the sweep object on for
 * the length of a sweep and off when it finishes. BlinkingAction(true) arms Update to repeat the
 * sweep every four seconds, while BlinkAndBumpAction starts or stops a single sweep with bump.
 * Tweens are tagged with this component as creator so they can be removed together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
	public class QLBlinkAndBump : MonoBehaviour
	{
		private const float START_BLINK_DELAY = 0.0f;
		private const float DELAY_BETWEEN_BLINKS = 4.0f;
		private const float BLINK_DURATION = 0.7f;

		private const float BUMP_SCALE = 1.2f;
		private const float BUMP_STEP_DURATION = 0.2f;
		private const float BETWEEN_STEP_DELAY = 0.05f;
		private const float INERT_GLOW_ALPHA_MAX = 0.25f;

		private const int BLINKING_FRAME_COUNTER_TRIGGER = 240;

		[SerializeField]
		private Image _iconImage;
		[SerializeField]
		private Transform _blinkObject;
		[SerializeField]
		private Image _inertGlowImage;

		private Vector3 _blinkStartPosition;
		private Vector3 _blinkEndPosition;
		private Mask _mask;
		private bool _isSetupInit;
		private bool _blinkInProgress;
		private bool _blinkingActive;
		/// <summary>
		/// Counts down every frame even while blinking is off. It is therefore usually already
		/// below zero when blinking is switched on, so the first sweep starts on the next frame.
		/// </summary>
		private float _timer;

		private void OnDisable()
		{
			EnableMask(false);
			TweensManager.RemoveAllAnimationsByCreator(this);
		}

		private void OnEnable()
		{
			// A sweep still in flight keeps its mask and blink object visible.
			if (!_blinkInProgress)
			{
				EnableMask(false);
			}
		}

		public void Update()
		{
			_timer -= Time.deltaTime;
			if (_blinkingActive && _timer <= 0.0f)
			{
				_timer = DELAY_BETWEEN_BLINKS;
				StartBlink();
			}
		}

		/// <summary>
		/// Places the endpoints 5 units beyond opposite corners of the icon. A 100×60 icon gives a
		/// start of (-55, -35, 1) and an end of (55, 35, 1). Returns false while the icon image or
		/// its RectTransform is missing, and retries on the next call.
		/// </summary>
		private bool Setup()
		{
			if (_isSetupInit)
			{
				return true;
			}

			if (_iconImage != null)
			{
				var bumpTransform = _iconImage.gameObject.GetComponent<RectTransform>();
				if (bumpTransform == null)
				{
					Log.Message(MessageType.Warning, "BlinkAndBump no RectTransform for bump object");
					return false;
				}

				var sideXValue = bumpTransform.rect.width / 2.0f + 5.0f;
				var sideYValue = bumpTransform.rect.height / 2.0f + 5.0f;
				_blinkStartPosition = new Vector3(-sideXValue, -sideYValue, 1);
				_blinkEndPosition = new Vector3(sideXValue, sideYValue, 1);
				_isSetupInit = true;
				return true;
			}

			return false;
		}

		private void StartBlink()
		{
			if (!Setup())
			{
				return;
			}

			EnableMask(true);
			// Earlier tweens from this component are removed first, so a repeated blink restarts
			// rather than running alongside the previous one.
			TweensManager.RemoveAllAnimationsByCreator(this);
			_blinkInProgress = true;
			SetStartBlinkPosition();
			TriggerBlinkObject(START_BLINK_DELAY);
		}

		private void SetStartBlinkPosition()
		{
			if (_blinkObject != null && _isSetupInit)
			{
				_blinkObject.transform.localPosition = _blinkStartPosition;
			}
		}

		public void StartBlinkAndBump()
		{
			if (!Setup())
			{
				return;
			}

			EnableMask(true);
			
			_blinkInProgress = true;
			SetStartBlinkPosition();
			TriggerBlinkObject(START_BLINK_DELAY);
			StartBumpObject();
		}

		/// <summary>
		/// Hides the sweep and disarms the repeat, but leaves running tweens in place.
		/// DeactiveBlinkObject is the call that removes them.
		/// </summary>
		public void StopBlinkAndBump()
		{
			if(!Setup())
			{
				return;
			}

			if (_blinkObject != null)
			{
				EnableMask(false);
				_blinkInProgress = false;
				_blinkingActive = false;
			}
		}
		
		public void BlinkAndBumpAction(bool show)
		{
			if (show)
			{
				StartBlinkAndBump();
			}
			else
			{
				StopBlinkAndBump();
			}
		}
		
		public void BlinkingAction(bool show)
		{
			if (show)
			{
				_blinkingActive = true;
			}
			else
			{
				StopBlinkAndBump();
			}
		}

		private void TriggerBlinkObject(float delay = 0)
		{
			if (_blinkObject == null)
			{
				return;
			}

			var positionTween = new TweenPosition(_blinkObject, _blinkStartPosition, _blinkEndPosition)
			{
				Time = BLINK_DURATION,
				Delay = delay,
				Easing = TweenEasing.CreateSimple(EasingType.EaseInOut),
				OnFinish = () =>
				{
					// Hiding the mask here is what ends each single sweep.
					_blinkInProgress = false;
					EnableMask(false);
				}
			};
			var tweenConcurrent = new TweenConcurrent(new List<TweenBase>{ positionTween });
			tweenConcurrent.Creator = this;
			tweenConcurrent.Play();
		}

		/// <summary>
		/// Reschedules itself on every finish with a four-second delay, so it loops until this
		/// component's tweens are removed. It never toggles the mask.
		/// </summary>
		private void TriggerBlinkingObject(float delay = 0.0f)
		{
			if (_blinkObject == null)
			{
				return;
			}

			var positionTween = new TweenPosition(_blinkObject, _blinkStartPosition, _blinkEndPosition)
			{
				Time = BLINK_DURATION,
				Delay = delay,
				Easing = TweenEasing.CreateSimple(EasingType.EaseInOut),
				OnFinish = () =>
				{
					TriggerBlinkingObject(DELAY_BETWEEN_BLINKS);
				}
			};
			var tweenConcurrent = new TweenConcurrent(new List<TweenBase>{ positionTween });
			tweenConcurrent.Creator = this;
			tweenConcurrent.Play();
		}

		public void DeactiveBlinkObject()
		{
			EnableMask(false);
			TweensManager.RemoveAllAnimationsByCreator(this);
		}

		public void StartBumpObject()
		{
			if(_iconImage == null)
			{
				return;
			}

			// The return step is created in OnFinish and tagged with this creator, so
			// RemoveAllAnimationsByCreator cancels it too. Each step lasts 0.2 s, with a 0.05 s
			// pause before scaling back.
			var scaleTween1 = new TweenScale(_iconImage.gameObject.transform, Vector3.one, new Vector3(BUMP_SCALE, BUMP_SCALE, BUMP_SCALE)) 
			{
				Time = BUMP_STEP_DURATION,
				Easing = TweenEasing.CreateSimple(EasingType.EaseInOut),
				OnFinish = () =>
				{
					if(_iconImage != null)
					{
						var scaleTween = new TweenScale(_iconImage.gameObject.transform, new Vector3(BUMP_SCALE, BUMP_SCALE, BUMP_SCALE), Vector3.one)
						{
							Time = BUMP_STEP_DURATION,
							Delay = BETWEEN_STEP_DELAY,
							Creator = this
						};
						scaleTween.Play();
					}
				}
			};
			var tweenConcurrent = new TweenConcurrent(new List<TweenBase>{ scaleTween1 });
			tweenConcurrent.Creator = this;
			tweenConcurrent.Play();
		}

		/// <summary>
		/// Toggles the Mask component and the blink object together, so the sweep is only visible
		/// while it is clipped to the icon.
		/// </summary>
		private void EnableMask(bool active = true)
		{
			var maskComponent = GetMaskComponent();
			if (maskComponent != null)
			{
				maskComponent.enabled = active;
			}

			if (_blinkObject != null)
			{
				_blinkObject.gameObject.SetActive(active);
			}
		}

		private Mask GetMaskComponent()
		{
			if (_mask == null && _blinkObject != null)
			{
				// The Mask is looked up on the icon image and cached. While it is missing, the
				// lookup and the warning repeat on every call.
				_mask = _iconImage.GetComponent<Mask>();

				if (_mask == null)
				{
					Log.Message(MessageType.Warning, "There is no mask attached to blinkable object: ", transform.name);
				}
			}

			return _mask;
		}
	}
}
