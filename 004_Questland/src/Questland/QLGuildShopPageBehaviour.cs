/*
 * Fills a looping grid with one slot per offer of a guild shop. SetupContent hooks the grid's
 * create and update delegates before SetOffers adds the offers. This lets the grid build slots
 * from the prefab and bind each slot to its offer, the shop id and the limit callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class QLGuildShopPageBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField] private QLLoopGrid	        _grid;
		[SerializeField] private ScrollRectEx	    _view;
		[SerializeField] private GameObject         _offerPrefab;

		private GuildShop _shop;
		private Action	_limitReachedCallback;

		public void SetupContent(GuildShop shop, Action limitReachedCallback)
		{
			_shop = shop;
			_limitReachedCallback = limitReachedCallback;

			_grid.OnGridItemCreateDelegate = OnCreateOfferSlot;
			_grid.OnUpdateGridItemDelegate = UpdateElementOfTheGrid;
			SetOffers(false);
		}

		public void ClearContent()
		{
			_grid.RemoveAllGridItems();
			_grid.Reposition(false);
			_view.verticalNormalizedPosition = 1;
		}

		private void SetOffers(bool resetScrollPosition)
		{
			// Rebuilds the whole grid from GetOffers. Scroll goes back to the top only when asked,
			// and SetupContent never asks.
			List<GuildShopOffer> offers = _shop.GetOffers();
			_grid.RemoveAllGridItems();

			for (int i = 0, count = offers.Count; i < count; i++)
			{
				_grid.AddGridItem(offers[i]);
			}

			_grid.Reposition(false);
			if (resetScrollPosition)
			{
				_view.verticalNormalizedPosition = 1f;	
			}
		}

		private void UpdateElementOfTheGrid(object item, MonoBehaviour behaviour, int slotindex)
		{
			// The direct cast throws on an item of another type. A null offer or a non-slot
			// behaviour is just skipped.
			GuildShopOffer offer = (GuildShopOffer)item;
			QLGuildShopOfferSlot slot = behaviour as QLGuildShopOfferSlot;
			if (slot == null || offer == null) return;
			slot.SetSlot(offer, _shop.ID, _limitReachedCallback);
		}
		
		private MonoBehaviour OnCreateOfferSlot()
		{
			QLGuildShopOfferSlot offerSlot = null;
			// Slots are parented to the grid transform without keeping their world position.
			GameObject go = Instantiate(_offerPrefab, _grid.transform, false);
			if (go == null)
			{
				Log.Message(MessageType.Warning, "Couldn't instantiate slot");
				return null;
			}
			
			offerSlot = go.GetComponent<QLGuildShopOfferSlot>();
			return offerSlot;
		}
	}
}
