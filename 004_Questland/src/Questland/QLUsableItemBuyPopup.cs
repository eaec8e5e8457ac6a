/*
 * Item details popup that lets the player buy a usable item in an adjustable quantity, or open,
 * send or use an item already owned. Show reads the item, optional custom price, purchase limit
 * and callback from a Config, and Setup then redraws every widget from that state. The plus and
 * minus buttons change the selected amount and call Setup again, so price, labels and limit text
 * stay in sync. Buying checks funds, changes the local inventory, runs the callback, spends the
 * money, raises an inventory event and sends a shop request, in that order.
 */
using Facebook.Unity;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Questland
{
    public class QLUsableItemBuyPopup : GenericPopupBehaviour
    {
        private const string TAG_T_ITEM_INFO = "T_ITEM_INFO";
        private const string TAG_I_AMOUNT = "I_AMOUNT";

        private const string TAG_B_BUY = "B_BUY";
        private const string TAG_B_BUTTON_OPEN = "B_BUTTON_OPEN";
        private const string TAG_B_CLOSE = "B_CLOSE";

        private const string TAG_I_POPUP_BUY_MORE_ITEMS_YOU_OWN = "I_POPUP_BUY_MORE_ITEMS_YOU_OWN";

        /// <summary>
        /// Plus and minus get a single space as content, leaving them without label text.
        /// </summary>
        private const string EMPTY_BUTTON_STRING = " ";

        [Header("Texts")]
        [SerializeField] private TextMeshProUGUI _labelTitle;
        [SerializeField] private TextMeshProUGUI _labelOwn;
        [SerializeField] private TextMeshProUGUI _labelAmount;

        [Header("Buttons")]
        [SerializeField] private QLButtonLoader _buyButon;
        [SerializeField] private QLButtonLoader _openButton;
        [SerializeField] private QLButtonLoader _closeButton;

        [SerializeField] private QLButtonLoader _plusButton;
        [SerializeField] private QLButtonLoader _minusButton;

        [Header("Misc")]
        [SerializeField] private TextMeshProUGUI _itemQuality;
        [SerializeField] private TextMeshProUGUI _itemName;
        [SerializeField] private GameObject _iconParent;
        [SerializeField] private UUITextMeshProColorPalette _itemColor;
        [SerializeField] private TextMeshProUGUI _ownedAmountLabel;
        [SerializeField] private TextMeshProUGUI _selectedAmountToBuy;
        [SerializeField] private TextMeshProUGUI _descriptionOfItemLabel;
        [SerializeField] private Transform _buyFeatureWidget;
        [SerializeField] private Transform _inventoryMenuWidget;
        [SerializeField] private Transform _buyMoreWidget;
        

        [Header("BottomPanel")]
        [SerializeField] private GameObject _bottomPanel;
        [SerializeField] private TextMeshProUGUI _maxLimitLabel;

        private QLItemIcon _itemIcon;

        protected GearItem Item;
        private int _currentPremiumPrice;
        /// <summary>
        /// Quantity to buy; it stays at least 1 because minus stops at 1, and OnEnable resets it.
        /// </summary>
        private int _selectedAmount = 1;
        private int _maxAmount; //0 - unlimited
        private int _currentBoughtAmount; //How much given Item you have bought, used when you have limit and you cant buy any more
        /// <summary>
        /// When positive, it replaces the item's shop price as the per-unit price.
        /// </summary>
        private int _customPremiumPrice; //Entire item Price/N
        private Action _onBuy;

        public override TweenBase Show(object parameter)
        {

            // A missing Config leaves all purchase fields at their values from the previous Show.
            Config config = parameter as Config;
            if(config != null)
            {
                Item = config.ItemToBuy;
                _onBuy = config.OnBuy;
                _customPremiumPrice = config.CustomPremiumPrice;
                _maxAmount = config.MaxAmount;
                _currentBoughtAmount = config.CurrentBoughtAmount;
            }
            Setup();
            return base.Show(parameter);
        }

        public void OnClickPlus()
        {
            // Example: limit 5, 3 already bought, 2 selected gives 2+3>=5, so the increase is
            // refused and at most 2 more can be chosen.
            if(_maxAmount > 0 && _selectedAmount + _currentBoughtAmount >= _maxAmount)
            {
                return;
            }

            _selectedAmount += 1;

            Setup();
        }

        public void OnClickMinus()
        {
            if (_selectedAmount == 1)
            {
                return;
            }

            _selectedAmount -= 1;
            Setup();
        }

        private Currency GetPrice()
        {
            // A custom price gives a Currency with a zero first component and the custom value as
            // the second, which SetCurrentPrice reads as Premium.
            if(_customPremiumPrice > 0)
            {
                return new Currency(0, _customPremiumPrice);
            }

            // With no item the price is zero in both components.
            return Item != null ? Item.ShopBuyPrice : new Currency(0, 0);
        }

        public void OnClickBuy()
        {
            if(Item == null)
            {
                return;
            }

            // Total cost: with a custom price of 10 and 3 selected, the per-unit Currency is
            // multiplied by 3.
            Currency price = GetPrice() * _selectedAmount;

            // The "usable_buy" string goes with the funds check; nothing below runs when the hero
            // can't pay.
            if (HeroActivity.HasEnoughMoney(price, null, null, "usable_buy"))
            {
                // Any origin not listed in the switch, such as Hero, keeps ShopType.Unknown and
                // goes on with the purchase.
                ShopType shopType = ShopType.Unknown;
                switch (Item.Origin)
                {
                    case ItemOrigin.PremiumShop:
                        shopType = ShopType.Premium;
                        break;

                    case ItemOrigin.ItemShop:
                        shopType = ShopType.Item;
                        break;

                    case ItemOrigin.Unknown:

                        Log.Message(MessageType.Error, new object[]
                        {
                            "Tried to buy item but origin is unkown"
                        });

                        return;
                }

                // Premium shop items add the selected amount to the hero's matching usable item,
                // looked up by effect. Other origins remove the shop entry itself.
                if(Item.Origin == ItemOrigin.PremiumShop)
                {
                    GearItem localItem = GameMaster.Hero.Gear.GetUsableItem(Item.Effect);
                    if(localItem != null)
                    {
                        GameMaster.World.Items.ChangeItemAmount(localItem, _selectedAmount);
                    }
                }
                else
                {
                    GameMaster.World.Items.RemoveObject(Item);
                }

                if (_onBuy != null)
                {
                    _onBuy();
                }

                // Money is spent locally after the inventory change and the callback, before the
                // request is sent, so the UI reflects the purchase right away.
                GameMaster.Hero.Stats.SpendMoney(price);
                GameMaster.Events.Rise(GameEventType.HeroInventoryChanged);

                // No response handler is passed; the popup closes at once without waiting for the
                // server.
                GameMaster.Network.SendRequest<ShopBuyRequest>(new ShopBuyRequest(shopType, Item.Owner, _selectedAmount), null, false, true);

                CloseSelf();
            }
        }

        public void OnClickOpen()
        {
            if(Item == null)
            {
                return;
            }

            // A gift goes to TrySendAsGift with hero ID 0 and the popup stays open.
            if (Item.IsGift)
            {
                Item.TrySendAsGift(0);
                
                return;
            }

            if(Item.IsUniversalKey)
            {
                // A universal key is stored as the selected key, and the premium shop opens on its
                // Chests tab.
                GameplaySettings.SelectedUniversalKey = Item.ID;
                GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Chests, true, null);

                return;
            }

            // Stops when the inventory can't take another item; the true argument is passed
            // through to that check.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
            {
                return;
            }

            if (Item.RequiredLevel > GameMaster.Hero.Stats.Level)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_GIFTBOX_POPUP_DONT_HAVE_REQUAIRED_LEVEL, new object[] { Item.RequiredLevel});
                return;
            }

            // One unit is deducted locally before the request. The open button stays disabled
            // until the response callback re-enables it and closes the popup, which blocks double
            // opens.
            GameMaster.World.Items.ChangeItemAmount(Item, -1);
            _openButton.IsEnabled = false;
            GameMaster.Network.SendRequest<ItemOpenGiftboxRequest>(new ItemOpenGiftboxRequest(Item.ID, 1), (request) =>
            {
                _openButton.IsEnabled = true;
                CloseSelf();
            }
            ,false, true);
        }

        public void OnClickClose()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }

        protected override void Awake()
        {
            // The LocalizationChanged subscription leads to UpdateLocalization, which relabels
            // buttons and titles.
            ListenToEvents(GameEventType.LocalizationChanged);

            base.Awake();
        }

        protected override void OnEnable()
        {
            _currentPremiumPrice = 0;
            // Each enable starts again at one unit, so a quantity picked in an earlier session
            // doesn't carry over.
            _selectedAmount = 1;

            base.OnEnable();
        }

        protected override void UpdateLocalization()
        {
            _labelTitle.text = Lexicon.GetByTextTag(TAG_T_ITEM_INFO);
            _labelAmount.text = Lexicon.GetByTextTag(TAG_I_AMOUNT);

            _buyButon.UpdateContent(Lexicon.GetByTextTag(TAG_B_BUY));
            _closeButton.UpdateContent(Lexicon.GetByTextTag(TAG_B_CLOSE));

            _plusButton.UpdateContent(EMPTY_BUTTON_STRING);
            _minusButton.UpdateContent(EMPTY_BUTTON_STRING);

            SetupOwnLabel();

            base.UpdateLocalization();
        }

        protected virtual void Setup()
        {
            if (Item == null)
            {
                Log.Message(MessageType.Warning, new object[]
                         {
                            "given item is null"
                         });
            }

            // The price is computed first because SetupBuyButton reads _currentPremiumPrice.
            SetCurrentPrice();

            SetupItemIcon();
            SetupName();
            SetupQuality();
            SetupOwnedAmount();
            SetupSelectedAmountLabel();
            // The open button must be set up before SetupBottomContent, which reads whether it is
            // active.
            SetupOpenButton();
            SetupCloseButton();
            SetupBuyButton();
            SetupDescriptionLabel();

            // Bottom content runs before the bottom panel, whose visibility depends on the widgets
            // chosen here.
            SetupBottomContent();
            SetupBottomPanel();
        }

        private void SetupBottomContent()
        {
            // Both widgets are hidden first, so a null item leaves them off.
            _buyFeatureWidget.gameObject.Deactivate();
            _inventoryMenuWidget.gameObject.Deactivate();

            if (Item == null)
            {
                return;
            }

            _buyFeatureWidget.gameObject.ChangeActive(Item.Origin == ItemOrigin.ItemShop || Item.Origin == ItemOrigin.PremiumShop);
            _buyMoreWidget.gameObject.ChangeActive(Item.Origin == ItemOrigin.PremiumShop);
            
            // The inventory menu shows only for items the hero owns that have an active open
            // button.
            _inventoryMenuWidget.gameObject.ChangeActive(Item.Origin == ItemOrigin.Hero && _openButton.gameObject.activeSelf);
        }

        private void SetupBottomPanel()
        {
            _bottomPanel.gameObject.ChangeActive(_inventoryMenuWidget.gameObject.activeSelf || _buyFeatureWidget.gameObject.activeSelf);
            if(_maxLimitLabel != null)
            {
                // Limit 0 shows the unlimited label; otherwise the remainder, e.g. limit 5 with 1
                // selected and 3 bought shows 1.
                _maxLimitLabel.text = _maxAmount == 0 ? Lexicon.Get(LexiconTags.I_BARTER_UNLIMITED) : Lexicon.GetByTextTag("I_SHOP_CURRENT_PRICE_LEFT", (_maxAmount - (_selectedAmount + _currentBoughtAmount)));
            }
        }

        private void SetupCloseButton()
        {
            _closeButton.gameObject.ChangeActive(Item != null);
        }

        private void SetupOpenButton()
        {
            if (Item == null) {
                _openButton.gameObject.Deactivate();
                return;
            }
                

            // Only gift boxes show this button. The label reads Send for gifts, Use for universal
            // keys, and Open otherwise.
            _openButton.gameObject.ChangeActive(Item.IsGiftbox);
            _openButton.UpdateContent(Item.IsGift? Lexicon.GetByTextTag("B_SEND") : Item.IsUniversalKey ? Lexicon.GetByTextTag("B_USE") : Lexicon.GetByTextTag(TAG_B_BUTTON_OPEN));
        }

        private void SetCurrentPrice()
        {
            if (Item == null)
            {
                _currentPremiumPrice = 0;
                return;
            }

            // Example: a per-unit premium price of 10 with 3 selected gives 30.
            _currentPremiumPrice = GetPrice().Premium * _selectedAmount;
        }

        private void SetupSelectedAmountLabel()
        {
            _selectedAmountToBuy.text = _selectedAmount.ToString();
        }

        private void SetupBuyButton()
        {
            if (Item == null)
            {
                _buyButon.IsEnabled = false;
                _buyButon.gameObject.Deactivate();
                return;
            }

            _buyButon.IsEnabled = true;
            _buyButon.gameObject.Activate();

            Currency itemPrice = GetPrice() * _selectedAmount;
            // If both components are positive, the premium call below runs last, so its content is
            // what stays on the button.
            if (itemPrice.Basic > 0)
            {
                _buyButon.UpdateContent(Lexicon.GetByTextTag(TAG_B_BUY), itemPrice.Basic, QLTextIconType.Gold);
            }
            if (itemPrice.Premium > 0)
            {
                // The stored premium total is used here, and it already includes the selected
                // amount.
                _buyButon.UpdateContent(Lexicon.GetByTextTag(TAG_B_BUY), _currentPremiumPrice, QLTextIconType.Gems);
            }
        }

        private void SetupItemIcon()
        {
            if(Item == null)
            {
                return;
            }

            CreateIcon();

            QLItemIcon.Config config = new QLItemIcon.Config();

            config.Item = Item;
            // The icon is fixed at size 175 with its collider off, and only its level element is
            // removed.
            config.IconSize = 175;
            config.ColliderEnabled = false;
            config.ElementsToRemove = QLItemIcon.RemovableElement.Level;

            _itemIcon.Set(config);
        }

        void SetupName()
        {
            _itemName.text = Item == null ? string.Empty : Item.Name.ToUpperInvariant();
        }

        void SetupQuality()
        {
            if (Item == null)
            {
                _itemQuality.text = string.Empty;
                _itemColor.ColorIndex = 0;
                _itemColor.updateColor();
                return;
            }
                
            _itemQuality.text = Lexicon.GetItemQuality(Item.Quality).ToUpperInvariant();
            _itemColor.ColorIndex = Item.GetQualityColorIndex();
            _itemColor.updateColor();
        }

        protected virtual void SetupOwnedAmount()
        {
            if(_ownedAmountLabel == null)
            {
                return;
            }

            if(Item == null)
            {
                _ownedAmountLabel.gameObject.Deactivate();
                _ownedAmountLabel.text = string.Empty;
                return;
            }

            if(_labelOwn != null)
            {
                _labelOwn.text = Lexicon.GetByTextTag(TAG_I_POPUP_BUY_MORE_ITEMS_YOU_OWN );
            }

            SetupOwnLabel();

            // Guild banners show no owned count; SetupOwnLabel shows guild ownership text for them
            // instead.
            if(Item.Slot == GearItem.EquipSlot.GuildBanner)
            {
                _ownedAmountLabel.gameObject.Deactivate();
                return;
            }

            _ownedAmountLabel.gameObject.Activate();

            // The count covers every item with the same template, not only this instance.
            _ownedAmountLabel.text = StringFormatter.BigNumberSymbolicated(GameMaster.World.Items.ItemAmount(Item.TemplateID));
        }

        private void SetupOwnLabel()
        {
            if (_labelOwn == null)
            {
                return;
            }

            // For a banner, ownership means the guild has collected it by ID, or its banner info
            // marks it available; with no guild the label is blank.
            if(Item != null && Item.Slot == GearItem.EquipSlot.GuildBanner)
            {
                Guilds guilds = Di.Resolve<Guilds>();
                Guild guild = guilds.GetMyGuild();

                if (guild == null)
                {
                    _labelOwn.text = string.Empty;
                }
                else
                {
                    bool isOwned = guild.CollectedBannerTemplateIDs.Contains((int)Item.ID) || (Item.BannerInfo != null && Item.BannerInfo.IsAvailable);

                    _labelOwn.text = Lexicon.GetByTextTag(isOwned ? "I_ITEM_OWNED_BY_YOUR_GUILD" : "I_ITEM_NOT_OWNED_BY_YOUR_GUILD");
                }
            }
            else
            {
                _labelOwn.text = Lexicon.GetByTextTag(TAG_I_POPUP_BUY_MORE_ITEMS_YOU_OWN);
            }
        }

        void SetupDescriptionLabel()
        {
            // A null item or null description gives an empty label, so the append below never
            // starts from null.
            _descriptionOfItemLabel.text = Item == null ? string.Empty : Item.Description ?? string.Empty;
            // The enhance value is appended only when the OrbEnhanceValue flag is set and the item
            // is an orb enhance material.
            if(GameMaster.Flags.OrbEnhanceValue && Item != null)
            {
                if (Item.IsOrbEnhanceMatarial())
                {
                    _descriptionOfItemLabel.text += Lexicon.GetByTextTag("L_ENHANCE_VALUE", Item.EffectValue);
                }
            }
        }

        private void CreateIcon()
        {
            // The icon is created once and reconfigured by SetupItemIcon on later calls.
            if(_itemIcon != null)
            {
                return;
            }

            QLItemIcon itemIcon = ResourceLoader.CreateIcon(_iconParent.transform);
            _itemIcon = itemIcon.GetComponent<QLItemIcon>();
        }

        public class Config
        {
            /// <summary>
            /// Item shown and bought; null makes Setup hide the buy, open and close buttons and
            /// clear the texts.
            /// </summary>
            public GearItem ItemToBuy;
            public int CustomPremiumPrice;
            public Action OnBuy;
            /// <summary>
            /// 0 means unlimited; any positive value caps the amount already bought plus the amount
            /// selected.
            /// </summary>
            public int MaxAmount;
            public int CurrentBoughtAmount;
        }
    }
}
