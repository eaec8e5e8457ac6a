/*
 * Renders one special offer card: header image and text, a ribbon with the main reward, a discount
 * badge, a list of reward slots, a countdown and a buy button with the store price. Set is the
 * entry point: it caches the product, its matching store product and both reward lists, clears the
 * texts, then fills each part in turn. Update drives the countdown every frame and fires the end
 * callback once when time runs out. Purchase and download events mostly just refresh the buy
 * button. A successful flash-sale purchase also marks the offer unavailable and raises
 * SpecialOffersChanged.
 */
using Tornelia.Stone;
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
  public class QLSpecialOfferBehaviour : ExtendedMonoBehaviour
  {
    [SerializeField]
    private TextMeshProUGUI _textTimer;
    [SerializeField]
    private TextMeshProUGUI _textHeader;
    [SerializeField]
    private TextMeshProUGUI _textRibbon;
    [SerializeField]
    private TextMeshProUGUI _textDiscount;
    [SerializeField]
    private QLButtonLoader _buttonBuy;
    [SerializeField]
    private Image _imageHeader;
    [SerializeField]
    private Transform _mainRewardContainer;
    [SerializeField]
    private GameObject _ribbon;
    [SerializeField]
    private GameObject _discount;
    [SerializeField]
    private GameObject _gemsObject;
    [SerializeField]
    private GameObject _priceLoading;
    [SerializeField]
    protected RectTransform _content;
    [SerializeField]
    private GameObject _rewardSlot;
    [SerializeField]
    private List<QLImageColorPalette> _themeImages;
    [SerializeField]
    private BackgroundImageSet _themeImagesToSwap;

    private PremiumStoreProduct _product;
    /// <summary>
    /// Set only by OnClickBuy for flash sales, so the next PurchaseSuccessful knows the offer just
    /// bought must be marked unavailable. It is cleared on enable and on every other purchase
    /// outcome.
    /// </summary>
    private bool _flashSaleBought;
    private StoreProduct _storeProduct;
    private List<GearItem> _rewards = new List<GearItem>();
    private List<GearItem> _boldRewards = new List<GearItem>();
    /// <summary>
    /// Pool of reward slot instances. It grows when more rewards are needed and is never shrunk;
    /// surplus slots are deactivated instead.
    /// </summary>
    private readonly List<SpecialOfferRewardSlot> _rewardSlots = new List<SpecialOfferRewardSlot>();
    /// <summary>
    /// The second count last written to the timer text; -1 means nothing has been shown yet.
    /// </summary>
    private int _timerSecondsCacheBack = -1;
    private QLItemIcon _mainRewardIcon;
    private RectTransform _mainRewardRect;
    private Action _onOfferEnd;
    private Action _onBuyClick;

    /// <summary>
    /// This property is write-only. The setter reformats the timer text only when the second count
    /// changes, so Update can assign it every frame cheaply, and values of zero or less clear the
    /// text. Example: Update writes 125 over many frames, and only the first of those writes
    /// formats the text.
    /// </summary>
    private int TimerSecondsCache
    {
      set
      {
        if(value == _timerSecondsCacheBack)
          return;
        _timerSecondsCacheBack = value;
        _textTimer.text = value > 0 ? string.Format(Lexicon.GetByTextTag("T_SPECIAL_OFFER_ENDS_IN", StringFormatter.TimeWithSymbols(Mathf.Max(0, value))),
          new object[0]) : string.Empty;
      }
    }

    protected override void Awake()
    {
      ListenToEvents(GameEventType.PurchaseSuccessful,
                     GameEventType.PurchaseFailed,
                     GameEventType.PurchaseCanceled,
                     GameEventType.RealProductsDownloaded);
      base.Awake();
    }

    protected override void OnEnable()
    {
      base.OnEnable();
      _flashSaleBought = false;
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
      switch(gameEvent.Type)
      {
        case GameEventType.PurchaseSuccessful:
          if(_flashSaleBought && _product != null && _product.GetFlashSale() != null)
          {
            // Switching the flag off here lets SetButton below disable the buy button for this
            // offer.
            _product.Data.IsAvailable = false;
            _flashSaleBought = false;
            GameMaster.Events.Rise(GameEventType.SpecialOffersChanged);
          }
          SetButton();
          break;
        case GameEventType.PurchaseCanceled:
        case GameEventType.PurchaseFailed:
        case GameEventType.RealProductsDownloaded:
          _flashSaleBought = false;
          SetButton();
          break;
      }

      base.OnGameEvent(gameEvent);
    }

    public virtual void Set(PremiumStoreProduct product, Action onOfferEnd)
    {
      // A null product hides the whole card and leaves the previously shown state untouched.
      if(product == null)
      {
        Log.Message(MessageType.Warning, "Given store product is equal null");
        gameObject.SetActive(false);
        return;
      }

      _product = product;
      _storeProduct = GameMaster.Store.GetProduct(_product.Type);
      _rewards = _product.GetRewards();
      _boldRewards = _product.GetBoldRewards();
      _onOfferEnd = onOfferEnd;

      // Order matters here. The texts are cleared first so that parts which set nothing keep no
      // old value; a missing main reward, for example, leaves the ribbon text empty. SetButton
      // runs after _storeProduct has been looked up.
      Reset();
      SetBackground();
      SetHeader();
      SetRibbon();
      SetDiscount();
      SetRewards();
      SetButton();

      if(_product != null)
      {
        // Forcing the cache to 0 makes any positive count differ from it, so the setter writes the
        // text even if the previous product showed the same value. A count of 0 leaves the text as
        // Reset cleared it.
        _timerSecondsCacheBack = 0;
        TimerSecondsCache = _product.GetSecondsLeft();
      }
    }

    private void SetBackground()
    {
      if(_product == null)
        return;

      // Special sales use palette and sprite index 0; every other sale type uses index 1.
      int saleTypeIndex = _product.SaleType == Store.SaleType.Special ? 0 : 1;

      for(int i = 0; i < _themeImages.Count; i++)
      {
        var image = _themeImages[i];
        image.ColorIndex = saleTypeIndex;
        image.updateColor();
      }

      _themeImagesToSwap.ChangeElementLook(saleTypeIndex);
    }

    public void Deactivate()
    {
      Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(gameObject);
    }

    public void Activate()
    {
      Tornelia.Stone.Extensions.GameObjectExtensions.Activate(gameObject);
    }

    private void Update()
    {
      if(_textTimer == null || _product == null)
        return;

      // The assignment expression yields the seconds left. When that reaches zero with a callback
      // pending, the timer is hidden and the callback runs once. The callback is then dropped, so
      // later frames skip this branch and take the else below.
      if((TimerSecondsCache = _product.GetSecondsLeft()) <= 0 && _onOfferEnd != null)
      {
        _textTimer.gameObject.Deactivate();
        _onOfferEnd();
        _onOfferEnd = null;
      }
      else
      {
        // This branch is also reached after the callback has fired, which turns the timer object
        // back on. Its text stays empty because the setter clears it for values of zero or less.
        if(!_textTimer.gameObject.activeSelf)
          _textTimer.gameObject.SetActive(true);
      }
    }

    private void SetButton()
    {
      // The loading indicator stands in for the price until a matching store product exists.
      if(_priceLoading != null)
        _priceLoading.ChangeActive(_storeProduct == null);

      // Buying needs a store product, an offer and the offer's available flag. A flash sale
      // already marked bought is therefore disabled here.
      _buttonBuy.IsEnabled = _storeProduct != null && _product != null && _product.Data.IsAvailable;
      _buttonBuy.UpdateContent(_storeProduct == null ? string.Empty : _storeProduct.FormattedPrice);
    }

    private void SetHeader()
    {
      ResourceLoader.LoadSpecialOfferHeader(_product.Image1, _imageHeader);
      _textHeader.text = string.IsNullOrEmpty(_product.Name1) ? string.Empty : _product.Name1;
    }

    private void SetRibbon()
    {
      GearItem item = _product.GetMainReward();
      _ribbon.ChangeActive(item != null);
      
      if(item == null)
      {
        _mainRewardContainer.gameObject.ChangeActive(false);
        _gemsObject.ChangeActive(false);
        return;
      }

      // Gem rewards show a fixed gems object instead of an item icon.
      bool isGem = item.TemplateID == GameMaster.World.Config.PremiumTplId;

      if(!isGem)
        SetMainRewardIcon(item);

      _gemsObject.ChangeActive(isGem);
      _mainRewardContainer.gameObject.ChangeActive(!isGem);

      _textRibbon.text = _product.GetRibbonText();
    }

    private void SetMainRewardIcon(GearItem item)
    {
      // The icon is created once under the container and reused on later Set calls.
      if(_mainRewardIcon == null)
      {
        _mainRewardIcon = ResourceLoader.CreateIcon(_mainRewardContainer);
        _mainRewardRect = _mainRewardIcon.GetComponent<RectTransform>();
      }

      QLItemIcon.Config config = GetIconConfig(item);
      _mainRewardRect.anchoredPosition = new Vector2(0, -3);
      _mainRewardIcon.Set(config);
    }

    /// <summary>
    /// Virtual, so subclasses can change how the main reward icon is configured. Selecting the icon
    /// opens the item's popup.
    /// </summary>
    protected virtual QLItemIcon.Config GetIconConfig(GearItem item)
    {
      return new QLItemIcon.Config
      {
        Item = item,
        IconType = IconType.Icon,
        IconSize = 90,
        OnItemSelected = l =>
        {
          if(item != null)
            item.ShowPopup();
        }
      };
    }

    private void SetRewards()
    {
      if(_rewardSlot == null)
        return;

      // Bold rewards are listed first, so the first _boldRewards.Count slots get the bold flag.
      // Example: 2 bold and 3 normal rewards need 5 slots; indices 0 and 1 are bold, 2 to 4 are
      // normal, and any pooled slots from index 5 up are deactivated.
      int count = _rewards.Count + _boldRewards.Count;

      if(_rewardSlots.Count < count)
        SpawnRewardSlots(count - _rewardSlots.Count);

      List<GearItem> itemList = new List<GearItem>(_boldRewards);
      itemList.AddRange(_rewards);

      for(int i = 0; i < itemList.Count; i++)
      {
        SpecialOfferRewardSlot rewardSlot = _rewardSlots[i];

        if(rewardSlot == null)
          continue;

        if(!rewardSlot.gameObject.activeSelf)
          rewardSlot.gameObject.Activate();

        rewardSlot.Set(itemList[i], i < _boldRewards.Count);
      }

      if(_rewardSlots.Count > itemList.Count)
      {
        for(int i = itemList.Count; i < _rewardSlots.Count; i++)
        {
          SpecialOfferRewardSlot rewardSlot = _rewardSlots[i];

          if(rewardSlot == null)
            continue;

          rewardSlot.gameObject.Deactivate();
        }
      }
    }

    /// <summary>
    /// Clones the reward slot template under _content without keeping its world position, and
    /// appends each clone's SpecialOfferRewardSlot to the pool.
    /// </summary>
    private void SpawnRewardSlots(int amount)
    {
      for(int i = 0; i < amount; i++)
      {
        GameObject rsGO = Instantiate(_rewardSlot);

        if(rsGO == null)
          continue;

        _rewardSlots.Add(rsGO.GetComponent<SpecialOfferRewardSlot>());
        rsGO.transform.SetParent(_content, false);
      }
    }

    private void SetDiscount()
    {
      // The badge shows only when the product has discount text.
      _discount.SetActive(!string.IsNullOrEmpty(_product.Discount));
      _textDiscount.text = _product.GetDiscountText();
    }

    public void OnClickBuy()
    {
      if(_storeProduct == null || _product == null)
        return;

      // The button is disabled before buying so that repeated taps can't start a second purchase.
      // A later purchase event reruns SetButton, which re-enables it when allowed; the error path
      // below leaves it disabled.
      _buttonBuy.IsEnabled = false;

      if(_product.GetFlashSale() != null && !_product.Data.IsAvailable)
      {
        GLog.Error("Flash offer shoundn't be visible");
        return;
      }

      // Marks the flash sale so that PurchaseSuccessful can retire it.
      if(_product.GetFlashSale() != null)
        _flashSaleBought = true;

      GameMaster.Store.BuyProduct(_storeProduct.ProductType, _product.SubID);
    }

    private void Reset()
    {
      _textHeader.text = string.Empty;
      _textRibbon.text = string.Empty;
      _textDiscount.text = string.Empty;
      if(_textTimer != null)
        _textTimer.text = string.Empty;
    }

    /// <summary>
    /// Swaps the reward slot template. Slots already in the pool are not recreated.
    /// </summary>
    public void SetRewardSlot(GameObject rewardSlot)
    {
      _rewardSlot = rewardSlot;
    }

    /// <summary>
    /// A serialized sprite list plus the target Image. ChangeElementLook ignores indices outside
    /// the list.
    /// </summary>
    [Serializable]
    public class BackgroundImageSet
    {
      public List<Sprite> SpriteSets;
      public Image Image;

      public void ChangeElementLook(int setId)
      {
        if(setId >= 0 && setId < SpriteSets.Count)
          Image.sprite = SpriteSets[setId];
      }
    }
	}
}
