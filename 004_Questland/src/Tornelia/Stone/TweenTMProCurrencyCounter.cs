/*
 * Counts a text between two integers: each step truncates the value toward zero, formats it with
 * StringFormatter.BigNumberSymbolicated and inserts the result into Format at {0}.
 */
using UnityEngine;

namespace Tornelia.Stone
{
	/// <inheritdoc />
	/// <summary>
	/// Animation to control currency counters. [0..1]
	/// </summary>
	public class TweenTMProCurrencyCounter : TweenBase
	{
		public string Format = "{0}";
		
		public TweenTMProCurrencyCounter(TMPro.TextMeshProUGUI target, int startValue, int endValue) : base(target, startValue, endValue)
		{ }
		
		protected override void SetValue(float value) {
			var target = (TMPro.TextMeshProUGUI) Target;
			if (target == null)
			{
				TweensManager.RemoveAnimation(this);
			} else {
				target.text = string.Format(Format, global::Questland.StringFormatter.BigNumberSymbolicated(((int)value)));
			}
		}
	}
}
