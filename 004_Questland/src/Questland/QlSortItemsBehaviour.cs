/*
 * Lets the player pick how an inventory list is sorted, through a drop-down of sort buttons. The
 * chosen sort is kept in a static field, so every instance shares it and it survives disabling.
 * SetSortingCategory limits the visible buttons to the sorts allowed for a category and falls back
 * to that category's first sort when the current one is not allowed. ChangeSort stores the picked
 * button's sort, closes the drop-down, updates the label and raises OnSortChanged.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
public class QlSortItemsBehaviour : MonoBehaviour
{
    /// <summary>
    /// Lists the allowed sorts for each category, in order; the first entry is the fallback that
    /// SetSortingCategory uses.
    /// </summary>
    private static readonly Dictionary<SortItemsCategory, List<InventorySort>> SortCategoryToPossibleSortTypes = new Dictionary<SortItemsCategory, List<InventorySort>>
    {
        {SortItemsCategory.Wearable, new List<InventorySort> {InventorySort.Rarity, InventorySort.Level, InventorySort.Type, InventorySort.Boost, InventorySort.Potential}},
        {SortItemsCategory.Orb, new List<InventorySort> {InventorySort.Rarity, InventorySort.Level, InventorySort.EnhanceLevel, InventorySort.Potential}},
        {SortItemsCategory.Part, new List<InventorySort> {InventorySort.Rarity, InventorySort.PartsAmount, InventorySort.Potential, InventorySort.PartsType, InventorySort.BattleEventMultiplier, InventorySort.StatAttack, InventorySort.StatMagic, InventorySort.StatDefence, InventorySort.StatHealth}},
        {SortItemsCategory.Item, new List<InventorySort> {InventorySort.Amount, InventorySort.Rarity}},
        {SortItemsCategory.Pet, new List<InventorySort> {InventorySort.Rarity, InventorySort.Amount}},
    };
        
    [SerializeField] private TextMeshProUGUI _sortLabel;
    [SerializeField] private List<QLDropDownSort> _orderButtons;
    [SerializeField] private GameObject _dropDown;
    [SerializeField] private Color _selectedColor;
    [SerializeField] private Color _unselectedColor;
    public OnSortChanged OnSortChanged;
    
    /// <summary>
    /// Because the field is static, CurrentSortType on any instance reads and writes the same
    /// value, and the choice outlives this object.
    /// </summary>
    private static InventorySort _sort = InventorySort.Rarity;
    public InventorySort CurrentSortType
    {
        get { return _sort; }
        set { _sort = value; }
    }

    private void OnEnable()
    {
        // Refreshes the label each time the object becomes active, since the shared sort may have
        // changed while it was inactive.
        SetSortLabel();
    }

    public void SetSortingCategory(SortItemsCategory category)
    {
        List<InventorySort> sortTypes = null;
        // An unknown category leaves sortTypes null, which hides every button and keeps the
        // current sort.
        SortCategoryToPossibleSortTypes.TryGetValue(category, out sortTypes);
            
        DisplayButtonsForInventorySort(sortTypes);

        if (sortTypes == null)
        {
            return;
        }

        // For example, with the sort on Type and the category Orb, Type is not in Orb's list, so
        // the sort becomes Rarity. The label is not refreshed here; it changes on the next
        // OnEnable or ChangeSort.
        if (!sortTypes.Contains(_sort) && sortTypes.Count > 0)
        {
            _sort = sortTypes[0];
        }
    }

    private void DisplayButtonsForInventorySort(List<InventorySort> inventorySorts)
    {
        for (int i = 0, c = _orderButtons.Count; i < c; i++)
        {
            var currentButton = _orderButtons[i];

            if (currentButton == null)
            {
                continue;
            }

            // Buttons whose sort is not in the list are hidden; null buttons are skipped.
            if (inventorySorts == null || !inventorySorts.Contains(currentButton.Sort))
            {
                currentButton.gameObject.Deactivate();
            }
            else
            {
                currentButton.gameObject.Activate();
            }
        }
    }

    public void OpenDropDown()
    {
        // Works as a toggle: calling it while the drop-down is open closes it.
        var open = _dropDown.activeSelf;
        if (!open)
        {
            for (var i = 0; i < _orderButtons.Count; i++)
            {
                // The button for the current sort is made non-interactable and drawn in the
                // selected color, so it can't be picked again.
                var current = _orderButtons[i].Sort == _sort;
                _orderButtons[i].Button.interactable = !current;
                _orderButtons[i].Title.color = current ? _selectedColor : _unselectedColor;
            }

            _dropDown.SetActive(true);
            _sortLabel.color = _selectedColor;
        }
        else
        {
            CloseDropDown();
        }
    }

    public void ChangeSort(QLDropDownSort sort)
    {
        _sort = sort.Sort;
        CloseDropDown();
        SetSortLabel();
        OnSortChanged.Invoke(_sort);
    }
    
    public void CloseDropDown()
    {
        // Returns early when the drop-down is already closed, so repeated calls leave the label
        // color unchanged.
        if (_dropDown == null || !_dropDown.gameObject.activeSelf)
        {
            return;
        }

        _sortLabel.color = _unselectedColor;
        _dropDown.SetActive(false);
    }

    private void SetSortLabel()
    {
        if (_sortLabel == null)
        {
            return;
        }

        // A sort with no case leaves the previous text. Type and PartsType share one label, and so
        // do Amount and PartsAmount.
        switch (_sort)
        {
            case InventorySort.Rarity:
                _sortLabel.text = Lexicon.GetByTextTag("I_QUALITY");
                break;

            case InventorySort.Price:
                _sortLabel.text = Lexicon.Get(LexiconTags.B_PRICE);
                break;

            case InventorySort.Level:
                _sortLabel.text = Lexicon.Get(LexiconTags.B_LEVEL);
                break;

            case InventorySort.Type:
            case InventorySort.PartsType:
                _sortLabel.text = Lexicon.Get(LexiconTags.B_TYPE);
                break;

            case InventorySort.EnhanceLevel:
                _sortLabel.text = Lexicon.Get(LexiconTags.B_ENHANCE);
                break;

            case InventorySort.Amount:
            case InventorySort.PartsAmount:
                _sortLabel.text = Lexicon.Get(LexiconTags.I_AMOUNT);
                break;
                
            case InventorySort.Boost:
                _sortLabel.text = Lexicon.Get(LexiconTags.B_BOOST);
                break;
                
            case InventorySort.Potential:
                _sortLabel.text = Lexicon.Get(LexiconTags.I_POTENTIAL);
                break;
                
            case InventorySort.BattleEventMultiplier:
                _sortLabel.text = Lexicon.GetByTextTag("T_SORT_TYPE_FEATURED");
                break;
                
            case InventorySort.StatAttack:
                _sortLabel.text = Lexicon.GetByTextTag("T_SORT_TYPE_ATTACK");
                break;
                
            case InventorySort.StatDefence:
                _sortLabel.text = Lexicon.GetByTextTag("T_SORT_TYPE_DEFENCE");
                break;
                
            case InventorySort.StatHealth:
                _sortLabel.text = Lexicon.GetByTextTag("T_SORT_TYPE_HEALTH");
                break;
                
            case InventorySort.StatMagic:
                _sortLabel.text = Lexicon.GetByTextTag("T_SORT_TYPE_MAGIC");
                break;
        }
    }
}
}
