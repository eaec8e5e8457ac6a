/*
 * A plain holder for a single memory value, MemoryInUse.
 */
using UnityEngine;

namespace Questland
{
    public class MemoryStatsSimple
    {
        public long MemoryInUse;
    }
}
