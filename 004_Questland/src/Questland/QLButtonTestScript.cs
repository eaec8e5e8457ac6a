/*
 * Test handlers for a QLButtonLoader. Clicking the enabled button disables and retitles it,
 * clicking the disabled one shows a price and enables it again, and hold and release log how long
 * the press lasted.
 */
using UnityEngine;

namespace Questland
{
	public class QLButtonTestScript : MonoBehaviour
	{
		public void OnClickActive()
		{
			_button.IsEnabled = false;
			_button.UpdateContent(title: "TEST");
			Debug.LogWarning("Active Was Clicked Deactivating button");
		}

		public void OnClickDisabled()
		{
			_button.UpdateContent(title: "ACTIVATE", price: 10000000, iconType: QLTextIconType.Ethernium);
			_button.IsEnabled = true;
			Debug.LogWarning("Disabled Was Clicked Activating button");
		}

		public void OnHold()
		{
			_holdStart = Timer.Timestamp();
			Debug.LogWarning("Start holding started at: "+ _holdStart);
		}

		public void OnReleased()
		{
			_releaseTime = Timer.Timestamp();
			// The duration is the difference of the two Timer timestamps; a release with no hold
			// before it subtracts from 0.
			Debug.LogWarning("Button released hold time:" + (_releaseTime - _holdStart));
		}

		[SerializeField] private QLButtonLoader _button;
		
		private double _holdStart;
		private double _releaseTime;
	}
}
