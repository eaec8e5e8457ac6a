/*
 * Fills one banner editor slot from a template item. Set stores the template id and callback,
 * sizes the slot and shows the selection mark. A null item sets TemplateID to 0, which OnClick
 * ignores.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// One banner part template in the banner editor's grid: its icon, a mark when the banner
	/// uses it, and a tap that picks it.
	/// </summary>
	public class QLGuildBannerSlot : MonoBehaviour
	{
		[SerializeField] private Transform _iconParent;
		[SerializeField] private GameObject _selected;
		[SerializeField] private LayoutElement _layoutElement;

		private QLItemIcon _icon;
		private Action<uint> _onSelected;

		public uint TemplateID { get; private set; }

		public bool IsSelected { get; private set; }

		public void Set(GearItem item, Action<uint> onSelected, int slotWidth, bool selected)
		{
			TemplateID = item == null ? 0 : item.TemplateID;
			_onSelected = onSelected;
			IsSelected = selected;

			if (_layoutElement != null)
			{
				_layoutElement.preferredWidth = slotWidth;
			}

			if (_selected != null)
			{
				_selected.ChangeActive(selected);
			}

			if (item == null || _iconParent == null)
			{
				return;
			}

			// The icon is created on first use and then reused on every later Set.
			if (_icon == null)
			{
				_icon = ResourceLoader.CreateIcon(_iconParent);
			}

			_icon.Set(new QLItemIcon.Config
			{
				Item = item,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
				IconSize = slotWidth
			});
		}

		public void OnClick()
		{
			if (TemplateID != 0 && _onSelected != null)
			{
				_onSelected(TemplateID);
			}
		}
	}
}
