/*
 * Builds barter shop records from server dictionaries, each with a list of tabs, a currency and a
 * list of offers that may carry price thresholds. GetTargetObject looks a shop up by id in
 * GameMaster.World.BarterShops, or creates and registers one. ParseData then refills that shop's
 * data. NotifyFinished queues a badge refresh for the next frame. The currency and the offer items
 * are read through one shared TemplateRewardParser.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BarterShopParser : Parser<BarterShop, BarterShopData>
    {
        private const string TAG_SHOP_ID = "id";
        private const string TAG_SHOP_START_TS = "start_ts";
        private const string TAG_SHOP_END_TS = "end_ts";
        private const string TAG_SHOP_TABS = "tabs";
        private const string TAG_SHOP_SHOW_TIMER = "show_timer";
        private const string TAG_SHOP_KIND = "kind";
        private const string TAG_SHOP_CURRENCY = "currency";
        private const string TAG_SHOP_OFFER = "offer";
        private const string TAG_SHOP_TOP_BAR = "topbar";

        private const string TAG_SHOP_OFFER_ID = "id";
        private const string TAG_SHOP_OFFER_ITEM = "item";
        private const string TAG_SHOP_OFFER_PRICE = "price";
        private const string TAG_SHOP_OFFER_ORDER = "order";
        private const string TAG_SHOP_OFFER_TAB = "tab";
        private const string TAG_SHOP_OFFER_REQ_LVL = "req_lvl";
        private const string TAG_SHOP_OFFER_BUY_LIMIT = "buy_limit";
        private const string TAG_SHOP_OFFER_IS_DAILY_LIMIT = "is_daily_limit";
        private const string TAG_SHOP_OFFER_BUY_LIMIT_DAILY = "buy_limit_daily";
        private const string TAG_SHOP_OFFER_CURRENCY = "currency";
        private const string TAG_SHOP_OFFER_THRESHOLDS = "item_thresholds";

        /// <summary>
        /// This one instance is reused for the shop currency and for every offer item.
        /// </summary>
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        /// <summary>
        /// If the id key can't be parsed, id stays 0 and the lookup is skipped, so a new shop with
        /// ID 0 is created and added. If GetShop finds nothing for a parsed id, a new shop with
        /// that id is registered, and a later response with the same id then updates that shop.
        /// </summary>
        protected override BarterShop GetTargetObject(Dictionary<string, object> data)
        {
            BarterShop shop = null;
            int id = 0;

            if (TryParseType(TAG_SHOP_ID, data, ref id))
            {
                shop = GameMaster.World.BarterShops.GetShop(id);
            }

            if (shop == null)
            {
                shop = BarterShop.Create<BarterShop>(new BarterShopData());
                shop.Data.ID = id;
                GameMaster.World.BarterShops.AddObject(shop);
            }

            return shop;
        }

        public override void NotifyFinished()
        {
            // Unlike BankParser, this uses RiseNextFrame rather than Rise.
            GameMaster.Events.RiseNextFrame(GameEventType.RefreshBarterShopBadge);
        }

        protected override void ParseData(Dictionary<string, object> data, BarterShopData storage)
        {
            TryParseType(TAG_SHOP_ID, data, ref storage.ID);
            TryParseType(TAG_SHOP_START_TS, data, ref storage.StartTimeStamp);
            TryParseType(TAG_SHOP_END_TS, data, ref storage.EndTimeStamp);
            TryParseType(TAG_SHOP_SHOW_TIMER, data, ref storage.ShowTimer);
            TryParseEnum(TAG_SHOP_KIND, data, ref storage.Type, ServerDictionary.GetBarterShopType);
            TryParseType(TAG_SHOP_TOP_BAR, data, ref storage.TopBarGraphicID);

            // Tabs and offers are cleared before they are refilled, so each parse replaces them
            // rather than appending to them. The scalar fields above are only overwritten.
            storage.Tabs.Clear();
            storage.Offers.Clear();

            List<object> tabsList = ConvertToList(TAG_SHOP_TABS, data);
            if (tabsList != null)
            {
                for (int i = 0; i < tabsList.Count; i++)
                {
                    // Each tab entry is cast directly to string; an entry of any other type throws
                    // InvalidCastException.
                    storage.Tabs.Add((string)tabsList[i]);
                }
            }

            // The result of ConvertToList goes to ParseItem as it is, even when it is null.
            storage.Currency = _templateRewardParser.ParseItem(ConvertToList(TAG_SHOP_CURRENCY, data));

            List<object> fetchedOffers = ConvertToList(TAG_SHOP_OFFER, data);
            if (fetchedOffers != null)
            {
                for (int i = 0; i < fetchedOffers.Count; i++)
                {
                    Dictionary<string, object> offerData = fetchedOffers[i] as Dictionary<string, object>;
                    // A new offer object is made for each entry, so no offer shares state with one
                    // from an earlier parse.
                    BarterShopData.BarterShopOfferData offer = new BarterShopData.BarterShopOfferData();

                    TryParseType(TAG_SHOP_OFFER_ID, offerData, ref offer.ID);
                    offer.Item = _templateRewardParser.ParseItem(ConvertToList(TAG_SHOP_OFFER_ITEM, offerData));
                    TryParseType(TAG_SHOP_OFFER_PRICE, offerData, ref offer.Price);
                    TryParseType(TAG_SHOP_OFFER_ORDER, offerData, ref offer.Order);
                    TryParseType(TAG_SHOP_OFFER_TAB, offerData, ref offer.Tab);
                    TryParseType(TAG_SHOP_OFFER_REQ_LVL, offerData, ref offer.RequiredLevel);
                    TryParseType(TAG_SHOP_OFFER_BUY_LIMIT, offerData, ref offer.BuyLimit);
                    TryParseType(TAG_SHOP_OFFER_BUY_LIMIT_DAILY, offerData, ref offer.BuyLimitDaily);
                    TryParseType(TAG_SHOP_OFFER_IS_DAILY_LIMIT, offerData, ref offer.IsLimitedDaily);
                    TryParseType(TAG_SHOP_OFFER_CURRENCY, offerData, ref offer.CurrencyTemplateID);

                    // Thresholds are optional; if an offer has no item_thresholds list, this loop
                    // adds none.
                    var thresholdList = ConvertToList(TAG_SHOP_OFFER_THRESHOLDS, offerData);
                    if (thresholdList != null)
                    {
                        for (int j = 0; j < thresholdList.Count; ++j)
                        {
                            BarterShopData.BarterShopOfferData.Threshold threshold = new BarterShopData.BarterShopOfferData.Threshold();
                            // Each threshold is a positional tuple: index 0 is the item id, 1 the
                            // amount, 2 the price and 3 the limit. For example, [12, 50, 300, 2]
                            // gives ItemID 12, Amount 50, Price 300 and Limit 2.
                            List<object> thresholdTuple = thresholdList[j] as List<object>;

                            TryParseFromList(0, thresholdTuple, ref threshold.ItemID);
                            TryParseFromList(1, thresholdTuple, ref threshold.Amount);
                            TryParseFromList(2, thresholdTuple, ref threshold.Price);
                            TryParseFromList(3, thresholdTuple, ref threshold.Limit);

                            offer.Thresholds.Add(threshold);
                        }
                    }

                    // Offers are added in the server's list order; Order is stored but is not used
                    // for sorting here.
                    storage.Offers.Add(offer);
                }
            }
        }

        protected override MultiDataContainer<BarterShop, BarterShopData> GetMultipleContainer()
        {
            return GameMaster.World.BarterShops;
        }
    }
}
