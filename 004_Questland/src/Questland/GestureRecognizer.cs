/*
 * Watches single-finger input each frame and reports the first straight swipe it sees as a
 * GestureRecognized event. The start point is taken from Input.mousePosition on the first frame of
 * a one-touch sequence, and elapsed time is counted from then. Once a swipe is recognised, nothing
 * more is checked until the touch count leaves one, which resets the state.
 */
using System;
using UnityEngine;

namespace Questland
{
    public class GestureRecognizer : MonoBehaviour
    {
        /// <summary>
        /// A swipe may drift at most 20 pixels off its axis.
        /// </summary>
        private const float SWIPE_ERROR_OFFSET = 20;
        private const float  MAX_SWIPE_TIME = 2.0f;

        private bool _gesturePreformed;
        private Vector2? _initialPosition;
        private double _gestureTime;
        public bool SendEvents;
        private float _swipeDistance = 30;

        protected void Update()
        {
            // Any frame without exactly one touch resets the timer, the latch and the start point,
            // so the next single touch begins a new gesture.
            if (!IsSingleTouch())
            {
                _gesturePreformed = false;
                _gestureTime = 0;
                ResetDelta();
                return;
            }

            if (_gesturePreformed)
            {
                return;
            }
            // After two seconds no swipe can register until the touch sequence ends.
            _gestureTime += Time.deltaTime;
            var deltaPosition = DeltaPosition();
          

            // Example: a delta of (45, 10) reached in 0.5 s gives SwipeRight, while (45, 25) fails
            // every axis test and the gesture keeps waiting. The tests run right, left, up, down,
            // and the first match wins.
            if (deltaPosition.x >= _swipeDistance && Math.Abs(deltaPosition.y) < SWIPE_ERROR_OFFSET && _gestureTime < MAX_SWIPE_TIME)
            {
                if (SendEvents)
                {
                    GameMaster.Events.Rise(GameEventType.GestureRecognized, GestureType.SwipeRight);
                }
                // Latched even when SendEvents is false, so one touch yields at most one swipe.
                _gesturePreformed = true;
                return;
            }

            if (-deltaPosition.x >= _swipeDistance && Math.Abs(deltaPosition.y) < SWIPE_ERROR_OFFSET && _gestureTime < MAX_SWIPE_TIME)
            {
                if (SendEvents)
                {
                    GameMaster.Events.Rise(GameEventType.GestureRecognized, GestureType.SwipeLeft);
                }
                _gesturePreformed = true;
                return;
            }

            if (deltaPosition.y >= _swipeDistance && Math.Abs(deltaPosition.x) < SWIPE_ERROR_OFFSET && _gestureTime < MAX_SWIPE_TIME)
            {
                if (SendEvents)
                {
                    GameMaster.Events.Rise(GameEventType.GestureRecognized, GestureType.SwipeUp);
                }
                _gesturePreformed = true;
                return;
            }

            if (-deltaPosition.y >= _swipeDistance && Math.Abs(deltaPosition.x) < SWIPE_ERROR_OFFSET && _gestureTime < MAX_SWIPE_TIME)
            {
                if (SendEvents)
                {
                    GameMaster.Events.Rise(GameEventType.GestureRecognized, GestureType.SwipeDown);
                }
                _gesturePreformed = true;
            }
        }

        public static bool IsAnyTouch() {
			return (Input.GetMouseButton (0) || Input.GetMouseButton (1));
		}

		public static bool IsSingleTouch()
		{
			return (Input.touchCount == 1);
		}

		public static Vector3 CurrentPosition() {
			return Input.mousePosition;
		}

		private Vector2 DeltaPosition() {
            if (!_initialPosition.HasValue)
            {
              _initialPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            }
            return new Vector2(Input.mousePosition.x, Input.mousePosition.y) - _initialPosition.Value;
		}

        private void ResetDelta()
        {
            _initialPosition = null;
        }
    }
}
