/*
 * Turns a reforge response into a ReforgeResult holding the reforge count and the item stats
 * before and after. It then raises ReforgeResult with that result. ParseData builds the result and
 * NotifyFinished publishes and clears it, so for each response they must run in that order. The
 * null target and data types mean no world object is updated here.
 */
using Tornelia.Stone.Network;
using System.Collections.Generic;

namespace Questland
{
    public class ItemReforgeParser : Parser<NullRevertible, NullData>
    {
        private const string TAG_BEFORE = "before";
        private const string TAG_AFTER = "after";
        private const string TAG_REFORGE_COUNT = "ntimes";
        private const string TAG_STAT_ATTACK = "damage";
        private const string TAG_STAT_DEFENCE = "defence";
        private const string TAG_STAT_HP = "hp";
        private const string TAG_STAT_MAGIC = "magic";

        /// <summary>
        /// Set by ParseData and cleared right after NotifyFinished raises it.
        /// </summary>
        private ReforgeResult _result;
        
        public ItemReforgeParser()
        {
        }

        public override void NotifyFinished()
        {
            // Raised at once rather than on the next frame. If ParseData did not run first, the
            // event carries null.
            GameMaster.Events.Rise(GameEventType.ReforgeResult, _result);
            _result = null;
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            ReforgeResultData resultData = new ReforgeResultData();
            _result = DataObject<ReforgeResultData>.Create<ReforgeResult>(resultData);

            TryParseType(TAG_REFORGE_COUNT, data, ref resultData.ReforgeDoneCount);

            // A missing before or after section leaves that stats dictionary as the new result
            // data created it.
            Dictionary<string, object> statsBeforeReforge = ConvertToDict(TAG_BEFORE, data);
            if (statsBeforeReforge != null)
            {
                ParseStats(statsBeforeReforge, resultData.StatsBeforeReforge);
            }

            Dictionary<string, object> statsAfterReforge = ConvertToDict(TAG_AFTER, data);
            if (statsAfterReforge != null)
            {
                ParseStats(statsAfterReforge, resultData.StatsAfterReforge);
            }
        }

        private void ParseStats(Dictionary<string, object> data, Dictionary<GearItem.StatType, int> storage)
        {
            // Returns without writing when either the section or the target dictionary is null.
            if (data == null || storage == null)
            {
                return;
            }

            ParseStat(TAG_STAT_ATTACK,  GearItem.StatType.Attack,   data, storage);
            ParseStat(TAG_STAT_DEFENCE, GearItem.StatType.Defence,  data, storage);
            ParseStat(TAG_STAT_HP,      GearItem.StatType.Health,   data, storage);
            ParseStat(TAG_STAT_MAGIC,   GearItem.StatType.Magic,    data, storage);
        }

        /// <summary>
        /// stat starts at 0 and is stored whether or not its tag parsed. For example, a section
        /// holding only damage 12 gives Attack 12 and Defence, Health and Magic 0.
        /// </summary>
        private void ParseStat(
            string tag,
            GearItem.StatType statType,
            Dictionary<string, object> data,
            Dictionary<GearItem.StatType, int> stats)
        {
            int stat = 0;
            TryParseType(tag, data, ref stat);
            // The indexer adds the key or overwrites an existing one, so repeated parses do not
            // throw.
            stats[statType] = stat;
        }
    }
}
