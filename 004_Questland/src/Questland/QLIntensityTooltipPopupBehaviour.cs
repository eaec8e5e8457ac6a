/*
 * Tooltip popup that closes itself on any frame where no touch is active.
 */
using Tornelia.Stone.Extensions;
using TMPro;

namespace Questland {
	public class QLIntensityTooltipPopupBehaviour : Questland.GenericPopupBehaviour {
		private void Update () {
			if (!Questland.GestureRecognizer.IsAnyTouch()) {
				CloseSelf();
			}
		}
	}
} 
