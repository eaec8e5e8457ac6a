/*
 * Plays a short scale bump on a UI button each time it is clicked. Awake finds the RectTransform
 * and Button on the same object and hooks OnClick to the button's click event. Each click stops
 * and discards any running scale tween, then plays a new one and snaps the scale back to one when
 * it finishes, so rapid clicks restart the bump instead of stacking.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Button))]
	public class BumpButtonBehaviour : MonoBehaviour
	{
		[SerializeField]
		private AnimationCurve _curve;

		[SerializeField]
		private float _bumpScaleValue = 1.3f;

		[SerializeField]
		private float _bumpTime = 0.5f;

		private Button _button;

		private RectTransform _transform;

		private TweenBase _scaleTween;

		private void Awake()
		{
			_transform = GetComponent<RectTransform>();
			_button = GetComponent<Button>();
			if (_button == null)
			{
				GLog.Warning("Bump button do not have button component on it");
			}
			else
			{
				// The listener is added only when a Button was found; without it clicks never
				// reach OnClick.
				_button.onClick.AddListener(OnClick);
			}
			if (_transform == null)
			{
				GLog.Warning("Bump button do not have RectTransform component on it");
			}
		}

		private void OnClick()
		{
			// Unity's overloaded null check is true for a destroyed object, so a late click on a
			// removed button does nothing.
			if (this == null || this.Destroyed())
			{
				return;
			}
			// The previous tween is stopped and removed from the manager first, so only one scale
			// tween drives this transform at a time.
			if (_scaleTween != null)
			{
				_scaleTween.Stop();
				TweensManager.RemoveAnimation(_scaleTween);
				_scaleTween = null;
			}
			// The tween runs from scale one to the uniform bump scale, 1 to 1.3 by default, over
			// _bumpTime seconds, shaped by the serialized curve.
			_scaleTween = new TweenScale(_transform, Vector3.one, new Vector3(_bumpScaleValue, _bumpScaleValue, _bumpScaleValue))
			{
				Time = _bumpTime,
				Easing = TweenEasing.CreateFromCurve(_curve),
				Creator = this,
				UnscaledTime = true,
				OnFinish = delegate
				{
					// The scale is reset to one when the tween finishes.
					if (_transform != null)
					{
						_transform.localScale = Vector3.one;
					}
				}
			};
			_scaleTween.Play();
		}
	}
}
