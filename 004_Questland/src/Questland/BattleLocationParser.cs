/*
 * Turns server dictionaries describing battle locations into BattleLocationData records, including
 * each location's star requirements, star rewards and stages with their per-difficulty costs and
 * rewards. It plugs into the generic network Parser by overriding its hooks. GetTargetObject and
 * GetMultipleContainer both point at the OldBattleLocations container in GameMaster.World.
 * ParseData fills a storage object from one location dictionary, and ParseEventLootForStage
 * handles the event-loot part of each stage. NotifyFinished stamps that container with the current
 * time and schedules the NewBattleLocations event for the next frame.
 */
using Tornelia.Questland.Battle;
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Questland
{
    public class BattleLocationParser : Tornelia.Stone.Network.Parser<BattleLocation, BattleLocationData>
    {
        // API tags
        protected const string TAG_LOCATION_ID = "id";
        /// <summary>
        /// The same key strings are read at different nesting levels. "id", "name" and "image" come
        /// from the location dictionary and again from each stage dictionary, so which constant is
        /// used only marks the level it is meant for.
        /// </summary>
        protected const string TAG_LOCATION_NAME = "name";
        protected const string TAG_LOCATION_ORDERBY = "order_by";
        protected const string TAG_LOCATION_TYPE = "type";

        /// <summary>
        /// The stages value is a dictionary whose values are the per-stage dictionaries; its keys
        /// are never read.
        /// </summary>
        protected const string TAG_LOCATION_STAGES = "stages";
        protected const string TAG_LOCATION_END_DIALOG_ID = "end_dialog";
        protected const string TAG_LOCATION_IS_ENABLED = "is_enabled";

        protected const string TAG_LOCATION_STAGE_LOCATION_ID = "battle_location_id";
        protected const string TAG_LOCATION_STAGE_NUMBER = "stage_no";
        protected const string TAG_LOCATION_STAGE_NAME = "name";
        protected const string TAG_LOCATION_STAGE_ENERGY_COST = "energy";
        protected const string TAG_LOCATION_STAGE_ID = "id";
        protected const string TAG_LOCATION_STAGE_BATTLES_DAILY_LIMIT = "daily_limit";
        /// <summary>
        /// This key is looked up inside a stage's rewards dictionary, not directly in the stage
        /// dictionary.
        /// </summary>
        protected const string TAG_LOCATION_STAGE_EVENT_LOOT = "event_loot_items";

        /// <summary>
        /// A stage's rewards dictionary holds most per-difficulty lists, where list position i is
        /// mapped to a difficulty through GetBattleDifficultyByOrder(i).
        /// </summary>
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS = "rewards";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_GOLD_SPREAD = "gold_spread";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_EXP = "exp";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_GOLD = "gold";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_PREMIUM = "premium";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_HERO_EXP = "heroexp";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_ITEM_EXP = "itemexp";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_FIRST_COMPLETE_PREMIUM = "complete_premium";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_LOOT_INFO = "loot_info";
        protected const string TAG_LOCATION_STAGE_BATTLES_REWARDS_EXTRA_ITEM_ID = "extra_item";
        protected const string TAG_LOCATION_DECORATION = "image";

        protected const string TAG_STAGE_ICON_URL = "image";
        /// <summary>
        /// A flat list of turn counts read from the rewards dictionary, split across difficulties
        /// by position in ParseData.
        /// </summary>
        protected const string TAG_LOCATION_STAGE_STAR_THS = "stars_ths";

        protected const int BATTLE_DIFFICULTYIES_COUNT = 3;

        // stages
        protected const string TAG_LOCATION_STAGE_UNLOCK_CRIT = "crit";
        protected const string TAG_LOCATION_STAGE_UNLOCK_VALUE = "value";
        protected const string TAG_LOCATION_STAGE_UNLOCK_MATCHED = "matched";

        // star rewards
        protected const string TAG_LOCATION_STAR_REWARDS = "star_rewards";
        protected const string TAG_LOCATION_STAR_REWARDS_PREMIUM = "premium";
        protected const string TAG_LOCATION_STAR_REWARDS_ITEMS = "items";
        /// <summary>
        /// Read at location level as a dictionary keyed by difficulty strings, each holding a list
        /// of star counts.
        /// </summary>
        protected const string TAG_LOCATION_STAR_REWARD_REQUIRED_STARS = "req_stars";

        /// <summary>
        /// One instance is reused for the star-reward items, the extra items and the event loot of
        /// every stage.
        /// </summary>
        private readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

        public BattleLocationParser() { }

        public override void NotifyFinished()
        {
            // The timestamp is written before the event is queued, so anything reacting to
            // NewBattleLocations on the next frame sees the new update time.
            GameMaster.World.OldBattleLocations.Data.UpdateTimestamp = Timer.Timestamp();
            GameMaster.Events.RiseNextFrame(GameEventType.NewBattleLocations);
        }

        protected override BattleLocation GetTargetObject(Dictionary<string, object> data)
        {
            int locationId = 0;
            // Without a parsable id there is nothing to look up, so null is returned instead of
            // querying the container.
            if (!TryParseType(TAG_LOCATION_ID, data, ref locationId))
                return null;
            return GameMaster.World.OldBattleLocations.GetLocationById(locationId);
        }

        protected override void ParseData(Dictionary<string, object> data, BattleLocationData storage)
        {
            // Each TryParseType call writes through its ref argument straight into the storage
            // object's field.
            TryParseType(TAG_LOCATION_ID, data, ref storage.Id);
            TryParseType(TAG_LOCATION_NAME, data, ref storage.Name);
            TryParseType(TAG_LOCATION_ORDERBY, data, ref storage.OrderBy);
            // The server's type value is translated through the ServerDictionary.BattleLocation
            // mapping, and the result later chooses the map position at the end of this method.
            TryParseEnum(TAG_LOCATION_TYPE, data, ref storage.Type, ServerDictionary.BattleLocation);
            TryParseType(BattleLocationParser.TAG_LOCATION_DECORATION, data, ref storage.GraphicsID);

            TryParseType(TAG_LOCATION_END_DIALOG_ID, data, ref storage.EndDialogId);
            TryParseType(TAG_LOCATION_IS_ENABLED, data, ref storage.IsEnabled);

            // req stars for difficulty
            Dictionary<string, object> reqStarsDict = ConvertToDict(TAG_LOCATION_STAR_REWARD_REQUIRED_STARS, data);
            // Entries in the star-requirement map are only assigned, never cleared, so a
            // difficulty missing from this payload keeps whatever the storage already held.
            if (reqStarsDict != null)
            {
                foreach (KeyValuePair<string, object> pair in reqStarsDict)
                {
                    List<object> starsObjList = pair.Value as List<object>;

                    if (starsObjList != null)
                    {
                        // A fresh list per difficulty key, filled in server order.
                        List<int> requiredStars = new List<int>();

                        for (int i = 0; i < starsObjList.Count; i++)
                        {
                            int stars = 0;
                            // stars starts at 0 and is added on every pass, so the result always
                            // has exactly one entry per server element and keeps positions aligned
                            // with the server list.
                            TryParseFromList(i, starsObjList, ref stars);
                            requiredStars.Add(stars);
                        }

                        // The difficulty key string is converted to a BattleDifficulty, and the
                        // whole list for that difficulty is replaced.
                        storage.StarRequirments[ServerDictionary.GetBattleDifficultyFromString(pair.Key)] = requiredStars;
                    }
                }
            }

            // star rewards
            Dictionary<string, object> starRewardsDict = ConvertToDict(TAG_LOCATION_STAR_REWARDS, data);
            if (starRewardsDict != null)
            {
                foreach (KeyValuePair<string, object> pair in starRewardsDict)
                {
                    List<object> rewardsList = pair.Value as List<object>;

                    if (rewardsList != null)
                    {
                        // The list is created before any entry is checked, so a difficulty whose
                        // entries are all non-dictionaries ends up with an empty list rather than
                        // none.
                        storage.StarRewards[ServerDictionary.GetBattleDifficultyFromString(pair.Key)] = new List<BattleLocationData.StarRewardData>();

                        for (int i = 0; i < rewardsList.Count; i++)
                        {
                            Dictionary<string, object> singleReward = rewardsList[i] as Dictionary<string, object>;

                            if (singleReward != null)
                            {
                                BattleLocationData.StarRewardData rewardData = new BattleLocationData.StarRewardData();
                                TryParseType(TAG_LOCATION_STAR_REWARDS_PREMIUM, singleReward, ref rewardData.Premium);
                                // The items list of a single reward goes to the shared template
                                // parser, which produces the one item stored on this reward.
                                rewardData.Item = _templateRewardParser.ParseItem(ConvertToList(TAG_LOCATION_STAR_REWARDS_ITEMS, singleReward));
                                storage.StarRewards[ServerDictionary.GetBattleDifficultyFromString(pair.Key)].Add(rewardData);
                            }
                        }
                    }
                }
            }

            // Stages are cleared first, so parsing the same storage again replaces its stages
            // instead of appending to them.
            storage.Stages.Clear();

            Dictionary<string, object> stagesDict = ConvertToDict(TAG_LOCATION_STAGES, data);
            if (stagesDict != null)
            {
                foreach (Dictionary<string, object> stageData in stagesDict.Values)
                {
                    // A new stage object is built for each entry and added only after all its
                    // fields are filled.
                    BattleStageData stage = new BattleStageData();
                    TryParseType(TAG_LOCATION_STAGE_ID, stageData, ref stage.ID);
                    TryParseType(TAG_LOCATION_STAGE_LOCATION_ID, stageData, ref stage.BattleLocationId);
                    TryParseType(TAG_LOCATION_STAGE_NUMBER, stageData, ref stage.StageNumber);
                    TryParseType(TAG_LOCATION_STAGE_NAME, stageData, ref stage.Name);
                    TryParseType(TAG_LOCATION_STAGE_BATTLES_DAILY_LIMIT, stageData, ref stage.DailyLimit);
                    TryParseType(TAG_LOCATION_DECORATION, stageData, ref stage.GraphicsID);

                    // energy costs
                    List<object> energyObjList = ConvertToList(TAG_LOCATION_STAGE_ENERGY_COST, stageData);
                    // Energy costs are positional: for example, a list [5, 6, 8] puts 5 on
                    // GetBattleDifficultyByOrder(0), 6 on order 1 and 8 on order 2.
                    if (energyObjList != null)
                    {
                        for (int i = 0; i < energyObjList.Count; i++)
                        {
                            int energy = energyObjList[i].ConvertToObject<int>();
                            stage.EnergyCost[ServerDictionary.GetBattleDifficultyByOrder(i)] = energy;
                        }
                    }

                    Dictionary<string, object> ProgressGainsDict = ConvertToDict(TAG_LOCATION_STAGE_BATTLES_REWARDS, stageData);
                    if (ProgressGainsDict != null)
                    {
                        Dictionary<string, object> eventLootDict = ConvertToDict(TAG_LOCATION_STAGE_EVENT_LOOT, ProgressGainsDict);
                        // Event loot is parsed only when the stage has a rewards dictionary, and
                        // ParseEventLootForStage itself handles a missing event-loot entry.
                        ParseEventLootForStage(eventLootDict, stage);
                    }

                    TryParseType(TAG_LOCATION_STAGE_BATTLES_REWARDS_GOLD_SPREAD, ProgressGainsDict, ref stage.RewardGoldSpread);

                    // Experience, hero experience, item experience, gold, premium and
                    // first-complete premium below all use the same positional mapping from list
                    // index to difficulty as the energy costs.
                    List<object> expObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_EXP, ProgressGainsDict);
                    if (expObjList != null)
                    {
                        for (int i = 0; i < expObjList.Count; i++)
                        {
                            int exp = expObjList[i].ConvertToObject<int>();
                            stage.RewardExp[ServerDictionary.GetBattleDifficultyByOrder(i)] = exp;
                        }
                    }

                    // hero exp (currency)
                    List<object> heroExpObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_HERO_EXP, ProgressGainsDict);
                    if (heroExpObjList != null)
                    {
                        for (int i = 0; i < heroExpObjList.Count; i++)
                        {
                            int heroExp = heroExpObjList[i].ConvertToObject<int>();
                            stage.RewardHeroExp[ServerDictionary.GetBattleDifficultyByOrder(i)] = heroExp;
                        }
                    }

                    // item exp (currency)
                    List<object> itemUpgradeCurrencyObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_ITEM_EXP, ProgressGainsDict);
                    if (itemUpgradeCurrencyObjList != null)
                    {
                        for (int i = 0; i < itemUpgradeCurrencyObjList.Count; i++)
                        {
                            int itemUpgradeExp = itemUpgradeCurrencyObjList[i].ConvertToObject<int>();
                            stage.ItemUpgradeCurrency[ServerDictionary.GetBattleDifficultyByOrder(i)] = itemUpgradeExp;
                        }
                    }

                    // gold
                    List<object> goldObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_GOLD, ProgressGainsDict);
                    if (goldObjList != null)
                    {
                        for (int i = 0; i < goldObjList.Count; i++)
                        {
                            int gold = goldObjList[i].ConvertToObject<int>();
                            stage.RewardGold[ServerDictionary.GetBattleDifficultyByOrder(i)] = gold;
                        }
                    }

                    // premium
                    List<object> premiumObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_PREMIUM, ProgressGainsDict);
                    if (premiumObjList != null)
                    {
                        for (int i = 0; i < premiumObjList.Count; i++)
                        {
                            int premium = premiumObjList[i].ConvertToObject<int>();
                            stage.RewardPremium[ServerDictionary.GetBattleDifficultyByOrder(i)] = premium;
                        }
                    }

                    // first complete premium
                    List<object> firstCompletePremiumObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_FIRST_COMPLETE_PREMIUM, ProgressGainsDict);
                    if (firstCompletePremiumObjList != null)
                    {
                        for (int i = 0; i < firstCompletePremiumObjList.Count; i++)
                        {
                            int firstCompletePremium = firstCompletePremiumObjList[i].ConvertToObject<int>();
                            stage.FirstCompletePremium[ServerDictionary.GetBattleDifficultyByOrder(i)] = firstCompletePremium;
                        }
                    }

                    // extra item
                    List<object> extraItemsObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_EXTRA_ITEM_ID, ProgressGainsDict);
                    if (extraItemsObjList != null)
                    {
                        // The extra items are parsed as a batch first, and the resulting list is
                        // then spread over difficulties by position, so item i goes to difficulty
                        // order i.
                        List<ItemData> extraItemList = _templateRewardParser.ParseMultipleItems(extraItemsObjList, false);

                        for (int i = 0; i < extraItemList.Count; i++)
                        {
                            stage.ExtraItems[ServerDictionary.GetBattleDifficultyByOrder(i)] = extraItemList[i];
                        }
                    }

                    // loot info
                    List<object> lootInfoObjList = ConvertToList(TAG_LOCATION_STAGE_BATTLES_REWARDS_LOOT_INFO, ProgressGainsDict);

                    // Loot qualities are appended in server order as one flat list, not keyed by
                    // difficulty.
                    if (lootInfoObjList != null)
                    {
                        for (int i = 0; i < lootInfoObjList.Count; i++)
                        {
                            // Each entry is read as a string and mapped to an item quality through
                            // ServerDictionary.GearItemQuality.
                            GearItem.ItemQuality questQuality = ServerDictionary.GearItemQuality(lootInfoObjList[i].ConvertToObject<string>());
                            stage.LootQuality.Add(questQuality);
                        }
                    }

                    // Star things
                    List<object> starThsObjList = ConvertToList(TAG_LOCATION_STAGE_STAR_THS, ProgressGainsDict);

                    if (starThsObjList != null)
                    {
                        // All three lists are created whenever the key is present, so a difficulty
                        // that receives no values still has an empty list.
                        stage.StarsRequiredTurns[BattleDifficulty.Normal] = new List<int>();
                        stage.StarsRequiredTurns[BattleDifficulty.Hard] = new List<int>();
                        stage.StarsRequiredTurns[BattleDifficulty.Hell] = new List<int>();

                        for (int i = 0; i < starThsObjList.Count; i++)
                        {
                            int turns = 0;
                            BattleDifficulty diff = BattleDifficulty.Normal;

                            TryParseFromList(i, starThsObjList, ref turns);

                            // Positions fall into pairs: with six values, indices 0–1 go to
                            // Normal, 2–3 to Hard and 4–5 to Hell. Any index from 4 upward lands
                            // in Hell, so a seventh value would become a third Hell threshold.
                            if (i < 2)
                            {
                                diff = BattleDifficulty.Normal;
                            }
                            else if (i > 1 && i < 4)
                            {
                                diff = BattleDifficulty.Hard;
                            }
                            else
                            {
                                diff = BattleDifficulty.Hell;
                            }

                            stage.StarsRequiredTurns[diff].Add(turns);
                        }
                    }

                    storage.Stages.Add(stage);
                }
            }

            // Hard coded battle map locations switch
            Vector3 location = BattleMapLocations.ContainsKey(storage.Type) ? BattleMapLocations[storage.Type] : Vector3.zero;

            storage.MapLocationX = location.x;
            storage.MapLocationY = location.y;
        }

        /// <summary>
        /// Replaces a stage's event loot with the lists found in the event-loot dictionary, keyed
        /// by each difficulty's server string.
        /// </summary>
        private void ParseEventLootForStage(Dictionary<string, object> eventLootDict, BattleStageData stageData)
        {
            // reset difficulty level event loot for all difficulties
            stageData.EventLoot.Clear();

            if (eventLootDict == null)
                return;

            // get event loot for all difficulties
            foreach (BattleDifficulty diff in Enum.GetValues(typeof(BattleDifficulty)))
            {
                // BattleDifficulty.None is not a real difficulty and never has a loot list.
                if (diff == BattleDifficulty.None)
                    continue;

                string diffStr = ServerDictionary.GetBattleDifficulty(diff);
                // A difficulty with no server string cannot be used as a key, so it is skipped.
                if (string.IsNullOrEmpty(diffStr))
                    continue;

                List<object> lootList = ConvertToList(diffStr, eventLootDict);

                if (lootList == null)
                    continue;

                // Each difficulty's loot is parsed separately, and an unparsable or missing list
                // simply leaves that difficulty without an entry.
                List<ItemData> itemList = _templateRewardParser.ParseMultipleItems(lootList, true);

                if (itemList == null)
                    continue;

                stageData.EventLoot[diff] = itemList;
            }
        }

        protected override Tornelia.Stone.Network.MultiDataContainer<BattleLocation, BattleLocationData> GetMultipleContainer()
        {
            // This is the same container that GetTargetObject searches and NotifyFinished
            // timestamps.
            return GameMaster.World.OldBattleLocations;
        }

        /// <summary>
        /// Fixed map positions per location type, built with the two-argument Vector3 constructor
        /// so z is always 0. Types not present here fall back to the origin in ParseData.
        /// </summary>
        private static readonly Dictionary<BattleLocationType, UnityEngine.Vector3> BattleMapLocations = new Dictionary<BattleLocationType, UnityEngine.Vector3>()
        {
            { BattleLocationType.Ruins, new Vector3(-559, -481)  },
            { BattleLocationType.Ruins2, new Vector3(-572, -530) },
            { BattleLocationType.Forest, new Vector3(-716, -181) },
            { BattleLocationType.Forest2, new Vector3(-513, -40) },
            { BattleLocationType.Swamp, new Vector3(-689, 164) },
            { BattleLocationType.Swamp2, new Vector3(-572, 291) },
            { BattleLocationType.Desert, new Vector3(-292, 287) },
            { BattleLocationType.Desert2, new Vector3(-193, 152) },
            { BattleLocationType.Cemetery, new Vector3(-287, -96) },
            { BattleLocationType.Cemetery2, new Vector3(-215, -235) },
            { BattleLocationType.Winter, new Vector3(-268, -496) },
            { BattleLocationType.Winter2, new Vector3(-74, -642) },
            { BattleLocationType.Shore, new Vector3(257, -523) },
            { BattleLocationType.Shore2, new Vector3(209, -292) },
            { BattleLocationType.Cave, new Vector3(280, -28) },
            { BattleLocationType.Cave2, new Vector3(-19, -29) },
            { BattleLocationType.Canyon, new Vector3(62, 174) },
            { BattleLocationType.Canyon2, new Vector3(42, 318) },
            { BattleLocationType.Volcano, new Vector3(321, 334) },
            { BattleLocationType.Volcano2, new Vector3(374, 141) },
            { BattleLocationType.Volcano3, new Vector3(530, 288) },
            { BattleLocationType.Jungle, new Vector3(664, 177) },
            { BattleLocationType.Jungle2, new Vector3(584, 70) },
            { BattleLocationType.Jungle3, new Vector3(515, -91) },
            { BattleLocationType.Island, new Vector3(706, -303) },
            { BattleLocationType.Island2, new Vector3(571, -470) },
            { BattleLocationType.Island3, new Vector3(740, -591) }
        };
    }
}
