/*
 * Exposes game tuning values from a loaded ConfigData object as typed properties and lookup
 * methods, covering PvP leagues, prices, currency template ids, inventory and energy limits,
 * watch-ads settings, item collections and guilds. Most members read a field straight from Data,
 * and some convert units, such as minutes to seconds or percents to fractions. Several price and
 * level methods combine config modifiers with live state from GameMaster.Hero or GameMaster.World,
 * so that state must already exist when they are called. Guild values are read through a
 * DataEntity.InterEntity path rather than the typed Data. Missing keys or out-of-range indexes
 * mostly return 0 or null, often after a log message, rather than throwing.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;
using Questland;

namespace Questland
{
	/// <summary>
	/// Data comes from the DataObject&lt;ConfigData&gt; base, and every typed accessor below reads
	/// through it.
	/// </summary>
	public class GameConfig : DataObject<ConfigData>
	{
		/// <summary>
		/// Reads the drop count of the league one below this one (index Number - 1), halves it and
		/// rounds it; for example, LeagueDrops[1] = 6 gives 3 for a league with Number 2. A null
		/// league, or a Number of 0 or greater than the list length, gives null.
		/// </summary>
		public int? GetLeagueLastPositionToAvanse(PvpLeague league)
		{
			if (league == null)
			{
				return null;
			}

			var dropsPerLeague = Data.PVP.LeagueDrops;
			// Both bounds are checked because Number - 1 turns league 0 into index -1, and a
			// Number past the list would overrun it.
			if (dropsPerLeague.Count <= league.Number - 1 || league.Number - 1 < 0)
			{
				return null;
			}

			return GMath.Round(dropsPerLeague[league.Number - 1] / 2f);
		}

		/// <summary>
		/// Unlike the two league methods around it, this indexes LeagueDrops directly by the given
		/// number with no offset. Any index outside the list gives 0.
		/// </summary>
		public int GetDropCount(int leagueNumber)
		{
			if (leagueNumber < 0 || leagueNumber >= Data.PVP.LeagueDrops.Count)
			{
				return 0;
			}
			return Data.PVP.LeagueDrops[leagueNumber];
		}

		/// <summary>
		/// Subtracts this league's own drop count (index Number, not Number - 1) from its ranking
		/// size; for example, 30 positions with 5 drops returns 25. A null league or a Number
		/// outside the list gives null.
		/// </summary>
		public int? GetLastPositionThatStayInLeague(PvpLeague league)
		{
			if (league == null)
			{
				return null;
			}

			var dropsPerLeague = Data.PVP.LeagueDrops;
			if (dropsPerLeague.Count <= league.Number || league.Number < 0)
			{
				return null;
			}

			return league.RankingPositionCount - dropsPerLeague[league.Number];
		}

		public int PvpLeaguesCount
		{
			get { return Data.PVP.PvpLeaguesCount; }
		}

        public int PvpUnrankedPromotionPremiumReward
        {
            get { return Data.PVP.PvpUnrankedPromotionPremiumReward; }
        }

        public int PvpUnrankedPromotionPvpCurrencyReward
        {
            get { return Data.PVP.PvpUnrankedPromotionPvpCurrencyReward; }
        }

        public int PvpArenaGraphicsID
        {
            get { return Data.PVP.ArenaLocationGraphicsID; }
        }

		public int AutoBattleX10EnableLevel
		{
			get { return Data.VipRequirement.BattleX10Level; }
		}

		public int SkipForwardEnableLevel
		{
			get { return Data.VipRequirement.SkipForwardLevel; }
		}

		public int PriceBankMonthlyCard
		{
			get { return Data.Price.BankMonthlyCard; }
		}

		public int PriceWinstreakShuffle
		{
			get { return Data.Price.WinstreakShuffle; }
		}

		public int PriceReforgePremium
		{
			get { return Data.Price.ReforgePremium; }
		}

		public int PriceReforgeBasic
		{
			get { return Data.Price.ReforgeBasic; }
		}

		public uint ExtractCurrencyTplId
		{
			get { return Data.Constant.ExtractCurrencyTplId; }
		}

		public int ExtractPayCost
		{
			get { return Data.Constant.ExtractPayCost; }
		}

		public uint ItemUpgradeCurrencyTplId
		{
			get { return Data.Constant.ItemUpgradeCurrencyTplId; }
		}

		public uint ItemJourneyCurrencyTplId
		{
			get { return Data.Constant.ItemJourneyCurrencyTplId; }
		}

		public uint ItemHonorCurrencyTplId
		{
			get { return Data.Constant.ItemHonorCurrencyTplId; }
		}

		public uint ItemDailyTaskCurrencyTplId
		{
			get { return Data.Constant.ItemDailyTaskCurrencyTplId; }
		}

		public uint RenewLesserCurrencyId
		{
			get { return Data.Constant.RenewLesserCurrencyTplId; }
		}

		public uint RenewSuperiorCurrencyId
		{
			get { return Data.Constant.RenewSuperiorCurrencyTplId; }
		}

		public uint ItemReforgeCurrencyTplId
		{
			get { return Data.Constant.ItemReforgeCurrencyTplId; }
		}

		public uint BattleEventMapTickets
		{
			get { return Data.Constant.BattleEventMapTickets; }
		}

		public uint BattleEventMapAutoBattleTickets
		{
			get { return Data.Constant.BattleEventMapAutoBattleTickets; }
		}

		public uint BattleEventBossTicket
		{
			get { return Data.Constant.BattleEventBossTicket; }
		}

		public uint BattleEventTrophies
		{
			get { return Data.Constant.BattleEventTrophies; }
		}

		public uint BattleEventMedal
		{
			get { return Data.Constant.BattleEventMedal; }
		}

		public uint BattleEventCurrency1
		{
			get { return Data.Constant.BattleEventCurrency1; }
		}

		public uint BattleEventCurrency2
		{
			get { return Data.Constant.BattleEventCurrency2; }
		}

		public uint BattleEventBossTicketMageTplID
		{
			get { return Data.Constant.BattleEventBossTicketMageTplID; }
		}

		public uint BattleEventBossTicketWarriorTplID
		{
			get { return Data.Constant.BattleEventBossTicketWarriorTplID;}
		}

		public uint BattleEventGuildBossTicketTplID
		{
			get { return Data.Constant.BattleEventGuildBossTicketTplID;}
		}

		public uint GoldTplId
		{
			get { return Data.Icons.GoldTplID; }
		}

		public uint EnergyTplId
		{
			get { return Data.Icons.EnergyTplID; }
		}

		public uint PremiumTplId
		{
			get { return Data.Icons.PremiumTplId; }
		}

		public uint VipPointsTplId
		{
			get { return Data.Icons.VipPointsTplId; }
		}

        public uint TopupPointsTplId
        {
            get { return Data.Icons.TopupPointsTplId; }
        }

		public uint EnergyStewTplId
		{
			get { return Data.Icons.EnergyStewTplID; }
		}

		public uint ExperienceTplId
		{
			get { return Data.Icons.ExperienceTplID; }
		}

		public uint GuildExpTplId
		{
			get { return Data.Icons.GuildExpTplID; }
		}

		public uint GuildFameTplId
		{
			get { return Data.Icons.GuildFameTplID; }
		}

		public uint GuildCurrencyTplId
		{
			get { return Data.Icons.GuildCurrencyTplID; }
		}

		public uint CraftTokenUncommonTplId
		{
			get { return Data.Icons.CraftTokenUncommonTplID; }
		}

		public uint CraftTokenRareTplId
		{
			get { return Data.Icons.CraftTokenRareTplID; }
		}

		public uint CraftTokenEpicTplId
		{
			get { return Data.Icons.CraftTokenEpicTplID; }
		}

		public uint CraftTokenLegendaryTplId
		{
			get { return Data.Icons.CraftTokenLegendaryTplID; }
		}

		public int ConstantStartInventorySize
		{
			get { return Data.Constant.StartInventorySize; }
		}

		public int ConstantExtendInventorySlots
		{
			get { return Data.Constant.ExtendInventorySlots; }
		}

		public int ConstantOverLimitInventorySize
		{
			get { return Data.Constant.OverLimitInventorySize; }
		}

		public int MaxEnergyRenewPerDay
		{
			get { return Data.Constant.MaxEnergyRenewPerDay; }
		}

		public int GlyphEnhancePerLevel
		{
			get { return Data.Constant.GlyphEnhancePerLevel; }
		}
		
		public int EnergyRenewRateTime
		{
			// The config stores minutes, so this returns seconds; for example, 5 becomes 300.
			get { return Data.Constant.EnergyRenewRateMinutes * 60; }
		}

		public int StaminaRenewRateTime
		{
			get { return Data.Constant.StaminaRenewRateMinutes * 60; }
		}

		public int EnergyMax
		{
			get { return Data.Constant.EnergyMax; }
		}

		public int EventMapTicketsMax
		{
			get { return Data.Constant.EventMapTicketsMax; }
		}

		public int EventMapTicketsRecoverTime
		{
			get { return Data.Constant.EventMapTicketsRecoverTime; }
		}

		public int StaminaMax
		{
			get { return Data.Constant.StaminaMax; }
		}

		public float SellRatio
		{
			get { return Data.Constant.SellRatio; }
		}

		public int MaxHeroLevel
		{
			get { return Data.Constant.MaxHeroLevel; }
		}

		public int ChestLegendaryDrawfrequency
		{
			get { return Data.Constant.ChestLegendaryDrawFrequency; }
		}

		public int ReforgePointCost
		{
			get { return Data.Constant.ReforgePointCost; }
		}

		public int MaximumPossiblePvpFightPoints
		{
			get { return Data.Constant.MaximumPossiblePvpFightPoints; }
		}

		/// <summary>
		/// The config stores minutes, so this returns seconds.
		/// </summary>
		public int FightPointsRenewRateSec
		{
			get { return Data.Constant.FightPointsRenewRateMinutes * 60; }
		}

		public int InventorySizeMax
		{
			get { return Data.Constant.InventorySizeMax; }
		}

		public float ReforgePointsUpgradeLevelModyfier
		{
			get { return Data.Constant.ReforgePointsUpgradeLevelModyfier; }
		}

		public float ReforgePointsBoostLevelModyfier
		{
			get { return Data.Constant.ReforgePointsBoostLevelModyfier; }
		}

		public int WatchAdsEnergyAmount
		{
			get { return Data.WatchAds.WatchAdsEnergyAmount; }
		}

		public int WatchAdsEnergyMaxUses
		{
			get { return Data.WatchAds.WatchAdsEnergyMaxUses; }
		}

		public int EnergyBuyAmount
		{
			get { return Data.Constant.EnergyBuyAmount; }
		}

		public int NameChangeRequiredLevel
		{
			get { return Data.Constant.NameChangeRequiredLevel; }
		}

		public int EventBattleExperienceRequiredLevel
		{
			get { return Data.Constant.EventBattleExperienceRequiredLevel; }
		}

		public int BossChallengeLocationAssetId
		{
			get { return Data.Assets.BossChallengeLocationGraphicsID; }
		}

		/// <summary>
		/// SmeltConfig is keyed by quality; a quality with no entry logs a warning and yields 0
		/// currency.
		/// </summary>
		public int GetCurrencyAmountForSmeltedItem(GearItem.ItemQuality quality)
		{
			if (!Data.SmeltConfig.ContainsKey(quality))
			{
				Log.Message(MessageType.Warning, "Quality not found : " + quality);
				return 0;
			}

			return Data.SmeltConfig[quality];
		}

		/// <summary>
		/// A supplied forcedBuyCount replaces the hero's EnergyBuyUsed, so a price can be computed
		/// for a buy count other than the current one. The price list is indexed by buy count, and
		/// any count at or past its end logs a warning and returns 0.
		/// </summary>
		public int GetEnergyBuyPrice(int? forcedBuyCount = null)
		{
			var buys = forcedBuyCount.HasValue ? forcedBuyCount.Value : GameMaster.Hero.Data.EnergyBuyUsed;
			if (Data.Price.BuyEnergyByPremiumPrices.Count > buys)
			{
				return Data.Price.BuyEnergyByPremiumPrices[buys];
			}

			Log.Message(MessageType.Warning, "Can't get energy buy price");
			return 0;
		}

		/// <summary>
		/// The map is keyed by the quality cast to int. A missing quality logs at Exception level
		/// but still returns null, so callers must handle null.
		/// </summary>
		public List<int> GetGlyphPointsToNextLevel(GearItem.ItemQuality glyphQuality)
		{
			if (Data.GlyphsCraftingConfig.NextLevelPoints.ContainsKey((int) glyphQuality))
			{
				return Data.GlyphsCraftingConfig.NextLevelPoints[(int) glyphQuality];
			}

			Log.Message(MessageType.Exception, "Orb quality not found: " + glyphQuality);
			return null;
		}

		/// <summary>
		/// Uses the same int-cast key and null-on-miss rule as GetGlyphPointsToNextLevel, but reads
		/// PointsForLevel.
		/// </summary>
		public List<int> GetGlyphPoints(GearItem.ItemQuality glyphQuality)
		{
			if (Data.GlyphsCraftingConfig.PointsForLevel.ContainsKey((int) glyphQuality))
			{
				return Data.GlyphsCraftingConfig.PointsForLevel[(int) glyphQuality];
			}

			Log.Message(MessageType.Exception, "Orb quality not found: " + glyphQuality);
			return null;
		}

		/// <summary>
		/// A quality with no configured limit logs a warning and returns 0.
		/// </summary>
		public int GetBoostLimit(GearItem.ItemQuality itemQuality)
		{
			if (!Data.Boost.Limits.ContainsKey(itemQuality))
			{
				Log.Message(MessageType.Warning, "Boost limits dont contains limit for quality: " + itemQuality);
				return 0;
			}

			return Data.Boost.Limits[itemQuality];
		}

		public float ItemStrongerPerBoostLevel
		{
			get
			{
				// Converts the configured percent to a fraction; for example, 5 becomes 0.05.
				return Data.Boost.ItemStrongerPerLevelPercent / 100f ;
			}
		}

		public float OrbStrongerPerEnhanceLevel
		{
			get
			{
				// Reads the same value as GlyphEnhancePerLevel but returns it as a fraction
				// instead of the raw percent.
				return Data.Constant.GlyphEnhancePerLevel / 100f;
			}
		}

		/// <summary>
		/// Builds a new list on each call; any reward that DataObject&lt;ItemData&gt;.Create
		/// returns as null is left out, so the result can be shorter than JourneyCompleteRewards.
		/// </summary>
		public List<GearItem> GetCompleteAllJourneysRewards()
		{
			var items = new List<GearItem>();
			for (int i = 0; i < Data.JourneyCompleteRewards.Count; i++)
			{
				var item = DataObject<ItemData>.Create<GearItem>(Data.JourneyCompleteRewards[i]);
				if (item != null)
				{
					items.Add(item);
				}
			}
			return items;
		}

		public int WatchAdsDailyLimit
		{
			get { return Data.WatchAds.DailyLimit; }
		}

		public int WatchAdsPremiumPerViewed
		{
			get { return Data.WatchAds.PremiumPerViewed; }
		}

		public int WatchAdsJourneyTimeLimit
		{
			get { return Data.WatchAds.WatchAdsJourneytTimeLimit; }
		}

		public int WatchAdsJourneyShortenMinutes
		{
			// Adds the extra minutes only while the Basic subscription is active at call time; for
			// example, a base of 10 and an extra of 5 give 15 with the subscription and 10 without
			// it.
			get { return Data.WatchAds.WatchAdsJourneyShortenMin + (GameMaster.World.Subscriptions.IsSubscriptionActive(SubscriptionType.Basic) ?  Data.WatchAds.Ars1WatchAdsJourneyShortenMin : 0); }
		}

		public int WatchAdsBankBonusLimit
		{
			get { return Data.WatchAds.WatchAdsBankBonusLimit; }
		}

		public int WatchAdsBankGoldBonusPer
		{
			get { return Data.WatchAds.WatchAdsBankGoldBonusPer; }
		}

		public int WatchAdsSpinLimit
		{
			get { return Data.WatchAds.WatchAdsSpinLimit; }
		}

		/// <summary>
		/// Maps Collection1 to index 0 and Collection2 to index 1. Any other type, or an index past
		/// the configured collections, gives null, and the callers below turn that into 0 or
		/// StatType.Unknown.
		/// </summary>
		ConfigData.Collection GetCollection(CollectionsType type)
		{
			int index;
			switch (type)
			{
				case CollectionsType.Collection1:
					index = 0;
					break;
				case CollectionsType.Collection2:
					index = 1;
					break;
				default:
					index = -1;
					break;
			}

			if (index < 0 || index >= Data.Collections.Count)
			{
				return null;
			}

			return Data.Collections[index];
		}

		public GearItem.StatType GetCollectionSlotType(CollectionsType type, int slotNumber)
		{
			// slotNumber is 1-based, so slot 1 reads SlotTypes[0]; slot 0 or a slot past the list
			// gives Unknown.
			var index = slotNumber - 1;
			var definition = GetCollection(type);
			if (definition == null || index < 0 || index >= definition.SlotTypes.Count)
			{
				return GearItem.StatType.Unknown;
			}

			return definition.SlotTypes[index];
		}

		public int GetCollectionUnlockCost(CollectionsType type)
		{
			var definition = GetCollection(type);
			return definition == null ? 0 : definition.UnlockCost;
		}

		public int GetCollectionUpgradeCost(CollectionsType type)
		{
			var definition = GetCollection(type);
			return definition == null ? 0 : definition.UpgradeCost;
		}

		public uint GetCollectionCurrencyTemplateID(CollectionsType type)
		{
			var definition = GetCollection(type);
			return definition == null ? 0 : definition.CurrencyTemplateID;
		}

		/// <summary>
		/// The unlock level is the attached feature's unlock level plus NextSlotUnlockLevelDiff for
		/// each slot after the first; for example, a feature level of 20 with a diff of 5 gives 30
		/// for slot 3. A missing collection gives 0.
		/// </summary>
		public int GetCollectionSlotUnlockLevel(CollectionsType type, int slotNumber)
		{
			var attachedFeature = FeaturesUnlock.TypeFromCollection(type);
			var definition = GetCollection(type);
			if (definition == null)
			{
				return 0;
			}

			var deltaLevel = definition.NextSlotUnlockLevelDiff * (slotNumber - 1);
			return GameMaster.World.FeaturesUnlock.UnlockLevel(attachedFeature) + deltaLevel;
		}

		public int GetExtendInventoryPrice()
		{
			// Works out how many extensions have been bought from the current gear inventory size,
			// using integer division and a floor of 0; for example, a start size of 50, 10 slots
			// per extension and a current size of 80 give 3.
			int extendCounter = Math.Max(0, (((GameMaster.Hero.Stats.MaxInventorySize(InventoryType.Gear) - ConstantStartInventorySize) / ConstantExtendInventorySlots)));
			// All four modifiers a, b, c and d are indexed below, so fewer than four logs an error
			// and the price is 0.
			if (Data.Price.BagExtendModyfiers.Count < 4)
			{
				Log.Message(MessageType.Error, "Not enough parameters to calculate bag extend price");
				return 0;
			}
			var a = Data.Price.BagExtendModyfiers[0];
			var b = Data.Price.BagExtendModyfiers[1];
			var c = Data.Price.BagExtendModyfiers[2];
			var d = Data.Price.BagExtendModyfiers[3];
			// The raw price a + counter^b + counter*c is rounded to a multiple of d; for example,
			// a=100, b=2, c=10, d=50 and a counter of 3 give 139, then 139/50 = 2.78, which rounds
			// to 3, for a price of 150.
			return GMath.Round(d * GMath.Round((a + (float)Math.Pow(extendCounter, b) + extendCounter * c) / d));
		}

		public int GetJourneyFinishNowPrice(int secondsLeft)
		{
			var factorA = Data.Price.JourneyFinishFactorA;
			var factorB = Data.Price.JourneyFinishFactorB;
			var factorC = Data.Price.JourneyFinishFactorC;
			var factorD = Data.Price.JourneyFinishFactorD;
			var factorE = Data.Price.JourneyFinishFactorE;

			// Divides the remaining seconds by 20 and rounds the result; for example, 600 seconds
			// gives a minLeft of 30.
			var minLeft = GMath.Round(secondsLeft / 20f);

			// Splits minLeft into three tiers: the first D units are charged at factor C, the next
			// E units at factor B, and everything past D+E at factor A. For example, with D=10,
			// E=20 and minLeft=50, the top tier is 20, the middle tier is 50-20-10 = 20, and the
			// rest is 10, for a price of 20A + 20B + 10C.
			return GMath.Round(factorA * Mathf.Max(0, minLeft - (factorD + factorE)) + factorB * Mathf.Max(0, minLeft - Mathf.Max(0, minLeft - (factorD + factorE)) - factorD) + factorC * (minLeft - Mathf.Max(0, minLeft - Mathf.Max(0, minLeft - (factorD + factorE)) - factorD) - Mathf.Max(0, minLeft - (factorD + factorE))));
		}

		public int GetJourneysReloadPremiumPrice()
		{
			var done = GameMaster.Hero.Stats.JourneyReloadsDone;
			if (Data.Price.JourneyReloadsPremium.Count <= 0)
			{
				Log.Message(MessageType.Warning, "can't get parsed prices for journey reload times count is 0");
				return 0;
			}
			// The reload count is clamped to the last entry, so every reload past the end of the
			// list costs the final listed price.
			return Data.Price.JourneyReloadsPremium[Math.Max(0, Math.Min(done, Data.Price.JourneyReloadsPremium.Count - 1))];
		}

		public int GetShopReloadPrice(ShopType type)
		{
			int done;
			// Only the item shop has a tracked reload count; every other shop type logs an error
			// and returns 0.
			if (type != ShopType.Item)
			{
				Log.Message(MessageType.Error, "Can't get shop reloads done amount for shop type: " + type);
				return 0;
			}

			done = GameMaster.Hero.Stats.ItemShopReloadsDone;
			if (Data.Price.ShopReloadsModyfiers.Count < 2)
			{
				Log.Message(MessageType.Error, "Not enough parameters to calculate shop reloads price");
				return 0;
			}
			var a = Data.Price.ShopReloadsModyfiers[0];
			var b = Data.Price.ShopReloadsModyfiers[1];
			// The price grows linearly with reloads done; for example, a=10, b=5 and 2 reloads
			// give 20.
			return GMath.Round(a + done * b);
		}

		public int GetBattleStageCapResetPrice(int locationId, int stageNumber, BattleDifficulty difficulty)
		{
			// An unknown location returns 0 without logging, while a missing stage below logs a
			// warning first.
			var location = GameMaster.World.BattleLocations.GetLocationById(locationId);
			if (location == null)
			{
				return 0;
			}

			var stage = location.GetStageByNumber(stageNumber);
			if (stage == null)
			{
				Log.Message(MessageType.Warning, "there is no stage with number: ", stageNumber, " in location with id: ", locationId);
				return 0;
			}

			var done = stage.GetDailyLimitResetsDone(difficulty);
			if (Data.Price.StageBattlesDailyLimitsPremium.Count <= 0)
			{
				Log.Message(MessageType.Warning, "can't get parsed prices count is 0");
				return 0;
			}
			// The reset count is clamped to the list, as for journey reloads, so resets past its
			// end repeat the last price.
			return Data.Price.StageBattlesDailyLimitsPremium[Math.Max(0, Math.Min(done, Data.Price.StageBattlesDailyLimitsPremium.Count - 1))];
		}

		/// <summary>
		/// Returns 5 for places above 50, 4 for places 21 to 50, 3 for places 11 to 20, and 2 for
		/// every other place, including 0 and negative values.
		/// </summary>
		public int GetLeagueNumberPlacesPossibleToAttack(int place)
		{
		    if (place > 50)
		    {
		        return 5;
		    }
		    if (place >= 21)
		    {
		        return 4;
		    }
		    if (place >= 11)
		    {
		        return 3;
		    }
		    return 2;
		}

        /// <summary>
        /// Guild settings are read from the "data"/"config"/"guilds" path rather than from the
        /// typed Data, and the members below share this entity.
        /// </summary>
        readonly DataEntity.InterEntity _guilds = new DataEntity.InterEntity(false, "data", "config", "guilds");

        public int GuildCreateGoldCost()
        {
            // Each guild getter reads a single named key under the guild entity; a key that
            // doesn't exist in that data fails here.
            return _guilds.Value<int>(true, "create_cost_gold");
        }

        public int GuildCreateVipRequired()
        {
            return _guilds.Value<int>(true, "create_req_vip");
        }

        public int GuildCreateLevelRequired()
        {
            return _guilds.Value<int>(true, "create_req_lvl");
        }

        public int GuildTributeCurrencyReward()
        {
            return _guilds.Value<int>(true, "academy_tribute_guild_currency");
        }

        public AssetBundleInfo GetUniversalChestGraphicBundle()
        {
            var id = Data.Assets.UniversalChestGraphicID;
            // Resolves the configured chest graphic id to bundle info through
            // GameMaster.Resources, so resources must already be set up.
            return GameMaster.Resources.GetAssetBundleInfo(id);
        }

        public List<GuildsLeagueDefinition> GuildsLeagues
        {
            get
            {
                // Each read builds a fresh child entity and a new list of definitions, so repeated
                // reads return separate objects; callers that need stable instances should keep
                // the result.
                var _leagues = new DataEntity.InterEntity(_guilds, false, "leagues");
                var guildsLeagues = _leagues.GetMyChildren<GuildsLeagueDefinition>(entity => new GuildsLeagueDefinition(entity));
                // Each definition gets the whole list and its own position in it, so MyIndex
                // always matches its index in Leagues.
                for (int i = 0; i < guildsLeagues.Count; ++i)
                {
                    guildsLeagues[i].Leagues = guildsLeagues;
                    guildsLeagues[i].MyIndex = i;

                }
                return guildsLeagues;
            }
        }

    }
}
