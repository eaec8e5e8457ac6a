/*
 * Displays one equipment slot: the item icon or an empty placeholder, three orb-slot images tinted
 * by the quality of docked orbs, and an upgrade indicator. It reads data from the local hero's
 * gear by ItemID, or from a HeroProfile's items for EquipSlot once SetProfile has set a profile.
 * SetValues is the single refresh path, reached from Awake, the ItemID setter and SetProfile. A
 * click goes to OnItemSelectedOverride when one is set, and otherwise raises an
 * EquippedItemSelected event. Subclasses can replace item lookup, orb lookup and the upgrade
 * indicator.
 */
using System;
using Tornelia.Stone;
using Questland;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
[RequireComponent(typeof(RectTransform))]
public class QLEquippedItemBehaviour : ExtendedMonoBehaviour
{
    [SerializeField] private GameObject _emptyIcon;

    [SerializeField] private Image _orbHealth;
    [SerializeField] private Image _orbAttack;
    [SerializeField] private Image _orbDefense;

    [SerializeField] private Sprite _orbSlotEmpty;
    [SerializeField] private Sprite _orbSlotUncommon;
    [SerializeField] private Sprite _orbSlotRare;
    [SerializeField] private Sprite _orbSlotEpic;
    [SerializeField] private Sprite _orbSlotLegendary;

    [SerializeField] private GameObject _upgradeAvailable;

    /// <summary>
    /// Selects which slot is looked up in profile mode and which docked orbs are fetched, and makes
    /// Pet slots dim and show a coming-soon alert.
    /// </summary>
    public GearItem.EquipSlot EquipSlot;

    private RectTransform _rect;
    private long _itemID;
    private QLItemIcon _icon;
    /// <summary>
    /// Set only in Awake after _rect is cached, so an ItemID or profile assigned earlier is stored
    /// and applied when Awake calls SetValues.
    /// </summary>
    private bool _initilized;
    private HeroProfile _profile;

    /// <summary>
    /// When set, it replaces the default click handling and receives the slot's current item; it is
    /// not called for an empty slot.
    /// </summary>
    public Action<GearItem> OnItemSelectedOverride;

    public long ItemID
    {
        get
        {
            return _itemID;
        }
        set
        {
            _itemID = value;
            // Refreshes on every assignment, even when the value is unchanged.
            SetValues();
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _rect = GetComponent<RectTransform>();
        _initilized = true;
        SetValues();
    }

    protected virtual GearItem GetCurrentItem()
    {
        // A profile takes precedence, so ItemID is ignored while one is set.
        if (_profile != null) return GameMaster.World.HeroProfileItems.GetEquippedItemsForHero(_profile.ID, EquipSlot);
        return GameMaster.Hero.Gear.GetItem(ItemID);
    }

    protected virtual System.Collections.Generic.List<GearItem> GetDockedOrbs()
    {
        if (_profile != null) return GameMaster.World.HeroProfileItems.GetDockedOrbs(_profile.ID, EquipSlot);
        // In local-hero mode, orbs are looked up by slot, not by ItemID.
        return GameMaster.World.Items.GetDockedGlyphs(EquipSlot);
    }

    protected void SetValues()
    {
        if (!_initilized) return;
        var gearItem = GetCurrentItem();
        // The icon is created once under this transform and reused on later refreshes.
        if (_icon == null) _icon = ResourceLoader.CreateIcon(transform);
        // While the initial tutorial runs, the icon's local z is pushed to -2.
        if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
        {
            var localPosition = _icon.transform.localPosition;
            localPosition.z = -2f;
            _icon.transform.localPosition = localPosition;
        }
        _emptyIcon.SetActive(gearItem == null);
        if (gearItem == null)
        {
            _icon.Set(new QLItemIcon.Config
            {
                IconSize = (int) _rect.rect.width,
                OnItemSelected = OnItemSelected,
                Alpha = (EquipSlot == GearItem.EquipSlot.Pet) ? 0.5f : 1.0f
            });

            if (EquipSlot == GearItem.EquipSlot.Pet)
            {
                // An empty Pet slot is dimmed to half alpha, matching the icon's 0.5 Alpha above.
                _emptyIcon.transform.SetAlphaRecursive(0.5f);
                transform.SetAlphaRecursive(0.5f);
            }
        }
        else
        {
            _icon.Set(new QLItemIcon.Config
            {
                Item = gearItem, 
                IconSize = (int) _rect.rect.width,
                OnItemSelected = OnItemSelected
            });
        }

        SetOrbSlots(gearItem);
        SetUpgradeAnimation();
    }

    /// <summary>
    /// The itemID argument is not used; the item is fetched again through GetCurrentItem, so
    /// profile mode and overrides apply.
    /// </summary>
    private void OnItemSelected(long itemID)
    {
        if (OnItemSelectedOverride != null)
        {
            var currentItem = GetCurrentItem();
            if (currentItem != null) OnItemSelectedOverride(currentItem);
        }
        else
        {
            if (EquipSlot == GearItem.EquipSlot.Pet)
                AlertManager.Instance.ShowAlert(LexiconTags.I_COMING_SOON);
            else
                GameMaster.Events.Rise(GameEventType.EquippedItemSelected, EquipSlot);
        }
    }

    private void SetOrbSlots(GearItem item)
    {
        // If any of the three orb images is unassigned, orb display is skipped entirely.
        if (_orbHealth == null || _orbAttack == null || _orbDefense == null)
        {
            return;
        }

        // All three slots are reset first so orbs from a previously shown item do not remain.
        _orbHealth.sprite = _orbSlotEmpty;
        _orbAttack.sprite = _orbSlotEmpty;
        _orbDefense.sprite = _orbSlotEmpty;

        if (item == null) return;

        var dockedOrbs = GetDockedOrbs();

        // If two orbs share a stat type, the later one in the list sets the sprite.
        for (var i = 0; i < dockedOrbs.Count; i++)
        {
            var image = GetOrbSlot(dockedOrbs[i].GetOrbType());
            if (image != null) image.sprite = GetOrbIcon(dockedOrbs[i].Quality);
        }
    }

    private Sprite GetOrbIcon(GearItem.ItemQuality quality)
    {
        switch (quality)
        {
            case GearItem.ItemQuality.Uncommon:
                return _orbSlotUncommon;
            case GearItem.ItemQuality.Rare:
                return _orbSlotRare;
            case GearItem.ItemQuality.Epic:
                return _orbSlotEpic;
            case GearItem.ItemQuality.Legendary:
                return _orbSlotLegendary;
            // Any quality other than the four listed, such as Common, shows the empty sprite.
            default:
                return _orbSlotEmpty;
        }
    }

    private Image GetOrbSlot(GearItem.StatType type)
    {
        switch (type)
        {
            case GearItem.StatType.Health:
                return _orbHealth;
            case GearItem.StatType.Attack:
                return _orbAttack;
            case GearItem.StatType.Defence:
                return _orbDefense;
            // Magic and any other stat type have no orb image, so those orbs are skipped.
            default:
                return null;
        }
    }

    protected virtual void SetUpgradeAnimation()
    {
        if (_upgradeAvailable != null)
        {
            var currentItem = GetCurrentItem();
            // Shown only when an item is present and its Level is below GetMaxLvlOfItem().
            _upgradeAvailable.SetActive(currentItem != null && currentItem.Level < GearItem.GetMaxLvlOfItem());
        }
    }

    /// <summary>
    /// Passing null returns the slot to local-hero lookups.
    /// </summary>
    public void SetProfile(HeroProfile profile)
    {
        _profile = profile;
        SetValues();
    }
}
}
