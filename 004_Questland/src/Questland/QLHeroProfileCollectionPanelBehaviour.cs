/*
 * Shows one collection type for a hero profile, filling each collection slot and summing the
 * profile's collection stat bonuses. Setting HeroID or enabling the panel refreshes slot setup
 * first, then items and totals. Stats come from a temporary Hero built from the profile's data. A
 * compare switch, spawned through a PrefabSpawner, toggles an overlay that shows the local hero's
 * equipped collection bonuses, calculated without hero stats.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
public class QLHeroProfileCollectionPanelBehaviour : GenericPanel
{
    [SerializeField] private TextMeshProUGUI _panelTitle;
    
    [SerializeField] private TextMeshProUGUI _damageValue;
    [SerializeField] private TextMeshProUGUI _armorValue;
    [SerializeField] private TextMeshProUGUI _healthValue;
    [SerializeField] private TextMeshProUGUI _magicValue;
    [SerializeField] private List<QLCollectionSlot> _slots;
    [SerializeField] private GameObject _collectionContainer;
    [SerializeField] private TextMeshProUGUI _statsInfo;
    [SerializeField] private CollectionsType _collectionType;
    [SerializeField] private PrefabSpawner _compareSwitchSpawner;
    [SerializeField] private PrefabSpawner _collectionComparasionSpawner;

    private SwitchBehaviour _compareSwitch;
    private CollectionComparasion _collectionComparasion;
    /// <summary>
    /// Assigning HeroID triggers a refresh right away, even if the panel is already enabled.
    /// </summary>
    private long _heroID;

    public long HeroID
    {
        get
        {
            return _heroID;
        }
        set
        {
            _heroID = value;
            UpdateSlots();
            UpdateCollection();
        }
    }

    protected override void Awake()
    {
        ListenToEvents(GameEventType.LocalizationChanged);

        // Both spawners are optional, and the compare button's click is wired here.
        if (_compareSwitchSpawner != null)
        {
            _compareSwitch = _compareSwitchSpawner.SpawnedObject.GetComponent<SwitchBehaviour>();
            _compareSwitchSpawner.SpawnedObject.GetComponent<Button>().onClick.AddListener(OnClickCompareButton);
        }

        if (_collectionComparasionSpawner != null)
        {
            _collectionComparasion = _collectionComparasionSpawner.SpawnedObject.GetComponent<CollectionComparasion>();
        }
        base.Awake();
    }

    protected override void UpdateLocalization()
    {
        _panelTitle.text = Lexicon.Get(LexiconTags.I_COLLECTION);
        _statsInfo.text = Lexicon.GetByTextTag("I_COLL_STATS_INFO");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateSlots();
        UpdateCollection();
    }

    private void UpdateSlots()
    {
        // Guards against a call through HeroID after the object is destroyed.
        if (this == null || this.Destroyed()) return;

        for (int i = 0; i < _slots.Count; i++)
        {
            // Slot numbers are 1-based, so list index 0 is slot 1, and each slot's stat type comes
            // from config by collection type and number.
            int slotNumber = i + 1;
            _slots[i].StatType = GameMaster.World.Config.GetCollectionSlotType(_collectionType, slotNumber);
            _slots[i].SlotNumber = slotNumber;
            _slots[i].CollectionType = _collectionType;
            _slots[i].GetComponent<ISplittableUI>().Split();
            _slots[i].HeroProfileID = _heroID;
        }
    }

    private void UpdateCollection()
    {
        if (this == null || this.Destroyed()) return;

        var collection = GameMaster.World.HeroProfileItems.GetCollection(HeroID, _collectionType);
        // A temporary Hero is filled from the profile's data to get its stats. If no profile is
        // found, heroStats stays null and is passed on as null.
        var hero = new Hero();
        var profile = GameMaster.World.HeroProfiles.GetProfile(HeroID);
        HeroStats heroStats = null;

        if (profile != null)
        {
            hero.UpdateData(profile.Data);
            heroStats = hero.Stats;
        }

        UpdateItems(collection, heroStats);
        SetStats(collection, heroStats);
    }

    private void SetStats(System.Collections.ObjectModel.ReadOnlyCollection<GearItem> collection, HeroStats heroStats)
    {
        string health, attack, defense, magic;
        CalculateCollectionStats(collection, out health, out attack, out defense, out magic, heroStats);
        _damageValue.text = attack;
        _armorValue.text = defense;
        _healthValue.text = health;
        _magicValue.text = magic;
    }

    private void CalculateCollectionStats(System.Collections.Generic.IEnumerable<GearItem> collection, out string health, out string attack, out string defense, out string magic, [JetBrains.Annotations.CanBeNull]HeroStats herostats)
    {
        float healthValue = 0f;
        float attackValue = 0f;
        float defValue = 0f;
        float magicValue = 0f;

        foreach (var gearItem in collection)
        {
            // The bonus is counted under the stat that config assigns to the item's collection
            // slot, not under any stat of the item itself.
            var statType = GameMaster.World.Config.GetCollectionSlotType(_collectionType, gearItem.CollectionSlot);
            var value = gearItem.GetCollectionStatValue(herostats);

            // Stat types other than these four are ignored.
            switch (statType)
            {
                case GearItem.StatType.Health:
                    healthValue += value;
                    break;
                case GearItem.StatType.Attack:
                    attackValue += value;
                    break;
                case GearItem.StatType.Defence:
                    defValue += value;
                    break;
                case GearItem.StatType.Magic:
                    magicValue += value;
                    break;
            }
        }

        var hp = GMath.Round(healthValue);
        var atk = GMath.Round(attackValue);
        var df = GMath.Round(defValue);
        var mg = GMath.Round(magicValue);
		// A total that rounds to zero or less shows "--"; a positive total gets a leading "+".
		attack = atk > 0 ? "+" + StringFormatter.StatNumber(atk, false) : "--";
		defense = df > 0 ? "+" + StringFormatter.StatNumber(df, false) : "--";
		health = hp > 0 ? "+" + StringFormatter.StatNumber(hp, false) : "--";
		magic = mg > 0 ? "+" + StringFormatter.StatNumber(mg, false) : "--";
	}

    /// <summary>
    /// Returns the first item whose CollectionSlot matches, or null when none does.
    /// </summary>
    private GearItem GetItemForSlot(System.Collections.ObjectModel.ReadOnlyCollection<GearItem> collection, int slotNumber)
    {
        for (int i = 0; i < collection.Count; i++)
        {
            if (collection[i].CollectionSlot == slotNumber)
                return collection[i];
        }
        return null;
    }

    private void UpdateItems(System.Collections.ObjectModel.ReadOnlyCollection<GearItem> collection, HeroStats heroStats)
    {
        for (int i = 0; i < _slots.Count; i++)
        {
            // Every slot is put in compare mode, then shown as filled or locked.
            _slots[i].SetCompareMode();

            if (heroStats != null)
                _slots[i].SlotUpgrade = heroStats.GetCollectionSlotUpgrade(_collectionType, i + 1);

            var item = GetItemForSlot(collection, _slots[i].SlotNumber);

            if (item != null)
                _slots[i].SetNormal(item, heroStats);
            else
                _slots[i].SetLocked();
        }
    }

    public void OnClickCompareButton()
    {
        // The overlay's visibility follows the new switch value.
        _compareSwitch.Value = !_compareSwitch.Value;

        if (_collectionComparasion != null)
        {
            _collectionComparasion.gameObject.SetActive(_compareSwitch.Value);
            if (_compareSwitch.Value)
            {
                // Moved to the last sibling so the overlay draws above the other children.
                _collectionComparasionSpawner.gameObject.transform.SetAsLastSibling();
                var equippedItems = GameMaster.World.Items.GetEquippedItems(HeroGear.GetCollectionEquippedPlace(_collectionType));

                string healthBonus, attackBonus, defenseBonus, magicBonus;
                // The local hero's equipped collection items are totalled with null hero stats.
                CalculateCollectionStats(equippedItems, out healthBonus, out attackBonus, out defenseBonus, out magicBonus, null);
                _collectionComparasion.SetStats(healthBonus, attackBonus, defenseBonus, magicBonus);
            }
        }
    }
}
}
