/*
 * Parses chest shop entries (prices, texts, graphics, icon items and optional drop rates) into
 * ChestData. GetTargetObject finds an existing chest by id in the chest shop. NotifyFinished adds
 * that chest to the shop and always raises NewChests.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class ChestParser : Parser<Chest, ChestData>
    {
        protected const string TAG_CHEST_ID = "id";
        protected const string TAG_CHEST_NAME = "name";
        protected const string TAG_CHEST_KIND = "kind";
        protected const string TAG_CHEST_PRICE_GOLD = "price_";
        protected const string TAG_CHEST_PRICE_PREMIUM = "price_premium";
        protected const string TAG_CHEST_PRICE_PREMIUM_X10 = "price_premium_x10";
        protected const string TAG_CHEST_ICONS = "event_icons";
        protected const string TAG_CHEST_TEXT_1 = "event_text1";
        protected const string TAG_CHEST_TEXT_2 = "event_text2";
        protected const string TAG_CHEST_JUMPING_BUNDLE =  "jumping_asset_id";
        protected const string TAG_CHEST_ROLL_BUNDLE =  "chest_roll_asset_id";
        protected const string TAG_LEGENDARY_CHEST_ROLL_BUNDLE =  "leg_chest_roll_asset_id";
        protected const string TAG_CHEST_ACTIVE = "active";
        protected const string TAG_DROP_RATES = "loot_chances";
        protected const string TAG_DROP_RATES_EXTRAS = "extra";

        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();
        private readonly DropRatesParser _dropRatesParser = new DropRatesParser();

        /// <summary>
        /// Returns null when the "id" key is missing, and otherwise the shop's existing chest with
        /// that id.
        /// </summary>
        protected override Chest GetTargetObject(Dictionary<string, object> data)
        {
            uint chestID = 0;
            return !TryParseType(TAG_CHEST_ID, data, ref chestID)
                ? null
                : GameMaster.World.ChestShop.GetChestById(chestID);
        }

        protected override void ParseData(Dictionary<string, object> data, ChestData storage)
        {
            // Items is cleared before anything else, so a payload without "event_icons" leaves the
            // chest with no icon items.
            storage.Items.Clear();

            TryParseType(TAG_CHEST_ID, data, ref storage.Id);
            TryParseType(TAG_CHEST_NAME, data, ref storage.Name);
            TryParseEnum(TAG_CHEST_KIND, data, ref storage.Kind, ServerDictionary.GetChestKind);

            TryParseType("price_gold", data, ref storage.PriceBasic);
            TryParseType(TAG_CHEST_PRICE_PREMIUM_X10, data, ref storage.PricePremiumX10);
            TryParseType(TAG_CHEST_PRICE_PREMIUM, data, ref storage.PricePremium);

            TryParseType(TAG_CHEST_ACTIVE, data, ref storage.Active);

            TryParseType(TAG_CHEST_TEXT_1, data, ref storage.Text1);
            TryParseType(TAG_CHEST_TEXT_2, data, ref storage.Text2);
            
            TryParseType(TAG_CHEST_JUMPING_BUNDLE, data, ref storage.JumpingChestGraphicId); 
            
            TryParseType(TAG_CHEST_ROLL_BUNDLE, data, ref storage.ChestRollGraphicId);
            
            TryParseType(TAG_LEGENDARY_CHEST_ROLL_BUNDLE, data, ref storage.LegendaryRollGraphicId);

            // Drop rates are parsed only while the DropRates flag is on. When it is off,
            // storage.DropRates is left untouched.
            if (GameMaster.Flags.DropRates)
                ParseLootChances(data, storage);

            var items = ConvertToList(TAG_CHEST_ICONS, data);
            if (items != null)
            {
                // Icon entries that are not lists, or that the template parser cannot turn into an
                // item, are skipped.
                for (int i = 0; i < items.Count; i++)
                {
                    var itData = items[i] as List<object>;
                    if (itData != null)
                    {
                        var itemOfChest = _templateRewardParser.ParseItem(itData);
                        if (itemOfChest != null)
                            storage.Items.Add(itemOfChest);
                    }
                }

                // NewItems is set whenever an icons list exists, even one that is empty or has no
                // usable entries.
                storage.NewItems = true;
            }
        }

        /// <summary>
        /// Replaces storage.DropRates only when "loot_chances" parses into a DropRates object.
        /// Extra rates are then merged into whatever storage.DropRates holds at that point.
        /// </summary>
        void ParseLootChances(Dictionary<string, object> data, ChestData storage)
        {
            var lootChances = ConvertToDict(TAG_DROP_RATES, data);
            if (lootChances != null)
            {
                var dr = _dropRatesParser.ParseToObject(lootChances) as DropRates;
                if (dr != null)
                    storage.DropRates = dr.Data;
            }

            var lootExtras = ConvertToList(TAG_DROP_RATES_EXTRAS, data);
            // Extras are applied only when the main "loot_chances" dictionary is present as well.
            if (lootChances != null && lootExtras != null)
                _dropRatesParser.ParseExtraDropRates(lootExtras, storage.DropRates);
        }

        public override void NotifyFinished()
        {
            // The chest is added to the shop only when a target was found. NewChests is raised in
            // either case.
            Chest chest = GetTargetObject();

            if (chest != null)
                GameMaster.World.ChestShop.AddObject(chest);

            GameMaster.Events.Rise(GameEventType.NewChests);
        }

        protected override MultiDataContainer<Chest, ChestData> GetMultipleContainer()
        {
            return GameMaster.World.ChestShop;
        }
    }
}
