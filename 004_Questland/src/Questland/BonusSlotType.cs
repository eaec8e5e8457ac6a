/*
 * Wraps a bonus slot string that names either a gear equip slot or a featured item written as
 * "featured_item_" plus a number. Equip slots are looked up in ServerDictionary with missing-data
 * warnings muted, because featured-item strings never match a slot. A featured item's number is
 * mapped to a template ID from the current battle event.
 */
using Tornelia.Stone;
using System.Linq;

namespace Questland {
    public struct BonusSlotType {
        private const string FEATURED_ITEM_PREFIX = "featured_item_";
        private string _value;

        public BonusSlotType(string value) {
            _value = value;
        }

        public bool IsEquipSlot() {
            return GetEquipSlot() != GearItem.EquipSlot.Unknown;
        }

        public bool IsFeaturedItem() {
            return _value.StartsWith(FEATURED_ITEM_PREFIX);
        }

        /// <summary>
        /// The suffix is a 1-based position among the event's featured items, so "featured_item_2"
        /// takes the TplId of the second entry. A non-featured value, an unparsable suffix or a
        /// position past the end gives -1.
        /// </summary>
        public int GetFeaturedItemID() {
            if (!IsFeaturedItem()) return -1;
            string rawNumber = _value.Substring(FEATURED_ITEM_PREFIX.Length);

            if (!int.TryParse(rawNumber, out int IDResult)) {
                GLog.Warning("Cannot parse featured item ID.",
                    "value: ", _value);

                return -1;
            }

            FeaturedItem[] items =
                GameMaster.World.BattleEvent.EventMultipliers.FeaturedItems.Values.ToArray();

            FeaturedItem item = items.ElementAtOrDefault(IDResult - 1);

            if (item == null) {
                GLog.Warning("Cannot find feature item with given ID",
                    "ID: ", IDResult);

                return -1;
            }

            return (int)item.TplId;
        }

        public GearItem.EquipSlot GetEquipSlot() {
            if (string.IsNullOrEmpty(_value)) return GearItem.EquipSlot.Unknown;

            // We do not want to flood players with missing entity errors
            // since slot type will not be found for featured items.
            bool prevState = ServerDictionary.WarnAboutMissingData;

            try {
                ServerDictionary.WarnAboutMissingData = false;
                return ServerDictionary.GearSlot(_value);
            }
            finally {
                ServerDictionary.WarnAboutMissingData = prevState;
            }
        }
    }
}
