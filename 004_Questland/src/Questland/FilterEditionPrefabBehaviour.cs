/*
 * Drives a filter-editing panel: each slot is bound to the current IItemFilter, and a label shows
 * how many of the given gear items pass that filter. SetFilter and SetItems can come in either
 * order. The count is refreshed whenever the filter reports a change, through a listener added
 * while the component is enabled. Save and clear clicks are passed on to the OnSaved and
 * OnFilterCleared callbacks.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class FilterEditionPrefabBehaviour : MonoBehaviour
	{
		public Action OnFilterCleared;
		public Action OnSaved;

		[SerializeField]
		private List<QLFilteredInventoryPopupFilterSlot> _slots;

		[SerializeField]
		private TextMeshProUGUI _availableItemsText;

		private IItemFilter _filter;
		private List<GearItem> _itemsToFilter;

		public void SetFilter(IItemFilter filter)
		{
			if (_filter != null)
			{
				// RemoveAll drops every change listener on the old filter, not only the one this
				// panel added.
				_filter.RemoveAllOnItemFilterChangedListeners();
			}

			_filter = filter;

			if (_filter != null)
			{
				_filter.AddOnItemFilterChangedListener(SetupAvailableItemsCount);
			}

			SetupFilterSlots();
		}

		private void OnEnable()
		{
			if (_filter != null)
			{
				_filter.AddOnItemFilterChangedListener(SetupAvailableItemsCount);
			}
		}

		private void OnDisable()
		{
			if (_filter != null)
			{
				_filter.RemoveAllOnItemFilterChangedListeners();
			}
		}

		private void OnDestroy()
		{
			if (_filter != null)
			{
				_filter.RemoveAllOnItemFilterChangedListeners();
			}
		}

		private void SetupFilterSlots()
		{
			for (int i = 0, iMax = _slots.Count; i < iMax; i++)
			{
				QLFilteredInventoryPopupFilterSlot slot = _slots[i];
				if (_filter == null)
				{
					slot.gameObject.Deactivate();
				}
				else
				{
					slot.Setup(_filter);
					// A slot is shown only when the filter's current active requirements include
					// the slot's own type.
					slot.gameObject.ChangeActive(_filter.CurrentAcitveRequirements().HasType(slot.Type));
				}
			}
		}

		public void OnClickSave()
		{
			if (OnSaved != null)
			{
				OnSaved();
			}
		}

		public void OnClcickClear()
		{
			if (_filter != null)
			{
				_filter.Clear();
			}

			if (OnFilterCleared != null)
			{
				OnFilterCleared();
			}

			SetupFilterSlots();
		}

		private void SetupAvailableItemsCount()
		{
			// Empty text means nothing to count yet: no filter, or no items given.
			if (_filter == null || _itemsToFilter == null)
			{
				_availableItemsText.text = string.Empty;
				return;
			}

			if (_itemsToFilter.Count <= 0)
			{
				// An empty item list shows the count 0 without running the filter.
				_availableItemsText.text = Lexicon.GetByTextTag("I_AVAILABLE_ITEMS", 0);
				return;
			}

			List<GearItem> filteredItems = _filter.Filter(_itemsToFilter);
			if (filteredItems == null)
			{
				_availableItemsText.text = Lexicon.GetByTextTag("I_AVAILABLE_ITEMS", 0);
				return;
			}
			_availableItemsText.text = Lexicon.GetByTextTag("I_AVAILABLE_ITEMS", filteredItems.Count);

		}

		/// <summary>
		/// Stores the list without copying it and shows the count right away.
		/// </summary>
		public void SetItems(List<GearItem> currentParts)
		{
			_itemsToFilter = currentParts;
			SetupAvailableItemsCount();
		}
	}
}
