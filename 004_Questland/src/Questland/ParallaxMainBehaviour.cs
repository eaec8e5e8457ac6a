/*
 * Drags a layer sideways with a single touch and lets it coast after release. A ParallaxEnabled
 * event switches touch dragging on or off. Nothing runs while the layer is not draggable or during
 * the initial tutorial. Each drag frame moves the layer by the touch's world-space change divided
 * by _pixelsToUnits and records a speed. Without a single touch, that speed decays toward zero.
 * Every move is clamped to the min and max positions divided by _pixelsToUnits.
 */
using UnityEngine;
using Tornelia.Stone;
using UnityEngine.EventSystems;

namespace Questland
{
	public class ParallaxMainBehaviour : ExtendedMonoBehaviour
	{
		private const float MIN_INERTIA_SPEED = 0.01f;

		[SerializeField]
		private int _pixelsToUnits = 100;

		[SerializeField]
		private float _minPosition = 0;
		[SerializeField]
		private float _maxPosition = 0;
		[SerializeField]
		private float _dragPowerPerSec = 1.0f;

		[SerializeField]
		private bool _draggable = true;

		private Camera _gameCamera = null;
		private Vector3 _previousScreenPosition;
		private bool _previousPositionSet = false;
		private float _speed = 0;
		private bool _touchEnabled = false;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.ParallaxEnabled);

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.ParallaxEnabled:
					_touchEnabled = (bool)gameEvent.Parameter;
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		protected void Update()
		{
			if (!_draggable || (QLTutorialManager.Instance != null && QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial)))
			{
				return;
			}

			// Clearing the stored point means the next drag starts fresh instead of jumping from
			// where the last one ended.
			if (!GestureRecognizer.IsSingleTouch())
			{
				_previousPositionSet = false;
				InertiaMovement();
				return;
			}

			if (!_touchEnabled)
			{
				return;
			}

			if (_gameCamera == null)
			{
				_gameCamera = Camera.main;
			}

			// A zero _pixelsToUnits would divide by zero, and a zero orthographic size gives no
			// usable screen-to-world mapping.
			if ((_gameCamera == null) || (_pixelsToUnits == 0) || Tornelia.Stone.GMath.AlmostEquals(_gameCamera.orthographicSize, 0, float.Epsilon))
			{
				return;
			}

			if (!_previousPositionSet)
			{
				_previousScreenPosition = _gameCamera.ScreenToWorldPoint(GestureRecognizer.CurrentPosition());
				_previousPositionSet = true;
			}
			SetPosition();
		}

		private void SetPosition()
		{
			var currentPosition = _gameCamera.ScreenToWorldPoint(GestureRecognizer.CurrentPosition());
			var positionDiff = currentPosition - _previousScreenPosition;

			_previousScreenPosition = currentPosition;

			// The speed is kept before division. InertiaMovement divides it by _pixelsToUnits when
			// it applies it.
			_speed = positionDiff.x / Time.deltaTime;
			AddPositionOffset(new Vector3(positionDiff.x / _pixelsToUnits, 0f, 0f));
		}

		public void AddPositionOffset(Vector3 offset)
		{
			var position = transform.position + offset;
			if (position.x < (_minPosition / _pixelsToUnits))
			{
				position.x = _minPosition / _pixelsToUnits;
			}
			if (position.x > (_maxPosition / _pixelsToUnits))
			{
				position.x = _maxPosition / _pixelsToUnits;
			}
			transform.position = position;
		}

		private void InertiaMovement()
		{
			if (Mathf.Abs(_speed) <= MIN_INERTIA_SPEED)
			{
				return;
			}

			AddPositionOffset(new Vector3(_speed / _pixelsToUnits * Time.deltaTime, 0, 0));
			if (_speed > 0f)
			{
				// For example, speed 0.5 with a drag of 1 per second at 0.1-second frames loses
				// 0.1 per frame and stops after five frames. The clamp keeps the speed from
				// crossing zero.
				_speed -= _dragPowerPerSec * Time.deltaTime;
				if (_speed < 0f)
				{
					_speed = 0f;
				}
			}
			else
			{
				_speed += _dragPowerPerSec * Time.deltaTime;
				if (_speed > 0f)
				{
					_speed = 0f;
				}
			}
		}
	}
}
