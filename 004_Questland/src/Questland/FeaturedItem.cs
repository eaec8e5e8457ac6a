/*
 * Exposes one featured-item entry whose fields are read by position: template id, multiplier,
 * place, start and end timestamps, and description.
 */
using System;
using DataEntity;

namespace Questland
{
    public class FeaturedItem : InfoEntityData, IFeaturedItem
    {

        private const int TAG_FEATURED_ITEM_TPL_ID = 0;
        private const int TAG_FEATURED_ITEM_MULTIPLIER = 1;
        private const int TAG_FEATURED_ITEM_PLACE = 2;
        private const int TAG_FEATURED_ITEM_TIMESTAMP_START = 3;
        private const int TAG_FEATURED_ITEM_TIMESTAMP_END = 4;
        private const int TAG_FEATURED_ITEM_DESCRIPTION = 5;

        private GearItem _cachedGearItem;

        public FeaturedItem(InterEntity entity) : base(entity)
        {
        }

        public uint TplId
        {
            get { return Value<uint>(Entity, false, TAG_FEATURED_ITEM_TPL_ID); }
        }

        /// <summary>
        /// Read as an unsigned whole number, which GetMultiplierValue converts to float.
        /// </summary>
        public uint Multiplier
        {
            get { return Value<uint>(Entity, false, TAG_FEATURED_ITEM_MULTIPLIER); }
        }

        public Place Place
        {
            get
            {
                // A missing place string becomes Place.Unknown without going through
                // ServerDictionary.
                var placeStr = Value<string>(Entity, false, TAG_FEATURED_ITEM_PLACE);

                if (placeStr == null)
                {
                    return Place.Unknown;
                }

                return ServerDictionary.GetPlace(placeStr);

            }
        }

        public double TimestampStart
        {
            get { return Value<double>(Entity, false, TAG_FEATURED_ITEM_TIMESTAMP_START); }
        }

        public double TimestampEnd
        {
            get { return Value<double>(Entity, false, TAG_FEATURED_ITEM_TIMESTAMP_END); }
        }

        public string Description
        {
            get { return Value<string>(Entity, false, TAG_FEATURED_ITEM_DESCRIPTION); }
        }

        public string Name => GetGearItem().Name;

        /// <summary>
        /// Creates the gear item from the template id on first use and keeps it, and Name goes
        /// through this as well.
        /// </summary>
        public GearItem GetGearItem()
        {
            if (_cachedGearItem == null)
            {
                _cachedGearItem = GearItem.CreateItem(TplId);
            }

            return _cachedGearItem;
        }

        /// <summary>
        /// Seconds until the end timestamp, clamped at 0 and rounded up, so 12.3 seconds left gives
        /// 13 and an end in the past gives 0.
        /// </summary>
        public int SecondsLeft()
        {
            var secondsLeft = Math.Max(0, TimestampEnd - Timer.Timestamp());

            return (int) Math.Ceiling(secondsLeft);
        }
    }
}
