/*
 * Drives one wide inventory row for a hero gear item. SetSlot looks the item up by ID, caches
 * local counters, fills the labels, the open button and a pooled or freshly created item icon,
 * then runs per-slot-type setters that adjust the row for plain items, schemes or orbs. ItemAction
 * is wired as a UI event. It re-reads the item by the stored ID and routes it by gift status,
 * usable target place, universal key, equip slot and then item effect, leading to screens, popups
 * or local use handlers. Those handlers lower local counts before sending a network request, and
 * _sendedRequests stops SetSlot from overwriting those counts while requests are pending. Update
 * keeps an event countdown label current, and the splittable UI members forward to an optional
 * QLHierarchySplitter fetched in Awake.
 */
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;
using Questland;

public class QLInventorySlotWide : MonoBehaviour, ISplittableUI
{
    #region inspector fields
    /// <summary>
    /// Inspector references. _description, _amount, _energyRewardLabel, the event objects,
    /// _buttonBoost and _buttonUpgrade are null-checked before use. _quality, _qualityIndex, _name
    /// and _buttonOpen are used directly, and _bonus, _slotIcon and _slotIconBackground are used
    /// directly in orb slots.
    /// </summary>
    [SerializeField] private Transform     _iconContainer;
    [SerializeField] private TextMeshProUGUI _quality;
    [SerializeField] private UUITextMeshProColorPalette _qualityIndex;
    /// <summary>
    /// Recolored only by SetGlyph, so only orb slot types tint the name by quality.
    /// </summary>
    [SerializeField] private UUITextMeshProColorPalette _nameQualityIndex;
    [SerializeField] private TextMeshProUGUI _name;
    [SerializeField] private TextMeshProUGUI _description;
    [SerializeField] private TextMeshProUGUI _amount;
    [SerializeField] private TextMeshProUGUI _bonus;
    [SerializeField] private QLButtonLoader  _buttonOpen;
    /// <summary>
    /// Chosen in the inspector. It selects which of SetItemContent, SetSchemeContent, SetGlyph and
    /// SetSlotIcon act, and which pooled icon mask GetIconFromPool requests.
    /// </summary>
    [SerializeField] private SlotType        _slotType;
    [SerializeField] private QLButtonLoader  _buttonBoost;
    [SerializeField] private QLButtonLoader  _buttonUpgrade;
    [SerializeField] private Image   _slotIcon;
    [SerializeField] private GameObject _slotIconBackground;
    /// <summary>
    /// Indexed by item.GetSlotIconOrder() for docked orbs, so it needs an entry for every order
    /// value such an orb can return.
    /// </summary>
    [SerializeField] private List<Sprite>  _allSlotIcons;
    [SerializeField] private TextMeshProUGUI _energyRewardLabel;
    [SerializeField] private GameObject _normalSlotContent;
    [SerializeField] private GameObject _eventSlotContent;
    [SerializeField] private GameObject _eventBG;
    [SerializeField] private GameObject _eventBGTall;
    [SerializeField] private TextMeshProUGUI _eventTimer;
    #endregion

    /// <summary>
    /// Kept so that MarkAsSeen can reapply the same configuration after marking the item seen.
    /// </summary>
    private QLItemIcon.Config _iconConfig;
    private QLHierarchySplitter _hierarchySplitter;
    /// <summary>
    /// Created on the first SetSlot call and reused by every later call on this instance.
    /// </summary>
    private QLItemIcon _itemIcon;
    private InventoryType        _type;
    
    /// <summary>
    /// Mask passed to PoolsManagerBehaviour.GetIcon for slot types other than Glyph and GlyphPopup.
    /// Compared with IconOrbspoolType it also contains Enahance and Level.
    /// </summary>
    public static QLItemIcon.RemovableElement IconsPoolType = QLItemIcon.RemovableElement.Enahance |
                                                              QLItemIcon.RemovableElement.Price | 
                                                              QLItemIcon.RemovableElement.Selected | 
                                                              QLItemIcon.RemovableElement.Amount | 
                                                              QLItemIcon.RemovableElement.Frame |
                                                              QLItemIcon.RemovableElement.Level;
    
    public static QLItemIcon.RemovableElement IconOrbspoolType =QLItemIcon.RemovableElement.Price | 
                                                                QLItemIcon.RemovableElement.Selected | 
                                                                QLItemIcon.RemovableElement.Amount | 
                                                                QLItemIcon.RemovableElement.Frame;

    /// <summary>
    /// Effects (here only Identify) for which the quality label is hidden in SetSlot and the open
    /// button is hidden in Item slots.
    /// </summary>
    public static readonly List<GearItem.ItemEffect> VisibilityByEffect = new List<GearItem.ItemEffect>
    {
        GearItem.ItemEffect.Identify
    };

    private bool _showSlotIcon;
    private bool _showEventBg;
    private bool _showEventTimer;
    private bool _isLast;
    /// <summary>
    /// Number of ItemUseUseableRequest calls sent by UseItem whose callbacks have not yet returned.
    /// While it is positive, SetSlot keeps the local counters for the same item.
    /// </summary>
    private int _sendedRequests;
    /// <summary>
    /// Amount shown in the amount label and checked by UseItem and MergeKeyParts. UseItem lowers it
    /// before the server answers.
    /// </summary>
    private int _localItemAmount;

    /// <summary>
    /// Renewal uses counted for the item's effect. It is compared with VIP perk limits and
    /// incremented on each successful use.
    /// </summary>
    private int _localAddsCount;
    
    /// <summary>
    /// Last remaining-seconds value written to the timer label, used to skip rebuilding identical
    /// text.
    /// </summary>
    private int _lastTimerSeconds;

    /// <summary>
    /// ID of the shown item, or 0 when SetSlot found no item. The action methods look the item up
    /// again by this value.
    /// </summary>
    private long _itemID;

    protected void Awake()
    {
        // May be null, in which case the splittable UI members below do nothing.
        _hierarchySplitter = GetComponent<QLHierarchySplitter>();
    }

    /// <summary>
    /// Binds the row to an item. The flags control the level ribbon, the docked-orb slot icon and
    /// the event background and timer visuals, and isLast selects the tall event background.
    /// </summary>
    public void SetSlot(long itemID, bool showSlotIcon = false, bool showLevelRibbon = false, bool showEventBg = false, bool showEventTimer = false, bool isLast = false)
    {
        _isLast = isLast;
        _showEventBg = showEventBg;
        _showEventTimer = showEventTimer;
        var item = GameMaster.Hero.Gear.GetItem(itemID);
        // The flags above are already stored when the item is missing. Only the ID is cleared, so
        // labels and the icon from the previous item stay on screen.
        if (item == null)
        {
            _itemID = 0;
            return;
        }
        
        // Binding a different item clears the pending-request count, so the counters below are
        // reloaded for the new item.
        if (item.ID != _itemID)
        {
            _sendedRequests = 0;
        }

        // While requests for the same item are still pending, a refresh keeps the values lowered
        // by UseItem instead of reloading them from the item and hero stats.
        if (_sendedRequests <= 0)
        {
            // AddEnergy reads EnergyRenewUsed and LeagueFight reads PvpLeagueRenewUsed. Every
            // other effect, including non-renewal items, reads StaminaRenewUsed.
            _localAddsCount = item.Effect == GearItem.ItemEffect.AddEnergy ? GameMaster.Hero.Stats.EnergyRenewUsed : 
                item.Effect == GearItem.ItemEffect.LeagueFight ? GameMaster.Hero.Stats.PvpLeagueRenewUsed :
                GameMaster.Hero.Stats.StaminaRenewUsed;
            _localItemAmount = item.Amount;
        }
        _itemID = item.ID;
        _showSlotIcon = showSlotIcon;

        _quality.text = Lexicon.GetItemQuality(item.Quality);
        _qualityIndex.ColorIndex = item.GetQualityColorIndex();
        _qualityIndex.updateColor();
        // Hidden for Identify items and for Item slot types. Orb slots hide it again at the end of
        // SetGlyph.
        _quality.gameObject.SetActive(!VisibilityByEffect.Contains(item.Effect) && _slotType != SlotType.Item);

        _name.text = item.Name.ToUpper();
        if (_description != null)
            _description.text = item.Description ?? string.Empty;

        // Label priority is: a universal key gets B_USE, an Unknown effect is named by equip slot,
        // and anything else is named by effect. Gifts override all of these with B_SEND below.
        string actionName = item.IsUniversalKey ? Lexicon.GetByTextTag("B_USE") :
            item.Effect == GearItem.ItemEffect.Unknown ? Lexicon.Get(GearItem.GetActionNameBySlot(item.Slot)) :
            Lexicon.Get(GearItem.GetActionNameByEffect(item.Effect));

        // Re-enabled on every bind because PlayEnergyAnimation, Craft and OpenGiftbox leave it
        // disabled. The per-type setters below may disable it again.
        _buttonOpen.IsEnabled = true;
        _buttonOpen.UpdateContent(item.IsGift ? Lexicon.GetByTextTag("B_SEND") : actionName);

        // This branch calls GetIconFromPool only when pooling is on, so that method's null return
        // for the flag-off case is not reached from here.
        if (_itemIcon == null)
            _itemIcon = GameMaster.Flags.IsUsingPoolingSystem ? GetIconFromPool() : ResourceLoader.CreateIcon(_iconContainer);

        // Removes the Glyph element unless the item is an orb and removes the Level element unless
        // the ribbon is requested. Selecting the icon marks the item seen.
        _iconConfig = new QLItemIcon.Config
        {
            Item = item,
            IconSize = 87,
            EventType = GameEventType.ItemSelected,
            ForceAmount = -1,
            ShowLevel = showLevelRibbon,
            OnItemSelected = (l) =>
            {
                MarkAsSeen();
            },
            ShowEnhance = !item.IsPart,
            RefreshNewBadge = _slotType == SlotType.Glyph,
            ElementsToRemove = (QLItemIcon.RemovableElement.Price |
                                QLItemIcon.RemovableElement.Selected |
                                QLItemIcon.RemovableElement.Amount |
                                QLItemIcon.RemovableElement.Frame |
                                (item.IsOrb ? 0 : QLItemIcon.RemovableElement.Glyph) |
                                (showLevelRibbon ? 0 : QLItemIcon.RemovableElement.Level))
        };
        
        _itemIcon.Set(_iconConfig);
        // Passed false here, while MarkAsSeen passes true after the item has been marked seen.
        _itemIcon.RefreshNewItemIcon(false);
        // The setters run after the generic fill so their per-type button state and label text
        // replace it. SetAmountText reads the _localItemAmount value fixed above.
        SetItemContent(item);
        SetSchemeContent(item);
        SetAmountText(item);
        SetGlyph(item);
        SetSlotIcon(item);
        SetContent();
    }

    /// <summary>
    /// Example: showEventBg true, isLast false and showEventTimer false show the normal content,
    /// the event content and the event background, and hide the tall background and the timer.
    /// </summary>
    private void SetContent()
    {
        if (_normalSlotContent != null)
        {
            _normalSlotContent.ChangeActive(!_showEventTimer);
        }
        if (_eventSlotContent != null)
        {
            _eventSlotContent.ChangeActive(_showEventBg);
        }
        
        if (_eventBG != null)
        {
            _eventBG.ChangeActive(_showEventBg);
        }
        
        if (_eventBGTall != null)
        {
            _eventBGTall.ChangeActive(_showEventBg && _isLast);
        }

        if (_eventTimer != null)
        {
            _eventTimer.gameObject.ChangeActive(_showEventTimer);
        }
    }

    /// <summary>
    /// Runs every frame but does nothing unless SetSlot asked for the event timer and the label
    /// exists.
    /// </summary>
    private void Update()
    {
        if (!_showEventTimer || _eventTimer == null)
        {
            return;
        }

        var battleEvent = GameMaster.World.BattleEvent;
        // When there is no received event, or the location mode is missing, finished or not
        // started, the fallback text is written again each frame.
        if (battleEvent == null || !battleEvent.IsBattleEventReceived())
        {
            _eventTimer.text = Lexicon.GetByTextTag("T_INVENTORY_EVENT_LIST_REMOVED_AT_NEXT_EVENT");
        }
        else
        {
            var mode = battleEvent.GetModeByType(EventMode.EventLocation);
            if (mode == null || mode.IsFinished || !mode.HaveStarted)
            {
                _eventTimer.text = Lexicon.GetByTextTag("T_INVENTORY_EVENT_LIST_REMOVED_AT_NEXT_EVENT");
                return;
            }
            var secondsLeftToEnd = mode.SecondsLeftToEnd();
            // Skips rebuilding the formatted string when the whole-second value has not changed
            // since the last write.
            if (secondsLeftToEnd == _lastTimerSeconds)
            {
                return;
            }

            _lastTimerSeconds = secondsLeftToEnd;
            // Built from a timer icon tinted to the label's current color and the formatted
            // remaining time wrapped in a fixed color tag.
            _eventTimer.text = Lexicon.GetByTextTag("T_INVENTORY_EVENT_LIST_REMOVED_WITH_TIMER_V2",
                QLTextIconGetter.GetIconString(QLTextIconType.Timer, _eventTimer.color),
                $"<color=#F9F4E6FF>{(StringFormatter.TimeWithSymbols(_lastTimerSeconds))}</color>");
        }
    }

    /// <summary>
    /// Both orb slot types use the orb mask, and every other slot type uses IconsPoolType. Each
    /// icon is parented to _iconContainer.
    /// </summary>
    private QLItemIcon GetIconFromPool()
    {
        if (!GameMaster.Flags.IsUsingPoolingSystem)
        {
            GLog.Warning("Flag is to not use pools but anyway somehow the method is called");
            return null;
        }

        switch (_slotType)
        {
            case SlotType.Glyph:
            case SlotType.GlyphPopup:
                return PoolsManagerBehaviour.GetIcon(IconOrbspoolType, _iconContainer);
            default:
                return PoolsManagerBehaviour.GetIcon(IconsPoolType, _iconContainer);
        }
    }

    /// <summary>
    /// Acts only for Item slots. Example: 3 owned with RequiredAmount 5 keeps the button visible
    /// but disabled.
    /// </summary>
    private void SetItemContent(GearItem item)
    {

        if (_slotType != SlotType.Item || item == null)
            return;

        _buttonOpen.gameObject.SetActive(!VisibilityByEffect.Contains(item.Effect));
        _buttonOpen.IsEnabled = item.Amount >= item.RequiredAmount;
        if (item.IsUniversalKey)
        {
            // Universal keys get null button content after SetSlot set B_USE.
            _buttonOpen.UpdateContent(null);
        }

    }

    /// <summary>
    /// Acts only for Scheme slots and enables the button once the owned amount reaches
    /// PartsRequiredCount. Callers pass an item that was already checked for null.
    /// </summary>
    private void SetSchemeContent(GearItem item)
    {
        if (_slotType != SlotType.Scheme)
            return;
        _buttonOpen.IsEnabled = item.Amount >= item.PartsRequiredCount;
    }

    /// <summary>
    /// Overrides the computed state. The next SetSlot or setter call recomputes it.
    /// </summary>
    public void ForceEnableButton(bool enable)
    {
        _buttonOpen.IsEnabled = enable;
    }

    /// <summary>
    /// Acts only for orb slot types and writes the orb stat text with rich text enabled.
    /// </summary>
    private void SetGlyph(GearItem item)
    {
        if (_slotType != SlotType.Glyph && _slotType != SlotType.GlyphPopup)
            return;

        if (item == null)
        {
            Log.Message(MessageType.Warning, "orb in ItemSlotWide is equal null");
            return;
        }

        _bonus.text = item.GetFullOrbStat();
        _bonus.richText = true;
        
        // In the swap popup, docked orbs cannot be chosen, so their button is disabled.
        if (_slotType == SlotType.GlyphPopup)
        {
            _buttonOpen.UpdateContent(Lexicon.Get(LexiconTags.B_SWAP));
            _buttonOpen.IsEnabled = !item.IsDocked;
        }

        if (_slotType == SlotType.Glyph)
        {
            _quality.text = item.Quality.ToString().ToUpper() + " " + Lexicon.Get(LexiconTags.T_ORB);
            if (_buttonBoost != null)
            {
                _buttonBoost.UpdateContent(Lexicon.Get(LexiconTags.B_ENHANCE));
                // Enhance and upgrade appear only for orbs whose DockOwner is set. Upgrade
                // availability is checked by _itemID, which SetSlot stores before calling this
                // method.
                _buttonBoost.gameObject.SetActive(IsItemEquipped(item));
            }

            if (_buttonUpgrade != null)
            {
                _buttonUpgrade.UpdateContent(Lexicon.Get(LexiconTags.B_UPGRADE));
                _buttonUpgrade.gameObject.SetActive(IsItemEquipped(item));
                _buttonUpgrade.IsEnabled = GearItem.CanOrbBeUpgraded(_itemID);
            }
        }

        _nameQualityIndex.ColorIndex = item.GetQualityColorIndex();
        _nameQualityIndex.updateColor();
        _quality.gameObject.SetActive(false);
    }

    /// <summary>
    /// A null item counts as not equipped.
    /// </summary>
    private bool IsItemEquipped(GearItem item)
    {
        return item != null && item.DockOwner != GearItem.EquipSlot.Unknown;
    }

    /// <summary>
    /// Acts only for orb slot types. The icon and its background show only for docked orbs when
    /// SetSlot was called with showSlotIcon.
    /// </summary>
    private void SetSlotIcon(GearItem item)
    {
        if (_slotType != SlotType.Glyph && _slotType != SlotType.GlyphPopup)
            return;

        if (item == null)
        {
            Log.Message(MessageType.Warning, "item in ItemSlotWide (set slot icon) is equal null");
            return;
        }

        _slotIcon.gameObject.SetActive(item.IsDocked && _showSlotIcon);
        _slotIconBackground.SetActive(_slotIcon.gameObject.activeSelf);

        if (_slotIcon.gameObject.activeSelf)
        {
            _slotIcon.sprite = _allSlotIcons[item.GetSlotIconOrder()];
        }
    }

    /// <summary>
    /// RequiredAmount takes precedence over PartsRequiredCount. Example: RequiredAmount 5 and local
    /// amount 3 give "…: 3/5". With neither count above 1, the amount is shown in abbreviated
    /// big-number form.
    /// </summary>
    private void SetAmountText(GearItem item)
    {
        if (_amount == null)
            return;

        if (item == null)
        {
            _amount.text = Lexicon.Get(LexiconTags.I_AMOUNT) + ": 0";
            return;
        }

        if (item.RequiredAmount > 1)
        {
            _amount.text = Lexicon.Get(LexiconTags.I_AMOUNT) + ": " + _localItemAmount + "/" + item.RequiredAmount;
        }
        else if (item.PartsRequiredCount > 1)
        {
            _amount.text = Lexicon.Get(LexiconTags.I_AMOUNT) + ": " + _localItemAmount + "/" + item.PartsRequiredCount;
        }
        else
        {
            _amount.text = Lexicon.Get(LexiconTags.I_AMOUNT) + ": " + StringFormatter.BigNumberSymbolicated(_localItemAmount);
        }
    }

    /// <summary>
    /// UI event, normal, not for debug
    /// </summary>
    public void ItemAction()
    {
        // Looked up again because the item may have been consumed or removed since SetSlot ran.
        var item = GameMaster.Hero.Gear.GetItem(_itemID);
        if (item == null)
            return;

        if (item.IsGift)
        {
            item.TrySendAsGift();
            return;
        }
            
        // When the switcher handles navigation for this item, no other handling follows.
        if(GameMaster.Switcher.GoToUsableItemTargetPlace(item))
            return;
        
        if (item.IsUniversalKey)
        {
            // The chosen key is stored before the chests tab opens.
            GameplaySettings.SelectedUniversalKey = item.ID;
            GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true);
            return;
        }

        // Equip slot is checked before effect, so lockboxes, giftboxes, exact shards and orbs
        // never reach the effect switch.
        switch (item.Slot)
        {
            case GearItem.EquipSlot.Lockbox:
                OpenLockbox(item);
                return;
            case GearItem.EquipSlot.Giftbox:
                OpenGiftbox(item);
                return;
            case GearItem.EquipSlot.ExactShard:
                Craft(item);
                return;
            case GearItem.EquipSlot.Glyphs:
                SwapGlyph();
                return;
        }

        // Effects not listed here do nothing.
        switch (item.Effect)
        {               
            case GearItem.ItemEffect.LeagueFight:
                UseArenaTicket(item);
                break;
            case GearItem.ItemEffect.AddEnergy:
                UseEnergyRenew(item);
                break;
            case GearItem.ItemEffect.AddStamina:
                UseStamina(item);
                break;
            case GearItem.ItemEffect.ShardWeapon:
            case GearItem.ItemEffect.ShardArmor:
            case GearItem.ItemEffect.ShardTrinket:
                Craft(item);
                break;
            case GearItem.ItemEffect.BronzeChestKey:
            case GearItem.ItemEffect.SilverChestKey:
            case GearItem.ItemEffect.GoldenChestKey:
                GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true);
                break;
            case GearItem.ItemEffect.BronzeChestKeyPart:
            case GearItem.ItemEffect.SilverChestKeyPart:
            case GearItem.ItemEffect.GoldenChestKeyPart:
                MergeKeyParts(item);
                break;
            case GearItem.ItemEffect.CollectionSeal:
                ScrollToCollections(item);
                break;
            case GearItem.ItemEffect.ItemExperience:
                ScrollToHero();
                break;
            case GearItem.ItemEffect.BattleEventMultiplierToken:
                GameMaster.Switcher.GoToPlace(Place.BattleEventMultipliers);
                break;
            case GearItem.ItemEffect.Material:
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeCraft);
                break;
            case GearItem.ItemEffect.BankPoint:
                BankUseAction();
                break;
            case GearItem.ItemEffect.ExtractPowder:
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Extract);
                break;
            case GearItem.ItemEffect.ReforgeCurrency:
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Reforge);
                break;                
            case GearItem.ItemEffect.BarterShopCurrency:
                // The currency is identified by comparing template IDs with the world config. An
                // unknown currency opens the barter shop without choosing a tab.
                if (item.TemplateID == GameMaster.World.Config.ItemHonorCurrencyTplId)
                {
                    QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.PVP);
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
                }
                else if (item.TemplateID == GameMaster.World.Config.ItemJourneyCurrencyTplId)
                {
                    QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.Journey);
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
                }
                else if (item.TemplateID == GameMaster.World.Config.ItemDailyTaskCurrencyTplId)
                {
                    QLBarterShopMainPanelBehaviour.SetTab(BarterShopType.DailyTask);
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
                }
                else
                    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.BarterShop);
                break;
            // Key items use the same OpenLockbox path as lockboxes, and that path looks up the
            // matching box of the same quality.
            case GearItem.ItemEffect.LockBoxKey:
                OpenLockbox(item);
                break;
            case GearItem.ItemEffect.SpinToken:
                GameMaster.Switcher.ShowSpinScreen();
                break;
            case GearItem.ItemEffect.RenewTokenSuperior:
                // The currency is set before the divide screen opens so the panel starts with it.
                QLDividePanelBehaviour.SetCurrency(GameMaster.World.Config.RenewSuperiorCurrencyId);
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide);
                break;
            case GearItem.ItemEffect.RenewTokenLesser:
                QLDividePanelBehaviour.SetCurrency(GameMaster.World.Config.RenewLesserCurrencyId);
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.ForgeDivide);
                break;
            case GearItem.ItemEffect.OrbEnhanceHealth:
            case GearItem.ItemEffect.OrbEnhanceDamage:
            case GearItem.ItemEffect.OrbEnhanceDefence:
                ScrollToOrbs();
                break;
            case GearItem.ItemEffect.BattleEventBoss:
                GameMaster.Switcher.GoToPlace(Place.EventBossesList);
                break;
            case GearItem.ItemEffect.BattleEvent:
                GameMaster.Switcher.ShowBattleEvent();
                break;
            case GearItem.ItemEffect.BattleEventLocations:
                // The popup attempt runs as a callback passed to ShowBattleEvent.
                GameMaster.Switcher.ShowBattleEvent(TryShowEventLocationPopup);
                break;
            case GearItem.ItemEffect.BattleEventRanking:
                GameMaster.Switcher.ShowTierRanking("battle_event", true);
                break;
            case GearItem.ItemEffect.GuildCurrency:
                AlertManager.Instance.ShowAlert("T_GUILD_SHOP_COMING_SOON");
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Returns silently when there is no event at all. It alerts when the location mode is missing
    /// or locked, or when no location is available.
    /// </summary>
    private void TryShowEventLocationPopup()
    {
        var battleEvent = GameMaster.World.BattleEvent;
        if (battleEvent == null)
        {
            return;
        }

        var mode = battleEvent.GetModeByType(EventMode.EventLocation);
        if (mode == null || !mode.IsUnlocked())
        {
            AlertManager.Instance.ShowAlert("I_EVENT_LOCATION_HAS_ENDED_ALERT");
            return;
        }

        var location = battleEvent.TryGetEventLocation();
        if (location == null)
        {
            AlertManager.Instance.ShowAlert("I_EVENT_LOCATION_HAS_ENDED_ALERT");
            return;
        }

        PopupManager.Instance.ShowPopup(
            PopupType.EventLocationPopup,
            new QLEventLocationPopup.Config
            {
                Location = location
            }
        );
    }

    /// <summary>
    /// Blocked only when both conditions fail. Example: hero level 10, required level 15 and bank
    /// level 1 still opens the bank screen.
    /// </summary>
    public void BankUseAction()
    {
        var isUseLevelReached = GameMaster.Hero.Stats.Level >= GameMaster.World.Bank.NextRequiredUserLevel;
        var isUpgrade = GameMaster.World.Bank.Level > 0;

        if (!isUseLevelReached && !isUpgrade)
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_LEVEL_TO_IS_LOW);
            return;
        }

        GameMaster.Switcher.ShowBankScreen();
    }
    /// <summary>
    /// The first collection's currency template selects Collections1, and any other collection item
    /// selects Collections2. Nothing happens when the hero panel is unavailable.
    /// </summary>
    private static void ScrollToCollections(GearItem item)
    {
        if (item == null)
            return;

        var firstCollectionId = GameMaster.World.Config.GetCollectionCurrencyTemplateID(CollectionsType.Collection1);
        var value = item.TemplateID == firstCollectionId ?
            QLMainHeroPanelBehaviour.HeroPanelTabs.Collections1 :
            QLMainHeroPanelBehaviour.HeroPanelTabs.Collections2;

        var behaviour = GameMaster.Switcher.MainHeroPanel();
        if (behaviour != null)
            behaviour.SwitchToTab(value);
    }

    private static void ScrollToHero()
    {
        var behaviour = GameMaster.Switcher.MainHeroPanel();
        if (behaviour != null)
            behaviour.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Hero);
    }

    private static void ScrollToOrbs()
    {
        var behaviour = GameMaster.Switcher.MainHeroPanel();
        if (behaviour != null)
            behaviour.SwitchToTab(QLMainHeroPanelBehaviour.HeroPanelTabs.Orbs);
    }

    /// <summary>
    /// Raises the same ItemSelected event type that the icon config uses, carrying the stored ID.
    /// </summary>
    private void SwapGlyph()
    {
        GameMaster.Events.Rise(GameEventType.ItemSelected, _itemID);
    }

    /// <summary>
    /// Disables the open button, floats the label 100 units up from the icon container's position
    /// over one second and fades it out. The item is captured first so the finish handler can tell
    /// whether the slot still shows the same kind of item.
    /// </summary>
    private void PlayEnergyAnimation(string content)
    {
        // Without a label, it returns before disabling the button, so no animation runs and the
        // button stays enabled.
        if (_energyRewardLabel == null)
            return;

        GearItem oldItem = GameMaster.Hero.Gear.GetItem(_itemID);
        _buttonOpen.IsEnabled = false;

        Color normalized_color = _energyRewardLabel.color;
        normalized_color.a = 255;
        _energyRewardLabel.text = content;
        _energyRewardLabel.color = normalized_color;

        Vector3 startPos = _iconContainer.transform.localPosition;
        Vector3 endPos = new Vector3(startPos.x, startPos.y + 100,  startPos.z);

        new TweenPosition(_energyRewardLabel.transform, startPos, endPos)
        {
            Time = 1f,
            Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 3.0f),
            OnFinish = () =>
            {
                // The slot or the label can be destroyed during the one-second tween, so the
                // handler stops without touching them.
                if (this == null || this.Destroyed())
                    return;
                if (_energyRewardLabel == null || _energyRewardLabel.Destroyed())
                    return;
               
                _energyRewardLabel.alpha = 0;
                _energyRewardLabel.transform.localPosition = startPos;
                normalized_color.a = 0;
                _energyRewardLabel.color = normalized_color;
                GearItem item = GameMaster.Hero.Gear.GetItem(_itemID);
                // Re-enables only when the stored ID still resolves to an item of the same
                // template. Otherwise the button is left for the new item's SetSlot.
                if (oldItem != null && item != null && item.TemplateID == oldItem.TemplateID)
                {
                    _buttonOpen.IsEnabled = true;
                    SetSchemeContent(item);
                    SetItemContent(item);
                }
            }
        }.Play();

        // Runs alongside the position tween with the same duration and easing.
        new TweenTMProAlpha(_energyRewardLabel, 1, 0.0f)
        {
            Time = 1f,
            Easing = TweenEasing.CreateSimple(EasingType.EaseInOut, 3.0f),
        }.Play();
    }

    /// <summary>
    /// The button is disabled first and re-enabled only when the gear inventory is full. Example:
    /// 10 owned with 5 parts required raises ItemSelected; 9 owned opens the ShardMerge popup with
    /// the stored ID.
    /// </summary>
    private void Craft(GearItem item)
    {
        _buttonOpen.IsEnabled = false;
        if (!GameMaster.Hero.Gear.IsAbleToAddToInventory(InventoryType.Gear))
        {
            _buttonOpen.IsEnabled = true;
            return;
        }

        if (item.Amount >= item.PartsRequiredCount * 2)
            GameMaster.Events.Rise(GameEventType.ItemSelected, item.ID);
        else
            PopupManager.Instance.ShowPopup(PopupType.ShardMerge, new Dictionary<string, object> {{"item", _itemID}});
    }

    /// <summary>
    /// Can use arena ticket
    /// </summary>
    private void UseArenaTicket(GearItem item)
    {
        // A missing VIP status blocks use. The limit comes from the "league_points_stew_uses" perk
        // and is compared with the local count loaded from PvpLeagueRenewUsed.
        Perks vipPerks = GameMaster.Hero.Activity.VipStatus();
        if (vipPerks == null || _localAddsCount >= vipPerks.GetCurrentValueAsInt("league_points_stew_uses"))
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_ARENA_TICKET_LIMIT);
            return;
        }

        // A second limit stops use when possible league battles already reach the configured
        // maximum.
        if (GameMaster.Hero.Stats.PvpPossibleLeagueBattles >= GameMaster.World.Config.MaximumPossiblePvpFightPoints)
        {
            AlertManager.Instance.ShowAlert("I_ALERT_ARENA_TICKET_MAX_COUNT");
            return;
        }

        // The local count, the animation and the hero's possible battles are all updated before
        // UseItem sends the request.
        _localAddsCount++;
        PlayEnergyAnimation("+" + item.EffectValue + " " + Lexicon.GetByTextTag("T_ARENA_FIGHT"));
        GameMaster.Hero.Data.PvpPossibleLeagueBattles++;
        UseItem(item);
    }
    
    /// <summary>
    /// A missing VIP status blocks use. The limit is the "energy_stew_uses" perk compared with the
    /// local count loaded from EnergyRenewUsed.
    /// </summary>
    private void UseEnergyRenew(GearItem item)
    {
        var vipPerks = GameMaster.Hero.Activity.VipStatus();
        if (item == null)
        {
            Log.Message(MessageType.Error, "Invalid item ID in InventorySlotWide UseItem()");
            return;
        }

        if (vipPerks == null || _localAddsCount >= vipPerks.GetCurrentValueAsInt("energy_stew_uses"))
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_ENERGY_STEW_LIMIT);
            return;
        }
        _localAddsCount++;
        GameMaster.Hero.Data.EnergyRenewUsed++;
        PlayEnergyAnimation("+" + item.EffectValue + " " + Lexicon.Get(LexiconTags.I_FREE_ENERGY_STEW_REWARD_LABEL_ENERGY));
        UseItem(item);
    }
    
    /// <summary>
    /// Uses the same "energy_stew_uses" perk and energy alert as UseEnergyRenew, with the local
    /// count loaded from StaminaRenewUsed.
    /// </summary>
    private void UseStamina(GearItem item)
    {
        var vipPerks = GameMaster.Hero.Activity.VipStatus();
        if (item == null)
        {
            Log.Message(MessageType.Error, "Invalid item ID in InventorySlotWide UseItem()");
            return;
        }

        if (vipPerks == null || _localAddsCount >= vipPerks.GetCurrentValueAsInt("energy_stew_uses"))
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_ENERGY_STEW_LIMIT);
            return;
        }
        _localAddsCount++;
        GameMaster.Hero.Data.StaminaRenewUsed++;
        PlayEnergyAnimation("+" + item.EffectValue + " " + Lexicon.Get(LexiconTags.T_STAMINA));
        UseItem(item);
    }

    /// <summary>
    /// Gated by required level, with the level as the alert argument, and by free inventory space,
    /// which returns silently. A stack of more than one opens the buy-more popup in open mode
    /// instead.
    /// </summary>
    private void OpenGiftbox(GearItem item)
    {
        if (item == null)
        {
            Log.Message(MessageType.Error, "Invalid item ID in InventorySlotWide UseItem()");
            return;
        }

        if (item.RequiredLevel > GameMaster.Hero.Stats.Level)
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_LEVEL_TO_SMALL_TO_OPEN_BOX, item.RequiredLevel);
            return;
        }

        if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            return;

        if (item.Amount > 1)
        {
            PopupManager.Instance.ShowPopup(PopupType.BuyMoreItems, new QLBuyMoreItemsPopup.Config
            {
                ItemToBuy = GameMaster.World.Items.GetItem(item.ID),
                OpenMore = true
            });
            return;
        }

        // A single box is removed through ChangeItemAmount, and the button stays disabled until
        // the server answers.
        GameMaster.World.Items.ChangeItemAmount(item, -1);
        SetAmountText(item);
        _buttonOpen.IsEnabled = false;

        // Captured so the callback re-enables the button only if the slot still shows this item.
        long tmpItemId = _itemID;
        GameMaster.Network.SendRequest(new ItemOpenGiftboxRequest(_itemID), (_) =>
        { //callback
            if (tmpItemId == _itemID)
                _buttonOpen.IsEnabled = true;
        });
    }

    /// <summary>
    /// Consumes RequiredAmount units, or 1 when it is not positive. Example: RequiredAmount 3 with
    /// local amount 7 leaves 4; with local amount 2 nothing is changed or sent.
    /// </summary>
    private void UseItem(GearItem item)
    {
        if (item == null)
        {
            Log.Message(MessageType.Error, "Invalid item ID in InventorySlotWide UseItem()");
            return;
        }
        int req = item.RequiredAmount > 0 ? item.RequiredAmount : 1;
        if (_localItemAmount <= 0 || req > _localItemAmount)
            return;

        _localItemAmount -= req;

        var result = GameMaster.World.Items.ChangeItemAmount(item, -req);
        // Counted before sending so that a SetSlot during the round trip keeps the lowered local
        // values. The callback decrements it, never below 0.
        _sendedRequests++;
        GameMaster.Network.SendRequest(new ItemUseUseableRequest(_itemID, 0, false),
                                           (_) => //callback
                                           {
                                               _sendedRequests = Mathf.Max(0, _sendedRequests - 1);
                                           });
        // Inventory listeners are notified only when ChangeItemAmount reports true.
        if (result)
            GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
    }

    /// <summary>
    /// Handles both a key item (Usable slot), which needs a lockbox of the same quality, and a
    /// lockbox, which needs a key. In both cases the ID that is opened or sent is the key's.
    /// </summary>
    private void OpenLockbox(GearItem item)
    {
        if (!CanUseItem())
        {
            return;
        }

        if (item == null)
        {
            Log.Message(MessageType.Warning, "lockbox in ItemSlotWide is equal null");
            return;
        }

        // The key is found through HeroGear and the box through the hero's inventory, both matched
        // by the tapped item's quality.
        GearItem key = HeroGear.GetUsableItemWithQuality(GearItem.ItemEffect.LockBoxKey, item.Quality);
        GearItem lockbox = GameMaster.Hero.Gear.GetInventoryItem(GearItem.EquipSlot.Lockbox, item.Quality);

        long id = 0;
        var lockboxAmount = lockbox != null ? lockbox.Data.Amount : 0;
        var lockboxKeysAmount = key != null ? key.Data.Amount : 0;

        if (item.Slot == GearItem.EquipSlot.Usable)
        {
            if (lockbox == null || lockboxAmount == 0)
            {
                BuyMoreLockboxes(item.Quality);
                return;
            }

            id = _itemID;
        }

        if (item.Slot == GearItem.EquipSlot.Lockbox)
        {
            if (key == null || lockboxKeysAmount == 0)
            {
                BuyMoreLockboxKeys(item.Quality);
                return;
            }

            id = key.ID;
        }

        // Example: 3 boxes and 1 key open directly; 3 boxes and 2 keys open the buy-more popup in
        // open mode for the key.
        if (Mathf.Min(lockboxAmount, lockboxKeysAmount) > 1)
        {
            PopupManager.Instance.ShowPopup(PopupType.BuyMoreItems, new QLBuyMoreItemsPopup.Config
            {
                ItemToBuy = GameMaster.World.Items.GetItem(id),
                OpenMore = true
            });
            return;
        }

        // One box and one key are removed locally before the request is sent with its final
        // argument true.
        GameMaster.World.Items.ChangeItemAmount(lockbox, -1);
        GameMaster.World.Items.ChangeItemAmount(key, -1);
        GameMaster.Network.SendRequest(new ItemUseUseableRequest(id, 0, true));
    }

    /// <summary>
    /// Wraps the inventory-space check that gates lockbox opening.
    /// </summary>
    private bool CanUseItem()
    {
        return GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory();
    }

    /// <summary>
    /// Looks up a premium-shop lockbox of the same quality and offers it in buy-only mode, or
    /// alerts when none is sold.
    /// </summary>
    private void BuyMoreLockboxes(GearItem.ItemQuality quality)
    {
        var box = HeroGear.GetCorrespondingItemFromShop(
            GearItem.EquipSlot.Lockbox,
            quality,
            ShopType.Premium);

        if (box == null)
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_DONT_HAVE_LOCKBOX);
            return;
        }

        PopupManager.Instance.ShowPopup(PopupType.BuyMoreItems, new QLBuyMoreItemsPopup.Config
        {
            ItemToBuy = box,
            OpenMore = false
        });
    }
    /// <summary>
    /// Same as BuyMoreLockboxes, but for a key of the requested quality.
    /// </summary>
    private void BuyMoreLockboxKeys(GearItem.ItemQuality quality)
    {
        var box = HeroGear.GetCorrespondingItemFromShop(
            GearItem.ItemEffect.LockBoxKey,
            quality,
            ShopType.Premium);

        if (box == null)
        {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_DONT_HAVE_LOCKBOX_KEY);
            return;
        }

        PopupManager.Instance.ShowPopup(PopupType.BuyMoreItems, new QLBuyMoreItemsPopup.Config
        {
            ItemToBuy = box,
            OpenMore = false
        });
    }

    /// <summary>
    /// Compares the local amount, not item.Amount. Example: RequiredAmount 10 with 7 local shows an
    /// alert with 3 remaining and the upper-cased item name.
    /// </summary>
    private void MergeKeyParts(GearItem item)
    {
        if (item == null)
        {
            Log.Message(MessageType.Warning, "key parts in ItemSlotWide is equal null");
            return;
        }

        if (_localItemAmount >= item.RequiredAmount)
        {
            UseItem(item);
        }
        else
        {
            var remaining = item.RequiredAmount - _localItemAmount;
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_NOT_ENOUGH_PARTS, remaining, item.Name.ToUpper());
        }
    }

    /// <summary>
    /// Marks the item only when it is new, but always refreshes the badge and reapplies the stored
    /// config.
    /// </summary>
    private void MarkAsSeen()
    {
        if (_itemIcon == null || _itemIcon.Item == null)
            return;

        if (_itemIcon.Item.IsNew())
            _itemIcon.Item.MarkSeen();

        _itemIcon.RefreshNewItemIcon(true);
        _itemIcon.Set(_iconConfig);
    }

    /// <summary>
    /// Opens the orb viewer with the stored ID as the main orb, the candidates from
    /// HeroGear.GetGlyphsToEnhance, and the change option turned off.
    /// </summary>
    public void EnhanceGlyph()
    {
        var glyphsToEnhance = HeroGear.GetGlyphsToEnhance(_itemID);
        if (glyphsToEnhance == null)
            Log.Message(MessageType.Warning, "Cant get glyphs to enhance");

        var setup = new QLOrbEnhancePopupBehaviour.Setup
        {
            ChangeGlyphOption = false,
            MainGlyph = _itemID,
            GlyphsToShow = glyphsToEnhance
        };

        PopupManager.Instance.ShowPopup(PopupType.GlyphsViewer, setup, null, () => { });
    }

    /// <summary>
    /// Passes the stored ID to the upgrade popup under the "glyphID" key.
    /// </summary>
    public void UpgradeGlyph()
    {
        PopupManager.Instance.ShowPopup(PopupType.GlyphUpgrade, new Dictionary<string, object> { { "glyphID", _itemID } }, null, () => { });
    }

    /// <summary>
    /// Marks the item seen before forwarding selection to the icon. It does nothing when no icon or
    /// item is bound.
    /// </summary>
    public void ItemSelected()
    {
        if (_itemIcon == null || _itemIcon.Item == null)
            return;

        MarkAsSeen();
        _itemIcon.ItemSelected();
    }

    /// <summary>
    /// Replaces the open button label until the next SetSlot, SetItemContent or SetGlyph call
    /// writes it again.
    /// </summary>
    public void SetButtonTittle(string text)
    {
        _buttonOpen.UpdateContent(text);
    }

    #region splittable ui

    /// <summary>
    /// Reports false when no splitter component is present.
    /// </summary>
    public bool IsSplitted
    {
        get
        {
            return _hierarchySplitter != null && _hierarchySplitter.IsSplitted;
        }
    }

    /// <summary>
    /// This and the next two members forward to the splitter and do nothing without one.
    /// </summary>
    public void ChangeLocalPosition(Vector2 newPosition)
    {
        if (_hierarchySplitter == null)
            return;

        _hierarchySplitter.ChangeLocalPosition(newPosition);
    }

    public void ChangeLocalScale(Vector3 localScale)
    {
        if (_hierarchySplitter == null)
            return;

        _hierarchySplitter.ChangeLocalScale(localScale);
    }

    public void Split()
    {
        if (_hierarchySplitter == null)
            return;

        _hierarchySplitter.Split();
    }

    #endregion

    /// <summary>
    /// Set per prefab in the inspector. It decides which content setters run and which pooled icon
    /// mask is used.
    /// </summary>
    private enum SlotType
    {
        Item,
        Scheme,
        GlyphPopup,
        Glyph
    }
}
