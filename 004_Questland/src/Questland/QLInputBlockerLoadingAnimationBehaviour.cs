/*
 * Each enable fades the canvas group from transparent to opaque over 0.2 seconds of unscaled time
 * after a configurable delay. Disabling removes the running tween, so every enable starts a fresh
 * fade.
 */
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class QLInputBlockerLoadingAnimationBehaviour : MonoBehaviour
	{
		[SerializeField]
		private CanvasGroup _canvasGroup;

		[SerializeField]
		private float _showDelay;

		private TweenBase _animation;

		private void OnEnable()
		{
			if (_canvasGroup == null)
			{
				return;
			}

			// Alpha is set to zero at once so the indicator stays invisible during the delay.
			_canvasGroup.alpha = 0.0f;

			_animation = new TweenCanvasGroupAlpha(_canvasGroup, 0.0f, 1.0f)
			             {
				             Time        = 0.2f,
				             Delay       = _showDelay,
				             UnscaledTime = true
			             };

			_animation.Play();
		}

		private void OnDisable()
		{
			if (_animation == null)
			{
				return;
			}

			TweensManager.RemoveAnimation(_animation);
			_animation = null;
		}
	}
}
