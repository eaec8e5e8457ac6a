/*
 * Refreshes which premium store offers the hero can see. Before a batch, every product in
 * World.PremiumStore is marked unavailable. Each list entry then finds a product by its id and
 * marks it available with a timestamp, duration and optional name and discount. After the batch,
 * SpecialOffersChanged is raised and flash-sale graphics are downloaded.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroAvailableProductsParser : Parser<PremiumStoreProduct, PremiumStoreProductData>
    {
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.SpecialOffersChanged);
            GameMaster.World.PremiumStore.DownloadFlashSalesGraphics();
        }

        protected override MultiDataContainer<PremiumStoreProduct, PremiumStoreProductData> GetMultipleContainer()
        {
            return GameMaster.World.PremiumStore;
        }

        protected override void BeforParseMultiple()
        {
            // Because everything is cleared first, any product missing from this batch stays
            // unavailable.
            GameMaster.World.PremiumStore.MakeAllUnavailable();
        }

        protected override PremiumStoreProduct GetTargetObject(List<object> data)
        {
            var productId = 0;
            
            // Returns null when the first element cannot be read as an int.
            if (TryParseFromList(0, data, ref productId))
                return GameMaster.World.PremiumStore.GetProductWithID(productId);
            
            return null;
        }

        protected override void ParseData(Dictionary<string, object> data, PremiumStoreProductData storage)
        {
        }

        protected override void ParseData(List<object> data, PremiumStoreProductData storage)
        {
            storage.IsAvailable = true;
            // The update time is recorded here, together with DurationSec below, for this product
            // entry.
            storage.UpdateTimestamp = Timer.Timestamp();

            TryParseFromList(0, data, ref storage.ID);  // id pay_page
            TryParseFromList(1, data, ref storage.DurationSec); // duration_sec

            var name = string.Empty;
            var discount = string.Empty;

            TryParseFromList(2, data, ref name);    // Имя
            TryParseFromList(3, data, ref discount);    // скидка

            // An empty or missing name or discount leaves the stored value in place, so an entry
            // like [10, 3600] keeps the earlier Name2 and Discount.
            if (!string.IsNullOrEmpty(name))
            {
                storage.Name2 = name;
            }

            if (!string.IsNullOrEmpty(discount))
            {
                storage.Discount = discount;
            }
        }
    }
}
