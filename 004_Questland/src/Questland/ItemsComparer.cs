/*
 * Adapts GearItem.CompareTo to IComparer, so lists of gear can be sorted with one fixed
 * InventorySort mode.
 */
using System.Collections.Generic;

namespace Questland
{
    public class ItemsComparer : IComparer<GearItem>
    {
        private readonly InventorySort _sortType;

        public ItemsComparer(InventorySort sortType)
        {
            _sortType = sortType;
        }

        public int Compare(GearItem x, GearItem y)
        {
            return x.CompareTo(y, _sortType);
        }
    }


}
