/*
 * Turns a reward response into Reward objects, then into popups and game events. ParseData walks
 * every top-level key, maps it to a RewardOrigin, parses its dictionary into a Reward and stamps
 * the origin on it. Level-up and autobattle entries also fill popup configs kept in fields, and
 * chest entries are stored on the world. NotifyFinished reads the list and configs that ParseData
 * built, so it depends on ParseData having run for the same response. The static
 * MilestoneRewardShowed flag is shared with whatever code shows milestone popups early.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;

namespace Questland
{
    public class RewardsPopupParser : Parser<NullRevertible, NullData>
    {
        /// <summary>
        /// These keys are looked up inside a single reward entry's dictionary, not at the top level
        /// of the response.
        /// </summary>
        private const string TAG_BATTLES_DONE = "autobattles_done";
        private const string TAG_ENERGY_DELTA = "energy_max_delta";
        private const string TAG_UPGRADE_LEVEL_CAP = "upgrade_level_cap";

        private const string TAG_AUTOBATTLE_ITEMS = "autobattle_items2";

        /// <summary>
        /// Popup configs are rebuilt in ParseData for level-up and autobattle entries and handed to
        /// PopupManager in NotifyFinished, so only the last one parsed for each origin is kept.
        /// </summary>
        private QLAutoBattleVictoryPopup.Config _autobattleConfig;
        private QLLevelUpPopupBehaviour.Config _levelUpconfig;

        /// <summary>
        /// Holds the rewards from the latest ParseData call in key order; it is cleared at the
        /// start of each parse.
        /// </summary>
        private readonly List<Reward> _rewards = new List<Reward>();

        /// <summary>
        /// Set when a milestone's reward popup was shown before the server replied; the reply's
        /// milestone reward is then not shown a second time (and the flag is cleared).
        /// </summary>
        public static bool MilestoneRewardShowed;

        public override void NotifyFinished()
        {
            for (int i = 0; i < _rewards.Count; i++)
            {
                var reward = _rewards[i];
                if (reward == null)
                {
                    continue;
                }

                // Every reward raises RewardReceived first, whatever its origin, including the
                // ones that get no popup below.
                GameMaster.Events.Rise(GameEventType.RewardReceived, reward);

                switch (reward.Data.Origin)
                {
                    // The level-up popup uses the config built in ParseData, now given this
                    // reward's data, and achievements are told about the new level.
                    case RewardOrigin.LevelUp:
                        _levelUpconfig.RewardData = reward.Data;
                        PopupManager.Instance.ShowPopup(PopupType.LevelUp, _levelUpconfig);

                        QLAchievements.Instance.OnPlayerLeveledUp();

                        break;

                    case RewardOrigin.Autobattle:
                        _autobattleConfig.Reward = reward;

                        PopupManager.Instance.ShowPopup(PopupType.BattleVictoryAuto, _autobattleConfig);

                        break;

                    // Spin, tavern energy, stage stars and guild donation rewards show nothing
                    // here; they get only the RewardReceived event above.
                    case RewardOrigin.Spin:
                        break;

                    // Crafted parts raise PartCrafted as well and are not shown.
                    case RewardOrigin.Parts:
                        GameMaster.Events.Rise(GameEventType.PartCrafted, reward);
                        break;

                    case RewardOrigin.TavernEnergy:
                        break;

                    case RewardOrigin.StageStars:
                        break;

                    case RewardOrigin.GuildDonate:
                        break;

                    case RewardOrigin.BossChallenge:
                        GameMaster.Events.Rise(GameEventType.BossChallengeBattleReward, reward);
                        break;
                    
                    // Chest rewards are shown only while the events panel is the current screen;
                    // elsewhere nothing is shown here, although ParseData has already stored the
                    // reward as LastChestReward.
                    case RewardOrigin.UniversalChest: // fall through
                    case RewardOrigin.Chest:
                        if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.EventsPanelNew)
                        {
                            reward.Show();
                        }
                        break;

                    case RewardOrigin.ChallengeCraft:
                        reward.Show();
                        break;

                    // If a milestone popup was already shown, this one reward uses up the flag, so
                    // a later milestone reward is shown normally.
                    case RewardOrigin.Milestone:
                        if (MilestoneRewardShowed)
                        {
                            MilestoneRewardShowed = false;
                            break;
                        }

                        reward.Show();
                        break;
                            
                    // Origins without a case of their own fall back to showing the reward.
                    default:
                        reward.Show();
                        break;
                }
            }
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            // Clearing first keeps rewards from an earlier response from being replayed in
            // NotifyFinished.
            _rewards.Clear();
            RewardParser rewardParser = new RewardParser();
            List<object> itemDataList;

            // Each top-level key names the reward's origin; for example, a key that maps to
            // LevelUp and holds a dictionary becomes one Reward whose Origin is LevelUp.
            foreach (string key in data.Keys)
            {
                RewardOrigin rewardOrigin = ServerDictionary.GetRewardOrigin(key);

                Dictionary<string, object> rewardData = ConvertToDict(key, data);

                // A key whose value is not a dictionary, or that RewardParser cannot turn into a
                // Reward, is dropped and gets no entry in _rewards.
                if (rewardData == null)
                {
                    continue;
                }

                if (!(rewardParser.ParseToObject(rewardData) is Reward reward))
                {
                    continue;
                }

                // The origin comes from the key and is written onto the parsed reward data.
                reward.Data.Origin = rewardOrigin;

                switch (rewardOrigin)
                {
                    case RewardOrigin.LevelUp:
                        // Each level-up entry gets a fresh config; missing energy or level-cap
                        // keys leave the config's defaults.
                        _levelUpconfig = new QLLevelUpPopupBehaviour.Config();
                        TryParseType(TAG_ENERGY_DELTA, rewardData, ref _levelUpconfig.AddedEnergy);
                        TryParseType(TAG_UPGRADE_LEVEL_CAP, rewardData, ref _levelUpconfig.AddedItemLvl);
                        break;

                    case RewardOrigin.Autobattle:
                        // A new config receives the battles-done count and the loot list; loot
                        // entries that parse to null are skipped, and the rest become GearItem
                        // instances.
                        _autobattleConfig = new QLAutoBattleVictoryPopup.Config();
                        TryParseType(TAG_BATTLES_DONE, rewardData, ref _autobattleConfig.BattlesDone);

                        itemDataList = ConvertToList(TAG_AUTOBATTLE_ITEMS, rewardData);

                        if (itemDataList != null)
                        {
                            List<ItemData> loot = new TemplateRewardParser().ParseMultipleItems(itemDataList, true);

                            if (loot != null)
                            {
                                _autobattleConfig.Items = new List<GearItem>();

                                for (int j = 0; j < loot.Count; j++)
                                {
                                    ItemData itemData = loot[j];

                                    if (itemData != null)
                                    {
                                        _autobattleConfig.Items.Add(itemData.Create<GearItem>());
                                    }
                                }
                            }
                        }

                        break;
                    // Chest rewards are stored on the world as the last chest reward and are then
                    // queued like any other reward.
                    case RewardOrigin.Chest:
                    case RewardOrigin.UniversalChest:
                        GameMaster.World.LastChestReward = reward;
                        break;
                }

                _rewards.Add(reward);
            }
        }
    }
}
