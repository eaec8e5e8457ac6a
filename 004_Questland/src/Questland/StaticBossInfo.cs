/*
 * Holds one static boss's per-level data, where each child key of the boss entity is a level
 * number. GetAll builds the level list on its first call and keeps it for the object's lifetime.
 * GetBossAtLevelOrDefault scans that list and returns null for a level that is absent.
 */
using System.Linq;
using DataEntity;
using JetBrains.Annotations;

namespace Questland {
    public class StaticBossInfo : InfoEntityData  {
        public StaticBossInfo(InterEntity entity) : base(entity) {}

        private StaticBossSingleLevelData[] _levelsList;
        
        public StaticBossSingleLevelData[] GetAll() {
            if (_levelsList == null) {
                _levelsList = Entity.GetMyChildrenWithKeys((entity, key) => {
                    if (!int.TryParse(key.ToString(), out int level)) return null;
                    return new StaticBossSingleLevelData(entity, level);
                }).ToArray();
            }

            return _levelsList;
        }

        [CanBeNull]
        public StaticBossSingleLevelData GetBossAtLevelOrDefault(int level) {
            foreach (StaticBossSingleLevelData data in GetAll()) {
                if (data.Level == level) {
                    return data;
                }
            }

            return null;
        }
    }
}
