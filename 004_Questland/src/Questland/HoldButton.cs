/*
 * Tells a hold apart from a tap. Pointer down starts a timer that Update advances, and reaching
 * the required time fires the hold event once and stops the timer. Pointer up fires the click
 * event only if no hold fired during that press, then resets all state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Questland
{
	public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private float _requiredHoldTime = 0.4f;

		[SerializeField]
		private UnityEvent _onHold;

		[SerializeField]
		private UnityEvent _onClick;

		private bool _isHolding;
		private float _currentTime;
		private bool _wasHold;

		private void Update()
		{
			if (_isHolding == false)
			{
				return;
			}

			_currentTime += Time.deltaTime;

			if (_currentTime >= _requiredHoldTime)
			{
				_onHold.Invoke();
				_currentTime = 0f;
				_isHolding = false;
				_wasHold = true;
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			_wasHold = false;

			// A press that begins while dragging never starts the timer, but its release still
			// raises click.
			if (eventData.dragging)
			{
				_currentTime = 0f;
				_isHolding = false;
			}
			else
			{
				_isHolding = true;
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (_onClick != null && _wasHold == false)
			{
				_onClick.Invoke();
			}
			_wasHold = false;
			_isHolding = false;
			_currentTime = 0f;
		}
	}
}
