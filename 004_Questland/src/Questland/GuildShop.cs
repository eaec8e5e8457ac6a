/*
 * Wraps one guild shop data entity and exposes its type, id, open window and offers. Open is true
 * only strictly between the start and end timestamps. The seconds-till values become negative once
 * those moments have passed. Offers are read once into a cache and handed out as copies of the
 * list.
 */
using System;
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class GuildShop : InfoEntityData
	{
		private const string TAG_SHOP_TYPE = "type";
		private const string TAG_SHOP_ID = "shop_id";
		private const string TAG_SHOP_START_TIMESTAMP = "start";
		private const string TAG_SHOP_END_TIMESTAMP = "end";
		private const string TAG_SHOP_OFFERS = "components";

		private readonly InterEntity _guildShopOffersEntity;
		private int _lastViewedLevel;

		/// <summary>
		/// Null means the cache has not been built. It is dropped only when the offers node reads
		/// as invalid.
		/// </summary>
		private List<GuildShopOffer> _cachedOffers;

		public GuildShop(InterEntity entity) : base(entity)
		{
			_guildShopOffersEntity = new InterEntity(Entity, false, TAG_SHOP_OFFERS);
		}

		public GuildShopType Type => ServerDictionary.GetGuildShopType(InterEntity.Value<string>(Entity, false, TAG_SHOP_TYPE));
		public long ID => InterEntity.Value<long>(Entity, false, TAG_SHOP_ID);

		public double StartTimestamp => InterEntity.Value<double>(Entity, false, TAG_SHOP_START_TIMESTAMP);
		public double EndTimestamp => InterEntity.Value<double>(Entity, false, TAG_SHOP_END_TIMESTAMP);

		public bool Open => Timer.Timestamp() > StartTimestamp && Timer.Timestamp() < EndTimestamp;
			         
		public double SecondsTillOpen => (StartTimestamp - Timer.Timestamp());
		public double SecondsTillClose => (EndTimestamp - Timer.Timestamp());

		/// <summary>
		/// Returns null, and clears the cache, while the offers node is invalid. Otherwise it
		/// returns a new list on each call, so callers can reorder or trim it without touching the
		/// cache; the offer objects inside are shared.
		/// </summary>
		public List<GuildShopOffer> GetOffers()
		{
			if (!_guildShopOffersEntity.IsValid)
			{
				_cachedOffers = null;
				return null;
			}
			
			if (_cachedOffers == null)
			{
				BuildOfferCache();
			}
			return new List<GuildShopOffer>(_cachedOffers);
		}

		private void BuildOfferCache()
		{
			if (_cachedOffers != null)
			{
				_cachedOffers.Clear();
			}

			_cachedOffers = InterEntity.GetChildren(_guildShopOffersEntity, entity => new GuildShopOffer(entity));
		}
	}
}
