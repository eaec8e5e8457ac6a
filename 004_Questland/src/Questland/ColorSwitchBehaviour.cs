/*
 * Paints an optional Graphic with one of two colors according to a bool. It repaints in Awake and
 * whenever Value changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class ColorSwitchBehaviour : MonoBehaviour
	{
		public bool Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Assigning the value it already holds skips the repaint.
				if (_value.Equals(value))
				{
					return;
				}

				_value = value;
				Refresh();
			}
		}

		[Header("All fields are optional")]
		[SerializeField]
		private Graphic _graphic;

		[SerializeField]
		private Color _trueColor;

		[SerializeField]
		private Color _falseColor;

		private bool _value;

		private void Awake()
		{
			Refresh();
		}

		private void Refresh()
		{
			// _graphic is optional, as the header says.
			if (_graphic != null)
			{
				_graphic.color = _value ? _trueColor : _falseColor;
			}
		}
	}
}
