using System;
using TMPro;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// A countdown to a server timestamp shown in a text. When it reaches zero the timer hides and
	/// calls its end action once; a timestamp of zero (or one already passed) hides it at once.
	/// </summary>
	public class GenericTimerBehaviour : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private GameObject _root;

		private double _endTimestamp;
		private Action _onEnded;
		private int _shownSeconds = -1;
		private bool _running;

		public void SetTimer(double endTimestamp, Action onEnded = null)
		{
			_endTimestamp = endTimestamp;
			_onEnded = onEnded;
			_shownSeconds = -1;
			_running = true;
			Refresh();
		}

		public void HideTimer()
		{
			_running = false;
			_onEnded = null;
			Show(false);
		}

		private void Update()
		{
			if (_running)
				Refresh();
		}

		private void Refresh()
		{
			var secondsLeft = (int)Math.Ceiling(Math.Max(0, _endTimestamp - Timer.Timestamp()));
			if (secondsLeft <= 0)
			{
				var onEnded = _onEnded;
				HideTimer();
				if (onEnded != null)
					onEnded();
				return;
			}

			Show(true);
			if (secondsLeft == _shownSeconds)
				return;

			_shownSeconds = secondsLeft;
			if (_text != null)
				_text.text = StringFormatter.TimeWithSymbols(secondsLeft);
		}

		private void Show(bool show)
		{
			var target = _root != null ? _root : (_text != null ? _text.gameObject : null);
			if (target != null && target.activeSelf != show)
				target.SetActive(show);
		}
	}
}
