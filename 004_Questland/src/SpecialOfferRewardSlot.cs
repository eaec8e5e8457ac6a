/*
 * Fills one reward row of an offer. Set stores the item and the bold flag, then runs SetSize,
 * SetText and SetIcon in that order. The order matters because the icon size is read back from the
 * layout height that SetSize picks. Bold rows get the larger height and a quality line. The icon
 * is created once and reused on later calls.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Questland;
using TMPro;

public class SpecialOfferRewardSlot : MonoBehaviour
{
    [SerializeField] private Image _tempIcon;
    [SerializeField] private RectTransform _iconContainer;
    [SerializeField] private TextMeshProUGUI _textItemDesc;
    [SerializeField] private TextMeshProUGUI _textAmount;
    [SerializeField] private QLImageColorPalette _colorPalette;
    [SerializeField] private LayoutElement _layoutElement;
    [SerializeField] private float _iconSize;
    [SerializeField] private float _boldIconSize;
    
    private bool _isBold;
    private GearItem _item;
    private QLItemIcon _itemIcon;
    
    public void Set(GearItem item, bool isBold)
    {
        // A null item leaves the row showing whatever was set before.
        if (item == null)
        {
            Log.Message(MessageType.Warning, "Speciall offer reward item is equal null");
            return;
        }
        _item = item;
        _isBold = isBold;
        SetSize();
        SetText();
        SetIcon();
        
    }

    private void SetSize()
    {
        _layoutElement.minHeight = _isBold ? _boldIconSize : _iconSize;
    }
    private void SetText()
    {
        string qualityColor = _colorPalette.GetHexColor(_item.GetQualityColorIndex());
        string amountMark = "<color=#FAE3A5FF>";
        // Top-up and VIP points read as "+", and other items as "x". An amount of 5 gives "x5"
        // inside the colour tag.
        amountMark += (_item.IsTopUpPoints() || _item.IsVipPoints()) ? "+" : "x";
        amountMark += _item.Amount + "</color>";
        
        // Items of inventory type Items get no quality line. Other types get a coloured quality
        // name followed by a line break.
        string qualityText = _item.GetInventoryType() == InventoryType.Items
            ? string.Empty
            : "<color=#" + qualityColor + ">" + Lexicon.GetItemQuality(_item.Quality) + "</color>\n";
            
        string itemName = _item.Name.ToUpper() + " ";
        
        // When there is a separate amount field, the amount goes there and is blanked so the
        // description does not repeat it.
        if (_textAmount != null)
        {
            _textAmount.text = amountMark;
            amountMark = string.Empty;
        }

        if (_textItemDesc != null)
        {
            _textItemDesc.text = _isBold 
                ? $"{qualityText}{itemName}{amountMark}" 
                : $"{itemName}{amountMark}";
        }
    }

    private void SetIcon()
    {
        if (_itemIcon == null)
        {
            _itemIcon = ResourceLoader.CreateIcon(_iconContainer);
        }

        var data = new QLItemIcon.Config
        {
            Item = _item,
            IconSize = (int)_layoutElement.minHeight
        };
        
        QLItemIcon.RemovableElement elementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New;
        
        // The amount already appears in text, so the icon's own amount badge is dropped.
        if (_textAmount != null || _textItemDesc != null)
        {
            elementsToRemove |= QLItemIcon.RemovableElement.Amount;
        }

        data.ElementsToRemove = elementsToRemove;
        
        // The click reads _item at click time, so it opens the popup of the most recent Set.
        data.OnItemSelected = (itemID) =>
        {
            if (_item != null)
            {
                _item.ShowPopup();
            }
        };
        _itemIcon.Set(data);
        // The placeholder image is hidden once the real icon is set.
        _tempIcon.enabled = false;
    }

    private void ShowSelectedItemPopup(GearItem item)
    {
        if (item == null) return;
        item.ShowPopup();
    }
}
