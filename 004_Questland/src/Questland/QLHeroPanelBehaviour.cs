/*
 * Drives the main hero panel, showing the local hero's name, level, power and equipped gear slots.
 * Game events only set dirty flags, and Update acts on them once per frame, so several events in
 * one frame cause a single refresh. StatsUpdateFreeze blocks stat and inventory refreshes until
 * StatsUpdateUnfreeze, which forces both. Selecting a slot opens an inventory picker for an empty
 * slot, or paged item details for a filled one.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland
{
public class QLHeroPanelBehaviour : GenericPanel
{
	[SerializeField] private bool		_swipeableDetailsPopup;

    [SerializeField]
    private QLEquippedItemBehaviour[] _gearSlots;

    [SerializeField]
    private TextMeshProUGUI _heroNameLabel;

	[SerializeField]
	private TextMeshProUGUI _heroLevelLabel;

    [SerializeField]
    private TextMeshProUGUI _powerValue;

    [SerializeField]
    private TextMeshProUGUI _heroPower;

    [SerializeField]
    private GameObject _gearSlotsContainer;

	[SerializeField] private GameObject[] _leftSizeObjects;
	[SerializeField] private GameObject[] _rightSizeObjects;

    /// <summary>
    /// Dirty flags read by Update, which clears each one before doing its refresh.
    /// </summary>
    private bool _refreshInventory;

    private bool _refreshStats;

    /// <summary>
    /// When false, stat and inventory events are dropped rather than queued.
    /// </summary>
    private bool _updateStats = true;

	protected override void Awake()
	{
        // The events are registered before base.Awake runs.
        ListenToEvents(GameEventType.HeroStatsChanged, GameEventType.LocalizationChanged, GameEventType.HeroInventoryChanged, GameEventType.GlyphDocked, GameEventType.StatsUpdateFreeze, GameEventType.StatsUpdateUnfreeze, GameEventType.EquippedItemSelected);
		base.Awake();
	}

    protected override void OnEnable()
    {
        base.OnEnable();

        // Forces a full refresh on the first Update after the panel is enabled.
        _updateStats = true;
        _refreshInventory = true;
        _refreshStats = true;
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case GameEventType.StatsUpdateFreeze:
                _updateStats = false;
                break;
            case GameEventType.StatsUpdateUnfreeze:
                // Unfreezing forces both refreshes to make up for any events dropped while frozen.
                _updateStats = true;
                _refreshInventory = true;
                _refreshStats = true;
                break;
            case GameEventType.HeroStatsChanged:
                if (_updateStats) _refreshStats = true;
                break;
            case GameEventType.HeroInventoryChanged:
            case GameEventType.GlyphDocked:
                if (_updateStats) _refreshInventory = true;
                break;
            case GameEventType.LocalizationChanged:
                UpdateLocalization();
                break;
            case GameEventType.EquippedItemSelected:
                // The parameter is the EquipSlot that QLEquippedItemBehaviour passes when its slot
                // is clicked.
                EquippedSlotSelected((GearItem.EquipSlot)gameEvent.Parameter);
                break;
            default:
                Log.Message(MessageType.Warning, "unhandled game event: " + gameEvent.Type);
                break;
        }

        base.OnGameEvent(gameEvent);
    }

    protected void Update()
    {
        if (_refreshInventory)
        {
            // The flag is cleared before the refresh, so an event raised during the refresh sets
            // it again for the next frame.
            _refreshInventory = false;
            UpdateInventory();
        }
        if (_refreshStats)
        {
            _refreshStats = false;
            Setup();
        }
    }

    protected override void UpdateLocalization()
    {
        _heroPower.text = Lexicon.Get(LexiconTags.T_HERO_POWER);

		// The level comes from Hero.Data here, while Setup reads it from Hero.Stats.
		_heroLevelLabel.text = Lexicon.Get(LexiconTags.B_LEVEL) + " " + GameMaster.Hero.Data.Level;
    }

    private void Setup()
    {
        _heroNameLabel.text = GameMaster.Hero.Stats.Name;

		_heroLevelLabel.text = Lexicon.Get(LexiconTags.B_LEVEL) + " " + GameMaster.Hero.Stats.Level;	

		_powerValue.text = StringFormatter.StatNumber(GameMaster.Hero.Data.HeroPower, false);

		_heroNameLabel.gameObject.ChangeActive(true);

        SetupSkills();
    }

    private List<long> GetEquipedItemsIDs()
    {
        // Equipped items are sorted by their slot sort value, so the details popup pages through
        // them in slot order.
        List<GearItem> allItems = new List<GearItem>(GameMaster.Hero.Gear.GetAllEquippedItems().Values);
        List<long> equipedItems = new List<long>();
        allItems.Sort((x, y) => x.GetSortValueByEquippedSlot().CompareTo(y.GetSortValueByEquippedSlot()));
        for (int i = 0; i < allItems.Count; i++)
        {
            equipedItems.Add(allItems[i].ID);
        }
        return equipedItems;
    }

	#region BUTTONS
    public void ShowInventory()
    {
        GameMaster.Switcher.ShowInventory();
    }

    public void ShowCollections()
    {
        GameMaster.Switcher.ShowCollectionsScreen();
    }

    public void EquippedSlotSelected(GearItem.EquipSlot equipSlot)
    {
        var item = GameMaster.Hero.Gear.GetEquippedItemAtSlot(equipSlot);

        if (item == null)
        {
            // For an empty slot, the picker lists the inventory items that fit the slot, allows
            // one choice, closes on selection and equips the chosen ID.
            PopupManager.Instance.ShowPopup(PopupType.HeroInventory, new QLHeroInventoryPopupBehaviour.Config
            {
                CloseOnSelected = true,
                HowManyCanBeSelected = 1,
                ItemsToChoose = GameMaster.World.Items.GetInventoryItemsForSlot(equipSlot),
                OnItemSelectedAction = (id) =>
                {
                    HeroGear.EquipItemID(id);
                }
            });
        }
        else
        {
            // ItemsList and ShowPagination let the details popup page across all equipped items,
            // starting from the selected one.
            PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters { Item = item, ShowRunes = true, ItemsList = GetEquipedItemsIDs(), ShowPagination = true });
        }
    }
	#endregion

	private void UpdateInventory()
	{
        if (GameMaster.Hero == null)
            return;

        for (int i = 0; i < _gearSlots.Length; i++)
        {
            var equipSlot = _gearSlots[i].EquipSlot;
            var gearItem = GameMaster.Hero.Gear.GetEquippedItemAtSlot(equipSlot);
            // An empty slot gets 0, and each assignment refreshes that slot through the ItemID
            // setter.
            _gearSlots[i].ItemID = (gearItem != null) ? gearItem.ID : 0;
        }
    }

    public void GoToAttributesPanel()
    {
    }

    private void SetupSkills()
    {
    }

    public void ToggleHelm()
    {
        // Flips helm visibility on the main hero's current body.
        HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm = !HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.ShowHelm;
    }
}
}
