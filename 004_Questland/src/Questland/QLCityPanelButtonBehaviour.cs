/*
 * Sizes and colours a city menu button. SetButton removes any badge held in _badgeNew, sets the
 * title and picks white or grey from the active flag, shows the info box and widens it to fit its
 * text, then widens the background to fit the title. SetInfo only swaps the info text and hides
 * the box when that text is null or empty.
 */
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLCityPanelButtonBehaviour : MonoBehaviour
	{
		public TextMeshProUGUI _buttonTitle;
		public RectTransform _buttonBackground;
		public Transform _badgeNewParent;
		public Transform _badgeDoneParent;
		public RectTransform _infoBox;
		public TextMeshProUGUI _infoBoxText;

		private QLBadge _badgeNew;

		private Color _activeColor = new Color(1, 1, 1, 1);
		/// <summary>
		/// Grey at 121 of 255 per channel, used for the title when the button is inactive.
		/// </summary>
		private Color _inactiveColor = new Color(121 / 255f, 121 / 255f, 121 / 255f, 1);
		private bool _active = true;

		public void RemoveBadge()
		{
			if (_badgeNew == null)
				return;

			Destroy(_badgeNew.gameObject);

			_badgeNew = null;
		}

		public void SetButton(string title, string info, bool active = true)
		{
			RemoveBadge();
			_active = active;
			if (title != null && _buttonTitle != null) {
				SetLabelColor();
				_buttonTitle.text = title;
			}

			if (info != null && _infoBoxText != null && _infoBox != null) {
				_infoBoxText.text = info;
				_infoBox.gameObject.SetActive(true);

				//calculate size of text
				_infoBoxText.ForceMeshUpdate();
				float textWidth = _infoBoxText.bounds.size.x;
				// ForceMeshUpdate above makes bounds reflect the new text in this frame; the box
				// is the measured width plus 30.
				_infoBox.SetUIWidth(textWidth + 30);
			}

			if (_buttonBackground != null) {
				//calculate size of text
				_buttonTitle.ForceMeshUpdate();
				float textWidth = _buttonTitle.bounds.size.x;
				float newWidth = textWidth + 50;
				// The background is the title width plus 50, with a floor of 110: a 40-wide title
				// gives 110, a 100-wide title gives 150.
				if (newWidth < 110) {
					newWidth = 110;
				}
				_buttonBackground.SetUIWidth(newWidth);
			}
		}

		private void SetLabelColor()
		{
			_buttonTitle.color = _active ? _activeColor : _inactiveColor;
		}
		public void SetInfo(string info)
		{
			_infoBox.gameObject.SetActive(!string.IsNullOrEmpty(info));
			_infoBoxText.text = info ?? string.Empty;
		}
	}
}
