/*
 * Shows one page of a barter shop's offers in a grid. SetDelegates hooks slot creation and slot
 * refresh into the grid and must come before SetPage. SetPage looks up the shop by type and loads
 * that page's offers into the grid in sorted order, and the grid fills each slot through
 * UpdateElementOfTheGrid. If the shop no longer exists, the player is sent to the marketplace
 * screen with a closed-shop alert.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBarterShopPage : MonoBehaviour
    {
        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private GameObject _offerPrefab;
        [SerializeField] private ScrollRectEx _view;

        private BarterShop _shop;
        private int _pageIndex;

        public void SetDelegates()
        {
            _grid.OnGridItemCreateDelegate = OnCreateOfferSlot;
            _grid.OnUpdateGridItemDelegate = UpdateElementOfTheGrid;
        }
        
        public void SetPage(BarterShopType type, int index, bool resetScrollPosition)
        {
            _shop = GameMaster.World.BarterShops.GetShop(type);
            if (_shop == null)
            {
                GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Marketplace, null, () =>
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_BARTERSHOP_BARTER_SHOP_IS_CLOSED);
                });
                // The grid keeps its previous contents in this case, while _shop is left null.
                return;
            }
            _pageIndex = index;
            SetOffers(resetScrollPosition);
        }

        private void SetOffers(bool resetScrollPosition)
        {
            List<BarterShop.Offer> offers = _shop.GetOffers(_pageIndex);
            // Sorts the list returned by GetOffers in place, using the offers' own ordering.
            offers.Sort();
            _grid.RemoveAllGridItems();

            for (int i = 0, count = offers.Count; i < count; i++)
            {
                _grid.AddGridItem(offers[i]);
            }

            _grid.Reposition(false);
            // A verticalNormalizedPosition of 1 is the top of a Unity ScrollRect, so a reset
            // scrolls back to the first row.
            if (resetScrollPosition)
            {
                _view.verticalNormalizedPosition = 1;
            }
        }

        private void UpdateElementOfTheGrid(object item, MonoBehaviour behaviour, int slotindex)
        {
            BarterShop.Offer offer = (BarterShop.Offer) item;
            QLBarterShopOfferSlot slot = behaviour as QLBarterShopOfferSlot;
            // Null offers and behaviours that are not offer slots are skipped. Each filled slot
            // gets the current shop's currency, ID and type.
            if (slot == null|| offer == null)
            {
                return;
            }
            slot.SetSlot(offer, _shop.Currency, _shop.ID, _shop.Type);
        }

        /// <summary>
        /// Returns null when instantiation fails or when the prefab has no QLBarterShopOfferSlot.
        /// </summary>
        private MonoBehaviour OnCreateOfferSlot()
        {
            QLBarterShopOfferSlot offerSlot = null;
            GameObject newOffer = Instantiate(_offerPrefab, _grid.transform, false);
            if (newOffer == null)
            {
                Log.Message(MessageType.Warning, "Couldn't instantiate slot");
                return null;
            }
            offerSlot = newOffer.GetComponent<QLBarterShopOfferSlot>();
            return offerSlot;
        }
    }
}
