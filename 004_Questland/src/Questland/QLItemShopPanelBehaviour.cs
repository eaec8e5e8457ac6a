/*
 * Runs the item shop panel: a fixed set of slot transforms is filled from the world's item shop,
 * each showing an icon and a gold or gem price, or a "sold" overlay when the slot is empty.
 * Filling happens one frame after the panel is enabled and again on every NewItemsShop event, and
 * purchases report back through OnItemsBought, which tells the shop and refills. The panel also
 * handles a gem-priced reload limited by VIP status, a subscription-gated buy-all with a
 * confirmation alert, and a countdown label for the ShopReload timer. On disable it records the
 * shop's current template ids as seen and closes the comparison popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland {

public class QLItemShopPanelBehaviour : GenericPanel {
    /// <summary>
    /// Slot roots; each needs a child named "sold", and the array must be as long as _textPrices or
    /// SetShopItems draws nothing.
    /// </summary>
    public Transform[] _shopItems;
    [SerializeField]
    private QLButtonLoader _buyAllButton;
    public QLButtonLoader ReloadButton;
    public QLButtonLoader SellButton;
    [SerializeField]
    private TextMeshProUGUI _reloadTimerLabel;
    [SerializeField]
    private TextMeshProUGUI[] _textPrices;
    /// <summary>
    /// Rich-text template drawing a sprite from the text_icons sprite asset before the amount in
    /// {0}.
    /// </summary>
    private const string GOLD_PRICE_TAG = "<sprite=\"text_icons\" index=7> {0}";
    private const string PREMIUM_PRICE_TAG = "<sprite=\"text_icons\" index=5> {0}";
    [SerializeField]
    private HorizontalLayoutGroup _menuLayoutsGroup;
    
    [HeaderAttribute("Lexicon Tags")]
    [SerializeField]
    private string _textSubscriptionRequired;

    /// <summary>
    /// Icons keyed by slot index, created on first use by GetIcon and reused on later refills.
    /// </summary>
    private readonly Dictionary<int,QLItemIcon> _itemIcons = new Dictionary<int,QLItemIcon>();

    /// <summary>
    /// Last whole-second value drawn by Update, reset to 0 while no reload timer exists.
    /// </summary>
    private int _lastTimerSeconds;

    protected override void Awake() {
        // Of these events only NewItemsShop triggers a refill here; the other events are only
        // passed on to the base handler.
        ListenToEvents(new GameEventType[] { GameEventType.LocalizationChanged, GameEventType.NewItemsShop, GameEventType.HeroStatsChanged});
        base.Awake();
    }

    protected override void OnGameEvent(GameEvent gameEvent) {
        var type = gameEvent.Type;
        if(type != GameEventType.NewItemsShop) {
        } else {
            SetShopItems();
        }
        base.OnGameEvent(gameEvent);
    }
    
    protected override void OnEnable() {
        GameMaster.Events.Rise(GameEventType.RefreshNewItemShopBadge);
        // The refill is queued through GameMaster.Jobs to run one frame later, with this panel
        // passed as its owner.
        GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, SetShopItems, this));
        base.OnEnable();
    }

    protected override void OnDisable() {
        // When no GameMaster instance exists, all cleanup is skipped.
        if(!GameMaster.IsInstanceCreated()) {
            return;
        }
        // Icons are hidden only if the component itself is still enabled.
        if(enabled) {
            ResetIcons();
        }
        // Stores the template ids of every current shop item, so they count as seen next time.
        SaveSeenItems();
        PopupManager.Instance.HidePopup(PopupType.ItemComaprison);
        base.OnDisable();
    }

    protected void Update() {
        if (!Timer.HasTimer(TimerType.ShopReload)) {
            _lastTimerSeconds = 0;
            if (_reloadTimerLabel.gameObject.activeSelf) {
                _reloadTimerLabel.gameObject.SetActive(false);
            }
            return;
        }
        
        var seconds = Timer.GetSecondsLeft(TimerType.ShopReload);
        if (seconds == _lastTimerSeconds) {
            return;
        }
        _lastTimerSeconds = seconds;
        
        if (!_reloadTimerLabel.gameObject.activeSelf) {
            _reloadTimerLabel.gameObject.SetActive(true);
        }
        // Countdown text is built from a lexicon tag with the formatted remaining time inserted.
        _reloadTimerLabel.text = Lexicon.GetByTextTag("I_ITEM_SHOP_TIMER_INFO_UUI", StringFormatter.TimeWithSymbols(seconds));
    }

    protected override void UpdateLocalization() {
        ReloadButton.UpdateContent(Lexicon.Get(LexiconTags.I_ITEM_SHOP_DELIVERY));
        SellButton.UpdateContent(Lexicon.Get(LexiconTags.I_ITEM_SHOP_SELL_GEAR));
        base.UpdateLocalization();
    }

    private void SaveSeenItems() {
        var templateIds = GameMaster.World.Shops.ItemShop.Items.Select(x => x.TemplateID).ToList();
        
        // mark new items as seen
        GameplaySettings.ItemShopLastSeenItems.Set(templateIds);
    }

    private void ResetIcons() {
        // Looks icons up by index 0 to Count-1; the keys are slot indices that SetShopItems' loop
        // adds in order.
        for(int i = 0, len = _itemIcons.Count; i < len; i++) {
            var icon = _itemIcons[i];
            icon.gameObject.SetActive(false);
        }
    }

    private void SetShopItems() {
        // Without shop data, all icons are hidden and nothing else is drawn.
        if(GameMaster.World.ItemsShop == null) {
            ResetIcons();
            return;
        }
        if(_shopItems.Length != _textPrices.Length) {
            Log.Message(MessageType.Warning, "incorret amount of components");
            return;
        }
        for(var i = 0; i < _shopItems.Length; i++) {
            // Shop slots are 1-based, so array index 0 shows shop slot 1.
            var item = GameMaster.World.ItemsShop.GetItemAtSlot(i + 1);
            var cachedRectTransform = _shopItems[i].GetComponent<RectTransform>();
            var icon = GetIcon(i);
            var text = _textPrices[i];
            if(item != null) {
                SetSlotAsNotSold(i);
                // The item's Owner is captured so a click passes it to SelectShopItem, which uses
                // it as the slot number.
                var shopIndex = item.Owner;
                var setup = new QLItemIcon.Config {
                    Item = item,
                    IconSize = cachedRectTransform != null ? (int)cachedRectTransform.sizeDelta.x : 100,
                    OnItemSelected = x => { SelectShopItem(shopIndex); },
                    ElementsToRemove = QLItemIcon.RemovableElement.Level
                };
                icon.Set(setup);
                // A gold price is shown when Basic is above 0, otherwise the gem price; Basic 0
                // and Premium 50 shows the gem sprite and 50.
                text.text = item.ShopBuyPrice.Basic > 0
                    ? String.Format(GOLD_PRICE_TAG, StringFormatter.BigNumberSymbolicated(item.ShopBuyPrice.Basic))
                    : String.Format(PREMIUM_PRICE_TAG, StringFormatter.BigNumberSymbolicated(item.ShopBuyPrice.Premium));
                text.gameObject.SetActive(true);
            } else {
                icon.gameObject.SetActive(false);
                text.gameObject.SetActive(false);
                SetSlotAsSold(i);
            }
        }

        // Buttons are rebuilt after each fill, so the reload price check and buy-all state follow
        // shop changes.
        SetupReloadButton();
        SetupBuyAllButton();
        
        // The optional layout group repositions its children after the button contents change.
        if(_menuLayoutsGroup != null) {
            _menuLayoutsGroup.SetLayoutHorizontal();
        }
    }

    private void SetupReloadButton() {
        var reloadPrice = GameMaster.World.Config.GetShopReloadPrice(ShopType.Item);
        ReloadButton.UpdateContent(Lexicon.Get(LexiconTags.I_ITEM_SHOP_DELIVERY), reloadPrice, QLTextIconType.Gems);
        // Enabled only when the hero's premium covers the price; a price of 20 with 15 gems
        // disables it.
        ReloadButton.IsEnabled = reloadPrice <= GameMaster.Hero.Stats.Money.Premium;
    }

    private void SetupBuyAllButton() {
        if (_buyAllButton == null) {
            return;
        }

        var isSubscriptionActive = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
        // Needs an active subscription and at least one unsold slot.
        _buyAllButton.IsEnabled = isSubscriptionActive && GetItemsFromSlots().Count > 0;
        // The subscription icon is shown when the subscription is not active.
        _buyAllButton.SetSubscriptionIcon(!isSubscriptionActive);
        _buyAllButton.gameObject.ChangeActive(true);
        if (_menuLayoutsGroup != null) {
            _menuLayoutsGroup.CalculateLayoutInputHorizontal();
            _menuLayoutsGroup.SetLayoutHorizontal();
        }
    }
    
    private QLItemIcon GetIcon(int index) {
        // A cached icon is reactivated and reused; a destroyed one compares equal to null in
        // Unity, so a new icon is created in its place.
        if(_itemIcons.ContainsKey(index) && _itemIcons[index] != null) {
            _itemIcons[index].gameObject.SetActive(true);
            return _itemIcons[index];
        }
        // New icons are parented to the slot's transform.
        var icon = ResourceLoader.CreateIcon(_shopItems[index].transform);
        if(icon == null) {
            Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
            return null;
        }
        _itemIcons[index] = icon;
        return icon;
    }

    private void OnItemsBought(List<GearItem> boughtItems) {
        var shop = GameMaster.World.Shops.GetShopByType(ShopType.Item);
        if (shop == null) {
            return;
        }
        
        // Each bought item is reported to the item shop before the panel is touched.
        for (var i = 0; i < boughtItems.Count; i++) {
            shop.ItemBought(boughtItems[i]);
        }

        // Purchases can complete from popups or alerts after this panel has been destroyed, so the
        // Unity null check stops the refill then.
        if (this == null || this.Destroyed()) {
            return;
        }
        
        SetShopItems();
        GameMaster.Events.Rise(GameEventType.ItemShopNpcActionTrigger);
    }

    private List<GearItem> GetItemsFromSlots() {
        var result = new List<GearItem>();
        for (int i = 0; i < _shopItems.Length; i++) {
            // Same 1-based slot mapping as SetShopItems.
            var item = GameMaster.World.ItemsShop.GetItemAtSlot(i + 1);
            if (item != null) {
                result.Add(item);
            }
        }
        return result;
    }
    
    public void SetSlotAsSold(int index) {
        // An index at or past the slot count is logged and ignored.
        if(index >= _shopItems.Length) {
            Log.Message(MessageType.Warning, "Given index is bigger than shop");
            return;
        }
        
        // Relies on a child named "sold" under the slot.
        var soldGameObject = _shopItems[index].Find("sold").gameObject;
        if(soldGameObject == null) {
            Log.Message(MessageType.Error, "Couldn't get sold gameobject from shop.");
            return;
        }
        soldGameObject.SetActive(true);
    }
    
    public void SetSlotAsNotSold(int index) {
        if(index >= _shopItems.Length) {
            Log.Message(MessageType.Warning, "Given index is bigger than shop");
            return;
        }
        
        var soldGameObject = _shopItems[index].Find("sold").gameObject;
        if(soldGameObject == null) {
            Log.Message(MessageType.Error, "Couldn't sold get gameobject from shop.");
            return;
        }

        // Deactivated only if it is active, either by its own flag or through the hierarchy.
        if (soldGameObject.activeInHierarchy || soldGameObject.activeSelf) {
            soldGameObject.SetActive(false);
        }
    }

    public void ResetSoldItems() {
        for(int i = 0, len = _shopItems.Length; i < len; i++) {
            SetSlotAsNotSold(i);
        }
    }

    public void Reload() {
        
        var vip = GameMaster.Hero.Activity.VipStatus();
        // Reload is refused once the reloads done reach the VIP "shop_reloads" value, for example
        // 3 done against a value of 3. With no VIP status, no limit applies.
        if (vip != null && GameMaster.Hero.Stats.ItemShopReloadsDone >= vip.GetCurrentValueAsInt("shop_reloads")) {
            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_SHOP_RELOAD_VIP_LEVEL_IS_TO_LOW);
            return;
        }
        
        GameMaster.Events.Rise(GameEventType.ItemShopNpcActionTrigger);
        // Input is blocked under the Loading group until the request's callback ends it.
        InputBlocker.StartBlocking(BlockGroup.Loading);
        Log.Message(MessageType.Debug, "reload items");
        ReloadButton.IsEnabled = false;
        ResetSoldItems();

        // Gems are spent and the reload count is raised locally before the request is sent, so
        // SetupReloadButton already reflects the new balance.
        GameMaster.Hero.Stats.SpendPremium(GameMaster.World.Config.GetShopReloadPrice(ShopType.Item));
        GameMaster.Hero.Data.ItemShopReloadsDone++;
        SetupReloadButton();
        
        // The response callback only lifts the input block.
        GameMaster.Network.SendRequest(new ShopReloadRequest(ShopType.Item, false), delegate(ShopReloadRequest request) {
            InputBlocker.EndBlocking(BlockGroup.Loading);
            return;
        }, false, true);
    }

    public void OnClickBuyAll() {
        var isSubscriptionActive = GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic);
        if (!isSubscriptionActive) {
            AlertManager.Instance.ShowAlert(_textSubscriptionRequired);
            return;
        }

        // Each currency part of the total is shown only when it is above 0; 1200 gold and 0 gems
        // gives just the gold part.
        var totalPrice = GameMaster.World.ItemsShop.GetTotalPrice();
        var priceBasicStr = StringFormatter.StatNumber(totalPrice.Basic);
        var priceGold = totalPrice.Basic > 0 ? String.Format(GOLD_PRICE_TAG, priceBasicStr) : String.Empty;
        // The gem amount is inserted unformatted, while the gold amount goes through StatNumber.
        var pricePremium = totalPrice.Premium > 0 ? String.Format(PREMIUM_PRICE_TAG, totalPrice.Premium) : String.Empty;;
        var content = Lexicon.GetByTextTag("T_ITEM_SHOP_SELL_ALL_ITEMS_CONTENT", priceGold, pricePremium);
        var alert = new AlertInfo {
            Title = Lexicon.GetByTextTag("T_ITEM_SHOP_SELL_ALL_ITEMS_TITLE"),
            Message = content,
            Buttons = new[] { Lexicon.GetByTextTag("B_BUY"), Lexicon.GetByTextTag("B_CANCEL") },
            QLButtonColors = new[] { QLButtonColor.Green, QLButtonColor.Blue },
            AlertDelegate = delegate(AlertButtonType index) {
                // Button1 is the Buy button. After a successful BuyAllItems, OnItemsBought gets
                // the items then read from the slots.
                if (index == AlertButtonType.Button1) {
                    if (GameMaster.World.ItemsShop.BuyAllItems(null)) {
                        OnItemsBought(GetItemsFromSlots());
                    }
                }
            }
        };
        GameMaster.Alerts.AddAlert(alert);
    }

    public void Inventory() {
        Log.Message(MessageType.Debug, "show inventory");
        PopupManager.Instance.ShowPopup(PopupType.ShopSellFromInventoryPopup);
    }

    public void SelectShopItem(int owner) {
        var shop = GameMaster.World.Shops.GetShopByType(ShopType.Item);
        // The owner value is used as the shop slot number.
        var item = shop.GetItemAtSlot(owner);
        if(item == null) {
            Log.Message(MessageType.Error, "null item");
            return;
        }

        // Nothing happens if the inventory can't take the item without overloading.
        if (!GameMaster.Hero.Gear.IsAbleToAddToInventory(item.GetInventoryType(), overload: false)) {
            return;
        }
        
        Log.Message(MessageType.Debug, "selected item: " + item.Name);

        // Captured by every OnBuy closure below, so a purchase from any popup reports just this
        // one item.
        var boughtItems = new List<GearItem> { item };

        // Giftboxes, usable items and orbs each open their own buy popup; any other gear goes to
        // the comparison popup.
        if(item.IsGiftbox) {
            var config = new QLUsableItemBuyPopup.Config {ItemToBuy = item, OnBuy = () => OnItemsBought(boughtItems)};
            PopupManager.Instance.ShowPopup(PopupType.BuyPackage, config);
            return;
        }
        else if(item.IsUsable()) {
            var config = new QLUsableItemBuyPopup.Config {ItemToBuy = item, OnBuy = () => OnItemsBought(boughtItems) };
            PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, config);
            return;
        }
        else if(item.IsOrb) {
            PopupManager.Instance.ShowPopup(
                PopupType.Glyph,
                new QLOrbPopupBehaviour.GlyphPopupSetup {Glyph = item, OnBuy = () => OnItemsBought(boughtItems), ToBuy = true});
            return;
        }

        // For a part, the popup shows the combined item with the part's origin copied onto it, and
        // passes the part separately as the thing bought.
        var itemToDisplay = item.IsPart ? item.ShardCombineItem : item;

        if(item.IsPart) {
            itemToDisplay.Data.Origin = item.Origin;
        }
        var setupParams = new QLItemDetailsBehaviour.Parameters {
            Item = itemToDisplay,
            ItemPart = item.IsPart ? item : null,
            ItemToBuy = item,
            OnBuy = () => OnItemsBought(boughtItems)
        };
        PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, setupParams);
    }
}
}
