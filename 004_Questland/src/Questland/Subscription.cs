/*
 * Reads one subscription definition from a data entity by named keys: display texts, store product
 * id, extra gems on first purchase, the daily gift reward and a list of perk texts. The numeric id
 * is mapped onto SubscriptionType. The product id is turned into a store product type, which is
 * used to fetch the purchasable product.
 */
using Tornelia.Stone;
using System.Collections.Generic;

namespace Questland
{
    public class Subscription
    {
        private readonly DataEntity.InterEntity _interEntity;

        public Subscription(DataEntity.InterEntity entity)
        {
            _interEntity = entity;
        }

        /// <summary>
        /// Builds a child entity at key perks_txt and collects each child's string value, in the
        /// order GetMyChildren visits them.
        /// </summary>
        public List<string> GetPerks()
        {
            var perksEntity = new DataEntity.InterEntity(_interEntity, false, "perks_txt");
            return perksEntity.GetMyChildren(entity => {
                var perk = entity.Value<string>();
                return perk;
            });
        }

        /// <summary>
        /// Wraps the daily_gifts child in a new RewardInfo on each call.
        /// </summary>
        public RewardInfo GetReward()
        {
            var giftEntity = new DataEntity.InterEntity(_interEntity, false, "daily_gifts");
            return new RewardInfo(giftEntity);
        }

        public int GetCountOfExtraGemsOnFirstBuy()
        {
            return _interEntity.Value<int>(false, "first_buy_premium");
        }

        public string TopTxt
        {
            get { return _interEntity.Value<string>(false, "top_txt1"); }
        }

        public string TopTxt2
        {
            get { return _interEntity.Value<string>(false, "top_txt2"); }
        }

        public string ProductId
        {
            get { return _interEntity.Value<string>(false, "product_id"); }
        }

        public int ID
        {
            get { return _interEntity.Value<int>(false, "id"); }
        }

        /// <summary>
        /// Ids below Basic, or at or above Count, map to Unknown; for instance, an id equal to
        /// Count gives Unknown.
        /// </summary>
        public SubscriptionType SubscriptionType
        {
            get
            {
                int id = ID;
                if (id < (int) SubscriptionType.Basic || id >= (int) SubscriptionType.Count)
                {
                    return SubscriptionType.Unknown;
                }

                return (SubscriptionType) id;
            }
        }

        /// <summary>
        /// May return null. The warning is logged only when purchasing is supported, so a missing
        /// product where store purchasing is unavailable produces no log.
        /// </summary>
        public StoreProduct GetProduct()
        {
            var type = ServerDictionary.GetPremiumStoreProductType(ProductId);
            var product = GameMaster.Store.GetProduct(type);

            if (product == null && GameMaster.Store.IsPurchasingSupported)
            {
                GLog.Warning("Didn't found store product for subscription: " + ProductId);
            }

            return product;
        }
    }
}
