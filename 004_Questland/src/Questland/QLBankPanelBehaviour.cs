
/*
 * Drives a three-tab bank panel. The first tab shows passive income, where stored gold builds up
 * and can be collected directly or with an ad-watch bonus. The second tab shows the monthly card's
 * rewards and a buy button with optional sale pricing, and the third tab is only switched to.
 * OnEnable and game events refresh the labels, while Update polls bank capacity, income and timers
 * each frame to keep the stored gold, card countdown and ad timer current. Collect sets the static
 * IsWaitingForResponse flag until the server answers, and Update keeps the collect button disabled
 * while it is set.
 */
namespace Questland
{
	using System;
	using System.Collections.Generic;
	using Tornelia.Stone.Extensions;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class QLBankPanelBehaviour : GenericPanel
	{
		/// <summary>
		/// Enum values double as indexes into _screens and _tabs, so their order must match the
		/// order of those lists in the inspector.
		/// </summary>
		private enum BankScreens
		{
			PassiveIncome,
			MonthlyCard,
			GemInvest
		}

		private const string B_COLLECT_BONUS = "B_COLLECT_BONUS";
		private const string L_AVAILABLE_IN = "L_AVAILABLE_IN";

		[SerializeField]
		private TextMeshProUGUI _labelPasiveIncome;

		[SerializeField]
		private TextMeshProUGUI _labelMonthlyCard;

		[SerializeField]
		private TextMeshProUGUI _labelGemInvest;

		[SerializeField]
		private TextMeshProUGUI _labelComingSoon;

		[SerializeField]
		private TextMeshProUGUI _labelStored;

		[SerializeField]
		private TextMeshProUGUI _labelMonthlyCardTitle;

		[SerializeField]
		private TextMeshProUGUI _labelOfferText;

		[SerializeField]
		private TextMeshProUGUI _labelOfferVipBonus;

		[SerializeField]
		private TextMeshProUGUI _labelRegularPrice;

		[SerializeField]
		private TextMeshProUGUI _labelMonthlyExpiration;

		[SerializeField]
		private TextMeshProUGUI _labelMonthlyPromoPriceOff;



		[SerializeField]

		private TextMeshProUGUI _capacityLabel;

		[SerializeField]
		private TextMeshProUGUI _incomeLabel;

		[SerializeField]
		private TextMeshProUGUI _storedValue;

		[SerializeField]
		private QLButtonLoader _collectButton;

		[SerializeField]
		private TextMeshProUGUI _premiumValue;

		[SerializeField]
		private TextMeshProUGUI _goldAmount;

		[SerializeField]
		private TextMeshProUGUI _validForText;

		[SerializeField]
		private TextMeshProUGUI _heroName;

		[SerializeField]
		private TextMeshProUGUI _item1Amount;

		[SerializeField]
		private RectTransform _goldIconParent;

		[SerializeField]
		private RectTransform _gemsIconParent;

		[SerializeField]
		private RectTransform _energyIconParent;

		[SerializeField]
		private QLButtonLoader _motnhlyCardButton;

		[SerializeField]
		private QLButtonLoader _adWatchButton;

		[SerializeField]
		private TextMeshProUGUI _nextAdTimerLabel;

		[SerializeField]
		private List<GameObject> _screens;

		[SerializeField]
		private List<Button> _tabs;

		[SerializeField]
		private GameObject _saleContainer;

		[SerializeField]
		private TextMeshProUGUI _regularPrice;

		[SerializeField]
		private TextMeshProUGUI _priceDropPct;

		/// <summary>
		/// _capacity and _income are copied from the bank in Update while the first screen is
		/// active; UpdateLocalization and the collect-button check read these cached copies, not
		/// the bank.
		/// </summary>
		private int _capacity;
		private int _income;
		private int _goldToCollect;
		private int _currentTabIndex;
		/// <summary>
		/// Last card-expiry second written to _validForText, so Update reformats that label only
		/// when the countdown moves to a new second.
		/// </summary>
		private int _lastTimerSeconds;
		/// <summary>
		/// Last ad-timer value shown; the cachedWatchAdSeconds setter compares against it to skip
		/// redundant text updates, and since it starts at 0 a first value of 0 leaves the label
		/// untouched.
		/// </summary>
		private int _cachedTimer;

		private QLItemIcon _goldIcon;
		private QLItemIcon _gemsIcon;
		private QLItemIcon _energyIcon;

		/// <summary>
		/// Store products resolved by SetSignUpButtonContent and read by SetupSale, so SetupSale
		/// must run after it, as SetMonthlyCard does.
		/// </summary>
		private StoreProduct _productSale;
		private StoreProduct _productRegular;

		/// <summary>
		/// Static, so it is shared by every instance and keeps its value while the panel is
		/// disabled; Collect sets it and the network callback clears it.
		/// </summary>
		public static bool IsWaitingForResponse;

		private int _maxWatchAds
		{
			get { return GameMaster.World.Config.WatchAdsBankBonusLimit; }
		}

		private int _alreadyWatchedAds
		{
			get { return GameMaster.World.Hero.Stats.BankWatchAdsTaken; }
		}

		/// <summary>
		/// Write-only: each new number of seconds rewrites _nextAdTimerLabel, with negative values
		/// clamped to zero before formatting.
		/// </summary>
		private int cachedWatchAdSeconds
		{
			set
			{
				if (value == _cachedTimer)
				{
					return;
				}
				_cachedTimer = value;

				_nextAdTimerLabel.text =
					string.Format(
						Lexicon.GetByTextTag(L_AVAILABLE_IN, StringFormatter.TimeWithSymbols(Mathf.Max(0, value), false, false, false, false)));
			}
		}

		public override Rect BackButtonRect()
		{
			return new Rect(-107f, -22f, -190, -130);
		}

		/// <summary>
		/// Refreshes passive income and the ad button and always opens on the first screen; the
		/// monthly card screen is filled only by events or ShowMonthlyCard.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();

			SetPassiveIncome();
			SetupAdWatchButton();

			ShowScreen(BankScreens.PassiveIncome);
		}

		/// <summary>
		/// Subscribes to the event types OnGameEvent handles, plus LocalizationChanged, which this
		/// override does not handle itself.
		/// </summary>
		protected override void Awake()
		{
			ListenToEvents(
				GameEventType.BankUpgraded,
				GameEventType.NewBankInfo,
				GameEventType.HeroInventoryChanged,
				GameEventType.HeroStatsChanged,
				GameEventType.ProductPurchased,
				GameEventType.LocalizationChanged,
				GameEventType.AdsRewardedVideoSuccess
			);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.HeroStatsChanged:
				case GameEventType.HeroInventoryChanged:
				case GameEventType.NewBankInfo:
				case GameEventType.BankUpgraded:
					SetPassiveIncome();
					SetMonthlyCard();
					break;
				case GameEventType.ProductPurchased:
					// Only verified monthly-card purchases, regular or sale, switch to the card
					// screen and show the confirmation popup; other purchases are ignored here.
					var data = gameEvent.Parameter as PremiumStoreProduct.Verified;
					if (data != null)
					{
						if (data.Type == Store.ProductType.MonthlyCard || data.Type == Store.ProductType.MonthlyCardSale)
						{
							ShowScreen(BankScreens.MonthlyCard);
							PopupManager.Instance.ShowPopup(PopupType.MonthlyCardBought);
						}
					}
					break;
				// A finished rewarded video pays out the stored gold plus the bonus, then both
				// screens are refreshed.
				case GameEventType.AdsRewardedVideoSuccess:
					OnAdWatched();
					SetPassiveIncome();
					SetMonthlyCard();
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// Capacity and income text here uses the cached fields and has no per-hour suffix, so
		/// SetPassiveIncome's version replaces it on its next call.
		/// </summary>
		protected override void UpdateLocalization()
		{
			// Without a running expiry timer the time left is shown as "0".
			string timeLeft = Timer.HasTimer(TimerType.MonthlyCardExpireIn)
				? StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(TimerType.MonthlyCardExpireIn))
				: "0";

			_labelPasiveIncome.text = Lexicon.GetByTextTag("T_BANK_PASIVE_INCOME");
			_labelMonthlyCard.text = Lexicon.GetByTextTag("T_BANK_MONTHLY_CARD");
			_labelGemInvest.text = Lexicon.GetByTextTag("T_BANK_GEM_INVEST");
			_labelComingSoon.text = Lexicon.GetByTextTag("I_COMING_SOON");
			_labelStored.text = Lexicon.GetByTextTag("I_BANK_STORED");
			_labelMonthlyCardTitle.text = Lexicon.GetByTextTag("T_BANK_MONTHLY_CARD");
			_labelOfferText.text = StringFormatter.ConvertTagsFromNguiToUui(Lexicon.GetByTextTag("I_BANK_OFFER_TEXT"));
			_labelOfferVipBonus.text = Lexicon.GetByTextTag("I_BANK_OFFER_VIP_BONUS");
			_labelRegularPrice.text = Lexicon.GetByTextTag("I_BANK_REGULAR_PRICE");
			_labelMonthlyExpiration.text = Lexicon.GetByTextTag("I_BANK_MONTHLY_CARD_EXPIRATION");
			_labelMonthlyPromoPriceOff.text = Lexicon.GetByTextTag("I_BANK_MONTHLY_CARD_PRICE_PROMO_OFF");
			_capacityLabel.text = Lexicon.GetByTextTag("I_BANK_CAPACITY") + " " + _capacity;
			_incomeLabel.text = Lexicon.GetByTextTag("I_BANK_INCOME") + " " + _income;
			_validForText.text = Lexicon.GetByTextTag("I_BANK_VALID_FOR_X", timeLeft);
			_collectButton.UpdateContent(Lexicon.GetByTextTag("B_BANK_COLLECT_GOLD"));

			base.UpdateLocalization();
		}

		/// <summary>
		/// Writes capacity and hourly income straight from the bank; an income of 120 renders as
		/// the income tag followed by " 120/H". A null bank is logged as an error and leaves the
		/// labels unchanged.
		/// </summary>
		private void SetPassiveIncome()
		{
			Bank bank = GameMaster.World.Bank;
			if (bank == null)
			{
				Log.Message(MessageType.Error, "Can't set passive, bank is empty");
				return;
			}
			_capacityLabel.text = Lexicon.GetByTextTag("I_BANK_CAPACITY") + " " + bank.Capacity;
			_incomeLabel.text = Lexicon.GetByTextTag("I_BANK_INCOME") + " " + bank.Income + "/H";
		}

		/// <summary>
		/// A null reward item list aborts before any label changes. Visibility then hinges on
		/// CanBuyMonthlyCard: when the card can be bought, the buy button shows and the expiry text
		/// and hero name hide, and while a card is running the reverse.
		/// </summary>
		private void SetMonthlyCard()
		{
			MonthlyCard monthlyCard = GameMaster.World.MonthlyCard;

			List<GearItem> items = monthlyCard.RewardItems();
			if (items == null)
			{
				Log.Message(MessageType.Error, "Can't get data for Bank - MonthlyCard");
				return;
			}

			string timeLeft = Timer.HasTimer(TimerType.MonthlyCardExpireIn)
				? StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(TimerType.MonthlyCardExpireIn), false)
				: "0";

			_premiumValue.text = "x" + StringFormatter.BigNumberSymbolicated(monthlyCard.RewardPremium);
			_goldAmount.text = "x" + StringFormatter.BigNumberSymbolicated(monthlyCard.RewardGold);
			_validForText.text = Lexicon.GetByTextTag("I_BANK_VALID_FOR_X", timeLeft);

			_heroName.text = GameMaster.Hero.Stats.Name.ToUpper();

			// The gold and gems icons use a one-unit item only for the picture; amounts live in
			// the separate labels, since SetIcon removes the icon's amount element.
			SetIcon(GearItem.CreateGoldItem(1), _goldIconParent, ref _goldIcon);
			SetIcon(GearItem.CreateGemsItem(1), _gemsIconParent, ref _gemsIcon);
			if (items.Count > 0)
			{
				// An item amount of zero or less is displayed as x1.
				_item1Amount.text = items[0].Amount > 0 ? "x" + items[0].Amount : "x" + 1;
				SetIcon(items[0], _energyIconParent, ref _energyIcon);
			}

			bool canBuyMonthlyCard = CanBuyMonthlyCard();
			_goldAmount.gameObject.SetActive(monthlyCard.RewardGold > 0);
			// The energy slot stays hidden until an icon has been created for the first reward
			// item.
			_energyIconParent.gameObject.SetActive(_energyIcon != null);
			_validForText.gameObject.SetActive(!canBuyMonthlyCard);
			_heroName.gameObject.SetActive(!canBuyMonthlyCard);
			_motnhlyCardButton.gameObject.SetActive(canBuyMonthlyCard);
			_motnhlyCardButton.IsEnabled = canBuyMonthlyCard;
			SetSignUpButtonContent();
			SetupSale();
		}

		/// <summary>
		/// Shows the sale badge only when both products exist and the card can be bought. The
		/// percentage is 1 minus sale/regular, truncated: regular 9.99 and sale 4.99 give (1 -
		/// 0.4995) * 100 = 50.05, shown as 50%.
		/// </summary>
		private void SetupSale()
		{
			if (_productSale == null || _productRegular == null || !CanBuyMonthlyCard())
			{
				_saleContainer.SetActive(false);
				return;
			}

			_saleContainer.SetActive(true);
			_regularPrice.text = _productRegular.FormattedPrice;

			
			// Prices are parsed with the current culture; an unparsable or zero regular price
			// hides the percentage, which also keeps the division away from zero.
			float regularPrice;
			if (!float.TryParse(_productRegular.Price, out regularPrice)
			    ||
			    Tornelia.Stone.GMath.AlmostEquals(regularPrice, 0f, float.Epsilon))
			{
				Log.Message(MessageType.Warning, "cannot parse regular monthly card price: ", _productRegular.Price);
				_priceDropPct.gameObject.SetActive(false);
				return;
			}

			float salePrice;
			if (!float.TryParse(_productSale.Price, out salePrice))
			{
				Log.Message(MessageType.Warning, "cannot parse sale monthly card price: ", _productSale.Price);
				_priceDropPct.gameObject.SetActive(false);
				return;
			}

			_priceDropPct.gameObject.SetActive(true);
			int pct = (int) ((1f - salePrice/regularPrice)*100f);
			_priceDropPct.text = pct + "%";
		}

		/// <summary>
		/// Looks up the sale and regular products first in the game's premium catalogue and then in
		/// the platform store, disabling the button when neither stage yields one. The sale
		/// product's price is preferred on the caption, and the stored products also feed
		/// SetupSale.
		/// </summary>
		private void SetSignUpButtonContent()
		{
			var productSale = (PremiumStoreProduct) GameMaster.World.PremiumStore.GetProduct(Store.ProductType.MonthlyCardSale);
			var productRegular = (PremiumStoreProduct) GameMaster.World.PremiumStore.GetProduct(Store.ProductType.MonthlyCard);

			if (productSale == null && productRegular == null)
			{
				Log.Message(MessageType.Warning, "Can't get monthly contract product from server");
				_motnhlyCardButton.IsEnabled = false;
				return;
			}

			_productSale = productSale != null ? GameMaster.Store.GetProduct(productSale.Type) : null;
			_productRegular = productRegular != null ? GameMaster.Store.GetProduct(productRegular.Type) : null;
			if (_productSale == null && _productRegular == null)
			{
				Log.Message(MessageType.Debug, 
					"Can't get monthly contract product from store, probably no itunes access");
				_motnhlyCardButton.IsEnabled = false;
				return;
			}

			StoreProduct showableProduct = _productSale ?? _productRegular;
			_motnhlyCardButton.UpdateContent(Lexicon.GetByTextTag("B_BANK_BUTTON_SIGN_UP") + "   <size=22pt>" + showableProduct.FormattedPrice);
		}

		/// <summary>
		/// Buying is allowed only when no expiry timer is running and the hero's stored expiry
		/// value is zero or less.
		/// </summary>
		private bool CanBuyMonthlyCard()
		{
			return !Timer.HasTimer(TimerType.MonthlyCardExpireIn) && GameMaster.Hero.Stats.MonthlyCardExpireIn <= 0;
		}

		/// <summary>
		/// Creates each slot's icon once through the ref field and reuses it on later refreshes; a
		/// null item or parent changes nothing. The icon size follows the parent's width, and
		/// tapping opens the item's popup.
		/// </summary>
		private void SetIcon(GearItem item, RectTransform parent, ref QLItemIcon icon)
		{
			if (item == null || parent == null)
			{
				return;
			}
			if (icon == null)
			{
				icon = GetIcon(parent, ref icon);
			}

			icon.transform.parent.gameObject.Activate();

			var cfg = new QLItemIcon.Config {
				Item = item,
				IconSize = (int)parent.sizeDelta.x,
				ColliderEnabled = true,
				ShowLevel = false,
				OnItemSelected = (ignored) => { item.ShowPopup(); },
				ElementsToRemove = QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected
				| QLItemIcon.RemovableElement.Amount | QLItemIcon.RemovableElement.Level
			};

			icon.Set(cfg);
		}

		/// <summary>
		/// Returns the existing icon reactivated, or creates one under the given transform with
		/// local position, rotation and scale reset and stores it back through the ref.
		/// </summary>
		private QLItemIcon GetIcon(Transform parentforIcon, ref QLItemIcon itemIconBehaviour)
		{
			if (itemIconBehaviour != null)
			{
				itemIconBehaviour.gameObject.Activate();
				return itemIconBehaviour;
			}
			var newIcon = ResourceLoader.CreateIcon(parentforIcon);
			newIcon.transform.localPosition = Vector3.zero;
			newIcon.transform.localRotation = Quaternion.identity;
			newIcon.transform.localScale = Vector3.one;
			itemIconBehaviour = newIcon;
			return newIcon;
		}

		/// <summary>
		/// Current stored gold, computed by Equations.GoldToCollect from the bank's live capacity
		/// and income.
		/// </summary>
		private int GoldToCollect()
		{
			return Equations.GoldToCollect(GameMaster.World.Bank.Capacity, GameMaster.World.Bank.Income);
		}

		/// <summary>
		/// With the first screen active, the collect button is enabled only when the cached values
		/// yield gold and no collect request is pending. While a request is pending, the cache and
		/// stored label are frozen, so the label keeps the 0 that Collect wrote.
		/// </summary>
		protected void Update()
		{
			if (GameMaster.Hero == null)
			{
				return;
			}
			if (_screens[0].gameObject.activeSelf)
			{
				_collectButton.IsEnabled = Equations.GoldToCollect(_capacity, _income) > 0 && !IsWaitingForResponse;
				if (IsWaitingForResponse)
				{
					return;
				}

				_capacity = GameMaster.World.Bank.Capacity;
				_income = GameMaster.World.Bank.Income;
				_goldToCollect = GoldToCollect();
				_storedValue.text = StringFormatter.BigNumberSymbolicated(_goldToCollect);
			}

			int currentTimer = Timer.GetSecondsLeft(TimerType.MonthlyCardExpireIn);
			// Rewrites the card expiry text only when the countdown reaches a new positive second.
			if (Timer.HasTimer(TimerType.MonthlyCardExpireIn) && currentTimer > 0 && _lastTimerSeconds != currentTimer)
			{
				_lastTimerSeconds = currentTimer;
				_validForText.text = Lexicon.Get(LexiconTags.I_BANK_VALID_FOR_X, 
					StringFormatter.TimeWithSymbols(currentTimer));
			}

			// While the watched-ad count allows it and a daily reset timer exists, the label
			// counts down to that reset; otherwise the timer label is hidden.
			if (_maxWatchAds >= _alreadyWatchedAds && Timer.HasTimer(TimerType.DailyFeaturesReset))
			{
				cachedWatchAdSeconds = Timer.GetSecondsLeft(TimerType.DailyFeaturesReset);
			}
			else
			{
				_nextAdTimerLabel.enabled = false;
			}
		}

		/// <summary>
		/// Activates only the screen whose list index equals the enum value, hides the rest, then
		/// marks the matching tab.
		/// </summary>
		private void ShowScreen(BankScreens screen)
		{
			for (int i = 0; i < _screens.Count; i++)
			{
				_screens[i].gameObject.SetActive((int)screen == i);
			}
			SelectTab(screen);
		}

		/// <summary>
		/// The current tab is made non-interactable so it cannot be pressed again; every other tab
		/// is enabled.
		/// </summary>
		private void SelectTab(BankScreens screen)
		{
			for (int i = 0; i < _tabs.Count; i++)
			{
				_tabs[i].interactable = (int)screen != i;
			}
		}

		/// <summary>
		/// Claims the bank's current reward locally first (reset, claim, show, sound, zeroed
		/// label), then notifies the server, and IsWaitingForResponse blocks another collect until
		/// the callback clears it. With no reward nothing happens.
		/// </summary>
		public void Collect()
		{
			var reward = GameMaster.World.Bank.CurrentReward();
			if (reward == null)
			{
				return;
			}

			GameMaster.World.Bank.ResetCollection();
			reward.Claim();
			reward.Show();

			Audio.PlaySound("bank_collect_gold");
			_goldToCollect = 0;
			_storedValue.text = "0";

			IsWaitingForResponse = true;
			// The response content is ignored; the callback only clears the waiting flag.
			GameMaster.Network.SendRequest<BankGetGoldRequest>(new BankGetGoldRequest(), (ignored) => {
				IsWaitingForResponse = false;
			});
		}

		/// <summary>
		/// If the ad check fails, the panel refreshes and returns to the first screen. Otherwise
		/// the ad button is disabled and the video starts, and the payout comes later through the
		/// AdsRewardedVideoSuccess event, which calls OnAdWatched.
		/// </summary>
		public void WatchAdThenCollect()
		{
			if (!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.BankExtraGold, true))
			{
				SetPassiveIncome();
				ShowScreen(BankScreens.PassiveIncome);
				return;
			}

			_adWatchButton.IsEnabled = false;
			GameMaster.Ads.ShowRewardedVideo(WatchAdType.BankExtraGold);
		}

		/// <summary>
		/// Adds a configured percentage of the reward's gold before claiming: a 200 gold reward
		/// with a bonus of 50 gains Round(200 * 0.5) = 100, for 300 in total. Unlike Collect, no
		/// bank request is sent here.
		/// </summary>
		public void OnAdWatched()
		{
			var reward = GameMaster.World.Bank.CurrentReward();
			if (reward == null)
			{
				return;
			}

			reward.Data.Gold += Tornelia.Stone.GMath.Round(reward.GoldReward*(GameMaster.World.Config.WatchAdsBankGoldBonusPer/100f));

			GameMaster.World.Bank.ResetCollection();
			reward.Claim();
			reward.Show();

			Audio.PlaySound("bank_collect_gold");
			_goldToCollect = 0;
			_storedValue.text = "0";

			SetupAdWatchButton();
			ShowScreen(BankScreens.PassiveIncome);
		}

		/// <summary>
		/// Tab button handlers: each refreshes its screen's data before showing it and raises an
		/// opened event, while ShowGemInvest only switches screens.
		/// </summary>
		public void ShowPassiveIncome()
		{
			this.SetPassiveIncome();
			this.ShowScreen(BankScreens.PassiveIncome);
			GameMaster.Events.Rise(GameEventType.BankIncomeOpened);
		}

		public void ShowMonthlyCard()
		{
			this.SetMonthlyCard();
			this.ShowScreen(BankScreens.MonthlyCard);
			GameMaster.Events.Rise(GameEventType.BankContractOpened);
		}

		public void ShowGemInvest()
		{
			this.ShowScreen(BankScreens.GemInvest);
		}

		/// <summary>
		/// Refuses with an alert while a card is still running. Otherwise it prefers the sale
		/// product when the premium catalogue has one, falls back to the regular card, and passes
		/// its SubID, or 0 when the product is missing.
		/// </summary>
		public void SignMonthlyCard()
		{
			if (!CanBuyMonthlyCard())
			{
				AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_CANT_BUY_MONTHLY_CARD);
				return;
			}
			GameMaster.Store.SetBuyOrigin("bank");
			var productType = GameMaster.World.PremiumStore.GetProduct(Store.ProductType.MonthlyCardSale) != null
				? Store.ProductType.MonthlyCardSale
				: Store.ProductType.MonthlyCard;
			var product = GameMaster.World.PremiumStore.GetProduct(productType);
			GameMaster.Store.BuyProduct(productType, product != null ? product.SubID : 0);
		}

		/// <summary>
		/// The button is usable while watched ads are below the limit; at the limit it is disabled
		/// and the next-ad timer label is enabled instead. Content type and subscription icon
		/// depend on whether a subscription lets the ad be skipped.
		/// </summary>
		private void SetupAdWatchButton()
		{
			bool canSkip = GameMaster.Ads.CanBeSkippedWithSubscription(WatchAdType.BankExtraGold);
			_adWatchButton.SetContentType(canSkip ? QLButtonContentType.Normal : QLButtonContentType.TextIcon);
			_adWatchButton.SetSubscriptionIcon(canSkip);
			_adWatchButton.UpdateContent(
				Lexicon.GetByTextTag(B_COLLECT_BONUS, GameMaster.World.Config.WatchAdsBankGoldBonusPer),
				null,
				QLTextIconType.Play);


			_adWatchButton.IsEnabled = _maxWatchAds > _alreadyWatchedAds;
			_nextAdTimerLabel.enabled = _maxWatchAds <= _alreadyWatchedAds;
		}
	}
}
