/*
 * Fills one guild shop offer slot and handles buying it. SetSlot stores the offer, shop id and
 * limit callback, then sets quality, name, sold-out marker, limit text, buy button, icon and owned
 * count. A null offer or item stops it after a log line and leaves the visible labels as they
 * were. OnClickBuy checks in turn that the item can be collected, the guild-change wait timer, the
 * hero limit and the sold-out state. It then spends currency locally, sends the buy request and
 * reports a failed status. Tapping the icon opens a preview popup chosen by item kind.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using Random = UnityEngine.Random;

namespace Questland
{
	public class QLGuildShopOfferSlot : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _quality;
		[SerializeField] private TextMeshProUGUI _name;
		[SerializeField] private TextMeshProUGUI _limit;
		[SerializeField] private TextMeshProUGUI _ownedAmount;
        [SerializeField] private UUITextMeshProColorPalette  _qualityColor;
        [SerializeField] private QLButtonLoader  _button;
        [SerializeField] private GameObject      _itemContainer;
        [SerializeField] private GameObject      _soldIcon;
        
        private long             _shopID;
		private GuildShopOffer   _offer;
		private QLItemIcon	     _offerIcon;
		private Action	         _limitReachedCallback;
		
		public void SetSlot(GuildShopOffer offer, long shopID, Action limitReachedCallback)
		{
			_offer = offer;
			_shopID = shopID;
			_limitReachedCallback = limitReachedCallback;

			if (_offer == null)
			{
				GLog.Info($"[GuildShop] Given offer is null (shopID: {_shopID})");
				return;
			}
			if (_offer.Item == null)
			{
				GLog.Info($"[GuildShop] Given offer Item is null (offerID: {_offer.ID})");
				return;
			}

			_quality.text = Lexicon.GetItemQuality(offer.Item.Quality);
			_qualityColor.ColorIndex = GearItem.GetQualityColorIndex(_offer.Item.Quality);
			_qualityColor.updateColor();
			_name.text = _offer.Item.Name == null ? string.Empty : _offer.Item.Name.ToUpper();
			
			_soldIcon.SetActive(_offer.IsSoldOut);

			// The GuildShopV2 flag selects wording that distinguishes per-hero from per-guild
			// limits. Without the flag, the used count always comes from guild uses.
			_limit.text =  GameMaster.Flags.GuildShopV2 ? GetLimitTextPerGuildOrUser() : GetLimitText();
			SetButton();
			SetItemIcon();
			SetupOwnedAmount();
		}

		private void SetButton()
		{
		    // A sold-out offer hides the buy button entirely instead of only disabling it.
		    bool enableButton = !_offer.IsSoldOut;
			_button.IsEnabled = enableButton;
			_button.gameObject.SetActive(enableButton);
			_button.UpdateContent(Lexicon.Get(LexiconTags.B_BUY), _offer.Price, QLTextIconType.GuildExp);
		}

		private string GetLimitText()
		{
			// Limit 0 means unlimited, and a daily limit takes priority over a plain amount limit.
			// For example, GuildUses 2 and Limit 5 pass 2 and 5 to the daily or amount tag.
			uint limitUses = _offer.GuildUses;
			
			if (_offer.Limit == 0)
			{
				return Lexicon.GetByTextTag("I_GUILDSHOP_UNLIMITED");
			}
			
			if (_offer.IsLimitedDaily)
			{
				return Lexicon.GetByTextTag("I_GUILDSHOP_DAILY_LIMIT", limitUses, _offer.Limit);
			}

			if (_offer.Limit > 0)
			{
				return Lexicon.GetByTextTag("I_GUILDSHOP_AMOUNT_LIMIT", limitUses, _offer.Limit);
			}
			
			return string.Empty;
		}
		
		private string GetLimitTextPerGuildOrUser()
		{
			// Per-hero offers count the hero's own uses and use the hero variant of each tag.
			// Other offers count the guild's uses.
			uint limitUses = _offer.IsPerHero ? _offer.HeroUses : _offer.GuildUses;
			
			if (_offer.Limit == 0)
			{
				return Lexicon.GetByTextTag("I_GUILDSHOP_UNLIMITED");
			}
			
			if (_offer.IsLimitedDaily)
			{
				return _offer.IsPerHero ? Lexicon.GetByTextTag("I_GUILDSHOP_HERO_DAILY_LIMIT",limitUses, _offer.Limit) : Lexicon.GetByTextTag("I_GUILDSHOP_DAILY_LIMIT", limitUses, _offer.Limit);
			}

			if (_offer.Limit > 0)
			{
				return _offer.IsPerHero ? Lexicon.GetByTextTag("I_GUILDSHOP_HERO_AMOUNT_LIMIT", limitUses, _offer.Limit): Lexicon.GetByTextTag("I_GUILDSHOP_AMOUNT_LIMIT", limitUses, _offer.Limit);
			}

			return string.Empty;
		}

		private void SetItemIcon()
		{
			// The icon is created on the first SetSlot and reused on every later call for this
			// slot.
			if (_offerIcon == null)
			{
				QLItemIcon newIcon = ResourceLoader.CreateIcon(_itemContainer.transform).GetComponent<QLItemIcon>();
				if (newIcon != null)
				{
					_offerIcon = newIcon;
				}
			}

			if (_offerIcon == null) return;

			var iconConfig = new QLItemIcon.Config
			{
				Item = _offer.Item,
				IconSize = 80,
				ElementsToRemove = QLItemIcon.RemovableElement.Enahance | 
				                   QLItemIcon.RemovableElement.Price |
				                   QLItemIcon.RemovableElement.Selected |
				                   QLItemIcon.RemovableElement.Level,
				OnItemSelected = ShopItemPreview
			};

			// Amount is forced only for bundles above 1, so a single item keeps the icon's default
			// amount display.
			if (_offer.Amount > 1)
			{
				iconConfig.ForceAmount = _offer.Amount;
			}
			
			_offerIcon.Set(iconConfig);
		}

			

		public void OnClickBuy()
        {
			if (!_offer.Item.CanBeCollected())
			{
				return;
			}
			
			// Buying is blocked while the timer for changing guilds still has seconds left.
			if (Timer.GetSecondsLeft(TimerType.GuildTimeToDonateIn) > 0)
			{
				AlertManager.Instance.ShowAlert("T_GUILD_SHOP_WAIT_AFTER_CHANGING_GUILD");
				return;
			}

			// Only limited offers are checked. Under V2 the hero's bought count from GuildShops is
			// compared with HeroLimit. Otherwise the summed daily usage of the hero components is
			// compared instead.
			if (GameMaster.Flags.GuildShopV2)
			{
				if (_offer.IsLimited && GameMaster.World.GuildShops.HeroItemBought >= GameMaster.World.GuildShops.HeroLimit)
				{
					LimitReached();
					return;
				}
			}
			else
			{
				if (_offer.IsLimited && (long)GameMaster.World.GuildShopHeroComponents.GetDailyUsedSum() >= GameMaster.World.GuildShops.HeroLimit)
				{
					LimitReached();
					return;
				}
			}

			if (_offer.IsSoldOut) return;

			// Currency is spent locally before the request, and if SpendCurrency fails nothing is
			// sent.
			if (!HeroActivity.SpendCurrency(QLGuildShopPanel.CurrencyTplId, _offer.Price))
			{
				return;
			}

			// In the response, a failed guild_shop_buy_status under data shows the limit alert and
			// re-requests shop data. The owned count is refreshed after either outcome.
			GameMaster.Network.SendRequest(new GuildShopBuyRequest(_shopID, _offer.ID), reqdata =>
			{
				DataRoot.HandleReturnStatus((success, error) =>
				{
					if (success == false)
					{
						AlertManager.Instance.ShowAlert("T_GUILD_SHOP_LIMIT_JUST_REACHED");
						GLog.Info($"[GuildShop] buyer excited guild limit");
						QLGuildShopPanel.RequestGuildShopData(false);
					}
				},"data", "guild_shop_buy_status");
				SetupOwnedAmount();
			});
		}

        private void LimitReached()
        {
            // The page's callback, when one is given, replaces the default daily-limit alert.
            if (_limitReachedCallback == null)
            {
                AlertManager.Instance.ShowAlert("T_GUILD_SHOP_USER_DAILY_LIMIT_REACHED");
                return;
            }

            _limitReachedCallback();
        }

		private void SetupOwnedAmount()
		{
			if (_offer == null || _offer.Item == null)
			{
				_ownedAmount.text = string.Empty;
				return;
			}

			int amount = 0;
			// Usable items and parts are counted from world item stacks, orbs by matching glyphs,
			// and other gear by matching items in hero gear. The part check reads the item on
			// _offerIcon, which SetItemIcon set.
			if (_offer.Item.IsUsable() || _offerIcon.Item.IsPart)
			{
				amount = GameMaster.World.Items.ItemAmount(_offer.Item.TemplateID);
			}
			else if (_offer.Item.IsOrb)
			{
				amount = GameMaster.Hero.Gear.GetSameGlyphsAmount(_offer.Item.TemplateID);
			}
			else
			{
				amount = GameMaster.Hero.Gear.GetSameItemsAmount(_offer.Item.TemplateID);
			}

			// The count is shortened by BigNumberSymbolicated before it goes into the owned label.
			_ownedAmount.text = Lexicon.Get(LexiconTags.I_OWNED, StringFormatter.BigNumberSymbolicated(amount));
		}

		private void ShopItemPreview(long itemId)
		{
			// Works from the stored offer rather than from itemId. Giftboxes are tested before
			// usables, so a giftbox opens the package popup even if IsUsable is also true.
			if (_offer == null) return;
			GearItem item = _offer.Item;
			
			if (item == null) return;
			if (item.IsGiftbox)
			{
				PopupManager.Instance.ShowPopup(PopupType.BuyPackage, new QLUsableItemBuyPopup.Config
				{
					ItemToBuy = item
				});
				return;
			}

			if (item.IsUsable())
			{
				PopupManager.Instance.ShowPopup(PopupType.BuyUsableItem, new QLUsableItemBuyPopup.Config
				{
					ItemToBuy = item
				});
				return;
			}
            if (item.IsOrb)
            {
                PopupManager.Instance.ShowPopup(PopupType.Glyph, new QLOrbPopupBehaviour.GlyphPopupSetup()
				{
                    Glyph = item,
                    ShowButtons = false
                });
                return;
			}
			
			// As in the gear preview slot, a part previews as its combined item, with the part's
			// Origin written onto that item.
			GearItem itemToShow = item.IsPart ? item.ShardCombineItem : item;

			if (item.IsPart)
			{
				itemToShow.Data.Origin = item.Origin;
			}
			
			PopupManager.Instance.ShowPopup(PopupType.ItemComaprison, new QLItemDetailsBehaviour.Parameters
			{
				Item = itemToShow,
				ItemPart = item.IsPart ? item : null
			});
		}
	}
}
