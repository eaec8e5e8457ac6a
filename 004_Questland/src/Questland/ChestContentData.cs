/*
 * Serializable pairing of a chest id with the items it contains.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
    [Serializable]
    public class ChestContentData
    {
        public int ChestId;
        public readonly List<ItemData> Items = new List<ItemData>();
    }
}
