/*
 * Lerps a renderer's material colour between two colours as the tween value runs from 0 to 1, and
 * unregisters the tween once the renderer is null or destroyed.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	/// <inheritdoc />
	/// <summary>
	/// Animation to control sprite color interpolation. [0..1]
	/// </summary>
	public class TweenRendererColor : TweenBase
	{
		private readonly Color _startColor;
		private readonly Color _endColor;

		public TweenRendererColor(Renderer target, Color startColor, Color endColor) : base(target) {
			_startColor = startColor;
			_endColor = endColor;
		}

		protected override void SetValue(float value) {
			var target = (Renderer) Target;
			if (target == null || target.Destroyed())
			{
				TweensManager.RemoveAnimation(this);
			} else {
				// Renderer.material gives this renderer its own material instance.
				target.material.color = Color.Lerp(_startColor, _endColor, value);
			}
		}
	}
}
