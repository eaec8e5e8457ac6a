using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone;

namespace Questland
{
    /// <summary>
    /// Where each mob of the map can be met: one entry a mob, keyed by mob ID, from the static data
    /// list; rebuilt whenever the server creates or updates the list.
    /// </summary>
    public class MobsOnStages
    {
        private const string MOBS_ON_STAGES = "static_mobs_on_stages";
        private Dictionary<int, MobOnStage> _cachedMobs;
        private readonly InterEntity _mobsListEntity;

        public MobsOnStages()
        {
            IDataRoot root = Di.Resolve<IDataRoot>();
            root.Policies.Add(DataRoot.CreatePolicyPath(MOBS_ON_STAGES),
                new Policy(
                    new Policy.ExecuteOnCreate(BuildCache),
                    new Policy.ExecuteOnUpdate(BuildCache)));

            _mobsListEntity = new InterEntity(false, "data", MOBS_ON_STAGES);
        }

        /// <summary>
        /// Null for a mob the list does not name.
        /// </summary>
        public MobOnStage Get(int mobID)
        {
            if (_cachedMobs == null)
            {
                BuildCache();
            }

            MobOnStage mob;
            _cachedMobs.TryGetValue(mobID, out mob);
            return mob;
        }

        private void BuildCache()
        {
            _cachedMobs = new Dictionary<int, MobOnStage>();
            _mobsListEntity.GetChildrenWithKeys((entity, key) =>
            {
                int mobID;
                if (!int.TryParse(key.ToString(), out mobID))
                {
                    GLog.Warning($"Could not parse mob on stages with key '{key}'");
                    return 0;
                }

                _cachedMobs[mobID] = new MobOnStage(entity, mobID);
                return 0;
            });
        }
    }

    /// <summary>
    /// One mob of the map: its name, its avatar graphic and the stage numbers it fights on, read by
    /// position from the server entity.
    /// </summary>
    public class MobOnStage : InfoEntityData
    {
        public MobOnStage(InterEntity entity, int mobID) : base(entity)
        {
            MobID = mobID;
        }

        public int MobID { get; private set; }

        public string Name => InterEntity.Value<string>(Entity, false, 0);

        public int AvatarGraphics => InterEntity.Value<int>(Entity, false, 1);

        public int[] Stages => InterEntity.GetChildren(Entity, entity => InterEntity.Value<int>(entity, false), 2).ToArray();
    }
}
