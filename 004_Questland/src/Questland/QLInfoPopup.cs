/*
 * Unwraps an InfoPopupSetup parameter and passes its AlertInfo to the base popup; any other
 * parameter shows the popup with null.
 */
using Tornelia.Stone;

namespace Questland
{
	public class QLInfoPopup : QLPopupBehaviour
	{
		public override TweenBase Show(object parameter)
		{
			var request = parameter as InfoPopupSetup;
			return request != null ? base.Show(request.AlertInfo) : base.Show(null);
		}

		public class InfoPopupSetup
		{
			public AlertInfo AlertInfo;
		}
	}
}
