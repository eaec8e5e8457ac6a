/*
 * Raises a notifier canvas whenever Unity logs an exception, then fades it out once five seconds
 * pass without a new exception. Awake subscribes HandleDebugLog to Application.logMessageReceived,
 * and each exception calls Show, which enables the canvas and stamps the time. Update checks that
 * stamp only while the notifier is visible, and FadeAway runs a one-second alpha tween that
 * disables the canvas when it ends. Show and FadeAway both stop and unregister any running fade
 * tween first, so only one tween drives the canvas alpha at a time.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class ExceptionNotifierBehaviour : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _notifierCanvas;
        /// <summary>
        /// Compared against the difference between two Timer.Timestamp readings.
        /// </summary>
        private const float TIME_BEFORE_FADING_AWAY = 5f;
        private double _showTimeStamp;
        private TweenBase _fadeTween;
        private bool _isVisible;

        #region Override MonoBehaviour Methods

        private void Awake()
        {
            Application.logMessageReceived += HandleDebugLog;
        }

        private void Update()
        {
            if (!_isVisible)
            {
                return;
            }
            double current = Timer.Timestamp();
            // Example: shown at 100.0 and checked at 105.0 gives a difference of 5, so the fade
            // starts; the flag is cleared first so the fade starts only once per show.
            if (current - _showTimeStamp >= TIME_BEFORE_FADING_AWAY)
            {
                _isVisible = false;
                FadeAway();
            }
        }

        #endregion

        private void FadeAway()
        {
            if (_fadeTween != null)
            {
                _fadeTween.Stop();
                TweensManager.RemoveAnimation(_fadeTween);
                _fadeTween = null;
            }

            _isVisible = false;
            // The fade starts from the current alpha, so a canvas caught mid-fade does not jump
            // back to full opacity.
            _fadeTween = new TweenCanvasGroupAlpha(_notifierCanvas, _notifierCanvas.alpha, 0f)
                         {
                             Creator = this,
                             Time = 1f,
                             UnscaledTime = true,
                             OnFinish = () =>
                                        {
                                            // The tween can finish after this behaviour is
                                            // destroyed, and Unity's overloaded null check catches
                                            // that before the canvas is touched.
                                            if (this == null || this.Destroyed())
                                            {
                                                return;
                                            }
                                            _notifierCanvas.Disable();
                                        }
                         };
            _fadeTween.Play();
        }

        private void Show()
        {
            if (_fadeTween != null)
            {
                _fadeTween.Stop();
                TweensManager.RemoveAnimation(_fadeTween);
                _fadeTween = null;
            }

            _notifierCanvas.Enable();

            _isVisible = true;
            // A further exception resets the stamp, so each one restarts the five-second window.
            _showTimeStamp = Timer.Timestamp();
        }

        private void HandleDebugLog(string message, string stackTrace, LogType type)
        {
            // Only LogType.Exception shows the notifier; errors, asserts, warnings and plain logs
            // are ignored.
            if (type == LogType.Exception)
            {
                Show();
            }
        }
    }
}
