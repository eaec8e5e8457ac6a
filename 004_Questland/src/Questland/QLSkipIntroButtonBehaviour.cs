/*
 * Shows the skip button for a short while whenever the screen is touched during the intro, fading
 * it in and fading it out again after idle time. A click only counts once the button is visibly
 * faded in, and it ends the intro through the target's button path, which skips the closing wait.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	[RequireComponent(typeof(CanvasGroup), typeof(Button))]
	public class QLSkipIntroButtonBehaviour : MonoBehaviour
	{
		[SerializeField]
		private IntroBehaviour _target;

		private CanvasGroup _cachedCanvasGroup;
		private Button      _cachedButton;
		private TweenBase   _showAnimation;

		private void Awake()
		{
			_cachedCanvasGroup = GetComponent<CanvasGroup>();
			_cachedButton      = GetComponent<Button>();
		}

		private void Start()
		{
			_cachedButton.interactable = false;
		}

		private void Update()
		{
			if (IntroBehaviour.Running && GestureRecognizer.IsAnyTouch())
			{
				ShowButtonIfNotVisible();
			}
		}

		public void SkipIntroClick()
		{
			if (_cachedCanvasGroup.alpha > 0.1f)
			{
				_cachedButton.gameObject.Deactivate();
				_target.IntroFinishedFromButton();
			}
		}

		private void ShowButtonIfNotVisible()
		{
			// A touch while the button is usable restarts its hide countdown. A touch during the
			// fade-in does nothing, because the fade's OnFinish schedules the hide itself.
			if (_cachedButton.interactable || (_showAnimation != null && _showAnimation.IsPlaying()))
			{
				ScheduleHideButton();
				return;
			}
			TweensManager.RemoveAllAnimationsByCreator(this);

			_showAnimation = new TweenCanvasGroupAlpha(_cachedCanvasGroup, 0, 1)
			{
				Time         = 0.3f,
				Delay        = 0.1f,
				UnscaledTime = true,
				Creator      = this,
				OnFinish     = () =>
				{
					_cachedButton.interactable = true;
					ScheduleHideButton();
				}
			};
			_showAnimation.Play();
		}

		private void ScheduleHideButton()
		{
			if (!_cachedButton.interactable) { return; }
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
			// After 2 seconds with no newer touch, the button fades out over 2 seconds and becomes
			// non-interactable only once it is fully transparent.
			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(2, () =>
			{
				new TweenCanvasGroupAlpha(_cachedCanvasGroup, 1, 0)
				{
					Time         = 2,
					UnscaledTime = true,
					Creator      = this,
					OnFinish     = () => { _cachedButton.interactable = false; }
				}.Play();
			}, this));
		}

		private void OnDisable()
		{
			TweensManager.RemoveAllAnimationsByCreator(this);
			GameMaster.Jobs.RemoveDelayedJobByCreator(this);
		}
	}
}
