/*
 * One level of a static boss. The level number comes from the parent's key, and the trophy and
 * medal amounts are read from entity indices 0 and 1.
 */
using DataEntity;

namespace Questland {
    public class StaticBossSingleLevelData : InfoEntityData {
        public StaticBossSingleLevelData(InterEntity entity, int level) : base(entity) {
            Level = level;
        }

        public int Level { get; }

        public int TrophiesAmount => Entity.Value<int>(false, 0);

        public int MedalsAmount => Entity.Value<int>(false, 1);
    }
}
