/*
 * Keeps a lazily built cache of the hero's quests-group records, read from the data/hero_qgroup
 * entity, with lookup by group id and access to the full array. The constructor registers a data
 * policy whose create and update hooks drop the cache, so the next Get or GetAll rebuilds it from
 * the entity and raises HeroQuestsGroupUpdated. While the entity is invalid, Get returns null and
 * GetAll returns an empty array; neither touches the cache.
 */
using System.Collections.Generic;
using DataEntity;
using JetBrains.Annotations;

namespace Questland
{
    /// <summary>
    /// List of quests groups that hero participates // hero_qgroup
    /// Player is registered to the quests group here as late as when he participates in its first quest.
    /// </summary>
    public class HeroQuestsGroups
    {
        private const string HERO_QUESTS_GROUP = "hero_qgroup";

        private HeroQuestsGroup[] _cachedQuestsGroups;
        private Dictionary<int, HeroQuestsGroup> _cachedIdToHeroQuestsGroup;
        
        private readonly InterEntity _heroQuestsGroupsListEntity;

        public HeroQuestsGroups()
        {
            var dataRoot = Di.Resolve<IDataRoot>();

            dataRoot.Policies.Add(DataRoot.CreatePolicyPath(HERO_QUESTS_GROUP),
                new Policy(new Policy.ExecuteOnCreate(ResetCache),
                    new Policy.ExecuteOnUpdate(ResetCache),
                    // Updated quests groups come without index, so they are matched by id instead of creating new ones
                    new Policy.ChildKeyInsteadOfIndex("id")
                ));

            _heroQuestsGroupsListEntity = new InterEntity(
                false,
                "data", HERO_QUESTS_GROUP
            );
        }

        [CanBeNull]
        public HeroQuestsGroup Get(int groupId)
        {
            if (!_heroQuestsGroupsListEntity.IsValid)
            {
                return null;
            }

            CheckAndRebuildCache();

            _cachedIdToHeroQuestsGroup.TryGetValue(groupId, out var group);
            return group;
        }

        public HeroQuestsGroup[] GetAll()
        {
            if (!_heroQuestsGroupsListEntity.IsValid)
            {
                return new HeroQuestsGroup[0];
            }
            
            CheckAndRebuildCache();
            
            return _cachedQuestsGroups;
        }

        private void CheckAndRebuildCache()
        {
            // ResetCache clears only the array, so a null in either field is what makes both get
            // rebuilt.
            if (_cachedQuestsGroups == null || _cachedIdToHeroQuestsGroup == null)
            {
                BuildCache();
            }
        }

        private void ResetCache()
        {
            _cachedQuestsGroups = null;
        }

        private void BuildCache()
        {
            _cachedQuestsGroups = _heroQuestsGroupsListEntity
                .GetChildren(entity => new HeroQuestsGroup(entity))
                .ToArray();
            
            _cachedIdToHeroQuestsGroup = new Dictionary<int, HeroQuestsGroup>();
            for (int i = 0; i < _cachedQuestsGroups.Length; ++i)
            {
                // Dictionary.Add throws on a repeated key, so group ids in the list must be
                // unique.
                _cachedIdToHeroQuestsGroup.Add( _cachedQuestsGroups[i].GroupID,  _cachedQuestsGroups[i]);
            }
            
            // The event fires on every rebuild, and a rebuild happens on the first read after a
            // create or update, not at the moment the data changes.
            GameMaster.Events.Rise(GameEventType.HeroQuestsGroupUpdated);
        }
    }
}
