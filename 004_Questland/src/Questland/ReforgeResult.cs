
/*
 * Reads an item's stat values from before and after a reforge out of the result data, by stat
 * type. A stat missing from either table is logged as a warning and read as 0.
 */
namespace Questland
{
	using Tornelia.Stone.Network;

	public class ReforgeResult : DataObject<ReforgeResultData>
	{
        public int GetStatBeforeReforge(GearItem.StatType statType)
        {
            int value = 0;
            if (Data.StatsBeforeReforge.TryGetValue(statType, out value))
                return value;

            Log.Message(MessageType.Warning, $"Stats before reforge doesn't contain stat type: {statType}");
            return 0;
        }

        public int GetStatAfterReforge(GearItem.StatType statType)
        {
            int value = 0;
            if (Data.StatsAfterReforge.TryGetValue(statType, out value))
                return value;

            Log.Message(MessageType.Warning, $"Stats after reforge doesn't contain stat type: {statType}");
            return 0;
        }
    }
}
