/*
 * Registers a create-time policy on the data root under a fixed key. When data appears there, the
 * numeric values of the key's children are gathered, collection stats are recalculated and an
 * upgrade-result event is raised carrying those values.
 */
using DataEntity;
using UnityEngine;

namespace Questland
{
    public class CollectionUpgrade
    {
        private const string KEY = "collection_slot_upgrade10_result";
        InterEntity _data;

        public CollectionUpgrade()
        {
            var root = Di.Resolve<IDataRoot>();

            root.Policies.Add(DataRoot.CreatePolicyPath(KEY), new Policy(
                new Policy.ExecuteOnCreate(CollectionUpgradedMultipleTimes)));

            _data = new InterEntity(false, InterEntity.ROOT, KEY);
        }

        void CollectionUpgradedMultipleTimes()
        {
            var counts = _data.GetMyChildren(entity => entity.Value<double>());

            GameMaster.World.Items.RecalculateCollectionStats();
            GameMaster.Events.Rise(GameEventType.CollectionSlotUpgradeResult, counts.ToArray());
        }
    }
}
