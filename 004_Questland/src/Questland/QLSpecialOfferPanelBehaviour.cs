/*
 * Full-screen panel for one special offer, chosen by the static OfferID that callers set before
 * opening the SpecialOffer screen. On enable it looks up the offer and its store product, and
 * falls back to the World screen when the ID matches nothing. Otherwise it hands the offer to the
 * embedded behaviour, with a callback that refreshes products and closes the panel when the offer
 * ends. The lookup is repeated when real products download, the panel closes after a ClaimRewards
 * popup, and a shadow shows while the scroll view has more content below.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
  public class QLSpecialOfferPanelBehaviour : GenericPanel
  {
    public static int OfferID = -1;
    [SerializeField]
    private QLSpecialOfferBehaviour _specialOfferBehaviour;
    [SerializeField]
    private GameObject _offerShadow;
    [SerializeField]
    private ScrollRect _scroll;

    private StoreProduct _storeProduct;
    private PremiumStoreProduct _product;

    protected override void Awake()
    {
      ListenToEvents(GameEventType.RealProductsDownloaded, GameEventType.PopupClosed);
      _scroll.onValueChanged.AddListener(OnScrollValueChanged);
      base.Awake();
    }

    protected override void OnEnable()
    {
      // On failure base.OnEnable is skipped and the screen switches away.
      if(!GetOfferData())
      {
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World, null, null, false);
        return;
      }

      Setup();
      base.OnEnable();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
      switch(gameEvent.Type)
      {
        case GameEventType.RealProductsDownloaded:
          GetOfferData();
          Setup();
          break;

        case GameEventType.PopupClosed:
          PopupType popupType = (PopupType)gameEvent.Parameter;

          if(popupType == PopupType.ClaimRewards)
            Close();
          break;
      }

      base.OnGameEvent(gameEvent);
    }

    protected override void OnDisable()
    {
      // The reset runs only while the component itself is still enabled, which is the case when
      // the GameObject is deactivated. OfferID must therefore be set again before the next
      // opening.
      if(enabled)
      {
        OfferID = -1;
        _product = null;
        _storeProduct = null;
      }
      base.OnDisable();
    }

    private void Setup()
    {
      _specialOfferBehaviour.Set(_product, HandleOfferEnd);   
    }

    private void HandleOfferEnd()
    {
      GameMaster.Network.SendRequest<PaymentsGetProductsRequest>(new PaymentsGetProductsRequest(), null, false);
      Close();
    }

    private void OnScrollValueChanged(Vector2 change)
    {
      _offerShadow.SetActive(ShouldActivateScrollShadow());
    }

    private bool ShouldActivateScrollShadow()
    {
      // True while the view is not scrolled to the bottom and the content is taller than the
      // viewport.
      return _scroll.verticalNormalizedPosition > 0 && _scroll.content.sizeDelta.y > _scroll.viewport.sizeDelta.y;
    }

    private bool GetOfferData()
    {
      _product = GameMaster.World.PremiumStore.GetProductWithID(OfferID);
      _storeProduct = GameMaster.Store.GetProduct(_product != null ? _product.Type : Store.ProductType.Unknown);
      return _product != null;
    }

    public static bool CanShowOffer(int offerID)
    {
      return GameMaster.World.PremiumStore.GetProductWithID(offerID) != null;
    }

    public void OnClickBuy()
    {
      // Only records the buy origin and starts no purchase itself; without a store product it does
      // nothing.
      if(_storeProduct == null)
        return;

      GameMaster.Store.SetBuyOrigin("premium_shop");
    }

    public void Close()
    {
      // Returns to the special-offers tab of the premium shops if the player came from there;
      // otherwise goes to World.
      if(GameMaster.Switcher.PreviousScreen == SceneSwitcher.GameplayScreen.PremiumShops)
        GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.SpecialOffers, false);
      else
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World, null, null, true);
    }
  }
}
