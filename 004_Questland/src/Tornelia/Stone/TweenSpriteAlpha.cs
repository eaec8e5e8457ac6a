/*
 * Fades a SpriteRenderer by setting only the alpha of its colour to the tween value; the start and
 * end alpha go to the base constructor.
 */
using UnityEngine;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control sprite alpha interpolation. [0..1]
    /// </summary>
    public class TweenSpriteAlpha : TweenBase
    {
		// FIELDS: -------------------------------------------------------------------------------
		// none
		
		
		
		// INIT: ---------------------------------------------------------------------------------
		
		public TweenSpriteAlpha(SpriteRenderer target, float startAlpha, float endAlpha) : base(target, startAlpha, endAlpha) { }

		



		// PROTECTED: ----------------------------------------------------------------------------

		protected override void SetValue(float value) {
			var target = (SpriteRenderer) Target;
			if (target == null)
			{
				TweensManager.RemoveAnimation(this);
			} else {
				// Color is a struct, so it is read, given a new alpha and written back; red, green
				// and blue keep their current values.
				var color = target.color;
				color.a = value;
				target.color = color;
			}
		}
	}
}
