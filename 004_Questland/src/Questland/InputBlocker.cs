/*
 * Keeps a reference count of block requests for each blocker type and block group, and shows or
 * hides the registered blocker and info objects to match. Blockers and infos are registered first;
 * each hides its object at once so it starts out hidden. Block and Unblock share the
 * EnabledBlockers map: a type stays in it, and its blocker stays active, while at least one group
 * holds a count for it. StartBlocking and EndBlocking are the public pair for the Input type. For
 * the Download group, StartBlocking also schedules a release five seconds later.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Questland
{
    public static class InputBlocker
    {
        /// <summary>
        /// Id of the pending delayed job that ends the Download block. It is passed by ref to
        /// RemoveDelayedJob so the job can be cancelled before a new one is scheduled.
        /// </summary>
        private static uint _downloadingJobID;

        #region Private

        private static readonly Dictionary<UUIBlockerType, UUIBlocker> Blockers = new Dictionary<UUIBlockerType, UUIBlocker>();
        /// <summary>
        /// Optional per-group overlay, shown and hidden along with the counts for a group.
        /// </summary>
        private static readonly Dictionary<BlockGroup, UUIBlockerInfo> Infos = new Dictionary<BlockGroup, UUIBlockerInfo>();
        /// <summary>
        /// For each blocker type, the number of outstanding Block calls for each group. A type is
        /// present only while at least one group count is positive, which the IsBlockerEnabled and
        /// IsAnyBlockerEnabled checks rely on.
        /// </summary>
        private static readonly Dictionary<UUIBlockerType, Dictionary<BlockGroup, int>> EnabledBlockers = new Dictionary<UUIBlockerType, Dictionary<BlockGroup, int>>();

        public static void RegisterBlocker(UUIBlockerType type, UUIBlocker blocker)
        {
            // A null blocker is ignored silently. A duplicate type is logged and the first
            // registration is kept.
            if (blocker == null)
                return;

            if (Blockers.ContainsKey(type))
            {
                Log.Message(MessageType.Error, "blocker already contains type: ", type);
                return;
            }

            blocker.gameObject.Deactivate();
            Blockers[type] = blocker;
        }

        /// <summary>
        /// Only drops the lookup entry. The object is not hidden and any counts in EnabledBlockers
        /// stay, so a later Unblock for this type logs a warning and returns.
        /// </summary>
        public static void UnregisterBlocker(UUIBlockerType type)
        {
            Blockers.Remove(type);
        }

        public static void RegisterInfo(BlockGroup type, UUIBlockerInfo info)
        {
            if (info == null)
                return;

            if (Infos.ContainsKey(type))
            {
                Log.Message(MessageType.Error, "blocker info already contains type: ", type);
                return;
            }

            info.gameObject.Deactivate();
            Infos[type] = info;
        }

        public static void UnregisterInfo(BlockGroup type)
        {
            Infos.Remove(type);
        }

        /// <summary>
        /// If no blocker is registered for the type, the call is only logged and no count is added.
        /// A later Unblock then finds nothing to release.
        /// </summary>
        private static void Block(UUIBlockerType blockerType, BlockGroup group)
        {
            UUIBlocker blocker;
            if (!Blockers.TryGetValue(blockerType, out blocker))
            {
                Log.Message(MessageType.Warning, "blocking, no blocker for type: ", blockerType);
                return;
            }

            UUIBlockerInfo info;
            // The group info is optional. Without it, only the blocker is shown.
            Infos.TryGetValue(group, out info);

            blocker.gameObject.Activate();

            if (info != null)
            {
                info.gameObject.Activate();
            }

            Dictionary<BlockGroup, int> blockersOfTypeGroups;
            if (!EnabledBlockers.TryGetValue(blockerType, out blockersOfTypeGroups))
            {
                blockersOfTypeGroups = new Dictionary<BlockGroup, int>();
                EnabledBlockers[blockerType] = blockersOfTypeGroups;
            }

            int count;
            // Each call adds one: blocking Download twice gives a count of 2, so two EndBlocking
            // calls are needed to release it.
            if (blockersOfTypeGroups.TryGetValue(group, out count))
            {
                blockersOfTypeGroups[group] = ++count;
            }
            else
            {
                blockersOfTypeGroups[group] = 1;
            }
        }

        /// <summary>
        /// Releases one count for the group, or all of them when force is set. The info is hidden
        /// once the group's count is gone, and the blocker only once no group of that type remains.
        /// </summary>
        private static void Unblock(UUIBlockerType blockerType, BlockGroup group, bool force = false)
        {
            UUIBlocker blocker;
            if (!Blockers.TryGetValue(blockerType, out blocker))
            {
                Log.Message(MessageType.Warning, "unblocking, no blocker for type: ", blockerType);
                return;
            }

            UUIBlockerInfo info;
            Infos.TryGetValue(group, out info);

            Dictionary<BlockGroup, int> blockersOfTypeGroups;
            EnabledBlockers.TryGetValue(blockerType, out blockersOfTypeGroups);

            if (blockersOfTypeGroups == null)
                return;

            int count;
            // A group with no entry reads as 0 and takes the full-release path below. Its info is
            // hidden even though it was never counted.
            blockersOfTypeGroups.TryGetValue(group, out count);

            if (!force && count > 1)
            {
                blockersOfTypeGroups[group] = --count;
                return;
            }

            if (info != null)
            {
                info.gameObject.Deactivate();
            }

            blockersOfTypeGroups.Remove(group);

            // This removal keeps the rule that a present type always has at least one group.
            if (blockersOfTypeGroups.Count == 0)
            {
                EnabledBlockers.Remove(blockerType);
                blocker.gameObject.Deactivate();
            }
        }

        public static bool IsBlockerEnabled(UUIBlockerType type)
        {
            return EnabledBlockers.ContainsKey(type);
        }

        public static bool IsAnyBlockerEnabled()
        {
            return EnabledBlockers.Count > 0;
        }

        /// <summary>
        /// Checks only the Input blocker type, which StartBlocking and EndBlocking use.
        /// </summary>
        public static bool IsGroupBlocked(BlockGroup blockGroup)
        {
            Dictionary<BlockGroup, int> groups;

            return EnabledBlockers.TryGetValue(UUIBlockerType.Input, out groups) && groups.ContainsKey(blockGroup);
        }

        #endregion

        /// <summary>
        /// Force-releases every BlockGroup value for the type, whatever their counts.
        /// </summary>
        public static void UnblockAll(UUIBlockerType type)
        {
            var groups = System.Enum.GetValues(typeof(BlockGroup));
            foreach (BlockGroup blockGroup in groups)
            {
                Unblock(type, blockGroup, true);
            }
        }

        public static void StartBlocking(BlockGroup group)
        {
            Block(UUIBlockerType.Input, group);

            // Each new Download block restarts the five-second timer. The timer then releases a
            // single count through EndBlocking.
            if (group == BlockGroup.Download)
            {
                GameMaster.Jobs.RemoveDelayedJob(ref _downloadingJobID);

                _downloadingJobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(5.0, () => { EndBlocking(group); }));
            }
        }

        public static void EndBlocking(BlockGroup group)
        {
            Unblock(UUIBlockerType.Input, group);

            if (group == BlockGroup.Download && !IsGroupBlocked(group))
            {
                // Cancels the timed release only once the count has reached zero after this
                // call.
                GameMaster.Jobs.RemoveDelayedJob(ref _downloadingJobID);
            }
        }

        /// <summary>
        /// Dumps the per-type group counts as JSON.
        /// </summary>
        public static string GetDebugInfo()
        {
            return Tornelia.Stone.Utils.JsonHelper.Serialize(EnabledBlockers, true);
        }
    }
}
