using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// Pages a scroll view: each child of the content is a screen, and the view always comes to rest
	/// centred on one of them. A drag lets the view move freely; when it ends, the view glides to the
	/// nearest screen. Snap moves to a screen by index or by its object, at once or gliding. Screens
	/// sit at equal steps of the scroll's normalized position (screen i of n at i / (n - 1)); a page
	/// count can replace the number of children.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollRectSnap : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[SerializeField] private bool _horizontal = true;
		[SerializeField] private bool _vertical;
		/// <summary>
		/// How fast the view glides: the share of the remaining way covered per second.
		/// </summary>
		[SerializeField] private float _snapSpeed = 10f;

		public event Action OnDragStartEvent;
		/// <summary>
		/// The screen the view glides to after a drag.
		/// </summary>
		public event Action<Transform> OnDragEndEvent;
		public event Action<int> OnDragEndIndexEvent;
		public event Action OnSnapBeginEvent;
		public event Action OnSnapEndEvent;

		private const float SnapPrecision = 0.001f;

		private ScrollRect _scrollRect;
		private int _overriddenCount = -1;
		private int _currentIndex;
		private bool _snapping;
		private bool _dragging;
		private float _target;

		private ScrollRect Scroll
		{
			get { return _scrollRect != null ? _scrollRect : (_scrollRect = GetComponent<ScrollRect>()); }
		}

		public void EnableHorizontalSnap(bool enable)
		{
			_horizontal = enable;
		}

		public void EnableVerticalSnap(bool enable)
		{
			_vertical = enable;
		}

		/// <summary>
		/// Pages by this count instead of the content's children (for content laid out as one piece).
		/// </summary>
		public void OverrideChildsCount(int count)
		{
			_overriddenCount = count;
		}

		public int GetScreensCount()
		{
			if (_overriddenCount >= 0)
				return _overriddenCount;

			var content = Scroll != null ? Scroll.content : null;
			return content == null ? 0 : content.childCount;
		}

		/// <summary>
		/// The screen the view rests on, or glides to.
		/// </summary>
		public int GetCurrentIndex()
		{
			return _currentIndex;
		}

		/// <summary>
		/// The screen object the view rests on; null when paging by count or without screens.
		/// </summary>
		public Transform GetCenteredObject()
		{
			var content = Scroll != null ? Scroll.content : null;
			if (content == null || _currentIndex < 0 || _currentIndex >= content.childCount)
				return null;

			return content.GetChild(_currentIndex);
		}

		/// <summary>
		/// The two screens the view is between now: the nearer first. Both are the same screen when the
		/// view rests on one; -1 without screens.
		/// </summary>
		public void GetNearestScreens(out int index, out int secondIndex)
		{
			var count = GetScreensCount();
			if (count <= 0)
			{
				index = secondIndex = -1;
				return;
			}

			var position = Mathf.Clamp01(GetPosition()) * (count - 1);
			var lower = Mathf.FloorToInt(position);
			var upper = Mathf.Min(lower + 1, count - 1);
			if (position - lower <= 0.5f)
			{
				index = lower;
				secondIndex = position - lower < SnapPrecision ? lower : upper;
			}
			else
			{
				index = upper;
				secondIndex = lower;
			}
		}

		public void NextTarget()
		{
			Snap(Mathf.Min(_currentIndex + 1, GetScreensCount() - 1));
		}

		public void PreviousTarget()
		{
			Snap(Mathf.Max(_currentIndex - 1, 0));
		}

		/// <summary>
		/// Moves to the screen that holds the target (the target or one of its parents is a screen).
		/// </summary>
		public void Snap(GameObject target, bool instant = false)
		{
			var content = Scroll != null ? Scroll.content : null;
			if (target == null || content == null)
				return;

			for (var t = target.transform; t != null; t = t.parent)
			{
				if (t.parent == content)
				{
					Snap(t.GetSiblingIndex(), instant);
					return;
				}
			}
		}

		/// <summary>
		/// Moves to the screen of that index (kept within the screens), at once or gliding.
		/// </summary>
		public void Snap(int index, bool instant = false)
		{
			var count = GetScreensCount();
			if (count <= 0)
				return;

			_currentIndex = Mathf.Clamp(index, 0, count - 1);
			_target = count == 1 ? 0f : (float)_currentIndex / (count - 1);
			_snapping = true;

			if (OnSnapBeginEvent != null)
				OnSnapBeginEvent();

			if (instant)
				FinishSnap();
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			_dragging = true;
			_snapping = false;

			if (OnDragStartEvent != null)
				OnDragStartEvent();
		}

		public void OnDrag(PointerEventData eventData)
		{
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			_dragging = false;

			int nearest, second;
			GetNearestScreens(out nearest, out second);
			if (nearest < 0)
				return;

			Snap(nearest);

			if (OnDragEndEvent != null)
				OnDragEndEvent(GetCenteredObject());
			if (OnDragEndIndexEvent != null)
				OnDragEndIndexEvent(_currentIndex);
		}

		private void Update()
		{
			if (!_snapping || _dragging)
				return;

			var position = GetPosition();
			var step = Mathf.Clamp01(_snapSpeed * Time.unscaledDeltaTime);
			position = Mathf.Lerp(position, _target, step);
			if (Mathf.Abs(position - _target) < SnapPrecision)
			{
				FinishSnap();
				return;
			}

			SetPosition(position);
		}

		private void FinishSnap()
		{
			_snapping = false;
			SetPosition(_target);

			if (OnSnapEndEvent != null)
				OnSnapEndEvent();
		}

		private float GetPosition()
		{
			if (Scroll == null)
				return 0f;

			return _horizontal || !_vertical ? Scroll.horizontalNormalizedPosition : 1f - Scroll.verticalNormalizedPosition;
		}

		private void SetPosition(float position)
		{
			if (Scroll == null)
				return;

			if (_horizontal)
				Scroll.horizontalNormalizedPosition = position;
			if (_vertical)
				Scroll.verticalNormalizedPosition = 1f - position;
		}
	}
}
