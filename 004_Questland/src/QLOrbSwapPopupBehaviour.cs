/*
 * Lets the player replace one orb with another orb of the same orb type. Show takes a setup that
 * names the orb, loads that orb from the world items, fills the info panel and builds the
 * candidate grid. The grid calls CreateSlot and SetComponent back through delegates set in
 * OnEnable. SetComponent records each slot in _currentItems so that SetupSwapButton can enable or
 * disable its button. An ItemSelected game event carrying an item ID goes to SwapOrb, which
 * updates the local item data, sends a swap or dock request and closes the popup. The
 * equipped-orbs toggle is stored in gameplay settings and read again every time Show runs.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLOrbSwapPopupBehaviour : Questland.GenericPopupBehaviour
{
    [SerializeField] private TextMeshProUGUI _labelShowOrbs;
    [SerializeField] private TextMeshProUGUI _labelEquippedOrb;
    [SerializeField] private TextMeshProUGUI _quality;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _bonus;
    [SerializeField] private TextMeshProUGUI _noItemsLabel;
    [SerializeField] private TextMeshProUGUI _selectOrb;
    [SerializeField] private GameObject      _orbInfoContainer;
    [SerializeField] private Questland.UUITextMeshProColorPalette _colorIndex;
    [SerializeField] private Transform _iconParent;
    [SerializeField] private Questland.QLLoopGrid _grid;
    [SerializeField] private ScrollRectEx _view;
    [SerializeField] private GameObject _glyphSlotPrefab;
    [SerializeField] private GameObject _equippedIcon;
    [SerializeField] private List<Sprite> _allSlotIcons;
    [SerializeField] private Image _slotIcon;
    /// <summary>
    /// Maps an item ID to the grid slot that currently shows it. SetComponent fills it, SetSlots
    /// clears it, and SetupSwapButton and SetAdditionalWidgets read it.
    /// </summary>
    private readonly Dictionary<long, QLInventorySlotWide> _currentItems = new Dictionary<long, QLInventorySlotWide>();
    /// <summary>
    /// The stat icon at 120% size, then the size is reset, followed by '+', the formatted value and
    /// the stat's short name.
    /// </summary>
    private const string STAT_VALUE_FORMAT = "<size=120%>{0}<size=100%> +{1} {2}";
    private Questland.QLItemIcon _itemIcon;
    /// <summary>
    /// The ID of the orb being replaced. _orbItem is looked up from it once in Show and can be null
    /// when the ID is unknown, which SetContent and GetGlyphs check for.
    /// </summary>
    private long _orbID;
    private Questland.GearItem _orbItem;
    /// <summary>
    /// Whether docked orbs are added to the candidate list. It is loaded from GameplaySettings and
    /// saved back to it.
    /// </summary>
    private bool _showEquipped;
    public override TweenBase Show(object parameter)
    {
        // A null parameter logs an error but still plays the show animation with whatever content
        // was set last. A parameter of the wrong type returns null without animating.
        if (parameter == null)
        {
            Questland.Log.Message(Questland.MessageType.Error, "GlyphSwapPopup need correct parameter, current parameter is null");
            return ShowAnimation();
        }
        Questland.QLOrbEnhancePopupBehaviour.Setup setup = parameter as Questland.QLOrbEnhancePopupBehaviour.Setup;
        if (setup == null)
        {
            Questland.Log.Message(Questland.MessageType.Error, "GlyphSwapPopup started with wrong config");
            return null;
        }
        // This has to run before SetContent, because SetContent reaches GetGlyphs, which reads
        // _showEquipped to decide whether docked orbs are listed.
        SetShowEquippedOrbsButton();
        _orbID = setup.MainGlyph;
        _orbItem = Questland.GameMaster.World.Items.GetItem(_orbID);
        SetContent();
        // Runs after SetContent so the count reflects the slots registered during the rebuild.
        SetAdditionalWidgets();
        return ShowAnimation();
    }
    protected override void Awake()
    {
        ListenToEvents(Questland.GameEventType.ItemSelected, Questland.GameEventType.LocalizationChanged);
        base.Awake();
    }
    protected override void OnEnable()
    {
        // The grid builds its slots by calling back into this popup: CreateSlot instantiates a
        // slot and SetComponent fills it with an item.
        _grid.OnGridItemCreateDelegate = CreateSlot;
        _grid.OnUpdateGridItemDelegate = SetComponent;
        base.OnEnable();
    }
    protected override void OnGameEvent(Questland.GameEvent gameEvent)
    {
        switch (gameEvent.Type)
        {
            case Questland.GameEventType.ItemSelected:
                // The parameter is unboxed directly, so it must be a boxed long item ID. Any other
                // type throws InvalidCastException.
                SwapOrb((long)gameEvent.Parameter);
                break;
        }
        base.OnGameEvent(gameEvent);
    }
    protected override void UpdateLocalization()
    {
        _noItemsLabel.text = Questland.Lexicon.GetByTextTag("I_ORB_ENHANCE_NO_ITEMS_TO_SHOW");
        _labelShowOrbs.text = Questland.Lexicon.GetByTextTag("T_SHOW_EQUIPPED_ORBS");
        _labelEquippedOrb.text = Questland.Lexicon.GetByTextTag("T_EQUIPPED_ORB");
    }
    private void SetAdditionalWidgets()
    {
        if (_currentItems == null)
        {
            return;
        }
        // The no-items label appears only when no slot has been registered, for example when no
        // other orb of the same type exists.
        _noItemsLabel.gameObject.SetActive(_currentItems.Count <= 0);
    }
    private void SetShowEquippedOrbsButton()
    {
        _showEquipped = Questland.GameplaySettings.ShowEquippedOrbsSwap.Get();
        _equippedIcon.SetActive(_showEquipped);
    }
    private void SetContent()
    {
        // Without an orb, the info block is hidden and the select-an-orb prompt is shown instead,
        // and the rest of the setup is skipped.
        _orbInfoContainer.SetActive(_orbItem != null);
        _selectOrb.gameObject.SetActive(_orbItem == null);
        if (_orbItem == null)
        {
            return;
        }
        SetItemIcon(_orbItem);
        // The quality name in upper case plus the localized orb word. The label colour comes from
        // the palette index for the orb's quality.
        _quality.text = Questland.Lexicon.GetItemQuality(_orbItem.Quality).ToUpper() + " " + Questland.Lexicon.Get(Questland.LexiconTags.T_ORB);
        _colorIndex.ColorIndex = _orbItem.GetQualityColorIndex();
        _colorIndex.updateColor();
        _name.text = _orbItem.Name;
        SetStatValue(_orbItem.GetOrbStat(), _orbItem.GetOrbType());
        SetSlots();
        SetSlotIcon(_orbItem);
    }
    private void SetStatValue(int value, Questland.GearItem.StatType statType)
    {
        Questland.QLTextStatType qlTextStatType = Questland.QLTextStatType.None;
        // Translates the gear stat type into the text-icon stat type. Types not listed here keep
        // None.
        switch (statType)
        {
            case Questland.GearItem.StatType.Health:
                qlTextStatType = Questland.QLTextStatType.Health;
                break;
            case Questland.GearItem.StatType.Attack:
                qlTextStatType = Questland.QLTextStatType.Attack;
                break;
            case Questland.GearItem.StatType.Defence:
                qlTextStatType = Questland.QLTextStatType.Defence;
                break;
            case Questland.GearItem.StatType.Magic:
                qlTextStatType = Questland.QLTextStatType.Magic;
                break;
        }
        // A value of zero or less leaves the bonus line blank instead of showing '+0'.
        _bonus.text = value > 0 ? 
            string.Format(STAT_VALUE_FORMAT
                , Questland.QLTextIconGetter.GetStatString(qlTextStatType, Color.white)
                , Questland.StringFormatter.StatNumber(value)
                , Questland.Lexicon.GetStatShortcut(statType)) 
            : string.Empty;
    }
    private void SetItemIcon(Questland.GearItem orb)
    {
        if (orb == null)
        {
            return;
        }
        CreateIcon();
        // A non-interactive icon of size 155 that shows the level and enhancement.
        Questland.QLItemIcon.Config config = new Questland.QLItemIcon.Config
        {
            Item = orb,
            IconSize = 155,
            IconType = Questland.IconType.Icon,
            ColliderEnabled = false,
            ShowLevel = true,
            ShowEnhance = true
        };
        _itemIcon.Set(config);
    }
    /// <summary>
    /// Creates the item icon under _iconParent on the first call. Later calls keep the existing
    /// instance.
    /// </summary>
    private void CreateIcon()
    {
        if (_itemIcon != null)
        {
            return;
        }
        Questland.QLItemIcon itemIcon = Questland.ResourceLoader.CreateIcon(_iconParent.transform);
        _itemIcon = itemIcon.GetComponent<Questland.QLItemIcon>();
    }
    /// <summary>
    /// Builds the candidate list. Docked glyphs come first when _showEquipped is set, then
    /// inventory glyphs, each group sorted by rarity. The orb being replaced is skipped, and only
    /// orbs whose GetOrbType matches it are kept. For example, replacing an Attack orb with
    /// equipped orbs hidden lists only inventory Attack orbs.
    /// </summary>
    private List<Questland.GearItem> GetGlyphs()
    {
        List<Questland.GearItem> glyphs = new List<Questland.GearItem>();
        List<Questland.GearItem> glyphsFromWorld = new List<Questland.GearItem>();
        if (_showEquipped)
        {
            glyphsFromWorld.AddRange(Questland.GameMaster.Hero.Gear.GetAllDockedGlyphs(Questland.InventorySort.Rarity));
        }
        glyphsFromWorld.AddRange(Questland.GameMaster.Hero.Gear.GetInventoryItemsByType(Questland.InventoryType.Glyphs, Questland.InventorySort.Rarity));
        // When the orb itself is unknown, an empty list comes back, so the grid stays empty.
        if (_orbItem == null)
        {
            Questland.Log.Message(Questland.MessageType.Error, "Glyph with id: " + _orbID +" is null");
            return new List<Questland.GearItem>();
        }
        for (int i = 0; i < glyphsFromWorld.Count; i++)
        {
            if (glyphsFromWorld[i].ID == _orbID)
            {
                continue;
            }
            if (glyphsFromWorld[i].GetOrbType() == _orbItem.GetOrbType())
            {
                glyphs.Add(glyphsFromWorld[i]);
            }
        }
        return glyphs;
    }
    /// <summary>
    /// Rebuilds the grid from scratch. _currentItems is cleared as well so that entries for slots
    /// from the previous list do not remain.
    /// </summary>
    private void SetSlots()
    {
        _grid.RemoveAllGridItems();
        _currentItems.Clear();
        List<Questland.GearItem> glyphs = GetGlyphs();
        for (int i = 0; i < glyphs.Count; i++)
        {
            _grid.AddGridItem(glyphs[i]);
        }
        _grid.Reposition(false);
        // Scrolls back to the top of the list.
        _view.verticalNormalizedPosition = 1f;
    }
    /// <summary>
    /// Flips the setting, stores it, and rebuilds both the list and the empty label under the new
    /// filter.
    /// </summary>
    public void ToggleShowEquipped()
    {
        _showEquipped = !_showEquipped;
        _equippedIcon.SetActive(_showEquipped);
        Questland.GameplaySettings.ShowEquippedOrbsSwap.Set(_showEquipped);
        SetSlots();
        SetAdditionalWidgets();
    }
    /// <summary>
    /// A slot's swap button is enabled when the candidate has the same orb type as the orb being
    /// replaced, or when its type is not yet docked in that orb's gear slot. For example, when
    /// replacing an Attack orb, an Attack candidate is enabled, while a Health candidate is
    /// disabled if a Health orb is already docked there. A candidate missing from the world items
    /// gets a disabled button. _currentItems must already hold orbID.
    /// </summary>
    private void SetupSwapButton(long orbID)
    {
        List<Questland.GearItem> docked = Questland.GameMaster.World.Items.GetDockedGlyphs(_orbItem.Slot);
        List<Questland.GearItem.StatType> types = new List<Questland.GearItem.StatType>();
        for (int i = 0; i < docked.Count; i++)
        {
            types.Add(docked[i].GetOrbType());
        }

        Questland.GearItem item = Questland.GameMaster.World.Items.GetItem(orbID);
        if (item == null)
        {
            _currentItems[orbID].ForceEnableButton(false);
            return;
        }
        bool activateButton = item.GetOrbType().Equals(_orbItem.GetOrbType()) || !types.Contains(item.GetOrbType());
        _currentItems[orbID].ForceEnableButton(activateButton);
    }
    private void UnequipGearItem(Questland.GearItem item)
    {
        // Clears the dock owner and the equipped place, then writes the data back to the world
        // item store so local state no longer shows the orb as docked.
        item.Data.DockOwner = Questland.GearItem.EquipSlot.Unknown;
        item.Data.EquippedOn = Questland.GearItem.EquipedPlace.None;
        Questland.GameMaster.World.Items.UpdateOrAddItem(item.Data, false);
    }
    private void SwapOrb(long swapWith)
    {
        if (_orbItem == null)
        {
            Questland.Log.Message(Questland.MessageType.Error, "Couldn't retrieve orb from all items in world by id : " + _orbID);
            return;
        }
        Questland.GearItem item = Questland.GameMaster.World.Items.GetItem(swapWith);
        if (item == null)
        {
            Questland.Log.Message(Questland.MessageType.Error, "Couldn't retrieve orb from all items in world by id : " + _orbID);
            return;
        }
        item.MarkSeen();
        // A docked candidate is also taken off its slot, and both orbs are exchanged through a
        // single swap request.
        if (item.IsDocked)
        {
            UnequipGearItem(item);
            UnequipGearItem(_orbItem);
            Questland.GameMaster.Network.SendRequest(new Questland.SwapOrbRequest(_orbItem.ID, item.ID), null, false, true);
        }
        else
        {
            // The dock owner is read before unequipping, because UnequipGearItem resets it to
            // Unknown. The free candidate is then docked in that same slot.
            Questland.GearItem.EquipSlot dockOwner = _orbItem.DockOwner;
            UnequipGearItem(_orbItem);
            Questland.GameMaster.Network.SendRequest(new Questland.ItemDockGlyphRequest(dockOwner, item.ID), null, false, true);
        }
        // The popup closes right after the request is sent.
        Questland.PopupManager.Instance.HidePopup(Questland.PopupType.GlyphSwap);
    }
    private MonoBehaviour CreateSlot()
    {
        GameObject gameObject = Instantiate(_glyphSlotPrefab, Vector3.zero, Quaternion.identity);
        if (gameObject == null)
        {
            return null;
        }
        // Places the new slot on the same layer as this popup.
        Questland.ResourceLoader.SetLayer(gameObject.transform, this.gameObject.layer);
        // Returns null if the prefab has no QLInventorySlotWide component.
        return gameObject.GetComponent<QLInventorySlotWide>();
    }
    /// <summary>
    /// Grid callback that fills a created or reused slot with the item at the given index.
    /// </summary>
    private void SetComponent(object itemObject, MonoBehaviour slot, int index)
    {
        Questland.GearItem item = itemObject as Questland.GearItem;
        QLInventorySlotWide itemSlot = slot as QLInventorySlotWide;
        if (itemSlot == null)
        {
            Questland.Log.Message(Questland.MessageType.Warning, "GearItem orb slot behaviour is null");
            return;
        }
        if (item == null)
        {
            Questland.Log.Message(Questland.MessageType.Warning, "GearItem orb is null");
            return;
        }
        itemSlot.SetSlot(item.ID);
        itemSlot.SetButtonTittle(Questland.Lexicon.GetByTextTag("B_SWAP"));
        // The slot must be registered before SetupSwapButton runs, because that method looks it up
        // by item ID. Assigning by key overwrites any earlier entry for the same ID.
        _currentItems[item.ID] = itemSlot;
        SetupSwapButton(item.ID);
    }

    private void SetSlotIcon(Questland.GearItem item)
    {
        if (item == null)
        {
           Questland.Log.Message(Questland.MessageType.Warning, "item in ItemSlotWide (set slot icon) is equal null");
           return;
        }
        // The slot icon is shown only for docked orbs.
        _slotIcon.gameObject.SetActive(item.IsDocked);
        if (_slotIcon.gameObject.activeSelf)
        {
            // _allSlotIcons must have an entry at every index GetSlotIconOrder can return, or this
            // throws ArgumentOutOfRangeException.
            _slotIcon.sprite = _allSlotIcons[item.GetSlotIconOrder()];
        }
    }
}
