/*
 * Serializable container that wraps one list of item records, created empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    [System.Serializable]
    public class ItemsData
    {
        public readonly List<ItemData> Items = new List<ItemData>();
    }
}
