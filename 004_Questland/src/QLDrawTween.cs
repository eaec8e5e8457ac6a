/*
 * Scrolls a strip of items leftward in an endless loop, then eases it to a chosen item and calls
 * back on arrival. While _loop is set, Update moves the strip and wraps it. SetTarget picks a
 * randomized target x, a curve and a duration, and switches Update to easing from the current x.
 * During easing, the hover marker tracks the child nearest the parent, and sounds play as distance
 * thresholds are crossed. OnClickChangeSpeed tweens Time.timeScale, and Reset restores it.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Tween;
using Questland;
using UnityEngine;

[ExecuteInEditMode]
public class QLDrawTween : MonoBehaviour
{
	// Public

	public float LoopSpeed = 100f;
	public float FastForwardScale = 6f;

	// Private

	private const float ON_SLOW_DOWN_POSITION = 1500f;
	/// <summary>
	/// Once within this distance of the target, SetHoverPosition plays a click whenever a different
	/// child becomes the nearest.
	/// </summary>
	private const float CLICKS_ARE_PLAYED_POSITION = 200f;
	private const float MINIMUM_OR_MAXIMUM_OFFSET = 5f;
	private const float ANIMATION_TIME_FAST = 1f;
	private const float ANIMATION_TIME_SLOW = 5f;
	private const float TIME_SCALE_DEFAULT = 1f;

	#region Inspector

	[SerializeField] private GameObject _itemHover;
	[SerializeField] private RectTransform _rect;
	[SerializeField] private Transform _trans;
	[SerializeField] private GameObject _fastForwardButton;

	#endregion
	#region Inspector / Animation

	[Header("Animation")]
	public AnimationCurve ACSlow;
	public AnimationCurve ACFast;

	#endregion

	private AnimationCurve _curve;

	private float _offset;
	private float _targetX;
	private float _time;
	private float _maxTime;
	private float _origin;

	private Transform _centerdChild;

	private bool _slowDownPlayed;
	private bool _clicksPlayed;

	private bool _isFast;

	public bool _loop;

	private TweenBase _timeScaleTween;

	private Action _onTargetReached;

	#region UNITY

	private void OnEnable()
	{
		Initialize();
	}

	private void OnDisable()
	{
		Reset();
	}

	private void Initialize()
	{
		_loop = true;
		_slowDownPlayed = false;
		_clicksPlayed = false;
		_onTargetReached = null;

		_itemHover.SetActive(false);
	}

	private void Update()
	{
		var pos = _rect.anchoredPosition;
		if (_loop)
		{
			_time = 0f;
			// Wraps after the strip has moved a full width past its start. For example, with width
			// 3000 it resets to 0 once x drops below -3000. The step is applied per frame, not per
			// second.
			if (pos.x < -_rect.sizeDelta.x)
				pos.x = 0f;
			else
				pos.x -= LoopSpeed;
			_origin = pos.x;
		}
		else
		{
			// Time.deltaTime is scaled by Time.timeScale, so fast-forward shortens the real
			// duration of the easing.
			_time += Time.deltaTime;
			var ratio = _time / _maxTime;
			// Clamping the curve output keeps the position between _origin and _targetX even if
			// the curve overshoots.
			var value = Mathf.Clamp01(_curve.Evaluate(ratio));
			pos.x = Mathf.LerpUnclamped(_origin, _targetX, value);

			SetHoverPosition();

			// Slowdown sound
			if (!_slowDownPlayed && Mathf.Abs(pos.x - _targetX) <= ON_SLOW_DOWN_POSITION)
			{
				_slowDownPlayed = true;
				OnTweenSlowDown();
			}

			if (!_clicksPlayed && Mathf.Abs(pos.x - _targetX) <= CLICKS_ARE_PLAYED_POSITION)
			{
				_clicksPlayed = true;
			}

			// The callback is cleared after it runs, so it fires once. Reset is reached here only
			// when a callback was set.
			if (_time >= _maxTime)
			{
				if (_onTargetReached != null)
				{
					_onTargetReached();
					_onTargetReached = null;
					_fastForwardButton.SetActive(false);
					Reset();
				}
			}
		}
		_rect.anchoredPosition = pos;
	}

	#endregion
	#region API

	public void SetTarget(int targetIndex, int targetWidth, bool fastScroll, Action onTargetReached)
	{
		_onTargetReached = onTargetReached;
		_loop = false;
		_targetX = CalculateTargetPosition(targetIndex, targetWidth);

		_itemHover.SetActive(true);

		_isFast = fastScroll;
		_curve = fastScroll ? ACFast : ACSlow;
		_maxTime = fastScroll ? ANIMATION_TIME_FAST : ANIMATION_TIME_SLOW;
		_origin = _rect.anchoredPosition.x;

		AnimateItemsHover();
	}

	#endregion
	#region Methods

	private float CalculateTargetPosition(int targetIndex, int targetWidth)
	{
		// offset it half width of the gift image + MINIMUM_OR_MAXIMUM_OFFSET
		_offset = UnityEngine.Random.Range(-targetWidth / 2f + MINIMUM_OR_MAXIMUM_OFFSET, (targetWidth / 2f) - MINIMUM_OR_MAXIMUM_OFFSET);
		// Worked example: index 3, width 200 and strip width 1000 give -600 - 1000 - 500 = -2100,
		// plus an offset in [-95, 95].
		var value = targetIndex * -targetWidth - _rect.sizeDelta.x;
		// when starting scrolling the first gift needs to be shifted to the center
		value -= _rect.sizeDelta.x / 2f;
		value += _offset;
		return value;
	}

	private void AnimateItemsHover()
	{
		// Fades the hover marker in from transparent over 0.3 seconds.
		var tween = new TweenCanvasGroupAlpha(_itemHover.GetComponent<CanvasGroup>(), 0f, 1f)
		{
			Time = 0.3f
		};
		tween.Play();
	}

	private void SetHoverPosition()
	{
		Transform childTransform = null;
		var hover = Vector3.zero;
		var currentShortestDistance = Mathf.Infinity;
		// The child nearest this point wins; ties keep the earlier child because the comparison is
		// strict.
		var middleOfTheScreen = transform.parent.position;
		// loop over the children of the parent item
		for (int i = 0; i < _trans.childCount; i++)
		{
			// get the distance between the middle of the parent item and all children.
			var distance = Vector3.Distance(_trans.GetChild(i).position, middleOfTheScreen);
			// If the current distance is shorter then the shortest distance store the current distance
			if (distance < currentShortestDistance)
			{
				// store the value that is closest we need this to set position of the selection hover
				hover = _trans.GetChild(i).position;
				currentShortestDistance = distance;
				childTransform = _trans.GetChild(i);
			}
		}

		// the closes element to the parent item was found
		if (_clicksPlayed)
		{
			// Play Click sound
			if (childTransform != null && _centerdChild != childTransform)
			{
				_centerdChild = childTransform;
				Audio.PlaySound("chest_click");
			}
		}

		// Set the position of the hover
		_itemHover.transform.position = hover;
	}

	private void Reset()
	{
		// Restores normal time scale so leaving the object disabled never keeps the game
		// fast-forwarded.
		Time.timeScale = TIME_SCALE_DEFAULT;
		if (_timeScaleTween != null)
		{
			_timeScaleTween.Stop();
			_timeScaleTween = null;
		}
	}

	private void OnTweenSlowDown()
	{
		Audio.StopSound("chest_loop");

		if (!_isFast)
			Audio.PlaySound("chest_slow_down_long");
		else
			Audio.PlaySound("chest_slow_down_short");
	}

	public void OnClickChangeSpeed(bool accelerate)
	{
		// In fast mode, any click only restores normal speed and stops a running speed tween.
		if (_isFast)
		{
			Reset();

			return;
		}

		var scale = accelerate ? FastForwardScale : TIME_SCALE_DEFAULT;

		if (_timeScaleTween != null)
			_timeScaleTween.Stop();

		// Tweens from the current time scale, so repeated clicks continue from where the last
		// change was.
		_timeScaleTween = new TweenFloatCallback(delegate (float f) { Time.timeScale = f; }, Time.timeScale, scale)
		{
			Time = 0.01f
		};
		_timeScaleTween.Play();
	}

	#endregion
}
