/*
 * Describes one spin type: its premium and gold price lists indexed per spin, its slots, and a
 * preview of event spin items. GetSpinPrice turns an index into a Currency and falls back to the
 * last listed price when both lookups give 0. Slot wraps each slot's data, resolving its graphics
 * bundle and making a gear item from its template.
 */
using System.Collections.Generic;
using Tornelia.Stone.Resources;

namespace Questland
{
    using Tornelia.Stone.Network;
    using Tornelia.Stone.Extensions;

    public class SpinInfo : DataObject<SpinInfoData>
    {
        public readonly SpinPreview EventSpinPreview = new SpinPreview();

        public SpinType SpinType
        {
            get { return Data.SpinType; }
        }

        uint GetPremiumPrice(int index)
        {
            if (index < Data.PricesPremium.Count && index >= 0)
                return Data.PricesPremium[index];

            return 0;
        }

        uint GetGoldPrice(int index)
        {
            if (index < Data.PricesGold.Count && index >= 0)
                return Data.PricesGold[index];

            return 0;
        }

        public Currency GetSpinPrice(int index)
        {
            uint premium = GetPremiumPrice(index);
            uint basic = GetGoldPrice(index);

            // Out-of-range indices read as 0. With premium [5, 10], gold [100, 200] and index 4,
            // the price becomes 10 premium and 0 gold; the last gold price is used only when the
            // last premium price is 0.
            if (premium == 0 && basic == 0)
            {
                if (Data.PricesPremium.Count == 0 && Data.PricesGold.Count == 0)
                    return null;

                premium = Data.PricesPremium[Data.PricesPremium.Count - 1];

                if (premium == 0)
                    basic = Data.PricesGold[Data.PricesGold.Count - 1];
            }

            return new Currency((int)basic, (int)premium);
        }

        public List<Slot> Slots
        {
            get
            {
                // Each read builds new Slot wrappers, one per slot, in data order.
                var slots = new List<Slot>();

                for (var i = 0; i < Data.Slots.Count; i++)
                    slots.Add(DataObject<SpinInfoData.SlotData>.Create<Slot>(Data.Slots[i]));
                  
                return slots;
            }
        }

        public Slot GetSlot(int i)
        {
            // An index at or past the slot count gives null.
            return i >= Data.Slots.Count ? null : DataObject<SpinInfoData.SlotData>.Create<Slot>(Data.Slots[i]);
        }

        public static bool IsEventSpin(SpinType type)
        {
            return type == SpinType.Event ||
                   type == SpinType.Event1 ||
                   type == SpinType.Event2 ||
                   type == SpinType.Event3 ||
                   type == SpinType.Event4 ||
                   type == SpinType.Event5;
        }

        public class Slot : DataObject<SpinInfoData.SlotData>
        {
            public int Number
            {
                get { return Data.Number; }
            }

            public int Amount
            {
                get { return Data.Amount; }
            }

            public AssetBundleInfo Url
            {
                get { return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID); }
            }

            public GearItem Item
            {
                // A template ID of 0 or below means no item; otherwise each read makes a new item
                // with the slot's amount.
                get { return Data.TemplateID > 0 ? GearItem.CreateItem(Data.TemplateID, Data.Amount) : null;  }
            }
        }
    }
}
