/*
 * Stable in-place insertion sort for any IList, ordered by a caller-supplied comparison; a null
 * list or null comparison returns without changing anything.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Stone.Utils
{
    public static class Sort
    {
        public static void InsertionSort<T>(this IList<T> list, Comparison<T> comparison)
        {
            if (list == null || comparison == null)
            {
                return;
            }

            int count = list.Count;
            for (int j = 1; j < count; j++)
            {
                var key = list[j];

                int i = j - 1;
                // Strict > 0 stops at equal keys, so equal elements keep their original order.
                for (; i >= 0 && comparison(list[i], key) > 0; i--)
                {
                    list[i + 1] = list[i];
                }
                list[i + 1] = key;
            }
        }
    }
}
