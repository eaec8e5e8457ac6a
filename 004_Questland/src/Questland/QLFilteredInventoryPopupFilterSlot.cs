/*
 * Drives one row of an item-filter editor bound to a single ItemFilterType, in one of two modes
 * chosen by _isSelectable. In value mode, a slider and plus and minus buttons read and write one
 * integer through the filter, and each change refreshes the number text and the slider. In
 * selection mode, the row lists the filter's accepted entries as bullet lines and grows its layout
 * height with the line count. Its select button opens a selection popup, and closing that popup
 * refreshes the list and the height. Setup binds the filter; with a null filter it logs a warning
 * and shows fallback values.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLFilteredInventoryPopupFilterSlot : MonoBehaviour
	{
		/// <summary>
		/// This slider range is used only when Setup received a null filter.
		/// </summary>
		private const int MINIMUM_VALUE_WHEN_FILTER_IS_NULL = 0;
		private const int MAXIMUM_VALUE_WHEN_FILTER_IS_NULL = 100;
		

		
		[SerializeField] private ItemFilterType _filterType;
		[SerializeField] private bool _isSelectable;
		
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _currentValue;
		[SerializeField] private TextMeshProUGUI _selectedItemsFilters;
		
		[SerializeField] private SwitchBehaviour _selectableSwitch;
		[SerializeField] private Slider _slider;
		[SerializeField] private Button _minusButton;
		[SerializeField] private Button _plusButton;
		
		[SerializeField] private LayoutElement _layoutToSet;
		[SerializeField] private LayoutElement _txtLayoutElement;
		
		[SerializeField] private QLButtonLoader _selectButton;
		[SerializeField] private GameObject _notSelectableInputBlocker;
		
		private IItemFilter _filter;
		private ItemFilterType _lockedFilterTypes;

		/// <summary>
		/// Height in selection mode: the text height is 30 plus 15 per listed entry, and the row is
		/// 90 plus that. Three entries give 30 + 45 = 75 and a row of 165, while value mode always
		/// uses 90.
		/// </summary>
		private const int INITIAL_SELECTABLE_TEXT_LINE_SIZE = 30;
		private const int SIZE_PER_TEXT_LINE = 15;
		private const int INITIAL_LAYOUT_SIZE = 90;
		public ItemFilterType Type => _filterType;

		private void OnEnable()
		{
			_selectableSwitch.Value = _isSelectable;
			
			// Listeners are cleared before adding so that repeated enabling does not stack
			// handlers, which would make one click step the value more than once.
			_minusButton.onClick.RemoveAllListeners();
			_plusButton.onClick.RemoveAllListeners();
			_minusButton.onClick.AddListener(OnClickMinusButton);
			_plusButton.onClick.AddListener(OnClickPlusButton);
		}

		public void Setup(IItemFilter filter)
		{
			_filter = filter;
			if (_filter == null)
			{
				Log.Message(MessageType.Warning, "Filter is null");
			}
				
			// The slider range is set before DisplaySliderValue assigns the value, because a Unity
			// Slider clamps its value to its current minimum and maximum.
			SetupSlider();
			SetLayoutSize();

			DisplayCurrentValue();
			DisplaySliderValue();
			DisplayCurrentSelection();
			SetName();

			SetupSelectButton();
			SetupInputBlocker();
		}

		private void SetupInputBlocker()
		{
			if (_isSelectable || _filter == null)
			{
				_notSelectableInputBlocker.gameObject.Deactivate();
			}
			else
			{
				// In value mode, the blocker follows whether the filter reports value changes as
				// locked for this type, covering the controls.
				_notSelectableInputBlocker.ChangeActive(_filter.IsValueChangeLockedForType(_filterType));
			}
		}

		private void SetupSelectButton()
		{
			_selectButton.IsEnabled = _filter != null && !_filter.IsFilterLocked(Type);
		}

		private void SetupSlider()
		{
			if (_isSelectable)
			{
				_slider.gameObject.Deactivate();
				return;
			}
			
			_slider.gameObject.Activate();
			
			// Listeners are removed before the range changes, so a value change caused by clamping
			// to the new range is not written into the filter.
			_slider.onValueChanged.RemoveAllListeners();
			_slider.minValue = _filter != null ? _filter.GetMinimumPossibleValue(_filterType) : MINIMUM_VALUE_WHEN_FILTER_IS_NULL;
			_slider.maxValue = _filter != null ? _filter.GetMaximumPossibleValue(_filterType) : MAXIMUM_VALUE_WHEN_FILTER_IS_NULL;
			
			_slider.onValueChanged.AddListener(OnSliderValueChanged);
		}
		
		private void OnSliderValueChanged(float value)
		{
			if (_isSelectable || _filter == null)
				return;
			
			// The float is truncated, so 7.8 becomes 7.
			SetValue((int)value);
		}

		private void SetValue(int value)
		{
			// Negative values are clamped to 0 before the filter is written; values above the
			// slider's range are not checked here.
			if (value < 0)
			{
				value = 0;
			}
			
			_filter.SetValue(_filterType, value);
			DisplayCurrentValue();
			DisplaySliderValue();
		}

		private void SetLayoutSize()
		{
			if (!_isSelectable)
			{
				_layoutToSet.preferredHeight = INITIAL_LAYOUT_SIZE;
			}
			else
			{
				int textHeight = GetTextHeight();
				_txtLayoutElement.preferredHeight = textHeight;
				_layoutToSet.preferredHeight = INITIAL_LAYOUT_SIZE + _txtLayoutElement.preferredHeight;
			}
		}

		public void OnClickPlusButton()
		{
			if (_isSelectable || _filter == null)
			{
				return;
			}

			// The step starts from the filter's stored value, not the slider, and stops at the
			// slider maximum: with a maximum of 100, 99 becomes 100 and 100 stays 100.
			int currentValue = _filter.GetValueForType(_filterType);
			if (currentValue >= _slider.maxValue)
			{
				return;
			}
		
			currentValue++;
			SetValue(currentValue);
		}

		public void OnClickMinusButton()
		{
			if (_isSelectable || _filter == null)
			{
				return;
			}
			
			int currentValue = _filter.GetValueForType(_filterType);
			if (currentValue <= _slider.minValue)
			{
				return;
			}
		
			currentValue--;
			SetValue(currentValue);
		}

		public void OnClickSelectButton()
		{
			// Repeats the lock check from SetupSelectButton, so calling this handler directly
			// cannot open the popup for a locked filter.
			if (_filter == null || _filter.IsFilterLocked(Type))
			{
				return;
			}
				
			QLItemFilterSelectionPopup.Config config = new QLItemFilterSelectionPopup.Config {Filter = _filter};
			switch (Type)
			{
				case ItemFilterType.AcceptableSets:
					config.SelectionType = QLItemFilterSelectionPopup.SelectionType.WearableSet;
					break;

				case ItemFilterType.AcceptableQualities:
					config.SelectionType = QLItemFilterSelectionPopup.SelectionType.Quality;
					break;

				case ItemFilterType.AcceptableSlots:
					config.SelectionType = QLItemFilterSelectionPopup.SelectionType.EquipSlot;
					break;
				
				case ItemFilterType.AcceptableOrbType:
					config.SelectionType = QLItemFilterSelectionPopup.SelectionType.Stat;
					break;

				// Filter types without a selection popup return without showing anything.
				default:
					return;
			}

			PopupManager.Instance.ShowPopup(PopupType.ItemFilterSelectionPopup, config, onClosed: () =>
			{
				DisplayCurrentSelection();
				SetLayoutSize();
			});
		}
		
		public void SetName()
		{
			_name.text = ItemFilter.GetName(_filterType).ToUpper();
		}

		private void DisplaySliderValue()
		{
			if (_isSelectable || _filter == null)
				return;
			
			_slider.value = _filter.GetValueForType(_filterType);
		}
	
		private void DisplayCurrentValue()
		{
			if (_isSelectable || _filter == null)
			{
				_currentValue.text = string.Empty;
			}
			else
			{
				_currentValue.text = _filter.GetValueForType(_filterType).ToString();
			}
		}

		private void DisplayCurrentSelection()
		{
			// Value-mode rows leave this text untouched.
			if (!_isSelectable)
				return;

			string selectedItemsFilterDescription = null;
			switch (_filterType)
			{
				case ItemFilterType.AcceptableSets:
					selectedItemsFilterDescription = GetAcceptedSetsDescription();
					break;

				case ItemFilterType.AcceptableQualities:
					selectedItemsFilterDescription = GetAcceptedQualitiesDescription();
					break;

				case ItemFilterType.AcceptableSlots:
					selectedItemsFilterDescription = GetAcceptedSlotsDescription();
					break;

				case ItemFilterType.AcceptableOrbType:
					selectedItemsFilterDescription = GetAcceptableOrbTypes();
					break;

				default:
					_selectedItemsFilters.text = string.Empty;
					return;
			}

			if (selectedItemsFilterDescription == null)
			{
				_selectedItemsFilters.text = string.Empty;
			}
			else
			{
				_selectedItemsFilters.text = selectedItemsFilterDescription.ToUpper();
			}
		}

		private string GetAcceptableOrbTypes()
		{
			if (!_isSelectable || _filter == null)
				return string.Empty;

			string desc = string.Empty;
			var acceptableOrbTypes = _filter.AcceptableOrbTypes;
			if (acceptableOrbTypes == null)
				return string.Empty;
			
			for (int ind = 0, cnt = acceptableOrbTypes.Count; ind < cnt; ++ind)
			{
				string stat = Lexicon.GetStatShortcut(acceptableOrbTypes[ind]);
				// Each entry adds a line of the form "- NAME" followed by a newline, so an empty
				// or null list yields an empty string.
				desc += "- " + stat.ToUpper() + "\n";
			}
			
			if (string.IsNullOrEmpty(desc))
			{
				desc = string.Empty;
			}
			return desc;
		}
		
		private string GetAcceptedSlotsDescription()
		{
			if (!_isSelectable || _filter == null)
				return string.Empty;

			string desc = string.Empty;
			var acceptedSlots = _filter.AcceptableSlots;
			if (acceptedSlots == null)
				return string.Empty;
			
			// Uses the same bullet format as the orb-type list, with slot names from Lexicon.
			for (int ind = 0, cnt = acceptedSlots.Count; ind < cnt; ++ind)
			{
				string slotName = Lexicon.GetEquipSlot(acceptedSlots[ind]);
				desc += "- " + slotName.ToUpper() + "\n";
			}
			
			if (string.IsNullOrEmpty(desc))
			{
				desc = string.Empty;
			}
			return desc;
		}
		
		private string GetAcceptedQualitiesDescription()
		{
			if (!_isSelectable || _filter == null)
				return string.Empty;

			string desc = string.Empty;
			var acceptedQualities = _filter.AcceptableQualities;
			if (acceptedQualities == null)
				return string.Empty;
			// Uses the same bullet format, with quality names from Lexicon.
			for (int ind = 0, cnt = acceptedQualities.Count; ind < cnt; ++ind)
			{
				string qualityName = Lexicon.GetItemQuality(acceptedQualities[ind]);
				desc += "- " + qualityName.ToUpper() + "\n";
			}
			
			if (string.IsNullOrEmpty(desc))
			{
				desc = string.Empty;
			}
			return desc;
		}

		private string GetAcceptedSetsDescription()
		{
			if (!_isSelectable || _filter == null)
				return string.Empty;

			string desc = string.Empty;
			var acceptedSets = _filter.AcceptableWearableSets;
			if (acceptedSets == null)
				return string.Empty;
			// Uses the same bullet format, with set names looked up in the world's wearable sets.
			for (int ind = 0, cnt = acceptedSets.Count; ind < cnt; ++ind)
			{
				string setName = GameMaster.World.WearableSets.GetSetName(acceptedSets[ind]);
				desc += "- " + setName.ToUpper() + "\n";
			}
			
			if (string.IsNullOrEmpty(desc))
			{
				desc = string.Empty;
			}
			return desc;
		}
		
		private int GetTextHeight()
		{
			if (_filter == null)
				return 0;

			int textHeight = INITIAL_SELECTABLE_TEXT_LINE_SIZE;
			
			int toAddAmount;
			switch (_filterType)
			{
				case ItemFilterType.AcceptableSets:
					toAddAmount = _filter.AcceptableWearableSets == null ? 0 : _filter.AcceptableWearableSets.Count;
					break;

				case ItemFilterType.AcceptableQualities:
					toAddAmount = _filter.AcceptableQualities == null ? 0 : _filter.AcceptableQualities.Count;
					break;

				case ItemFilterType.AcceptableSlots:
					toAddAmount = _filter.AcceptableSlots == null ? 0 : _filter.AcceptableSlots.Count;
					break;

				case ItemFilterType.AcceptableOrbType:
					toAddAmount = _filter.AcceptableOrbTypes == null ? 0 : _filter.AcceptableOrbTypes.Count;
					break;

				default:
					return 0;
			}

			// With no entries this returns 0 rather than the base of 30, so an empty selection row
			// collapses to the 90-unit layout height.
			if (toAddAmount <= 0)
				return 0;
			
			textHeight += SIZE_PER_TEXT_LINE * toAddAmount;
			return textHeight;
		}
	}
}
