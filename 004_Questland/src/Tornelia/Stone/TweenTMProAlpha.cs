/*
 * Sets a TextMeshProUGUI's alpha to the tween value, with the start and end alpha passed to the
 * base constructor; a null or destroyed text unregisters the tween.
 */
using UnityEngine.UI;

namespace Tornelia.Stone
{
    /// <inheritdoc />
    /// <summary>
    /// Animation to control TMPro alpha interpolation. [0..1]
    /// </summary>
    public class TweenTMProAlpha : TweenBase
    {
		// FIELDS: -------------------------------------------------------------------------------
		// none
		
		
		
		// INIT: ---------------------------------------------------------------------------------
		
		public TweenTMProAlpha(TMPro.TextMeshProUGUI target, float startAlpha, float endAlpha) : base(target, startAlpha, endAlpha) { }

		



		// PROTECTED: ----------------------------------------------------------------------------

		protected override void SetValue(float value) {
			var target = (TMPro.TextMeshProUGUI) Target;
			if (target == null || target.IsDestroyed())
			{
				TweensManager.RemoveAnimation(this);
			} else {
				// The text's alpha property is written directly, not its whole colour.
				target.alpha = value;
			}
		}
	}
}
