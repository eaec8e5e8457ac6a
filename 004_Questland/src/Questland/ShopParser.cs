/*
 * Parses shop listings into the world's Shops container and schedules the next shop reload. For
 * each entry it looks up the shop by type, resets its item infos, stamps the update time, and
 * reads the item list, the per-item time windows and the per-item price thresholds. Thresholds at
 * position i attach to the time-window info at the same position. NotifyFinished registers the
 * target shop, restarts the reload timer from the item shop's ReloadsIn, and raises NewItemsShop
 * on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ShopParser : Parser<Shop, ShopData>
    {
        private const string TAG_SHOP_TYPE = "type";
        private const string TAG_RELOAD_TIME = "reload_time";
        private const string TAG_ITEMS = "items";
        private const string TAG_THRESHOLDS = "thresholds";
        private const string TAG_ITEM_TIME_LIMITS = "time_limits";

        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        protected override Shop GetTargetObject(Dictionary<string, object> data)
        {
            ShopType shopType = ShopType.Unknown;
            // If the type key cannot be parsed, no shop is looked up and null is returned.
            return TryParseEnum(TAG_SHOP_TYPE, data, ref shopType, ServerDictionary.GetShopType) ? GameMaster.World.Shops.GetShopByType(shopType) : null;
        }

        protected override void ParseData(Dictionary<string, object> data, ShopData storage)
        {
            // Item infos are cleared on every parse and rebuilt only when time_limits is present,
            // whereas the item list is kept as it was when items is absent.
            storage.ItemInfos.Clear();
            // The parse time is recorded as the shop's update timestamp.
            storage.UpdateTimestamp = Timer.Timestamp();
            
            TryParseEnum(TAG_SHOP_TYPE, data, ref storage.Type, ServerDictionary.GetShopType);
            TryParseType(TAG_RELOAD_TIME, data, ref storage.ReloadTime);

            List<object> itemsList = ConvertToList(TAG_ITEMS, data);
            if (itemsList != null)
            {
                storage.Items.Clear();
                for (int index = 0; index < itemsList.Count; index++)
                {
                    ItemData itemData = _templateRewardParser.ParseItem(itemsList[index] as List<object>);
                    if (itemData != null)
                    {
                        // Owner holds the 1-based position in the server list, so the third entry
                        // gets 3; entries that fail to parse are skipped but still use up their
                        // index.
                        itemData.Owner = index + 1;
                        // This reads storage.Type, so the type must be parsed above before items
                        // are read.
                        itemData.Origin = GetItemOrigin(storage.Type);
                        storage.Items.Add(itemData);
                    }
                }
            }

            List<object> itemTimeLimitsDataList = ConvertToList(TAG_ITEM_TIME_LIMITS, data);
            if (itemTimeLimitsDataList != null)
            {
                storage.CacheItemInfos = true;
                for (int i = 0; i < itemTimeLimitsDataList.Count; i++)
                {
                    // Each time-limit entry is a list of a start timestamp followed by an end
                    // timestamp; a non-list entry adds no info, which shifts the index pairing
                    // used by the thresholds below.
                    var itemTimeLimitData = itemTimeLimitsDataList[i] as List<object>;
                    var itemInfoData = new ShopData.ItemInfoData();

                    if (itemTimeLimitData != null)
                    {
                        TryParseFromList(0, itemTimeLimitData, ref itemInfoData.StartTimeStamp);
                        TryParseFromList(1, itemTimeLimitData, ref itemInfoData.EndTimeStamp);

                        storage.ItemInfos.Add(itemInfoData);
                    }
                }
            }

            //parsing thresholds
            List<object> priceLimitsDataList = ConvertToList(TAG_THRESHOLDS, data);
            if (priceLimitsDataList != null)
            {
                for (int i = 0; i < priceLimitsDataList.Count; i++)
                {
                    var thresholdsList = priceLimitsDataList[i] as List<object>;
                    if (thresholdsList == null)
                    {
                        continue;
                    }

                    for (int j = 0; j < thresholdsList.Count; j++)
                    {
                        var threshold = new ShopData.Threshold();
                        var priceLimitsData = thresholdsList[j] as List<object>;
                        if (priceLimitsData != null)
                        {
                            // Each threshold is a list of a price followed by a limit.
                            TryParseFromList(0, priceLimitsData, ref threshold.Price);
                            TryParseFromList(1, priceLimitsData, ref threshold.Limit);
                            // Threshold group i goes to ItemInfos[i]; a group with no matching
                            // info, such as when time_limits is absent, is dropped.
                            if (storage.ItemInfos.Count > i)
                            {
                                storage.ItemInfos[i].Thresholds.Add(threshold);
                            }
                        }
                    }
                }
            }
        }

        private static ItemOrigin GetItemOrigin(ShopType shopType)
        {
            switch (shopType)
            {
                // Only item and premium shops give their items an origin; every other shop type
                // gives Unknown.
                case ShopType.Item:
                    return ItemOrigin.ItemShop;
                case ShopType.Premium:
                    return ItemOrigin.PremiumShop;
                default:
                    return ItemOrigin.Unknown;
            }
        }


        protected override MultiDataContainer<Shop, ShopData> GetMultipleContainer()
        {
            return GameMaster.World.Shops;
        }

        public override void NotifyFinished()
        {
            Shop targetObject = GetTargetObject();
            if (targetObject != null)
            {
                GameMaster.World.Shops.AddObject(targetObject);
            }

            Shop itemShop = GameMaster.World.Shops.ItemShop;
            // Without an item shop, the timer is reset with -1; when the timer fires, it requests
            // the shop items again.
            int timerInterval = itemShop != null ? itemShop.ReloadsIn : -1;
            Timer.ResetTimer(TimerType.ShopReload, timerInterval, () => GameMaster.Network.SendRequest(new ShopItemsRequest()));
            GameMaster.Events.RiseNextFrame(GameEventType.NewItemsShop);
        }
    }
}
