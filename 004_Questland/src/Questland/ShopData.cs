/*
 * Serializable shop description that holds its type, reload and update timing, its item list, and
 * per-item time windows whose price and limit thresholds sit in two nested classes.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
    [Serializable]
    public class ShopData
    {
        [Serializable]
        public class ItemInfoData
        {
            public double StartTimeStamp;
            public double EndTimeStamp;

            /// <summary>
            /// The list is readonly and created with its instance, so it is never null; callers add
            /// entries to it.
            /// </summary>
            public readonly List<Threshold> Thresholds = new List<Threshold>();
        }

        [Serializable]
        public class Threshold
        {
            public int Price;
            public int Limit;
        }

        public int ReloadTime;
        public ShopType Type;
        public double UpdateTimestamp;

        public bool CacheItemInfos;
        public readonly List<ItemData> Items = new List<ItemData>();
        public readonly List<ItemInfoData> ItemInfos = new List<ItemInfoData>();
    }
}
