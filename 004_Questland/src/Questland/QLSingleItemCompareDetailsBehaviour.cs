/*
 * Fills one side of an item comparison panel: the name with its boost level, quality, potential,
 * bonuses, docked orbs, icon, set info and four stat bars, each shown against an optional second
 * item. Setup stores the item, the owner profile id, the stat scale and the compare item in
 * fields, then runs each Setup step in a fixed order. Every step reads those fields and handles a
 * null item by hiding or blanking its part. Icons for the item, each orb type and the set are
 * spawned once and kept in fields, so later Setup calls reuse them.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
public class QLSingleItemCompareDetailsBehaviour : MonoBehaviour
{
    private const string FORMAT_ORB_STAT = "+{0} {1}";
    
    [Header("Empty Item Hover")]
    [SerializeField] private CanvasGroup _emptyItemCurtain;

    [SerializeField] private Color _betterStatColor = new Color(169f, 212f, 86f, 255f);
    [SerializeField] private Color _worseStatColor  = new Color(199f, 93f, 64f, 255f);
    [SerializeField] private Color _normalStatColor  = new Color(199f, 93f, 64f, 255f);

    [Header("Item Presentation")]
    [SerializeField] private RectTransform _iconParent;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _quality;
    [SerializeField] private UUITextMeshProColorPalette _qualityColor;
    [SerializeField] private TextMeshProUGUI _labelPotential;

    [Header("Bonuses & Passive Skill")]
    [SerializeField] private QLItemBonusBehaviour _itemBonusBehaviour;
    
    [Header("Orbs")]
    [SerializeField] private CanvasGroup _orbsContainer;
    [SerializeField] private List<RectTransform> _orbParents;
    [SerializeField] private List<TextMeshProUGUI> _orbValues;

    [Header("Stats")]
    [SerializeField] private List<QLItemStatisticBarBehaviour> _statBars;

    [Header("Set Info")]
    [SerializeField] private RectTransform _setIconParent;
    [SerializeField] private TextMeshProUGUI _txtSetName;
    [SerializeField] private GameObject _setContainer;
    
    /// <summary>
    /// These fields are overwritten on each Setup and read by all the Setup steps; _scaleValue
    /// comes from the caller, so the bars use a scale chosen outside this panel.
    /// </summary>
    private GearItem _item;
    private GearItem _compareItem;
    private long _profileId;
    
    private int _scaleValue;
    private QLItemIcon _spawnedItemIcon;
    /// <summary>
    /// Holds one icon per orb stat type. GetIcon creates an icon on first use, and again if the
    /// stored one has been destroyed.
    /// </summary>
    private readonly Dictionary<GearItem.StatType, QLItemIcon> _spawnedOrbIcon = new Dictionary<GearItem.StatType, QLItemIcon>();
    private QLItemIcon _setIcon;

    public void Setup(GearItem item, long profileId, int scaleValue, GearItem compareItem)
    {
        _item = item;
        _profileId = profileId;
        _scaleValue = scaleValue;
        _compareItem = compareItem;
        
        SetupEmptyItemCurtain();
        // SetupItemName must run before SetupBoostLevel, because SetupBoostLevel appends its
        // suffix to the name text that is already set.
        SetupItemName();
        SetupBoostLevel();
        SetupItemQuality();
        SetupItemPotential();
        _itemBonusBehaviour.SetItem(item);
        SetupOrbs();
        SetupItemIcon();
        SetupSetName();
        SetupStatBars();
    }

    private void SetupStatBars()
    {
        // Fixed index mapping: bars 0 to 3 are Health, Attack, Defence and Magic, so _statBars
        // needs at least four entries. Each bar also receives the shared scale and the compare
        // item.
        _statBars[0].SetupItem(_item, GearItem.StatType.Health, _scaleValue, _compareItem);
        _statBars[1].SetupItem(_item, GearItem.StatType.Attack, _scaleValue, _compareItem);
        _statBars[2].SetupItem(_item, GearItem.StatType.Defence, _scaleValue, _compareItem);
        _statBars[3].SetupItem(_item, GearItem.StatType.Magic, _scaleValue, _compareItem);
    }

    private void SetupItemIcon()
    {
        if (_item == null)
        {
            _iconParent.gameObject.Deactivate();
            return;
        }

        if (_spawnedItemIcon == null)
        {
            _spawnedItemIcon = ResourceLoader.CreateIcon(_iconParent);
        }
        
        // CreateIcon may yield null. In that case the icon area stays hidden and the cached field
        // stays null, so the next Setup tries again.
        if(_spawnedItemIcon == null)
        {
            _iconParent.gameObject.Deactivate();
            return;
        }
        
        _iconParent.gameObject.Activate();
        // The icon size follows the parent's width, and the enhance, price, amount and new markers
        // are stripped for this view.
        var iconConfig = new QLItemIcon.Config
        {
            Item = _item,
            HoldActionEnabled = false,
            ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | 
                               QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.New,
            IconSize = (int) _iconParent.sizeDelta.x
        };
        _spawnedItemIcon.Set(iconConfig);
    }

    private void SetupEmptyItemCurtain()
    {
        if (_item == null)
        {
            _emptyItemCurtain.Enable();
            return;
        }
        
        _emptyItemCurtain.Disable();
    }

    private void SetupItemName()
    {
        _name.text = _item != null ? _item.Name.ToUpper() : string.Empty;
    }

    private void SetupItemQuality()
    {
        // On a null item only the text is blanked; the color palette keeps its previous index.
        if (_item == null)
        {
            _quality.text = string.Empty;
            return;
        }
        
        _quality.text = Lexicon.GetItemQuality(_item.Quality);
        _qualityColor.ColorIndex = _item.GetQualityColorIndex();
        _qualityColor.updateColor();
    }

    private void SetupItemPotential()
    {
        if (_item == null)
        {
            _labelPotential.text = string.Empty;
            return;
        }
        
        // Boost potential is appended only when BoostLevel is above 0 and is rounded to one
        // decimal: a BoostPotential of 12.36 shows as +12.4.
        _labelPotential.text = $"{Lexicon.GetByTextTag("I_POTENTIAL")}: <color=#FFCE2F>{_item.Potential}</color>" 
                               + (_item.BoostLevel > 0 
                                   ? $" <color=#BBFE58>+{System.Math.Round(_item.BoostPotential, 1)}</color>" 
                                   : string.Empty);
    }

    private void SetupBoostLevel()
    {
        // Valuables, orbs, parts, usable items and unboosted items keep the plain name; for other
        // items a boost level of 3 appends +3 in the boost color.
        if (_item == null || _item.IsValuable || _item.IsOrb || _item.IsPart || _item.IsUsable() || _item.BoostLevel == 0)
        {
            return;
        }
        
        _name.text = $"{_name.text} <color=#BBFE58FF>+{_item.BoostLevel}";
    }

    private void SetupOrbs()
    {
        if (_item == null)
        {
            _orbsContainer.Disable();
            return;
        }
        
        _orbsContainer.Enable();
        
        // All orb slots and labels are cleared before the early return below, so an item that
        // shows no orbs never keeps the orbs of an item shown earlier.
        for (int i = 0, c = _orbParents.Count; i < c; i++)
        {
            _orbParents[i].gameObject.Deactivate();
        }

        for (int i = 0, c = _orbValues.Count; i < c; i++)
        {
            _orbValues[i].text = string.Empty;
        }

        // Orbs are read only for an item equipped on a hero with a nonzero profile id; any other
        // item shows the empty orb area.
        if (_profileId == 0 || _item.EquippedOn != GearItem.EquipedPlace.Hero)
        {
            return;
        }

        var orbsDockedInItem = GameMaster.World.HeroProfileItems.GetDockedOrbs(_profileId, _item.Slot);
        // The compare item's orbs are looked up with its UserID and the shown item's slot. With no
        // compare item the list is empty, so every label compares against 0.
        var orbsDockedInComparedItem = _compareItem != null
            ? GameMaster.World.HeroProfileItems.GetDockedOrbs(_compareItem.UserID, _item.Slot)
            : new List<GearItem>();
        
        for (int i = 0, c = orbsDockedInItem.Count; i < c; i++)
        {
            GearItem orb;
            var orbType = orbsDockedInItem[i].GetOrbType();
            // The label is set before the parent check. Orb types other than Health, Attack and
            // Defence have neither a label nor a parent, so they are skipped in both places.
            SetupOrbLabel(orbType, orbsDockedInItem[i], orbsDockedInComparedItem);

            var parent = GetParentForOrbType(orbType);
            
            if (parent == null)
            {
                continue;
            }

            var icon = GetIcon(orbType);
            if (icon == null)
            {
                parent.gameObject.Deactivate();
                continue;
            }
            
            orb = orbsDockedInItem[i];
            if( orb == null)
            {
                parent.gameObject.Deactivate();
                continue;
            }

            parent.gameObject.Activate();
            
            var config = new QLItemIcon.Config
            {
                Item              = orb,
                IconSize          = (int) parent.sizeDelta.x,
                OnItemSelected    = (l) =>
                {
                    orb.ShowPopup();
                },
                ElementsToRemove  = QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.New,
                HoldActionEnabled = true,
                IconType          = IconType.Icon,
                ShowEnhance       = true
            };
            
            icon.Set(config);
        }
    }

    private void SetupOrbLabel(GearItem.StatType orbType, GearItem orb, List<GearItem> orbsDockedInComparedItem)
    {
        var label = GetLabelForOrbType(orbType);
        
        if (label == null)
        {
            return;
        }
        
        if (orb == null)
        {
            label.text = string.Empty;
            return;
        }
        
        GearItem comparedItem = null;
        
        for (int i = 0, c = orbsDockedInComparedItem.Count; i < c; i++)
        {
            // Only the first compared orb of the same stat type is used.
            if (orbsDockedInComparedItem[i].GetOrbType() == orbType)
            {
                comparedItem = orbsDockedInComparedItem[i];
                break;
            }
        }

        var orbStat = orb.GetOrbStat();
        var comparedOrbStat = 0;

        if (comparedItem != null)
        {
            comparedOrbStat = comparedItem.GetOrbStat();
        }

        // Ties count as better: an orb stat of 120 against a compared 120, or against no orb (0),
        // gets the better color; against 150 it gets the worse color.
        Color labelColor = orbStat >= comparedOrbStat ? _betterStatColor : _worseStatColor;
        label.color = labelColor;

        QLTextStatType stat = QLTextStatType.None;
        switch (orbType)
        {
            case GearItem.StatType.Attack:
                stat = QLTextStatType.Attack;
                break;
            case GearItem.StatType.Defence:
                stat = QLTextStatType.Defence;
                break;
            case GearItem.StatType.Health:
                stat = QLTextStatType.Health;
                break;
        }
        
        // Builds "+value icon": the number is formatted by StatNumber and the stat icon text is
        // tinted with _normalStatColor.
        label.text = string.Format(FORMAT_ORB_STAT, orbStat.StatNumber(), QLTextIconGetter.GetStatString(stat, _normalStatColor));
    }

    private QLItemIcon GetIcon(GearItem.StatType orbType)
    {
        QLItemIcon icon;
        
        var parent = GetParentForOrbType(orbType);

        if (parent == null)
        {
            GLog.Error("Can't get paretn for orb type", "Orb Type " + orbType);
            return null;
        }
        
        // A cached icon that Unity has destroyed compares equal to null, so a new one is created
        // under the parent.
        if (_spawnedOrbIcon.TryGetValue(orbType, out icon) && icon != null)
        {
            return icon;
        }

        _spawnedOrbIcon[orbType] = ResourceLoader.CreateIcon(parent);
        return _spawnedOrbIcon[orbType];
    }

    private RectTransform GetParentForOrbType(GearItem.StatType orbType)
    {
        // Orb parents are indexed Health 0, Attack 1 and Defence 2, matching GetLabelForOrbType;
        // every other type returns null.
        switch (orbType)
        {
            case GearItem.StatType.Health:
                return _orbParents[0];
            case GearItem.StatType.Attack:
                return _orbParents[1];
            case GearItem.StatType.Defence:
                return _orbParents[2];
        }
        
        return null;
    }
    
    private TextMeshProUGUI GetLabelForOrbType(GearItem.StatType orbType)
    {
        switch (orbType)
        {
            case GearItem.StatType.Health:
                return _orbValues[0];
            case GearItem.StatType.Attack:
                return _orbValues[1];
            case GearItem.StatType.Defence:
                return _orbValues[2];
        }
        
        return null;
    }

    protected virtual void SetupSetName()
    {
        // A set ID of 0 is handled like a missing item: the set block is hidden and its text
        // blanked.
        if (_item == null || _item.WearableSetID == 0)
        {
            _txtSetName.text = string.Empty;
            _setContainer.Deactivate();
            return;
        }
        
        _setContainer.Activate();
        _txtSetName.text = GameMaster.World.WearableSets.GetSetName(_item.WearableSetID) ?? string.Empty;
        
        // Without a set icon parent, only the set name is shown.
        if(_setIconParent == null)
            return;
        
        var icon = GameMaster.World.WearableSets.GetSetIconItem(_item.WearableSetID);

        if (icon == null)
        {
            return;
        }
        
        // SetupSetIcon must run before the null check below. If creation failed, the method
        // returns and the icon parent's active state is left unchanged.
        SetupSetIcon();
        var cfg = new QLItemIcon.Config()
        {
            Item = icon,
            IconSize = (int)_setIconParent.sizeDelta.x,
            ElementsToRemove = QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level,
        };

        if (_setIcon == null)
        {
            return;
        }
        _setIcon.Set(cfg);
        
        _setIconParent.gameObject.Activate();
    }
    
    private void SetupSetIcon()
    {
        // The icon is created at most once; a failed creation leaves _setIcon null, and the next
        // call tries again.
        if (_setIcon != null)
        {
            return;
        }

        _setIcon = ResourceLoader.CreateIcon(_setIconParent.transform);

        if (_setIcon == null)
        {
            Log.Message(MessageType.Warning, "QLItemDetailsSmallBehaviour: set icon not created");
        }
    }
}
}
