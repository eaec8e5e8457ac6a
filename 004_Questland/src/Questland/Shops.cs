/*
 * Holds the shops in a container that matches records to shops by ShopType, and offers typed
 * lookups that return the first shop of a given type.
 */
using Tornelia.Stone.Network;

namespace Questland
{
    public class Shops : MultiDataContainer<Shop, ShopData>
    {
        public Shop ItemShop
        {
            get { return GetShopByType(ShopType.Item); }
        }

        public Shop PremiumShop
        {
            get { return GetShopByType(ShopType.Premium); }
        }

        /// <summary>
        /// Linear scan that returns null when no shop of that type is loaded. ItemShop and
        /// PremiumShop pass that null on.
        /// </summary>
        public Shop GetShopByType(ShopType type)
        {
            for (int i = 0; i < Objects.Count; ++i)
            {
                if (Objects[i].Type == type)
                {
                    return Objects[i];
                }
            }

            return null;
        }

        protected override bool AreSame(ShopData a, ShopData b)
        {
            return a.Type == b.Type;
        }

        protected override Shop Create(ShopData data)
        {
            return DataObject<ShopData>.Create<Shop>(data);
        }
    }
}
