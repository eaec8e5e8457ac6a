/*
 * Keeps a list of mini event definitions read from the "static_mini_events" data node. The
 * constructor registers a data policy that rebuilds the list whenever that node is created or
 * updated. Get builds the list only while it is still null, while GetAll rebuilds it on every call
 * and resets it when the node is invalid.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;

namespace Questland
{
    public class MiniEvents
    {
        private const string MINI_EVENTS = "static_mini_events";
        private List<MiniEvent> _cachedMiniEvents;
        private readonly InterEntity _miniEventsListEntity;

        public MiniEvents()
        {
            IDataRoot dataRoot = Di.Resolve<IDataRoot>();
            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(MINI_EVENTS),
                new Policy(new Policy.ExecuteOnCreate(BuildCache), new Policy.ExecuteOnUpdate(BuildCache)));

            _miniEventsListEntity = new InterEntity(false, "data", MINI_EVENTS);
        }

        public MiniEvent Get(int id)
        {
            CheckAndRebuildCache();
            return _cachedMiniEvents.FirstOrDefault(x => x.ID == id);
        }

        public List<MiniEvent> GetAll()
        {
            if (!_miniEventsListEntity.IsValid)
            {
                // Clearing the cache here makes the next Get rebuild it from the data.
                _cachedMiniEvents = null;
                return new List<MiniEvent>();
            }

            BuildCache();
            return _cachedMiniEvents;
        }

        public bool CanAnyMilestoneBeClaimed()
        {
            List<MiniEvent> all = GetAll();
            if (all == null || all.Count == 0)
            {
                return false;
            }
            // Each event is checked against the hero's own state for the same id.
            return all.Any(x => x.CanAnyMilestoneBeClaimed(GameMaster.World.HeroMiniEvents.Get(x.ID)));
        }

        private void CheckAndRebuildCache()
        {
            if (_cachedMiniEvents == null)
            {
                BuildCache();
            }
        }

        private void BuildCache()
        {
            _cachedMiniEvents = _miniEventsListEntity.GetChildren(entity => new MiniEvent(entity));
        }
    }
}
