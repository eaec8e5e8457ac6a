/*
 * Shows a gear item as a mini icon inside chat. The icon is created once under _iconParent and
 * reconfigured on each SetupIcon call. The class also supplies a run of spaces that leaves room
 * for the icon in text.
 */
using UnityEngine;

namespace Questland
{
	public class QLChatItemIcon : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _iconParent;

		private QLItemIcon _icon;

		private string _underIcon;

		[SerializeField]
		private int _underIconSpacesCount = 7;

		[SerializeField]
		private bool _isTappable = true;

		public void SetupIcon(GearItem item)
		{
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}
			// The icon size follows the parent's width. When _isTappable is false, both tap and
			// hold are turned off. A tap opens the item's popup.
			QLItemIcon.Config config = new QLItemIcon.Config
			{
				IconSize = (int)_iconParent.sizeDelta.x,
				ColliderEnabled = _isTappable,
				HoldActionEnabled = _isTappable,
				ElementsToRemove = (QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats),
				IconType = IconType.IconMini,
				Item = item,
				OnItemSelected = delegate(long itemID)
				{
					if (item != null)
					{
						item.ShowPopup(null, null, false, null, true);
					}
				}
			};
			_icon.Set(config);
		}

		public string GetUnderIconString()
		{
			// The string is built on the first call and cached. With the default count this gives
			// 7 spaces.
			return _underIcon ?? (_underIcon = new string(' ', _underIconSpacesCount));
		}
	}
}
