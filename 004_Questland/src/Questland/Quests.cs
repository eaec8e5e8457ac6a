/*
 * Keeps Quest objects keyed by Id and answers lookups and badge counts. Most queries skip quests
 * whose Show is false. Through IsToCollect they also skip quests whose RequiredAchievementID
 * points at a quest that is shown but not collected, so a follow-up stays hidden until its
 * prerequisite is collected. CollectQuest updates local data so the counts change at once. Every
 * count walks the whole dictionary on each call.
 */
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Network;

namespace Questland
{
    public class Quests : DictionaryMultiDataContainer<Quest, QuestData>
    {
        protected override long DataKey(QuestData data)
        {
            return data.Id;
        }

        protected override bool AreSame(QuestData a, QuestData b)
        {
            return a.Id == b.Id;
        }

        protected override Quest Create(QuestData data)
        {
            return DataObject<QuestData>.Create<Quest>(data);
        }

        /// <summary>
        /// A missing id gives null, and a hidden quest gives null unless includeNotActive is true.
        /// </summary>
        public Quest GetQuest(uint id, bool includeNotActive = false)
        {
            Quest quest;
            DictObjects.TryGetValue(id, out quest);
            
            return (quest != null && (includeNotActive || quest.Show)) ? quest : null;
        }

        public void CollectQuest(uint id)
        {
            // Includes hidden quests, so any quest known to the container can be marked.
            Quest quest = GetQuest(id, true);
            if(quest == null)
            {
                return;
            }

            // Changes local data only: the quest is hidden and marked collected, so it drops out
            // of every count.
            quest.Data.Show = false;
            quest.Data.Collected = 1;
        }

        public List<Quest> AllQuests()
        {
            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;
            List<Quest> allQuests = new List<Quest>();

            foreach (Quest item in quests)
            {
                if (item.Show)
                {
                    allQuests.Add(item);
                }
            }

            return allQuests;
        }

        public List<Quest> GetQuestsByType(QuestType type)
        {
            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;
            List<Quest> questsByType = new List<Quest>();
            
            double currentTimestamp = Timer.Timestamp();
            
            foreach (Quest item in quests)
            {
                if (item.Show && item.Data.QuestType == type)
                {
                    // A quest with an event timer is kept only while the timer is still in the
                    // future; a timer equal to the current time excludes it.
                    if ((!item.Data.HasEventTimer) || (item.Data.EventTimer - currentTimestamp > 0))
                    {
                        questsByType.Add(item);
                    }
                }
            }

            return questsByType;
        }

        /// <summary>
        /// Same as GetQuest with hidden quests excluded.
        /// </summary>
        public Quest QuestByID(uint id)
        {
            return GetQuest(id);
        }

        public int QuestsNewCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                // Skips hidden quests and those whose required quest still waits to be collected.
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                if(item.QuestType==QuestType.Quest && (!item.Collected) && item.IsNew())
                {
                    ++count;
                    
                    continue;
                }
            }

            return count;
        }

        /// <summary>
        /// Like QuestsNewCount, but also requires the quest to have a criterium.
        /// </summary>
        public int ChainQuestsNewCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                if (!item.Collected && (item.QuestType == QuestType.Quest) && item.HasCriterium && item.IsNew())
                {
                    ++count;
                    
                    continue;
                }
            }

            // covered by "New Rewards" notification if present
            return QuestsRewardCount() > 0 ? 0 : count;
        }

        /// <summary>
        /// Counts every completed, uncollected quest except daily tasks, so goals and daily-flagged
        /// quests are included.
        /// </summary>
        public int AllQuestsRewardsCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }
                    
                if (item.Completed && !item.Collected && item.QuestType != QuestType.DailyTask)
                {
                    ++count;
                }
            }

            return count;
        }

        public int AvailableQuestsCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                if (!item.Completed && !item.Collected && (item.QuestType == QuestType.Quest))
                {
                    ++count;
                }
            }

            return count;
        }

        public int QuestsRewardCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                // Unlike AllQuestsRewardsCount, this also excludes quests flagged IsDaily, even
                // when their type is Quest.
                if (item.Completed && !item.Collected && !item.IsDaily && (item.QuestType == QuestType.Quest))
                {
                    ++count;
                }
            }

            return count;
        }

        public int DailyTasksRewardsCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                if (item.Completed && !item.Collected && (item.QuestType == QuestType.DailyTask))
                {
                    ++count;
                }
            }

            return count;
        }

        public int GoalsRewardsCount()
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (!item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                if (item.Completed && !item.Collected && (item.QuestType == QuestType.Goal))
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// The loop breaks on the first match, so the result is only 0 or 1. For Place.Battle the
        /// criterium's location must also equal location; the default Unknown matches only criteria
        /// whose location is Unknown.
        /// </summary>
        public int QuestsCount(Place place, BattleLocationType location = BattleLocationType.Unknown)
        {
            int count = 0;

            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;
            foreach (Quest item in quests)
            {
                if (item.Completed || !item.Show || IsToCollect(item.RequiredAchievementID))
                {
                    continue;
                }

                Quest.CriteriumInfo criterium = item.Criterium;
                
                if (criterium.Place == place)
                {
                    if (place == Place.Battle)
                    {
                        if (criterium.BattleLocation == location)
                        {
                            ++count;
                            
                            break;
                        }
                    }
                    else
                    {
                        ++count;
                        
                        break;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Unlike the counts, this does not apply the IsToCollect filter; places must not be null.
        /// </summary>
        public bool HasQuests(List<Place> places)
        {
            Dictionary<long, Quest>.ValueCollection quests = DictObjects.Values;

            foreach (Quest item in quests)
            {
                if (item.Completed || !item.Show)
                {
                    continue;
                }

                if (places.Contains(item.Criterium.Place))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An id with no quest gives false; hidden quests are included in the lookup.
        /// </summary>
        private bool IsToCollect(uint id)
        {
            Quest quest = GetQuest(id, true);
            
            return quest != null && quest.IsToCollect;
        }
    }
}
