/*
 * Wraps one quest entry of a quests group, reading its quest id, completion limit and point reward
 * by position. It links the entry to the hero's progress on that quest through the owning group's
 * hero record, and to the quest definition through QuestsNew.
 */
using DataEntity;
using JetBrains.Annotations;

namespace Questland
{
    // quests_groups/_id_/quests
    public class QuestsGroupQuest : InfoEntityData
    {
        public QuestsGroupQuest(InterEntity entity, QuestsGroup questGroup) : base(entity)
        {
            QuestsGroup = questGroup;
        }

        public int QuestID => Entity.Value<int>(0);

        public long DoneLimit => Entity.Value<int>(1);

        public long PointsReward => Entity.Value<int>(2);

        [CanBeNull]
        public QuestsGroup QuestsGroup { get; private set; }

        [CanBeNull]
        public HeroQuestsGroup HeroQuestsGroup => QuestsGroup.GetHeroQuestsGroup();

        [CanBeNull]
        public HeroQuestsGroupQuest HeroQuestsGroupQuest
        {
            get
            {
                var questGroup = HeroQuestsGroup;
                if (questGroup == null)
                {
                    return null;
                }

                // Yields null when the hero has no record for the owning group.
                return HeroQuestsGroup.GetQuest(QuestID);
            }
        }

        [CanBeNull]
        public QuestNew Quest => GameMaster.World.QuestsNew.Get(QuestID);

        public bool IsValid()
        {
            return Entity != null && Entity.IsValid;
        }
    }
}
