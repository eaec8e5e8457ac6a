/*
 * Popup that fills its title and content texts from a Parameters object before the base popup
 * shows.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLInfoPopupBehaviour : GenericPopupBehaviour
	{
		public class Parameters
		{
			public string TitleText;
			public string ContentText;
		}

		[SerializeField] private TextMeshProUGUI _titleText;
		[SerializeField] private TextMeshProUGUI _contentText;

		public override TweenBase Show(object parameter)
		{
			// The pattern test also fails on null. The popup is still shown, with its texts left
			// as they were.
			if (!(parameter is Parameters parameters))
			{
				GLog.Error($"Error while showing info popup: parameter is null or wrong type");
				return base.Show(parameter);
			}

			_titleText.text = parameters.TitleText;
			_contentText.text = parameters.ContentText;
			return base.Show(parameter);
		}
	}
}
