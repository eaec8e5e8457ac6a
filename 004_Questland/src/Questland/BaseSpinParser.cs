/*
 * Reads spin info: a list of slot dictionaries, plus a "prices" section that holds separate
 * premium and gold price lists. Each list is cleared and refilled, so a parse replaces what was
 * there before. Only ParseData is overridden; choosing the target object and the finish
 * notification are left to the Parser base.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BaseSpinParser : Parser<SpinInfo, SpinInfoData>
    {
        private const string TAG_SPIN_SLOTS             = "slots";
        private const string TAG_SPIN_SLOT_AMOUNT       = "amount";
        private const string TAG_SPIN_SLOT_GRAPHIC_URL  = "image_url";
        private const string TAG_SPIN_SLOT_NUMBER       = "no";
        private const string TAG_SPIN_SLOT_TEMPLATE_ID  = "ico";

        private const string TAG_SPIN_PRICES = "prices";
        private const string TAG_SPIN_PRICES_PREMIUM = "premium";
        private const string TAG_SPIN_PRICES_GOLD = "gold";

        protected override void ParseData(Dictionary<string, object> data, SpinInfoData storage)
        {
            // Slots is cleared even when the response has no slots list, so a missing list leaves
            // it empty.
            storage.Slots.Clear();
            List<object> parsedSlots = ConvertToList(TAG_SPIN_SLOTS, data);
            if (parsedSlots != null)
            {
                for (int i = 0, iEnd = parsedSlots.Count; i < iEnd; ++i)
                {
                    Dictionary<string, object> slotData = parsedSlots[i] as Dictionary<string, object>;
                    // Entries that are not dictionaries are skipped, so Slots can end up shorter
                    // than the server's list.
                    if (slotData == null) continue;

                    SpinInfoData.SlotData slot = new SpinInfoData.SlotData();
                    TryParseType(TAG_SPIN_SLOT_AMOUNT, slotData, ref slot.Amount);
                    TryParseType(TAG_SPIN_SLOT_NUMBER, slotData, ref slot.Number);
                    // The image_url value is stored in GraphicsID, and the "ico" value in
                    // TemplateID.
                    TryParseType(TAG_SPIN_SLOT_GRAPHIC_URL, slotData, ref slot.GraphicsID);
                    TryParseType(TAG_SPIN_SLOT_TEMPLATE_ID, slotData, ref slot.TemplateID);
                    storage.Slots.Add(slot);
                }
            }

            // The price lists are cleared only when a prices section is present; without one, the
            // old prices stay.
            Dictionary<string, object> prices = ConvertToDict(TAG_SPIN_PRICES, data);
            if (prices != null)
            {
                storage.PricesPremium.Clear();
                List<object> pricesPremium = ConvertToList(TAG_SPIN_PRICES_PREMIUM, prices);
                if (pricesPremium != null)
                {
                    for (int i = 0, iEnd = pricesPremium.Count; i < iEnd; ++i)
                    {
                        // Each price starts at 0 and is added whether or not it parses. If
                        // TryParseFromList leaves it unset, 0 is added, which keeps each index in
                        // line with the server's list.
                        uint price = 0;
                        TryParseFromList(i, pricesPremium, ref price);
                        storage.PricesPremium.Add(price);
                    }
                }

                storage.PricesGold.Clear();
                List<object> pricesGold = ConvertToList(TAG_SPIN_PRICES_GOLD, prices);
                if (pricesGold != null)
                {
                    for (int i = 0, iEnd = pricesGold.Count; i < iEnd; ++i)
                    {
                        // Gold prices follow the same rule: an entry that doesn't set price adds 0
                        // at its position.
                        uint price = 0;
                        TryParseFromList(i, pricesGold, ref price);
                        storage.PricesGold.Add(price);
                    }
                }
            }
        }
    }
}
