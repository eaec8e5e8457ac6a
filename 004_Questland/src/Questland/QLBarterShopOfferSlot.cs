/*
 * Fills one offer card in a barter shop grid from a BarterShop.Offer. The card shows the item's
 * quality, name and icon, the price and currency icon, limit text, a sold-out marker, the buy
 * button, the owned count and, for offers with several thresholds, a remaining count. SetSlot
 * stores the offer, shop ID, shop type and currency, then runs the setup steps, all of which read
 * those fields. Buying spends currency locally, sends a buy request, and on response refreshes the
 * counts and may show a price-changed widget. Tapping the item icon opens a popup chosen by item
 * kind.
 */
using Tornelia.Stone.Extensions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Questland
{
    public class QLBarterShopOfferSlot : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _quality;
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _limit;
        [SerializeField] private TextMeshProUGUI _price;
        [SerializeField] private TextMeshProUGUI _buttonLimit;
        [SerializeField] private TextMeshProUGUI _ownedAmount;
        [SerializeField] private TextMeshProUGUI _currentPriceLeft;
        [SerializeField] private UUITextMeshProColorPalette _qualityColor;
        [SerializeField] private QLButtonLoader _button;
        [SerializeField] private GameObject _itemContainer;
        [SerializeField] private Transform _currencyContainer;
        [SerializeField] private GameObject _soldIcon;
        [SerializeField] private QLPriceChangedWidget _priceChangedObj;

        private long _shopID;
        private GearItem _currencyItem;
        private BarterShop.Offer _offer;
        private BarterShopType _shopType;
        private QLItemIcon _offerIcon;
        private QLItemIcon _offerCurrencyIcon;

        
        public void SetSlot(BarterShop.Offer offer, GearItem currency, long shopID, BarterShopType shopType)
        {
            _offer = offer;
            _shopID = shopID;
            _shopType = shopType;
            // The offer's own currency comes before the shop currency; a null offer falls back to
            // the shop currency.
            _currencyItem = offer?.CurrencyItem ?? currency;
			
            // With no offer, the currency is still stored, but texts, icons and the button keep
            // their previous content.
            if (_offer == null)
            {
                Log.Message(MessageType.Warning, "Can't get barter shop offer");
                return;
            }

            // Quality text, colour index and name fall back to empty text or 0 when the offer has
            // no item.
            _quality.text = _offer.Item != null ? Lexicon.GetItemQuality(offer.Item.Quality) : string.Empty;
            _qualityColor.ColorIndex = _offer.Item != null ? GearItem.GetQualityColorIndex(_offer.Item.Quality) : 0;
            _qualityColor.updateColor();
            _name.text = _offer.Item != null ? _offer.Item.Name.ToUpper() : string.Empty;
            _price .text = StringFormatter.BigNumberSymbolicated(_offer.Price);
            _limit.text = GetLimitText();
            _soldIcon.SetActive(IsSlodOut());
            

			
            SetButton();
            SetCurrencyIcon();
            SetItemIcon();
            SetupOwnedAmount();
            SetupCurrentPriceLeft();
            // The price-changed widget is hidden on every refresh; only a buy response can show
            // it.
            ShowPriceChangedObject(false);
        }

        private void ShowPriceChangedObject(bool show)
        {
            // Without the UseNewPremiumShopThresholds flag, the widget is never touched.
            if( !GameMaster.Flags.UseNewPremiumShopThresholds)
                return;
            
            
            _priceChangedObj.Show(show);
        }

        public void OnClickPriceChanged()
        {
            ShowPriceChangedObject(false);
        }

        private void SetButton()
        {
            // True when a buy limit exists and uses have reached it, so BuyLimit 3 with Uses 3
            // disables the button. The button is enabled only when the hero's level meets
            // RequiredLevel and that limit is not reached.
            bool isOfferAvailable = _offer.BuyLimit > 0 && _offer.Uses >= _offer.BuyLimit;
            bool levelRequired = GameMaster.Hero.Stats.Level >= _offer.RequiredLevel;
            _button.IsEnabled = levelRequired && !isOfferAvailable;
            
            _button.gameObject.SetActive(!IsSlodOut());

			 // The offer's own currency template is used when nonzero; 0 falls back to the shop's
			 // currency. OnClickBuy picks the currency the same way.
			 uint currency = _offer.CurrencyTemplateID > 0 ? _offer.CurrencyTemplateID : GameMaster.World.BarterShops.GetCurrencyTemplateID(_shopType);
            _button.UpdateContent(Lexicon.Get(LexiconTags.B_BUY), _offer.Price, QLTextIconType.Unknown, null, QLTextIconType.Unknown, currency, 0);
            // The level requirement shows only for offers that are not sold out and need a higher
            // level than the hero has.
            _buttonLimit.transform.parent.gameObject.SetActive(!IsSlodOut() && GameMaster.Hero.Stats.Level < _offer.RequiredLevel);
            _buttonLimit.text = Lexicon.Get(LexiconTags.I_BARTER_REQUIRES_LEVEL, _offer.RequiredLevel);
        }

        /// <summary>
        /// Offers with thresholds compare total uses with the total amount limit and skip the other
        /// checks. Otherwise an offer is sold out when a positive buy limit is reached. A daily
        /// offer is also sold out whenever Uses reaches BuyLimit, even a BuyLimit of 0. Example:
        /// BuyLimit 5 with Uses 5 is sold out; BuyLimit 0 on a non-daily offer never is.
        /// </summary>
        private bool IsSlodOut()
        {
            var thsholds = _offer.Thresholds;
            if (thsholds != null && thsholds.Count > 0)
            {
                return _offer.TotalUses() >= _offer.TotalAmountLimit();
            }

            if (_offer.BuyLimit > 0 && _offer.BuyLimit <= _offer.Uses)
            {
                return true;
            }

            if (_offer.IsLimitedDaily && _offer.BuyLimit <= _offer.Uses)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// BuyLimit 0 gives the unlimited text before any other check. A sold-out offer uses the
        /// amount text only when it is not daily and a positive total limit is reached; otherwise
        /// it uses the daily text. An unsold offer gets the daily text if daily, else the amount
        /// text when the total limit is positive, else nothing. Example: not daily, limit 10, uses
        /// 4 gives the amount text with 4 and 10.
        /// </summary>
        private string GetLimitText()
        {
            if (_offer.BuyLimit == 0)
            {
                return Lexicon.Get(LexiconTags.I_BARTER_UNLIMITED);
            }

            int totalAmountLimit = _offer.TotalAmountLimit();
            int totalUses = _offer.TotalUses();
            
            if (IsSlodOut())
            {
                if (!_offer.IsLimitedDaily && totalAmountLimit > 0 && totalAmountLimit <= totalUses)
                {
                    return Lexicon.Get(LexiconTags.I_BARTER_AMOUNT_LIMIT, totalUses, totalAmountLimit); 
                }

                return Lexicon.Get(LexiconTags.I_BARTER_DAILYY_LIMIT, totalUses, totalAmountLimit); 
            }

            if (_offer.IsLimitedDaily)
            {
                return Lexicon.Get(LexiconTags.I_BARTER_DAILYY_LIMIT, totalUses, totalAmountLimit); 
            }

            if (totalAmountLimit > 0)
            {
                return Lexicon.Get(LexiconTags.I_BARTER_AMOUNT_LIMIT, totalUses, totalAmountLimit);
            }

            return string.Empty;
        }

        /// <summary>
        /// The currency icon is created once under _currencyContainer and reused; each call only
        /// reconfigures it with the current currency item at size 30.
        /// </summary>
        private void SetCurrencyIcon()
        {
            if (_offerCurrencyIcon == null)
            {
                _offerCurrencyIcon = ResourceLoader.CreateIcon(_currencyContainer);
            }

            var config = new QLItemIcon.Config
            {
                Item = _currencyItem,
                IconSize = 30,
                ElementsToRemove =  QLItemIcon.RemovableElement.Enahance | 
                    QLItemIcon.RemovableElement.Price | 
                    QLItemIcon.RemovableElement.Selected |
                    QLItemIcon.RemovableElement.Level
            };
            _offerCurrencyIcon.Set(config);
        }

        /// <summary>
        /// The item icon is also created once. If the created object has no QLItemIcon, nothing is
        /// configured and a later call tries again. Taps on the icon go to OnMainRewardTap.
        /// </summary>
        private void SetItemIcon()
        {
            if (_offerIcon == null)
            {
                var icon = ResourceLoader.CreateIcon(_itemContainer.transform);
                var itemIcon = icon.GetComponent<QLItemIcon>();
                if(itemIcon != null)
                    _offerIcon = itemIcon;
            }

            if (_offerIcon == null)
                return;

            var config = new QLItemIcon.Config
            {
                Item = _offer.Item,
                IconSize = 80,
                ElementsToRemove =  QLItemIcon.RemovableElement.Enahance | 
                QLItemIcon.RemovableElement.Price | 
                QLItemIcon.RemovableElement.Selected |
                QLItemIcon.RemovableElement.Level,
                OnItemSelected = OnMainRewardTap
            };
            _offerIcon.Set(config);
        }
        
        /// <summary>
        /// Currency is spent locally first. If SpendCurrency returns false, no request is sent.
        /// </summary>
        public void OnClickBuy()
        {
            uint currency = _offer.CurrencyTemplateID > 0 ? _offer.CurrencyTemplateID : GameMaster.World.BarterShops.GetCurrencyTemplateID(_shopType);
            if(!HeroActivity.SpendCurrency(currency, _offer.Price))
                return;

            // The price is captured before the request so the callback can tell whether the
            // offer's price differs when the response arrives.
            int lastPrice = _offer.Price;
            
            GameMaster.Network.SendRequest(new BarterShopBuyRequest(_shopID, _offer.ID), request =>
            {
                // The callback runs for failed requests too. Only success raises the shop refresh
                // event and the purchase alert, while the price check and text refreshes run
                // either way.
                if (request.IsSucces())
                {
                    GameMaster.Events.RiseNextFrame(GameEventType.NewBarterShops);
                    AlertManager.Instance.ShowAlert(LexiconTags.I_ITEM_PURCHASED);
                }

                ShowPriceChangedObject(lastPrice != _offer.Price);
                SetupOwnedAmount();
                SetupCurrentPriceLeft();
            }, false, true);

        }

        private void SetupOwnedAmount()
        {
            if (_offer == null || _offer.Item == null)
            {
                _ownedAmount.text = string.Empty;
                return;
            }

            int ownedAmount = 0;
            // The owned count comes from a different source per item kind. Usable items and parts
            // count item amounts by template, orbs count matching glyphs in hero gear, and other
            // items count matching gear items.
            if (_offer.Item.IsUsable() || _offerIcon.Item.IsPart)
            {
                ownedAmount = GameMaster.World.Items.ItemAmount(_offer.Item.TemplateID);
            }
            else if(_offer.Item.IsOrb)
            {
                ownedAmount = GameMaster.Hero.Gear.GetSameGlyphsAmount(_offer.Item.TemplateID);
            }
            else
            {
                ownedAmount = GameMaster.Hero.Gear.GetSameItemsAmount(_offer.Item.TemplateID);
            }
            
            _ownedAmount.text = Lexicon.Get(LexiconTags.I_OWNED, ownedAmount);
        }

        private void SetupCurrentPriceLeft()
        {
            if (_offer == null)
            {
                _currentPriceLeft.gameObject.Deactivate();
                return;
            }

            // Only offers with at least two thresholds show the remaining count.
            if (_offer.Thresholds == null || _offer.Thresholds.Count < 2)
            {
                _currentPriceLeft.gameObject.Deactivate();
                return;
            }

            // Remaining purchases at the current limit: BuyLimit 5 with Uses 2 shows 3.
            var priceLeftNum = _offer.BuyLimit - _offer.Uses;
            _currentPriceLeft.text = Lexicon.GetByTextTag("I_SHOP_CURRENT_PRICE_LEFT", priceLeftNum);
            _currentPriceLeft.gameObject.Activate();
        }

        private void OnMainRewardTap(long itemId)
        {
            if (_offer == null) return;
            var item = _offer.Item;
            if (item == null) return;

            // Giftboxes are checked before usable items, so an item that is both gets the package
            // popup.
            if (item.IsGiftbox)
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = item
                });
            }
            else if (item.IsUsable())
            {
                PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
                {
                    ItemToBuy = item
                });
            }
            else if(item.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup
                {
                    Glyph = item,
                    ShowButtons = false
                });
            }
            else
            {
                // A part opens the details of the item it combines into, with the part passed
                // alongside. The part's origin is written into that combined item's data.
                var detailsItem = item.IsPart ? item.ShardCombineItem : item;
                if (item.IsPart) detailsItem.Data.Origin = item.Origin;
                
                PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
                {
                    Item = detailsItem,
                    ItemPart = item.IsPart ? item : null
                });
            }
        }
    }
}
