/*
 * Blends a text's colour from start to end over a base range of 0 to 1. Color.Lerp clamps the
 * value, so any overshoot holds at the end colours.
 */
using UnityEngine;

namespace Tornelia.Stone
{
	/// <inheritdoc />
	/// <summary>
	/// Animation to control TMPro color interpolation. [0..1]
	/// </summary>
	public class TweenTMProColorFade : TweenBase
	{
		private Color _startColor;
		private Color _endColor;
		
		public TweenTMProColorFade(TMPro.TextMeshProUGUI target, Color startColor, Color endColor) : base(target, 0f, 1f)
		{
			_startColor = startColor;
			_endColor = endColor;
		}
		
		protected override void SetValue(float value) {
			var target = (TMPro.TextMeshProUGUI) Target;
			if (target == null)
			{
				TweensManager.RemoveAnimation(this);
			} else {
				target.color = Color.Lerp(_startColor, _endColor, value);
			}
		}
	}
}
