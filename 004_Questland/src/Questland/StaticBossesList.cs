/*
 * Finds static battle event boss info by kind in data/static_battle_event_bosses. While that
 * entity is invalid, a lookup clears the cache and returns null, so the dictionary is rebuilt once
 * the data appears. Otherwise the first lookup maps every child by its byte key written as text
 * (key 3 becomes "3"). Kinds that are not found return null.
 */
using System.Collections.Generic;
using DataEntity;
using JetBrains.Annotations;

namespace Questland {
    public class StaticBossesList {
        private const string STATIC_BOSSES_LIST = "static_battle_event_bosses";
        
        private readonly InterEntity _bossesListEntity;
        private Dictionary<string, StaticBossInfo> _cachedBosses;
        
        public StaticBossesList() {
            _bossesListEntity = new InterEntity(isObservable: false, pathElements: new object[]{"data", STATIC_BOSSES_LIST});
        }

        [CanBeNull]
        public StaticBossInfo GetBoss(string kind) {
            if (!_bossesListEntity.IsValid) {
                _cachedBosses = null;
                return null;
            }

            if (_cachedBosses == null) {
                _cachedBosses = new Dictionary<string, StaticBossInfo>();
                
                _bossesListEntity.GetChildrenWithKeys<byte>((entity, id) => {
                    _cachedBosses[id.ToString()] = new StaticBossInfo(entity);
                    return 0;
                });
            }

            _cachedBosses.TryGetValue(kind, out StaticBossInfo info);
            return info;
        }
    }
}
