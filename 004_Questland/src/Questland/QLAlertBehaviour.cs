/*
 * One alert popup: it shows the text and sizes its box to fit. It drifts up 20 units over one
 * second, then waits the given time and fades out over one second. When a fade finishes, the
 * before-destroy callback is invoked and the object destroys itself. ForceHide replaces the timed
 * fade with a quicker one from the current alpha.
 */
using Tornelia.Stone;
using System;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLAlertBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _alertLabel;

		[SerializeField]
		private RectTransform _wholeContainer;

		[SerializeField]
		private CanvasGroup _alphaCanvasGroup;

		private TweenBase _hideTween;
		private TweenBase _floatTween;

		private float _timeTillFade;

		private Action _beforeDestroy;

		public void Setup(string text, float timeToShow = 5f)
		{
			_timeTillFade = timeToShow;

			// Empty text destroys the alert at once, before any tween or size is set.
			if (string.IsNullOrEmpty(text))
			{
				Destroy(gameObject);
				return;
			}

			_alertLabel.text = text;
			// The mesh is rebuilt so that bounds reflect the new text. The box is then made 80
			// units taller than the label.
			_alertLabel.ForceMeshUpdate();
			_alertLabel.rectTransform.SetUIHeight(_alertLabel.bounds.size.y);
			_wholeContainer.SetUIHeight(_alertLabel.rectTransform.sizeDelta.y + 80);
			SetupTween();
			SetupFloatTween();
		}

		public void SetupBeforeDestroyCallback(Action callback)
		{
			_beforeDestroy = callback;
		}

		public void ForceHide()
		{
			// Requires Setup to have created _hideTween. The pending fade is stopped and removed
			// so it cannot finish a second time.
			_hideTween.Stop();
			TweensManager.RemoveAnimation(_hideTween);
			_hideTween = null;
			// The new fade takes 0.5 s and starts from the current alpha, so an alert already
			// partly faded does not jump back to full.
			_hideTween = new TweenCanvasGroupAlpha(_alphaCanvasGroup, _alphaCanvasGroup.alpha, 0)
			{
				Time = 0.5f,
				OnFinish = () =>
				{
					if (_beforeDestroy != null)
						_beforeDestroy();

					Destroy(gameObject);
				},
				UnscaledTime= true
			};
			_hideTween.Play();
		}

		protected override void OnDisable()
		{
			// Removes every tween whose Creator is this alert.
			TweensManager.RemoveAllAnimationsByCreator(this);
		}

		protected void OnDestroy()
		{
			TweensManager.RemoveAllAnimationsByCreator(this);
		}

		private void SetupFloatTween()
		{
			Vector2 endPos = _wholeContainer.anchoredPosition;
			// The float target is 20 units above wherever the container sits when Setup runs.
			endPos.y += 20;

			if (_floatTween != null)
			{
				_floatTween.Stop();
				TweensManager.RemoveAnimation(_floatTween);
				_floatTween = null;
			}


			_floatTween = new TweenAnchoredPosition(_wholeContainer, _wholeContainer.anchoredPosition, endPos)
			{
				Creator = this,
				Time = 1f,
				UnscaledTime = true
			};

			_floatTween.Play();
		}

		private void SetupTween()
		{
			_hideTween = new TweenCanvasGroupAlpha(_alphaCanvasGroup, 1, 0)
			{
				Creator = this,
				Time = 1f,
				Delay = _timeTillFade,
				OnFinish = () =>
				{
					if (_beforeDestroy != null)
						_beforeDestroy();

					Destroy(gameObject);
				},
				UnscaledTime = true
			};
			_hideTween.Play();
		}
	}
}
