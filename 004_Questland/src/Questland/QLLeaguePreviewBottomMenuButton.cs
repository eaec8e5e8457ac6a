/*
 * A preview variant of the bottom-menu button. It maps a bool onto the base selected and
 * deselected states. It labels itself with a sub-league letter and shows a cup-style icon only for
 * leagues 1 to 3.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
	public class QLLeaguePreviewBottomMenuButton : QLLeagueBottomMenuButton
	{
		[UnityEngine.SerializeField] private List<Image> _iconsToSet;
		[UnityEngine.SerializeField] private TextMeshProUGUI _indexLabel;
		[UnityEngine.SerializeField] private TextMeshProUGUI _buttonText;

		private System.Action _clickAction;

		public void Selected(bool selected)
		{
			if (selected)
			{
				SetActive();
			}
			else
			{
				Deactivate();
			}
		}

		public void SetIndex(int subleagueNumber, int leagueNumber)
		{
			// Sub-league numbers below 1 and league numbers above the configured count leave the
			// label and icons unchanged.
			if (subleagueNumber <= 0 || leagueNumber > GameMaster.World.Config.PvpLeaguesCount)
				return;

			// Sub-league 1 becomes "A", 2 becomes "B", and so on by character offset.
			var c = 'A';
			c = (char) (c + subleagueNumber - 1);
			_indexLabel.text = c.ToString().ToUpper();

			foreach (var icon in _iconsToSet.Each())
			{
				icon.gameObject.SetActive(false);
			}

			// Only leagues 1 to 3 have an icon. Any other number leaves every icon hidden after
			// the loop above.
			switch (leagueNumber)
			{
				case 1:
					_iconsToSet[0].gameObject.SetActive(true);
					break;

				case 2:
					_iconsToSet[1].gameObject.SetActive(true);
					break;

				case 3:
					_iconsToSet[2].gameObject.SetActive(true);
					break;
			}
		}

		public void UpdateText(string buttonText)
		{
			_buttonText.text = buttonText;
		}
	}
}
