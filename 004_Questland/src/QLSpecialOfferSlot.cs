/*
 * Wraps a QLSpecialOfferBehaviour as an offer slot. It stores the last product and end callback it
 * was given, so that when real store products finish downloading it can pass them to the behaviour
 * again. The behaviour then looks up the store product and price afresh. Activate and Deactivate
 * toggle the slot's GameObject.
 */
using System;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

public class QLSpecialOfferSlot : ExtendedMonoBehaviour, ISpecialOfferSlot
{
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
  }

  public void Deactivate()
  {
    Tornelia.Stone.Extensions.GameObjectExtensions.Deactivate(gameObject);
  }

  public void Activate()
  {
    Tornelia.Stone.Extensions.GameObjectExtensions.Activate(gameObject);
  }
}
