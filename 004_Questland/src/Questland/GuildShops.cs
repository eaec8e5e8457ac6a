/*
 * Keeps a per-type cache of guild shops built from the shared list entity. A data policy on that
 * list schedules a rebuild two frames after the list is created or updated, and then raises
 * GuildShopUpdated. Lookups rebuild the cache lazily when it is empty. Whenever the list entity is
 * invalid, the cache is dropped and an empty result is returned.
 */
using System;
using System.Collections.Generic;

namespace Questland {
	public class GuildShops {
		private const string GUILD_SHOPS_KEY = "guildshop_list";
		private const string GUILD_SHOPS_BUY_ERROR = "guild_shop_buy_error";
		private const string GUILD_SHOPS_HERO_LIMIT = "hero_guildshop_limit";
		private const string GUILD_SHOPS_HERO_ITEMS_BOUGHT = "hero_guildshop_bought_count";

		/// <summary>
		/// Null means the cache has to be rebuilt; GetShop and GetAll reset it to null when the
		/// list entity becomes invalid.
		/// </summary>
		private Dictionary<GuildShopType, GuildShop> _cachedGuildShops;
		private readonly DataEntity.InterEntity _guildShopsListEntity;
		private readonly DataEntity.InterEntity _guildShopHeroLimit;
		private readonly DataEntity.InterEntity _guildShopHeroItemBought;

		public GuildShops() {
			var dataRoot = Di.Resolve<IDataRoot>();
			// Both create and update schedule the same delayed refresh, so listeners of
			// GuildShopUpdated always see a freshly built cache.
			dataRoot.Policies.Add( DataRoot.CreatePolicyPath( GUILD_SHOPS_KEY ), new DataEntity.Policy(
				new DataEntity.Policy.ExecuteOnCreate(
					() => { GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( 2, RefreshGuildShops, this ) ); } ),
				new DataEntity.Policy.ExecuteOnUpdate(
					() => { GameMaster.Jobs.AddJob( Job.CreateDelayedFrames( 2, RefreshGuildShops, this ) ); } ) ) );

			_guildShopsListEntity = new DataEntity.InterEntity( false, "data", GUILD_SHOPS_KEY );
			_guildShopHeroLimit = new DataEntity.InterEntity( false, "data", GUILD_SHOPS_HERO_LIMIT );
			_guildShopHeroItemBought = new DataEntity.InterEntity( false, "data", GUILD_SHOPS_HERO_ITEMS_BOUGHT );
		}

		public int HeroLimit {
			get { return DataEntity.InterEntity.Value<int>( _guildShopHeroLimit, true ); }
		}

		public int HeroItemBought {
			get { return DataEntity.InterEntity.Value<int>( _guildShopHeroItemBought, true ); }
		}

		/// <summary>
		/// Rebuilds the cache before raising the event, so handlers that call GetShop or GetAll
		/// read the new data.
		/// </summary>
		private void RefreshGuildShops() {
			BuildCache();
			GameMaster.Events.Rise( GameEventType.GuildShopUpdated );
		}

		/// <summary>
		/// Returns -1 and logs a warning when no shop of the requested type exists.
		/// </summary>
		public long GetShopId( GuildShopType type ) {
			var shop = GetShop( type );
			if( shop == null ) {
				GLog.Warning( $"[GuildShop] Shop with type {type} was not found" );
				return -1;
			}

			return shop.ID;
		}

		public GuildShop GetShop( GuildShopType type ) {
			// Clearing the cache here forces a full rebuild the next time the entity is valid.
			if( !_guildShopsListEntity.IsValid ) {
				_cachedGuildShops = null;
				return null;
			}

			CheckAndRebuildCache();
			_cachedGuildShops.TryGetValue( type, out var result );
			return result;
		}

		public GuildShop GetFirst() {
			var list = GetAll();
			if( list == null || list.Count < 1 )
				return null;

			return list[0];
		}

		public List<GuildShop> GetAll() {
			if( !_guildShopsListEntity.IsValid ) {
				_cachedGuildShops = null;
				return new List<GuildShop>();
			}

			CheckAndRebuildCache();
			// Hands out a new list, so callers may modify it without touching the cache; the order
			// follows the dictionary's values.
			return new List<GuildShop>( _cachedGuildShops.Values );
		}

		private void CheckAndRebuildCache() {
			if( _cachedGuildShops == null )
				BuildCache();
		}

		/// <summary>
		/// Reuses the existing dictionary when there is one. When two shops share a type, the later
		/// child overwrites the earlier one.
		/// </summary>
		private void BuildCache() {
			if( _cachedGuildShops == null )
				_cachedGuildShops = new Dictionary<GuildShopType, GuildShop>();
			else
				_cachedGuildShops.Clear();

			var entities = DataEntity.InterEntity.GetChildren<GuildShop>( _guildShopsListEntity, entity => new GuildShop( entity ) );
			foreach( var shop in entities )
				_cachedGuildShops[shop.Type] = shop;
		}
	}
}
