/*
 * Builds premium store products from server records and stores them in the world's premium store
 * container. BeforParseMultiple empties that store, so a list of records replaces the earlier
 * offers rather than merging with them. For each record, ParseData resets the reward lists and
 * reads the scalar fields. It then reads the item rewards, the main reward pair, the bold reward
 * pairs and an optional flash sale block. NotifyFinished raises the special offers event and asks
 * the store to download flash sale graphics.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;
using UnityEngine;


namespace Questland
{
	public class PremiumStoreProductParser : Parser<PremiumStoreProduct, PremiumStoreProductData>
	{
		/// <summary>
		/// Keys looked up in each product's server dictionary.
		/// </summary>
		private const string TAG_ID = "id";
		private const string TAG_SUB_ID = "sub_id";
		private const string TAG_PRODUCT_ID = "product_id";
		private const string TAG_SALE = "sale";
		private const string TAG_NAME = "name";
		private const string TAG_PREMIUM = "premium";
		private const string TAG_GOLD = "gold";
		private const string TAG_ENERGY = "energy";
		private const string TAG_ITEMS = "items";
		private const string TAG_NAME_1 = "name1";
		private const string TAG_NAME_2 = "name2";
		private const string TAG_IMAGE_1 = "image1";
		/// <summary>
		/// Discount is read from the "discount2" key.
		/// </summary>
		private const string TAG_DISCOUNT = "discount2";
		private const string TAG_MAIN = "main";
		private const string TAG_BOLD = "bold";
		private const string TAG_FLASH_SALE = "flash_sale";
		private const string TAG_FS_REGULAR_PRODUCT = "regular_price_product";
		private const string TAG_FS_REGULAR_PRODUCT_SUB_ID = "regular_price_product_subid";
		private const string TAG_FS_REQ_LEVEL_MIN = "req_level_min";
		private const string TAG_FS_REQ_LEVEL_MAX = "req_level_max";
		private const string TAG_FS_START_TIME = "start";
		private const string TAG_FS_END_TIME = "end";
		private const string TAG_FS_BG_CHANGE_TIME = "bg_change_time";
		private const string TAG_FS_ICON = "icon";
		private const string TAG_PRIORITY = "prio";
		private const string TAG_SHOW_ON_LIST = "show_on_list";
		private const string TAG_GROUP = "group";
		private const string TAG_ROTATOR = "rotator";
		
		/// <summary>
		/// Turns the "items" list into reward entries for Items.
		/// </summary>
		private readonly TemplateRewardParser _itemParser = new TemplateRewardParser();
		
		public override void NotifyFinished()
		{
			GameMaster.Events.Rise(GameEventType.SpecialOffersChanged);
			GameMaster.World.PremiumStore.DownloadFlashSalesGraphics();
		}
		
		/// <summary>
		/// Parsed products land in the same premium store object that BeforParseMultiple cleans.
		/// </summary>
		protected override MultiDataContainer<PremiumStoreProduct, PremiumStoreProductData> GetMultipleContainer()
		{
			return GameMaster.World.PremiumStore;
		}
		
		protected override void ParseData(Dictionary<string, object> data, PremiumStoreProductData storage)
		{
			// Items and BoldRewards are only appended to below, so without clearing them a second
			// parse into the same storage would duplicate every reward.
			storage.Items.Clear();
			storage.BoldRewards.Clear();
			storage.UpdateTimestamp = Timer.Timestamp();
			
			TryParseType(TAG_ID, data, ref storage.ID);
			TryParseType(TAG_SUB_ID, data, ref storage.SubID);
			// The "product_id" value is read twice: once mapped through ServerDictionary into
			// Type, and once as the raw value in ProductID.
			TryParseEnum(TAG_PRODUCT_ID, data, ref storage.Type, ServerDictionary.GetPremiumStoreProductType);
			TryParseType(TAG_PRODUCT_ID, data, ref storage.ProductID);
			TryParseEnum(TAG_SALE, data, ref storage.SaleType, ServerDictionary.GetSaleType);
			TryParseType(TAG_NAME, data, ref storage.Name);
			TryParseType(TAG_PREMIUM, data, ref storage.PremiumAmount);
			TryParseType(TAG_GOLD, data, ref storage.GoldAmount);
			TryParseType(TAG_ENERGY, data, ref storage.EnergyAmount);
			
			TryParseType(TAG_NAME_1, data, ref storage.Name1);
			TryParseType(TAG_NAME_2, data, ref storage.Name2);
			TryParseType(TAG_IMAGE_1, data, ref storage.Image1);
			TryParseType(TAG_DISCOUNT, data, ref storage.Discount);
			TryParseType(TAG_PRIORITY, data, ref storage.Priority);
			TryParseType(TAG_SHOW_ON_LIST, data, ref storage.ShowOnList);
			TryParseType(TAG_GROUP, data, ref storage.Group);
			TryParseType(TAG_ROTATOR, data, ref storage.Rotator);
			
			// Items is optional; when the key is absent, Items stays empty after the clear above.
			List<object> itemsData = ConvertToList(TAG_ITEMS, data);
			if(itemsData != null)
			{
				storage.Items.AddRange(_itemParser.ParseMultipleItems(itemsData, true));
			}
			
			// "main" is a two-element list of reward type and index. When it is absent, MainReward
			// keeps whatever it held before.
			List<object> mainData = ConvertToList(TAG_MAIN, data);
			if(mainData != null)
			{
				var reward = new PremiumStoreProduct.OfferReward();
				TryParseEnumFromList(0, mainData, ref reward.RewardType, ServerDictionary.GetOfferRewardType);
				TryParseFromList(1, mainData, ref reward.Index);
				storage.MainReward = reward;
			}
			
			// "bold" is a list of such pairs; for example, two inner lists produce two OfferReward
			// entries in BoldRewards, in the same order.
			List<object> boldData = ConvertToList(TAG_BOLD, data);
			if (boldData != null)
			{
				for (int i = 0; i < boldData.Count; i++)
				{
					var reward = new PremiumStoreProduct.OfferReward();
					var element = boldData[i] as List<object>;
					TryParseEnumFromList(0, element, ref reward.RewardType, ServerDictionary.GetOfferRewardType);
					TryParseFromList(1, element, ref reward.Index);
					storage.BoldRewards.Add(reward);
				}
			}
			
			// SaleData is nulled first, so a product whose record no longer has a flash_sale block
			// loses its old sale data.
			storage.SaleData = null;
			Dictionary<string, object> saleData = ConvertToDict(TAG_FLASH_SALE, data);
			if (saleData != null)
			{
				storage.SaleData = new PremiumStoreProductData.FlashSaleData();
				// As with product_id, "regular_price_product" is read both as a mapped type and as
				// a raw ID.
				TryParseEnum(TAG_FS_REGULAR_PRODUCT, saleData, ref storage.SaleData.RegularProductType, ServerDictionary.GetPremiumStoreProductType);
				TryParseType(TAG_FS_REGULAR_PRODUCT, saleData, ref storage.SaleData.RegularProductID);
				TryParseType(TAG_FS_REGULAR_PRODUCT_SUB_ID, saleData, ref storage.SaleData.RegularProductSubID);
				TryParseType(TAG_FS_REQ_LEVEL_MIN, saleData, ref storage.SaleData.ReqLevelMin);
				TryParseType(TAG_FS_REQ_LEVEL_MAX, saleData, ref storage.SaleData.ReqLevelMax);
				TryParseType(TAG_FS_ICON, saleData, ref storage.SaleData.IconID);
				
				TryParseType(TAG_FS_START_TIME, saleData, ref storage.SaleData.StartTime);
				TryParseType(TAG_FS_END_TIME, saleData, ref storage.SaleData.EndTime);
				
				// If bg_change_time is missing or cannot be parsed, 3600 is used instead.
				long changeTime = 0;
				if (!TryParseType(TAG_FS_BG_CHANGE_TIME, saleData, ref changeTime))
				{
					changeTime = 3600;
				}
				storage.SaleData.ChangeToSpecialBgTime = changeTime;
			}
			
			// NewItems is set on every parsed record.
			storage.NewItems = true;
		}
		
		protected override void BeforParseMultiple()
		{
			GameMaster.World.PremiumStore.Clean();
		}
	}
}
