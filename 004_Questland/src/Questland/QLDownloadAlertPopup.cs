/*
 * Warns about a pending download and shows its size, formatted for reading, inside a lexicon text;
 * with no Config the size shown is "0".
 */
using Tornelia.Stone;

namespace Questland
{
	public class QLDownloadAlertPopup : GenericPopupBehaviour
	{
		public class Config
		{
			public long BytesToDownload;
		}

		[UnityEngine.SerializeField] private TMPro.TextMeshProUGUI _infoLabel;
		[UnityEngine.SerializeField] private string _lexiconTag;

		public override TweenBase Show(object parameter)
		{
			Config config = parameter as Config;
			string size = config != null ? StringFormatter.BytesToHumanReadable(config.BytesToDownload, 0) : "0";

			// The label is filled only when both the label and its lexicon tag are set.
			if (_infoLabel != null && !string.IsNullOrEmpty(_lexiconTag))
			{
				_infoLabel.text = Lexicon.GetByTextTag(_lexiconTag, size);
			}

			return base.Show(parameter);
		}

		public void ClickDownloadButton()
		{
			CloseSelf();
		}
	}
}
