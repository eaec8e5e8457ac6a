/*
 * Shows a popup in one of two modes, picked by the Config passed to Show. In buy mode it sells
 * more of a gear item for premium currency in a chosen quantity. In use mode it sends a gift,
 * opens a giftbox, or opens a lockbox with a pass, either once or up to ten at a time. Show stores
 * the Config, then SetupContent resets the quantity and lays out the height, buttons, icon, labels
 * and count in that order. The plus and minus handlers refresh only the buttons and count. The use
 * handlers lower local item counts, disable the use buttons and send a request; the response
 * re-enables the buttons and closes the popup.
 */
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine.UI;

namespace Questland
{
    public class QLBuyMoreItemsPopup : GenericPopupBehaviour
    {
        [UnityEngine.SerializeField] private GameObject _iconParent;
        [UnityEngine.SerializeField] private UUITextMeshProColorPalette _qualityColor;
        [UnityEngine.SerializeField] private QLButtonLoader _buttonBuy;
        [UnityEngine.SerializeField] private QLButtonLoader _buttonUse;
        [UnityEngine.SerializeField] private QLButtonLoader _buttonUseX10;
        [UnityEngine.SerializeField] private QLButtonLoader _plusButton;
        [UnityEngine.SerializeField] private QLButtonLoader _minusButton;

        [UnityEngine.SerializeField] private GameObject _amountContainer;
        [UnityEngine.SerializeField] private TextMeshProUGUI _itemQualityLabel;
        [UnityEngine.SerializeField] private TextMeshProUGUI _itemNameLabel;
        [UnityEngine.SerializeField] private TextMeshProUGUI _ownedAmountLabel;
        [UnityEngine.SerializeField] private TextMeshProUGUI _selectedAmountLabel;
        [UnityEngine.SerializeField] private TextMeshProUGUI _descriptionLabel;
        [UnityEngine.SerializeField] private TextMeshProUGUI _textAmount;
        [UnityEngine.SerializeField] private TextMeshProUGUI _textPopupTitle;
        [UnityEngine.SerializeField] private TextMeshProUGUI _textYouOwn;
        [UnityEngine.SerializeField] private RectTransform _popupBackground;
        [UnityEngine.SerializeField] private GameObject _smallBottomBackground;
        [UnityEngine.SerializeField] private GameObject _bigBottomBackground;

        /// <summary>
        /// Created on the first show that has an item, then reused by later shows.
        /// </summary>
        private QLItemIcon _itemIcon;
        private QLItemIcon _icon;
        /// <summary>
        /// True selects use mode and false selects buy mode; it is copied from Config.OpenMore.
        /// </summary>
        private bool _useItem;

        /// <summary>
        /// Quantity for buying. It is reset to 1 on every show, and RemoveItem never lets it fall
        /// below 1.
        /// </summary>
        private int _selectedAmount = 1;

        protected GearItem Item;

        /// <summary>
        /// Upper limit on how many items one use request may consume.
        /// </summary>
        private const int MAX_NUMBER_OF_USES_PER_TIME = 10;

        /// <summary>
        /// The buy-mode layout is the taller one; use mode gets the smaller height.
        /// </summary>
        private const int BIG_POPUP_HEIGHT = 466;
        private const int SMALL_POPUP_HEIGHT = 426;


        protected override void Awake()
        {
            // Subscribing here makes UpdateLocalization run again when the language changes.
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }
        
        protected override void UpdateLocalization()
        {
            _textAmount.text = Lexicon.Get(LexiconTags.I_AMOUNT);
            _textPopupTitle.text = Lexicon.Get(LexiconTags.T_POPUP_BUY_MORE_ITEMS_TITLE);
            _textYouOwn.text = Lexicon.Get(LexiconTags.I_POPUP_BUY_MORE_ITEMS_YOU_OWN);
            // The plus and minus buttons are given blank text content.
            _plusButton.UpdateContent(" ");
            _minusButton.UpdateContent(string.Empty);
        }

        public override TweenBase Show(object parameter)
        {
            // If the parameter is not a Config, Item and _useItem keep their values from the
            // previous show.
            var incommingConfig = parameter as Config;
            if (incommingConfig != null)
            {
                Item = incommingConfig.ItemToBuy;
                _useItem = incommingConfig.OpenMore;
            }

            // Content is filled before base.Show, so the popup is already populated when it
            // appears.
            SetupContent();

            return base.Show(parameter);
        }

        private void SetupContent()
        {
            // A null item is only logged here. SetItemIcon closes the popup later, and the other
            // steps check for null themselves.
            if (Item == null)
            {
                Log.Message(MessageType.Warning, "given item is null");
            }

            // The quantity is reset first because SetButton's price depends on it.
            ResetValues();
            SetPopupHeight();
            SetButton();
            SetItemIcon();
            SetItemInfo();
            UpdateItemCount();
        }

        private void SetPopupHeight()
        {
            // Use mode gets 426 and the small bottom background; buy mode gets 466 and the big
            // one.
            _popupBackground.SetUIHeight(_useItem ? SMALL_POPUP_HEIGHT : BIG_POPUP_HEIGHT);
            _smallBottomBackground.SetActive(_useItem);
            _bigBottomBackground.SetActive(!_useItem);
        }

        private void ResetValues()
        {
            _selectedAmount = 1;
        }

        private int GetPrice()
        {
            // Unit premium price times quantity, e.g. 50 × 3 = 150. Returns 0 when there is no
            // item.
            return Item == null ? 0 : Item.BuyPrice.Premium * _selectedAmount;
        }

        private void SetButton()
        {
            if (!_useItem)
            {
                // Buy is enabled only when the total does not exceed the hero's premium balance.
                var enougthMoney = GetPrice() <= GameMaster.Hero.Stats.Money.Premium;
                var price = GetPrice();
                _buttonBuy.IsEnabled = enougthMoney;
                _buttonBuy.UpdateContent(Lexicon.GetByTextTag("B_BUY"), price, QLTextIconType.Gems);
            }

            if (_useItem && Item != null)
            {
                var amount = GetAvailableUseAmount();
                // Label choice: a gift shows send, a giftbox shows open, and anything else shows
                // use.
                _buttonUse.UpdateContent(
                    Item.IsGift ? Lexicon.GetByTextTag("B_SEND") : Item.IsGiftbox
                        ? Lexicon.GetByTextTag("B_BUTTON_OPEN")
                        : Lexicon.GetByTextTag("B_USE"));
                // The multi-use label includes the count from GetAvailableUseAmount.
                _buttonUseX10.UpdateContent(Item.IsGiftbox ? Lexicon.GetByTextTag("B_OPEN_X", amount) : Lexicon.GetByTextTag("T_USE_MANY", amount));
            }

            _amountContainer.SetActive(!_useItem);

            _buttonBuy.gameObject.SetActive(!_useItem);
            _buttonUse.gameObject.SetActive(_useItem);
            // The multi-use button is hidden for gifts and in buy mode. It is enabled only when at
            // least two uses are available.
            _buttonUseX10.gameObject.SetActive(_useItem && Item != null && !Item.IsGift);
            _buttonUseX10.IsEnabled = GetAvailableUseAmount() > 1;
        }

        private void SetItemInfo()
        {
            _itemNameLabel.text = string.Empty;
            if (Item == null)
            {
                return;
            }

            _itemNameLabel.text = Item.Name.ToUpper();
            _descriptionLabel.text = Item.Description ?? string.Empty;
            // The owned count is looked up by template id in the world item store, not read from
            // Item.Amount.
            _ownedAmountLabel.text = GameMaster.World.Items.ItemAmount(Item.TemplateID).ToString();
            _itemQualityLabel.text = Lexicon.GetItemQuality(Item.Quality);
            // The colour index is set first, then updateColor applies it to the quality label.
            _qualityColor.ColorIndex = GearItem.GetQualityColorIndex(Item.Quality);
            _qualityColor.updateColor();
        }

        private void SetItemIcon()
        {
            // With no item there is nothing to show, so the popup closes itself.
            if (Item == null)
            {
                CloseSelf();
                return;
            }

            CreateIcon();
            
            var config = new QLItemIcon.Config
            {
                Item = Item,
                IconSize = 175,
                ColliderEnabled = false,
                ElementsToRemove = QLItemIcon.RemovableElement.Level
            };
            _itemIcon.Set(config);
        }
        
        private void CreateIcon()
        {
            // An icon that already exists is reused rather than created again.
            if (_itemIcon != null)
            {
                return;
            }
            var icon = ResourceLoader.CreateIcon(_iconParent.transform);
            _itemIcon = icon.GetComponent<QLItemIcon>();
        }

        private void UpdateItemCount()
        {
            _selectedAmountLabel.text = _selectedAmount.ToString();
        }

        /// <summary>
        /// After the quantity changes, the buy price, the button state and the count label are
        /// redrawn.
        /// </summary>
        private void ItemAddedOrRemoved()
        {
            SetButton();
            UpdateItemCount();
        }

        private int GetAvailableUseAmount()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Warning, "Main item is equal null");
                return 0;
            }

            // Giftboxes are clamped to the range 1..10, e.g. Amount 0 gives 1, 25 gives 10 and 4
            // stays 4.
            if (Item.IsGiftbox)
            {
                return Mathf.Clamp(Item.Amount, 1, MAX_NUMBER_OF_USES_PER_TIME);
            }

            // Any other item is treated as a pass paired with a lockbox of the same quality. The
            // result is the smallest of the pass count, the lockbox count and 10, e.g. 7 passes
            // and 3 lockboxes give 3. With no lockbox the result is 0.
            var amountOfPasses = Item.Amount;
            var lockbox = GameMaster.World.Hero.Gear.GetInventoryItem(GearItem.EquipSlot.Lockbox, Item.Quality);

            return lockbox == null
                ? 0
                : Mathf.Min(Mathf.Min(amountOfPasses, lockbox.Amount), MAX_NUMBER_OF_USES_PER_TIME);
        }

        private void OnRequestResponse()
        {
            // The response can arrive after the popup or its button is destroyed; in that case
            // nothing is touched.
            if (this.Destroyed() || _buttonUse.Destroyed())
            {
                return;
            }

            _buttonUseX10.IsEnabled = true;
            _buttonUse.IsEnabled = true;
            CloseSelf();
        }

        /// <summary>
        /// Both use buttons stay disabled until OnRequestResponse, which blocks repeat taps while a
        /// request is pending.
        /// </summary>
        private void OnBeforeRequestSent()
        {
            _buttonUse.IsEnabled = false;
            _buttonUseX10.IsEnabled = false;
        }

        private void OpenLockBox(bool openMany)
        {
            if (Item == null)
            {
                Log.Message(MessageType.Warning, "Selected item is null");
                return;
            }

            var lockbox = GameMaster.World.Hero.Gear.GetInventoryItem(GearItem.EquipSlot.Lockbox, Item.Quality);
            if (lockbox == null)
            {
                Log.Message(MessageType.Warning, "Lockbox is null");
                return;
            }

            var lockboxAmount = lockbox.Amount;
            if (lockboxAmount <= 0)
            {
                Log.Message(MessageType.Warning, "Lockbox amount is equal zero or less");
                return;
            }

            // Opening many uses the available count. The result is then capped by the item's data
            // amount.
            var amount = openMany ? GetAvailableUseAmount() : 1;

            if (amount > Item.Data.Amount)
            {
                amount = Item.Data.Amount;
            }

            // The id is captured before the counts change.
            var itemID = Item.ID;

            // The pass and the lockbox are both reduced locally by the same amount before the
            // request is sent.
            GameMaster.World.Items.ChangeItemAmount(Item, -amount);
            GameMaster.World.Items.ChangeItemAmount(lockbox, -amount);

            OnBeforeRequestSent();

            GameMaster.Network.SendRequest(
                new ItemUseUseableRequest(itemID, amount, true),
                request => { OnRequestResponse(); }
            );
            // The inventory-changed event is raised right after sending, without waiting for the
            // response.
            GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);
        }

        private void OpenGiftbox(bool openMany)
        {
            if (Item == null)
            {
                Log.Message(MessageType.Warning, "Selected item is null");
                return;
            }

            if (!CanOpenGiftbox())
            {
                return;
            }

            // Only the giftbox count is reduced locally. There is no extra cap against Data.Amount
            // here.
            var amount = openMany ? GetAvailableUseAmount() : 1;

            GameMaster.World.Items.ChangeItemAmount(Item, -amount);

            OnBeforeRequestSent();

            GameMaster.Network.SendRequest(
                new ItemOpenGiftboxRequest(Item.ID, amount),
                request => { OnRequestResponse(); }
            );
        }

        private bool CanOpenGiftbox()
        {
            // A hero level below the box's required level shows an alert with that level.
            // Otherwise the inventory-space check decides.
            if (Item.RequiredLevel > GameMaster.Hero.Stats.Level)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_LEVEL_TO_SMALL_TO_OPEN_BOX, Item.RequiredLevel);
                return false;
            }

            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Single use: gifts go through TrySendAsGift, giftboxes open one, and anything else opens
        /// one lockbox with a pass.
        /// </summary>
        public void UseItem()
        {
            if(Item.IsGift)
            {
                Item.TrySendAsGift();
                return;
            }

            if (Item.IsGiftbox)
            {
                OpenGiftbox(false);
                return;
            }

            OpenLockBox(false);
        }

        /// <summary>
        /// Same routing as UseItem, but giftboxes and lockboxes open the available count, up to 10.
        /// </summary>
        public void UseManyItem()
        {
            if (Item.IsGift)
            {
                Item.TrySendAsGift();
                return;
            }

            if (Item.IsGiftbox)
            {
                OpenGiftbox(true);
                return;
            }

            OpenLockBox(true);
        }

        public void AddItem()
        {
            // Each increase re-prices the buy button, which becomes disabled once the total
            // exceeds the hero's gems.
            _selectedAmount++;
            ItemAddedOrRemoved();
        }

        public void RemoveItem()
        {
            if (_selectedAmount > 1)
            {
                _selectedAmount--;
                ItemAddedOrRemoved();
            }
        }

        public void OnClickBuy()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Warning, "Selected item is null");
                return;
            }

            // Money for the whole quantity is deducted locally before the shop request is sent.
            // The popup is then hidden through PopupManager.
            GameMaster.Hero.Stats.SpendMoney(Item.BuyPrice * _selectedAmount);
            GameMaster.Network.SendRequest(new ShopBuyRequest(ShopType.Premium, Item.Owner, _selectedAmount));
            PopupManager.Instance.HidePopup(PopupType.BuyMoreItems);
        }

        /// <summary>
        /// Show parameter: ItemToBuy is the item shown, and OpenMore switches the popup into use
        /// mode.
        /// </summary>
        public class Config
        {
            public GearItem ItemToBuy;
            public bool OpenMore;
        }
    }
}
