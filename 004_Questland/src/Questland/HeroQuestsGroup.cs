using System.Collections.Generic;
using System.Linq;
using DataEntity;
using JetBrains.Annotations;

namespace Questland
{
    /// <summary>
    /// The hero's own progress in one quests group (one child of hero_qgroup): the points earned,
    /// how often each quest of the group was done, and which milestones were claimed.
    /// A new object is made each time the hero_qgroup list changes, so its caches never go stale.
    /// </summary>
    public class HeroQuestsGroup : InfoEntityData
    {
        private const string TAG_ID = "id";
        private const string TAG_SCORE = "score";
        private const string TAG_END_TIMESTAMP = "end_ts";
        private const string TAG_HIDDEN = "hidden";
        private const string TAG_MILESTONES = "milestones";
        private const string TAG_QUESTS = "quests";

        private List<HeroQuestsGroupQuest> _cachedQuests;
        private List<int> _cachedMilestones;

        public HeroQuestsGroup(InterEntity entity) : base(entity)
        {
        }

        public int GroupID => InterEntity.Value<int>(Entity, false, TAG_ID);

        /// <summary>
        /// End of the group for this hero; 0 when the group's own end time applies.
        /// </summary>
        public long EndTimestamp => InterEntity.Value<long>(Entity, false, TAG_END_TIMESTAMP);

        /// <summary>
        /// A group is shown unless the server marks it hidden for this hero.
        /// </summary>
        public bool ShouldBeVisible => !InterEntity.Value<bool>(Entity, false, TAG_HIDDEN);

        public long GetTotalScore()
        {
            return InterEntity.Value<long>(Entity, false, TAG_SCORE);
        }

        public List<HeroQuestsGroupQuest> GetQuests()
        {
            if (_cachedQuests == null)
            {
                // Each quest child holds the quest id at position 0 and the completion count at 1.
                _cachedQuests = InterEntity.GetChildren(Entity, entity => new HeroQuestsGroupQuest(
                    InterEntity.Value<int>(entity, false, 0),
                    InterEntity.Value<long>(entity, false, 1)), TAG_QUESTS);
            }

            return _cachedQuests;
        }

        /// <summary>
        /// The hero's record of one quest of the group; null when the hero has not done it yet.
        /// </summary>
        [CanBeNull]
        public HeroQuestsGroupQuest GetQuest(int questID)
        {
            return GetQuests().FirstOrDefault(x => x.QuestID == questID);
        }

        private List<int> GetMilestones()
        {
            if (_cachedMilestones == null)
            {
                // One flag a milestone, in the order of the group's milestones: 1 claimed, 0 not.
                _cachedMilestones = InterEntity.GetChildren(Entity, entity => InterEntity.Value<int>(entity, false), TAG_MILESTONES);
            }

            return _cachedMilestones;
        }

        /// <summary>
        /// Out-of-range indexes read as not claimed.
        /// </summary>
        public bool IsMilestoneClaimed(int index)
        {
            var milestones = GetMilestones();
            return index >= 0 && index < milestones.Count && milestones[index] == 1;
        }

        /// <summary>
        /// True when the hero has milestones and every one of them is claimed.
        /// </summary>
        public bool AreAllMilestonesClaimed()
        {
            var milestones = GetMilestones();
            return milestones.Count > 0 && milestones.All(x => x == 1);
        }
    }

    /// <summary>
    /// How many times the hero completed one quest of a quests group.
    /// </summary>
    public class HeroQuestsGroupQuest
    {
        public HeroQuestsGroupQuest(int questID, long completedTimes)
        {
            QuestID = questID;
            CompletedTimes = completedTimes;
        }

        public int QuestID { get; private set; }

        public long CompletedTimes { get; private set; }
    }
}
