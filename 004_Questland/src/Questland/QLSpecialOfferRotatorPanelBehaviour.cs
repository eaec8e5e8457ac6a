/*
 * Shows all rotator sales as a snapping carousel that starts on the offer whose ID is in the
 * static OfferID. The loop grid is asked for at least 1000 virtual entries and builds each slot
 * through CreateSlot. It then fills each slot through SetComponent, which wraps the virtual index
 * onto the real list with a modulo. A row of pagination dots mirrors the list, and the snap index
 * picks the highlighted dot whenever a snap begins. Opening, product downloads, popups and closing
 * follow the same rules as the single-offer panel.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
  public class QLSpecialOfferRotatorPanelBehaviour : GenericPanel
  {
    public static int OfferID = -1;
    [Header("Prefabs")]
    [SerializeField]
    private GameObject _offerPrefab;
    [SerializeField]
    private GameObject _offerDotPrefab;
    [Header("Pagination")]
    [SerializeField]
    private Transform _paginationContainer;
    [SerializeField]
    private Color _activeColor;
    [SerializeField]
    private Color _inactiveColor;
    [Header("Scroll")]
    [SerializeField]
    private QLLoopGrid _grid;
    [SerializeField]
    private ScrollRectSnap _snap;

    /// <summary>
    /// A large virtual count lets the carousel keep scrolling even though only a few real offers
    /// exist.
    /// </summary>
    private const int MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP = 1000;

    private StoreProduct _storeProduct;
    private PremiumStoreProduct _product;
    private List<PremiumStoreProduct> _itemsList = new List<PremiumStoreProduct>();
    private int _activeRotatorId = 0;
    private TweenPosition _rotatorTweenOne;
    private TweenPosition _rotatorTweenTwo;
    private List<Image> _paginationList = new List<Image>();

    protected override void Awake()
    {
      ListenToEvents(GameEventType.RealProductsDownloaded, GameEventType.PopupClosed);
      _grid.MinCount = MIN_AMOUNT_OF_FAKE_OBJECTS_IN_LOOP;
      _grid.OnGridItemCreateDelegate = CreateSlot;
      _grid.OnUpdateGridItemDelegate = SetComponent;
      _snap.OnSnapBeginEvent += OnCenter;
      base.Awake();
    }

    protected override void OnEnable()
    {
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
      _itemsList = GameMaster.World.PremiumStore.GetRotatorSales();

      if(_itemsList == null || _itemsList.Count == 0)
      {
        Close();
        return;
      }

      // -1 marks the offer as not found; the panel closes if OfferID is not among the rotator
      // sales.
      _activeRotatorId = -1;
      
      for(int i=0; i< _itemsList.Count; i++)
      {
        if(_itemsList[i].ID == OfferID)
        {
          _activeRotatorId = i;
          break;
        }
      }

      if(_activeRotatorId < 0)
      {
        Close();
        return;
      }

      // The dots are rebuilt on every setup so their count always matches the current list.
      SetupPagination();
      SetActivePagination(_activeRotatorId);

      _snap.Snap(_activeRotatorId, false);
    }

    private void SetupPagination()
    {
      // Old dots are hidden and then destroyed. Hiding first takes them out of the layout at once,
      // because Destroy only takes effect later in the frame.
      for(int i = 0; i < _paginationList.Count; i++)
      {
        if(_paginationList[i] == null)
          continue;

        _paginationList[i].gameObject.SetActive(false);
        Destroy(_paginationList[i].gameObject);
      }
      _paginationList.Clear();

      if(_itemsList == null || _itemsList.Count < 1)
        return;

      Image dotSlot;
      for(int i = 0; i < _itemsList.Count; i++)
      {
        dotSlot = Instantiate(_offerDotPrefab, _paginationContainer).GetComponent<Image>();
        dotSlot.enabled = true;
        dotSlot.color = _inactiveColor;
        _paginationList.Add(dotSlot);
      }

      // Forces the container's layout to update immediately so the new dots are positioned this
      // frame.
      LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_paginationContainer);
    }

    private void SetActivePagination(int highlightIndex)
    {
      if(_paginationList == null || _paginationList.Count < 1)
        return;

      // This relies on SetupPagination having built one dot per item of the same list.
      for(int i=0; i< _itemsList.Count; i++)
      {
        _paginationList[i].color = i == highlightIndex ? _activeColor : _inactiveColor;
      }
    }

    private void OnCenter()
    {
      if(_itemsList == null || _itemsList.Count <= 0)
        return;

      // Maps the virtual snap index back to a real offer. Example: snap index 1003 with 4 offers
      // highlights dot 3.
      SetActivePagination(_snap.GetCurrentIndex() % _itemsList.Count);
    }

    private MonoBehaviour CreateSlot()
    {
        // Each slot is a fresh offer prefab under the grid, moved to the panel's layer. The
        // returned QLSpecialOfferBehaviour is what the grid later passes to SetComponent.
        GameObject go = Instantiate(_offerPrefab, _grid.transform, false);

        if(go == null)
          return null;

        ResourceLoader.SetLayer(go.transform, gameObject.layer);
      
        // Force slot to have size of panel
        Vector2 viewportSize = new Vector2((transform as RectTransform).rect.width, (transform as RectTransform).rect.height);
        (go.transform as RectTransform).sizeDelta = viewportSize;

        return go.GetComponent<QLSpecialOfferBehaviour>();
    }

    private void SetComponent(object itemObject, MonoBehaviour slot, int index)
    {
      // With no rotator list, the slot falls back to the single offer named by OfferID.
      if(_itemsList == null || _itemsList.Count < 1)
      {
        SetupSingleOfferContent(slot);
        return;
      }
      
      SetupMultipleOffersContent(slot, index);
    }

    private void SetupSingleOfferContent(MonoBehaviour slot)
    {
      QLSpecialOfferBehaviour content = slot as QLSpecialOfferBehaviour;

      if(content == null)
        return;

      content.Set(GameMaster.World.PremiumStore.GetProductWithID(OfferID), HandleOfferEnd);
    }

    private void SetupMultipleOffersContent(MonoBehaviour slot, int index)
    {
      // Example: virtual index 7 with 3 offers shows offer 1. _activeRotatorId ends up holding the
      // most recently filled slot, not the centred one.
      int usedIndex = index % _itemsList.Count;
      if(usedIndex >= _itemsList.Count || usedIndex < 0)
      {
        Log.Message(MessageType.Warning, "Offer index cant be bigger than rotator offers list, or smaller then 0");
        return;
      }

      _activeRotatorId = usedIndex;

      PremiumStoreProduct product = _itemsList[usedIndex];
      if(product == null)
        return;

      QLSpecialOfferBehaviour content = slot as QLSpecialOfferBehaviour;
      if(content == null)
        return;

      content.Set(product, HandleOfferEnd);
    }

    private void HandleOfferEnd()
    {
      // When any slot's offer runs out, the panel asks the server for the product list again and
      // closes the carousel.
      GameMaster.Network.SendRequest<PaymentsGetProductsRequest>(new PaymentsGetProductsRequest(), null, false);
      Close();
    }

    private bool GetOfferData()
    {
      // Only the OfferID lookup decides whether the panel may open; the rotator list is checked
      // separately in Setup.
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
      // Only records the buy origin and starts no purchase; without a store product it does
      // nothing.
      if(_storeProduct == null)
        return;

      GameMaster.Store.SetBuyOrigin("premium_shop");
    }

    public void Close()
    {
      if(GameMaster.Switcher.PreviousScreen == SceneSwitcher.GameplayScreen.PremiumShops)
        GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.SpecialOffers, false);
      else
        GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World, null, null, true);
    }
  }
}
