/*
 * Keeps a scrollable list of offer slots in step with the premium store's flash sales and special
 * offers. On enable and on every SpecialOffersChanged event, SetupContent rebuilds the product
 * list, creates more slot prefabs only when products outnumber slots, deactivates the surplus
 * slots and fills the first ones. Slots are reused across refreshes, and _slots and _products
 * share index positions. Each slot gets RefreshOffers as its callback, which allows only one
 * product request in flight at a time.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Utils;
using Questland;
using UnityEngine;

public class QLSpecialOffersPanel : ExtendedMonoBehaviour
{
    [SerializeField] private ScrollRectEx _scroll;
    [SerializeField] private ScrollRectSnap _snap;
    [SerializeField] private GameObject _prefabOfferSlot2;
    [SerializeField] private GameObject _prefabOfferSlot;
    [SerializeField] private Transform _slotsContainer;

    private readonly List<ISpecialOfferSlot> _slots = new List<ISpecialOfferSlot>();
    private readonly List<PremiumStoreProduct> _products = new List<PremiumStoreProduct>();
    private bool _requestSent;

    protected override void Awake()
    {
        ListenToEvents(GameEventType.SpecialOffersChanged);

        base.Awake();
    }

    protected override void OnEnable()
    {
        SetupContent();

        base.OnEnable();
    }

    protected override void OnGameEvent(GameEvent gameEvent)
    {
        if (gameEvent.Type == GameEventType.SpecialOffersChanged)
        {
            SetupContent();
        }

        base.OnGameEvent(gameEvent);
    }

    private void SetupContent()
    {
        GetProducts();
        if (_products == null) return;
        SpawnSlots();
        ResetSlots();
        SetSlots();
        SetSnap();
    }

    private void GetProducts()
    {
        _products.Clear();

        // Flash sales go in before special offers, but the final order comes from the sort below.
        var flashSales = GameMaster.World.PremiumStore.GetFlashSales();
        var specialOffers = GameMaster.World.PremiumStore.GetSpecialOffers();

        AddFlashSails(flashSales);
        _products.AddRange(specialOffers);

        // The order comes from PremiumStoreProduct.CompareTo, and slot i shows product i of this
        // sorted list.
        _products.InsertionSort((product, storeProduct) => product.CompareTo(storeProduct));
    }

    private void SetSnap()
    {
        _snap.EnableVerticalSnap(false);
    }

    private void SetSlots()
    {
        // This relies on SpawnSlots having run first, so that there is a slot for every product
        // index.
        for (var i = 0; i < _products.Count; i++)
        {
            _slots[i].Activate();
            _slots[i].Set(_products[i], RefreshOffers);
        }

        _scroll.inertia = true;
    }

    private void SpawnSlots()
    {
        // Slots are only ever added, never destroyed, so a shorter list reuses the existing ones.
        if (_slots.Count >= _products.Count) return;
        // Spawns only the shortfall: with 5 products and 3 slots, the loop runs twice.
        for (var i = _products.Count - _slots.Count; i > 0; i--)
        {
            // The hero stat flag picks the prefab: true uses _prefabOfferSlot, and false uses
            // _prefabOfferSlot2.
            var slot = Instantiate(GameMaster.Hero.Stats.SpecialOfferSwitchOldNew ? _prefabOfferSlot : _prefabOfferSlot2, _slotsContainer);
            if (slot == null) continue;
            slot.transform.localScale = Vector3.one;
            _slots.Add(slot.GetComponent<ISpecialOfferSlot>());
        }
    }

    private void ResetSlots()
    {
        // Only slots past the product count are turned off here, because SetSlots activates the
        // rest.
        for (var i = 0; i < _slots.Count; i++)
        {
            if (i >= _products.Count)
            {
                _slots[i].Deactivate();
            }
        }
    }

    /// <summary>
    /// Gives the position in the sorted list. An unknown ID logs a warning and falls back to 0, the
    /// first offer.
    /// </summary>
    public int GetSpecialOfferIndex(int productID)
    {
        for (var i = 0; i < _products.Count; i++)
        {
            if (productID == _products[i].ID)
            {
                return i;
            }
        }

        Log.Message(MessageType.Warning, "Can't find offer with id " + productID);
        return 0;
    }

    public void RefreshOffers()
    {
        // While a request is pending, further calls do nothing, and the response callback clears
        // the flag.
        if (_requestSent) return;

        _requestSent = true;
        GameMaster.Network.SendRequest(new PaymentsGetProductsRequest(), request => { _requestSent = false; }, false, true);
    }

    private void AddFlashSails(List<PremiumStoreProduct> flashSales)
    {
        for (var i = 0; i < flashSales.Count; i++)
        {
            var flashSale = flashSales[i];
            // Flash sales with ShowOnList false never reach the panel.
            if (flashSale.ShowOnList)
            {
                _products.Add(flashSale);
            }
        }
    }
}
