using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// One item of the reforge panel's list: the item's icon, its free reforge points and a
	/// highlight while it is the selected one. A tap selects it and tells the panel.
	/// </summary>
	public class QLReforgeGearItemMenuButton : MonoBehaviour
	{
		[SerializeField] private Transform _iconParent;
		[SerializeField] private GameObject _selectedFrame;
		[SerializeField] private Button _button;
		[SerializeField] private TextMeshProUGUI _reforgePointsLabel;

		private GearItem _item;
		private QLItemIcon _icon;
		private Action<GearItem> _onSelected;

		/// <summary>The id of the item shown, 0 when none.</summary>
		public long CurrentItemId => _item != null ? _item.ID : 0L;

		public bool IsSelected { get; private set; }

		/// <summary>Whether this is the highlighted button of the list.</summary>
		public bool IsActive()
		{
			return IsSelected;
		}

		public void Setup(GearItem item, Action<GearItem> onSelected)
		{
			_item = item;
			_onSelected = onSelected;
			Deselect();

			if (_icon == null)
				_icon = ResourceLoader.CreateIcon(_iconParent != null ? _iconParent : transform);
			_icon.Set(new QLItemIcon.Config
			{
				Item = item,
				IconSize = 100,
				ShowEnhance = false,
				ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Price,
				OnItemSelected = id => OnClick(),
			});
			SetupReforgePoints();
		}

		/// <summary>Shows the reforge points the item has not spent yet.</summary>
		public void SetupReforgePoints()
		{
			if (_reforgePointsLabel == null)
				return;
			int points = _item != null ? _item.FreeReforgePoints : 0;
			_reforgePointsLabel.gameObject.SetActive(points > 0);
			_reforgePointsLabel.text = points.ToString();
		}

		/// <summary>Lets the button take taps, or not while a reforge runs.</summary>
		public void SetActive(bool active)
		{
			if (_button != null)
				_button.interactable = active;
		}

		public void Select()
		{
			IsSelected = true;
			if (_selectedFrame != null)
				_selectedFrame.SetActive(true);
		}

		public void Deselect()
		{
			IsSelected = false;
			if (_selectedFrame != null)
				_selectedFrame.SetActive(false);
		}

		public void OnClick()
		{
			if (_item == null || (_button != null && !_button.interactable))
				return;
			Select();
			_onSelected?.Invoke(_item);
		}
	}
}
