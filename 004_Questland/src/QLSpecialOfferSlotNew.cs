/*
 * Fills the same slot role as QLSpecialOfferSlot and adds a button that opens the full special
 * offer screen for this slot's product. Set forwards the product to the shared behaviour, then
 * always hides the three-dots object and shows the whole-list button. The stored product and
 * callback are passed into Set again when real products download, so the price lookup is repeated.
 */
using System;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

public class QLSpecialOfferSlotNew : ExtendedMonoBehaviour, ISpecialOfferSlot
{
  [SerializeField]
  private GameObject _wholeItemListButton;
  [SerializeField]
  private GameObject _moreItemsThreeDotsObject;
  [SerializeField]
  private QLSpecialOfferBehaviour _specialOfferBehaviour;

  private PremiumStoreProduct _product;
  private Action _onOfferEnd;

  protected override void Awake()
  {
    ListenToEvents(GameEventType.RealProductsDownloaded);
    base.Awake();
  }

  protected override void OnGameEvent(GameEvent gameEvent)
  {
    switch(gameEvent.Type)
    {
      case GameEventType.RealProductsDownloaded:
        Set(_product, _onOfferEnd);
        break;
    }

    base.OnGameEvent(gameEvent);
  }

  public void Set(PremiumStoreProduct product, Action onOfferEnd)
  {
    _product = product;
    _onOfferEnd = onOfferEnd;
    _specialOfferBehaviour.Set(product, onOfferEnd);
    SetupButtons();
  }

  public void Deactivate()
  {
    Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(gameObject);
  }

  public void Activate()
  {
    Tornelia.Stone.Extensions.GameObjectExtensions.Activate(gameObject);
  }

  private void SetupButtons()
  {
    _moreItemsThreeDotsObject.gameObject.ChangeActive(false);
    _wholeItemListButton.gameObject.ChangeActive(true);
  }

  /// <summary>
  /// Set must have run before this, because the ID is read from _product. The static ID is how the
  /// SpecialOffer panel learns which offer to load in its OnEnable.
  /// </summary>
  public void OnClickShowWholeListButton()
  {
    QLSpecialOfferPanelBehaviour.OfferID = _product.ID;
    GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SpecialOffer, null, null, false);
  }
}
