/*
 * Updates hero quest progress from list-shaped server rows. Each row holds the quest ID, the
 * completed criterium value, a completed flag and a collected flag. Rows resolve to quests in the
 * shared quest container. When parsing ends, NewAchievementQuests is raised on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroQuestParser : Parser<Quest, QuestData>
    {
        public HeroQuestParser()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.Events.RiseNextFrame(GameEventType.NewAchievementQuests);
        }

        protected override Quest GetTargetObject(List<object> data)
        {
            uint qID = 0;
            // The first element is the quest ID. A row without a readable ID gets no target.
            if (TryParseFromList(0, data, ref qID))
            {
                return GameMaster.Quests.GetQuest(qID, true);
            }
            else
            {
                return null;
            }
        }

        protected override MultiDataContainer<Quest, QuestData> GetMultipleContainer()
        {
            return GameMaster.Quests;
        }

        /// <summary>
        /// Dictionary-shaped rows are left unparsed; only list rows carry quest data here.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, QuestData storage)
        {
        }

        protected override void ParseData(List<object> data, QuestData storage)
        {
            TryParseFromList(0, data, ref storage.Id);
            TryParseFromList(1, data, ref storage.Criterium.CompletedValue);
            TryParseFromList(2, data, ref storage.Completed);
            TryParseFromList(3, data, ref storage.Collected);

            // Daily tasks always stay visible; other quests hide once Collected is 1. For example,
            // Collected 0 shows the quest and Collected 1 hides it.
            storage.Show = (storage.QuestType == QuestType.DailyTask || storage.Collected != 1);
        }
    }
}
