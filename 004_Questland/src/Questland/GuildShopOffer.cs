/*
 * Models one guild shop offer stored in a shared data entity. Most properties read a tagged field
 * from that entity on each access, so values follow the data rather than a snapshot. The purchase
 * counters come from world components looked up by the offer's ID. IsSoldOut combines the limit,
 * the daily-limit flag and those counters.
 */
using System;

namespace Questland {
	public class GuildShopOffer : InfoEntityData {
		private const string TAG_GUILD_SHOP_OFFER_ID = "id";
		private const string TAG_GUILD_SHOP_OFFER_ITEM = "item_id";
		private const string TAG_GUILD_SHOP_OFFER_AMOUNT = "amount";
		private const string TAG_GUILD_SHOP_OFFER_PRICE = "price";
		private const string TAG_GUILD_SHOP_OFFER_LIMIT = "limit";
		private const string TAG_GUILD_SHOP_OFFER_IS_DAILY_LIMIT = "is_daily_limit";
		private const string TAG_GUILD_SHOP_OFFER_IS_PER_HERO = "is_per_hero_limit";

		/// <summary>
		/// Built once in the constructor from the item template ID with an amount of 0, so it does
		/// not track later changes to the entity's item_id.
		/// </summary>
		private GearItem _item;

		public GuildShopOffer( DataEntity.InterEntity entity ) : base( entity ) {
			_item = GearItem.CreateItem( ItemTmpId, 0 );
		}

		public GearItem Item {
			get { return _item; }
		}

		public int ID {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_GUILD_SHOP_OFFER_ID ); }
		}

		public uint ItemTmpId {
			get { return DataEntity.InterEntity.Value<uint>( Entity, false, TAG_GUILD_SHOP_OFFER_ITEM ); }
		}

		public int Price {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_GUILD_SHOP_OFFER_PRICE ); }
		}

		public int Limit {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_GUILD_SHOP_OFFER_LIMIT ); }
		}
		
		public int Amount {
			get { return DataEntity.InterEntity.Value<int>( Entity, false, TAG_GUILD_SHOP_OFFER_AMOUNT ); }
		}

		public bool IsPerHero {
			get { return DataEntity.InterEntity.Value<bool>( Entity, false, TAG_GUILD_SHOP_OFFER_IS_PER_HERO ); }
		}

		/// <summary>
		/// Both branches only report sold out when Limit is positive, so an offer with Limit 0
		/// never sells out. For example, Limit 3 with 3 uses is sold out, while 2 uses is not.
		/// </summary>
		public bool IsSoldOut {
			get {
				// Under the GuildShopV2 flag, per-hero offers count the hero's own purchases;
				// otherwise every offer counts the guild's purchases.
				if( GameMaster.Flags.GuildShopV2 ) {
					var uses = IsPerHero ? HeroUses : GuildUses;
					if( Limit > 0 && Limit <= uses ) {
						return true;
					}
					if( IsLimitedDaily && Limit <= uses ) {
						return true;
					}
				}
				else {
					if( Limit > 0 && Limit <= GuildUses ) {
						return true;
					}
					if( IsLimitedDaily && Limit <= GuildUses ) {
						return true;
					}
				}

				return false;
			}
		}

		public bool IsLimited {
			get { return Limit > 0; }
		}

		/// <summary>
		/// Always false when Limit is 0 or negative, whatever the is_daily_limit field holds.
		/// </summary>
		public bool IsLimitedDaily {
			get { return Limit > 0 && DataEntity.InterEntity.Value<bool>( Entity, false, TAG_GUILD_SHOP_OFFER_IS_DAILY_LIMIT ); }
		}

		/// <summary>
		/// Returns 0 when no hero component exists for this offer ID. For daily-limited offers it
		/// reads the daily counter; otherwise it reads the all-time counter.
		/// </summary>
		public uint HeroUses {
			get {
				var guildShopHeroComponent = GameMaster.World.GuildShopHeroComponents.Get( ID );
				return guildShopHeroComponent == null ? 0 : IsLimitedDaily ? guildShopHeroComponent.DailyUses : guildShopHeroComponent.Uses; 
			}
		}

		/// <summary>
		/// Same lookup as HeroUses, but against the guild-wide components.
		/// </summary>
		public uint GuildUses {
			get {
				var guildShopComponent = GameMaster.World.GuildShopComponents.Get( ID );
				return guildShopComponent == null ? 0 : IsLimitedDaily ? guildShopComponent.DailyUses : guildShopComponent.Uses; 
			}
		}
	}
}
