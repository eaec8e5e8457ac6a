/*
 * Parses items shown on other heroes' profiles into the world's hero profile item store. Each item
 * is looked up by both its item ID and its owner user ID. A shared UserItemParser fills its
 * fields. When a list of items is parsed, a private container creates each new item and hands it
 * to that store.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroProfileItemsParser : Parser<GearItem, ItemData>
    {
        private const string TAG_ITEM_ID = "id";
        private const string TAG_ITEM_USER_ID = "user_id";

        private readonly UserItemParser _parser = new UserItemParser();
        private readonly FakeContainer _container = new FakeContainer();

        public HeroProfileItemsParser()
        {
        }

        /// <summary>
        /// Either ID stays 0 when its tag is missing, and the lookup still runs with that 0.
        /// </summary>
        protected override GearItem GetTargetObject(Dictionary<string, object> data)
        {
            long itemID = 0;
            long userID = 0;
            TryParseType(TAG_ITEM_ID, data, ref itemID);
            TryParseType(TAG_ITEM_USER_ID, data, ref userID);

            return GameMaster.World.HeroProfileItems.GetItem(itemID, userID);
        }

        protected override void ParseData(Dictionary<string, object> data, ItemData storage)
        {
            // Delegates to the same parser used for the hero's own items, so profile items carry
            // the same fields.
            _parser.ParseToObject(data, storage);
        }

        public override void NotifyFinished()
        {
        }

        protected override MultiDataContainer<GearItem, ItemData> GetMultipleContainer()
        {
            return _container;
        }

        /// <summary>
        /// AreSame always answers false, so no incoming entry is ever matched by data. AddObject
        /// passes every created item straight to the hero profile item store.
        /// </summary>
        private class FakeContainer : MultiDataContainer<GearItem, ItemData>
        {
            public FakeContainer()
            {
            }

            protected override bool AreSame(ItemData a, ItemData b)
            {
                return false;
            }

            protected override GearItem Create(ItemData data)
            {
                return DataObject<ItemData>.Create<GearItem>(data);
            }

            public override void AddObject(GearItem value)
            {
                GameMaster.World.HeroProfileItems.AddItem(value);
            }
        }
    }
}
