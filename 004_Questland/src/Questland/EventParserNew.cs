/*
 * Reads the server's event description into the shared GameMaster.World.EventNew object: top-level
 * fields, tab groups, and a list of sub-events, each with a type-specific payload, milestones and
 * ranking rewards. ParseData fills the EventData storage, clears and refills the tab and sub-event
 * lists, and passes each sub-event dictionary to ParseSubEvent. ParseSubEvent then calls helpers
 * for the personal payload, milestones and ranking, in that order. Nested payloads go to the spin,
 * chest, reward and template-reward parsers held as fields. Trade sub-events also switch event
 * recipes on and off in the global MergeRecipes list, and NotifyFinished refreshes seen-event
 * state before raising NewEvent.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;

namespace Questland
{
    /// <summary>
    /// Always targets the one object GameMaster.World.EventNew, not a keyed container. ParseCustom
    /// ignores its input.
    /// </summary>
    public class EventParserNew : Parser<Event, EventData>
    {
        private const string TAG_ID = "id";
        private const string TAG_NAME = "name";
        private const string TAG_EXPIRE = "end_ts";
        private const string TAG_START_TIMESTAMP = "start_ts";
        private const string TAG_SUBEVENTS = "subevents";
        private const string TAG_POPUP_URL = "popup_url";
        private const string TAG_USE_NEW_VERSION_OF_EVENTS = "use_new";
        private const string TAG_GROUPS = "groups";

        /// <summary>
        /// Keys read inside each sub-event dictionary, not the top-level event dictionary.
        /// </summary>
        private const string TAG_SUB_TYPE = "kind";
        private const string TAG_SUB_PRIO = "prio";
        private const string TAG_SUB_TAB_ID = "grp";
        private const string TAG_SUB_ASSET = "asset";
        private const string TAG_SUB_DATA = "data";
        private const string TAG_SUB_MILESTONES = "milestone";

        private const string TAG_SUB_TPL_IDS = "tpls_list";
        private const string TAG_SUB_TEXTS = "texts_list";

        /// <summary>
        /// TAG_MILE_REWARDS and TAG_RANKING_REWARDS share the same key text. They do not clash
        /// because one is looked up in the milestone dictionary and the other in the ranking
        /// dictionary.
        /// </summary>
        private const string TAG_MILE_VALUES = "req_value";
        private const string TAG_MILE_REWARDS = "rewards";

        private const string TAG_RANKING = "ranking";
        private const string TAG_RANKING_REWARDS = "rewards";

        /// <summary>
        /// Helper parsers are created once and reused for every sub-event in every parse. They are
        /// only used through ParseToObject, ParseMultipleItems and ParseItem.
        /// </summary>
        private readonly BaseSpinParser _spinParser = new BaseSpinParser();
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();
        private readonly RewardParser _rewardParser = new RewardParser();
        private readonly ChestParser _chestParser = new ChestParser();

        public override void ParseCustom(object data)
        {
        }

        /// <summary>
        /// Runs after parsing: seen-event state on EventNew is updated first, then listeners are
        /// told via NewEvent.
        /// </summary>
        public override void NotifyFinished()
        {
            GameMaster.World.EventNew.UpdateSeenEvents();
            GameMaster.Events.Rise(GameEventType.NewEvent);
        }

        public override Event GetTargetObject()
        {
            return GameMaster.World.EventNew;
        }

        /// <summary>
        /// Order matters here. StartTimeStamp and EndTimestamp must be read before ParseGroups,
        /// because groups without their own timestamps copy these values.
        /// </summary>
        protected override void ParseData(Dictionary<string, object> data, EventData storage)
        {
            TryParseType<int>(TAG_ID, data, ref storage.Id);
            TryParseType<string>(TAG_NAME, data, ref storage.Name);
            TryParseType<double>(TAG_EXPIRE, data, ref storage.EndTimestamp);
            TryParseType<double>(TAG_START_TIMESTAMP, data, ref storage.StartTimeStamp);

            TryParseType<int>(TAG_POPUP_URL, data, ref storage.PopupGraphicID);
            TryParseType<bool>(TAG_USE_NEW_VERSION_OF_EVENTS, data, ref storage.IsUsingNewEvents);

            // Tabs are rebuilt from scratch on each parse. If the groups list is missing, the
            // event ends up with no tabs instead of keeping stale ones.
            storage.EventTabs.Clear();

            var groups = ConvertToList(TAG_GROUPS, data);

            if (groups != null)
            {
                ParseGroups(groups, storage);
            }

            // Sub-events are likewise emptied first, so a payload without TAG_SUBEVENTS leaves an
            // empty list.
            storage.SubEvents.Clear();

            var subEvents = ConvertToList(TAG_SUBEVENTS, data);

            if (subEvents != null)
            {
                ParseSubEvents(subEvents, storage);
            }
        }

        /// <summary>
        /// Each group is a positional list: [id, graphic id, priority, start timestamp, end
        /// timestamp]. Elements 0 to 2 are read as given. Elements 3 and 4 are optional and fall
        /// back to the event's own window.
        /// </summary>
        private void ParseGroups(List<object> groups, EventData storage)
        {
            for (var i = 0; i < groups.Count; i++)
            {
                // Entries that are not lists are skipped silently, so a malformed group only drops
                // that one tab.
                if (!(groups[i] is List<object> group))
                {
                    continue;
                }

                var newGroup = new EventTabData();
                TryParseFromList(0, group, ref newGroup.Id);
                TryParseFromList(1, group, ref newGroup.GraphicID);
                TryParseFromList(2, group, ref newGroup.Priority);

                // When index 3 is missing or cannot be converted, the tab inherits the event
                // start. For example, a group [7, 12, 1] with event start 1000 and end 5000 gets
                // the window 1000 to 5000.
                if (!TryParseFromList(3, group, ref newGroup.StartTimestamp))
                {
                    newGroup.StartTimestamp = storage.StartTimeStamp;
                }

                if (!TryParseFromList(4, group, ref newGroup.ExpirationTimestamp))
                {
                    newGroup.ExpirationTimestamp = storage.EndTimestamp;
                }

                storage.EventTabs.Add(newGroup);
            }
        }

        /// <summary>
        /// Clears the list again and tolerates a null input. Each raw entry goes to ParseSubEvent
        /// in server order.
        /// </summary>
        private void ParseSubEvents(List<object> subEventsData, EventData storage)
        {
            storage.SubEvents.Clear();

            if (subEventsData == null)
            {
                return;
            }

            for (int i = 0, iMax = subEventsData.Count; i < iMax; i++)
            {
                var subRawData = subEventsData[i];

                ParseSubEvent(subRawData, storage);
            }
        }

        /// <summary>
        /// Entries that are not string-keyed dictionaries are ignored. For valid ones, a new
        /// SubEventData is built from the common fields, featured template ids and custom texts,
        /// then the type-specific payload, milestones and ranking rewards.
        /// </summary>
        private void ParseSubEvent(object subRawData, EventData storage)
        {
            var subData = subRawData as Dictionary<string, object>;

            if (subData == null)
            {
                return;
            }

            var newSubEventData = new SubEventData();
            // The sub-event is added before it is filled. It stays in the list even if every later
            // field fails to parse, keeping its defaults.
            storage.SubEvents.Add(newSubEventData);

            // Заполняем основные полея
            TryParseEnum<SubeventType>(TAG_SUB_TYPE, subData, ref newSubEventData.Type, ServerDictionary.GetSubeventType);
            // Type was parsed just above and must come first, because ParsePersonalDataForSubEvent
            // switches on it to choose the payload format.
            TryParseType<int>(TAG_SUB_PRIO, subData, ref newSubEventData.Priority);
            TryParseType<int>(TAG_SUB_TAB_ID, subData, ref newSubEventData.TabId);
            TryParseType<int>(TAG_SUB_ASSET, subData, ref newSubEventData.GraphicsID);

            newSubEventData.FeaturedItemTemplateIds.Clear();
            newSubEventData.CustomTexts.Clear();

            // Each featured id is converted to uint one element at a time. Elements that fail
            // conversion are dropped, so ["5", "x", 9] yields [5, 9].
            var idsData = ConvertToList(TAG_SUB_TPL_IDS, subData);

            if (idsData != null)
            {
                for (int i = 0, iMax = idsData.Count; i < iMax; i++)
                {
                    uint id = 0;

                    if (TryParseFromList(i, idsData, ref id))
                    {
                        newSubEventData.FeaturedItemTemplateIds.Add(id);
                    }
                }
            }

            // Custom texts follow the same rule: only elements that convert to string are kept, in
            // order.
            var textsData = ConvertToList(TAG_SUB_TEXTS, subData);

            if (textsData != null)
            {
                for (int i = 0, iMax = textsData.Count; i < iMax; i++)
                {
                    string text = string.Empty;

                    if (TryParseFromList(i, textsData, ref text))
                    {
                        newSubEventData.CustomTexts.Add(text);
                    }
                }
            }

            // Заполняем персональные данные
            ParsePersonalDataForSubEvent(subData, newSubEventData);

            // Парсим milestones
            ParseMilestones(subData, newSubEventData);

            // Парсим рейтинг
            ParseRanking(subData, newSubEventData);
        }

        /// <summary>
        /// Milestones come as two parallel lists in one dictionary: req_value thresholds and
        /// rewards. If the milestone dictionary is absent, NewMilestones is cleared and nothing
        /// more happens.
        /// </summary>
        private void ParseMilestones(Dictionary<string, object> data, SubEventData subEventData)
        {
            var milestonesData = ConvertToDict(TAG_SUB_MILESTONES, data);

            if (milestonesData == null)
            {
                subEventData.NewMilestones.Clear();
                return;
            }

            // Milestones are collected in a local list first and only appended to NewMilestones
            // once rewards are attached.
            var milestones = new List<EventMilestoneData>();

            // Значения milstones
            var values = ConvertToList(TAG_MILE_VALUES, milestonesData);

            // One milestone is created per value that converts to int. Values that cannot be
            // converted create no milestone.
            if (values != null)
            {
                for (int i = 0, iMax = values.Count; i < iMax; i++)
                {
                    var value = 0;

                    if (!Converter.TryConvert(values[i], ref value))
                    {
                        continue;
                    }

                    var newMilestone = new EventMilestoneData();
                    newMilestone.RequiredValue = value;
                    milestones.Add(newMilestone);
                }
            }

            var rewards = ConvertToList(TAG_MILE_REWARDS, milestonesData);

            if (rewards != null)
            {
                // Rewards are matched to milestones by index, stopping at the shorter list. With 3
                // milestones and 2 rewards, the third milestone keeps no reward. With 2 milestones
                // and 3 rewards, the extra reward is ignored.
                for (int i = 0, iMax = milestones.Count; i < iMax && i < rewards.Count; i++)
                {
                    var rewardData = ConvertToDict(i, rewards);

                    if (rewardData == null)
                    {
                        continue;
                    }

                    var milestone = milestones[i];
                    if (milestone == null)
                    {
                        continue;
                    }

                    // A reward entry that is not a dictionary, or that RewardParser cannot turn
                    // into a Reward, leaves that milestone's Reward unset. It does not remove the
                    // milestone.
                    var reward = _rewardParser.ParseToObject(rewardData) as Reward;

                    if (reward == null)
                    {
                        continue;
                    }

                    // Only the reward's data object is stored on the milestone, not the Reward
                    // wrapper.
                    milestone.Reward = reward.Data;
                }
            }
            
            // Milestones are appended in the order their values appeared.
            for (int i = 0, iMax = milestones.Count; i < iMax; i++)
            {
                var milestone = milestones[i];
                subEventData.NewMilestones.Add(milestone);
            }
        }

        /// <summary>
        /// Reads ranking.rewards, a list of reward dictionaries. It returns quietly when either
        /// level is missing.
        /// </summary>
        private void ParseRanking(Dictionary<string, object> data, SubEventData subEventData)
        {
            var rankingData = ConvertToDict(TAG_RANKING, data);

            if (rankingData == null)
            {
                return;
            }

            var rewardsData = ConvertToList(TAG_RANKING_REWARDS, rankingData);

            if (rewardsData == null)
            {
                return;
            }

            // Each entry that parses into a Reward has its Data appended to RankingRewards in list
            // order. Entries that fail are skipped.
            for (int i = 0, iMax = rewardsData.Count; i < iMax; i++)
            {
                var rewardData = ConvertToDict(i, rewardsData);

                if (rewardData == null)
                {
                    continue;
                }

                var reward = _rewardParser.ParseToObject(rewardData) as Reward;

                if (reward == null)
                {
                    continue;
                }
                
                subEventData.RankingRewards.Add(reward.Data);
            }
        }

        /// <summary>
        /// Chooses how to read the data key from the sub-event Type. The same key can hold a recipe
        /// id list, a number, a tab id, an item list, or a chest or spin dictionary. ShoppingMall
        /// and any type not listed read nothing.
        /// </summary>
        private void ParsePersonalDataForSubEvent(Dictionary<string, object> data, SubEventData subEventData)
        {
            switch (subEventData.Type)
            {
                case SubeventType.Trade:
                    ParseTradeRecipes(data, subEventData);
                    break;

                case SubeventType.ShopSale:
                case SubeventType.BattleExperience:
                case SubeventType.BattleItemUpgradeCurrency:
                case SubeventType.BattleGold:
                    // These four types share one numeric modifier taken directly from data.
                    TryParseType(TAG_SUB_DATA, data, ref subEventData.ModifierValue);
                    break;

                case SubeventType.BattleLoot:
                    ParseBattleLoot(data, subEventData);
                    break;

                case SubeventType.ChallengeCraft:
                    // For challenge crafting, data holds a tab id instead of a modifier.
                    TryParseType(TAG_SUB_DATA, data, ref subEventData.ChallengeCraftTabId);
                    break;

                case SubeventType.ShoppingMall:
                    break;

                case SubeventType.Chest1:
                case SubeventType.Chest2:
                case SubeventType.Chest3:
                case SubeventType.Chest4:
                case SubeventType.Chest5:
                case SubeventType.Chest6:
                case SubeventType.Chest7:
                case SubeventType.Chest8:
                case SubeventType.Chest9:
                case SubeventType.Chest10:
                    ParseChest(data, subEventData);
                    break;

                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    ParseSpin(data, subEventData);
                    break;
            }
        }

        /// <summary>
        /// Spin is reset to null first, so it stays null when data is missing or BaseSpinParser
        /// returns no SpinInfo.
        /// </summary>
        private void ParseSpin(Dictionary<string, object> data, SubEventData subEventData)
        {
            subEventData.Spin = null;
            var spinData = ConvertToDict(TAG_SUB_DATA, data);

            if (spinData == null)
            {
                return;
            }

            // Используем парсер для конкретного вида спина потому что у других парсеров не является определение дополнительных тегов
            var spin = _spinParser.ParseToObject(spinData) as SpinInfo;
            if (spin == null)
            {
                return;
            }

            subEventData.Spin = spin.Data;
        }

        private void ParseChest(Dictionary<string, object> data, SubEventData subEventData)
        {
            subEventData.Chest = null;
            var chestData = ConvertToDict(TAG_SUB_DATA, data);

            if (chestData == null)
            {
                return;
            }

            var chest = _chestParser.ParseToObject(chestData) as Chest;

            if (chest == null)
            {
                return;
            }

            subEventData.Chest = chest.Data;
        }

        /// <summary>
        /// Loot is rebuilt from the data list through TemplateRewardParser.ParseMultipleItems. If
        /// data is not a list, the loot list is left empty.
        /// </summary>
        private void ParseBattleLoot(Dictionary<string, object> data, SubEventData subEventData)
        {
            subEventData.BattleCampaignLoot.Clear();
            var rewardDatas = ConvertToList(TAG_SUB_DATA, data);

            if (rewardDatas == null)
            {
                return;
            }

            var itemsData = _templateRewardParser.ParseMultipleItems(rewardDatas, true);

            for (int i = 0, iMax = itemsData.Count; i < iMax; i++)
            {
                var itemData = itemsData[i];
                subEventData.BattleCampaignLoot.Add(itemData);
            }
        }

        /// <summary>
        /// Global side effect: every event recipe in MergeRecipes is deactivated before this
        /// sub-event's recipes are switched back on. Without a data list, all event recipes end up
        /// inactive.
        /// </summary>
        private void ParseTradeRecipes(Dictionary<string, object> data, SubEventData subEventData)
        {
            subEventData.TradeRecipes.Clear();
            GameMaster.World.MergeRecipes.DeactivateAllEventRecipes();

            List<object> recipesData = ConvertToList(TAG_SUB_DATA, data);
            if (recipesData == null)
            {
                return;
            }

            for (int i = 0, iMax = recipesData.Count; i < iMax; i++)
            {
                uint recipeId = 0;
                if (!Converter.TryConvert(recipesData[i], ref recipeId))
                {
                    continue;
                }

                subEventData.TradeRecipes.Add(recipeId);
                // The second argument is the raw position in the server list, counting skipped
                // entries. For [5, "x", 7], recipe 5 is activated at 0 and recipe 7 at 2.
                GameMaster.World.MergeRecipes.ActivateEventRecipe((int) recipeId, i);
            }
        }
    }
}
