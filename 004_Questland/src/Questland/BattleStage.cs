/*
 * Wraps one stage's server data and works out rewards, star thresholds, unlock state and
 * auto-battle limits for each difficulty. Most per-difficulty values come from dictionaries keyed
 * by difficulty, and a missing key reads as 0. Hero-experience, upgrade-currency and gold rewards
 * are raised when the matching event is active with a positive modifier. GetState combines the win
 * count with unlock flags to give Done, Current or Blocked, and IsBattleActive also takes the
 * daily win limit into account. Quest, location, timer and hero data come from GameMaster.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Network;
using UnityEngine;
using Zenject;
using Tornelia.Stone;

namespace Questland
{
    public class BattleStage : DataObject<BattleStageData>
    {
        public int ID
        {
            get { return Data.ID; }
        }

        public int BattleLocationID
        {
            get { return Data.BattleLocationId; }
        }

        public int StageNumber
        {
            get { return Data.StageNumber; }
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public Tornelia.Stone.Resources.AssetBundleInfo Image
        {
            // Looked up again on every read, from the stage's graphics id.
            get { return GameMaster.Resources.GetAssetBundleInfo(Data.GraphicsID); }
        }

        /// <summary>
        /// A percentage used by GetMinGoldReward and GetMaxGoldReward to spread the base gold down
        /// and up.
        /// </summary>
        public int RewardGoldSpread
        {
            get { return Data.RewardGoldSpread; }
        }

        public int DailyLimit
        {
            get { return Data.DailyLimit; }
        }

        private Dictionary<BattleDifficulty, int> RewardExp
        {
            get { return Data.RewardExp; }
        }

        private Dictionary<BattleDifficulty, int> RewardHeroExp
        {
            get { return Data.RewardHeroExp; }
        }

        private Dictionary<BattleDifficulty, int> ItemUpgradeCurrency
        {
            get { return Data.ItemUpgradeCurrency; }
        }

        private Dictionary<BattleDifficulty, int> RewardGold
        {
            get { return Data.RewardGold; }
        }

        private Dictionary<BattleDifficulty, int> BattlesWonDaily
        {
            get { return Data.BattlesWonDaily; }
        }

        private Dictionary<BattleDifficulty, int> BattlesWon
        {
            get { return Data.BattlesWon; }
        }

        private Dictionary<BattleDifficulty, int> DailyLimitResetsDone
        {
            get { return Data.DailyLimitResetsDone; }
        }

        private Dictionary<BattleDifficulty, int> RewardPremium
        {
            get { return Data.RewardPremium; }
        }

        private Dictionary<BattleDifficulty, int> FirstCompletePremium
        {
            get { return Data.FirstCompletePremium; }
        }

        private Dictionary<BattleDifficulty, List<int>> StarsRequiredTurns
        {
            get { return Data.StarsRequiredTurns; }
        }

        private Dictionary<BattleDifficulty, int> OwnedStars
        {
            get { return Data.OwnedStars; }
        }

        public List<GearItem.ItemQuality> LootQuality
        {
            get { return Data.LootQuality; }
        }

        public bool IsPreviousStageUnlocked
        {
            get { return Data.IsPreviousStageUnlocked; }
        }

        public bool HardUnlocked
        {
            get { return Data.HardUnlocked; }
        }

        public bool HellUnlocked
        {
            get { return Data.HellUnlocked; }
        }

        public int GetBattleCost(BattleDifficulty difficulty)
        {
            return Data.EnergyCost.ContainsKey(difficulty) ? Data.EnergyCost[difficulty] : 0;
        }

        public int GetEnergyCostAutoBattle(BattleDifficulty difficulty)
        {
            // The energy needed to run every auto battle that GetAutoBattlesLeft allows; for
            // example, 7 battles at a cost of 6 need 42.
            return GetAutoBattlesLeft(difficulty) * Mathf.RoundToInt(GetBattleCost(difficulty));
        }

        public int GetAutoBattleResetPrice()
        {
            // With no auto-battle timer running, the reset is free.
            if (!Timer.HasTimer(TimerType.AutoBattle))
                return 0;
            
            var minutesLeft = Timer.GetSecondsLeft(TimerType.AutoBattle) / 60;
            // Two per full ten minutes left, kept between 2 and 10. For example, 35 minutes gives
            // floor(3.5)*2 = 6, 5 minutes gives 0, which is raised to 2, and 70 minutes gives 14,
            // which is capped at 10.
            return Mathf.RoundToInt(Mathf.Max(2, Mathf.Min(10, Mathf.Floor(minutesLeft / 10f) * 2)));
        }


        private const int MAX_AUTO_BATTLE_COUNT = 10;
        public int GetAutoBattlesLeft(BattleDifficulty difficulty)
        {
            // Battles still allowed today for this difficulty under the daily limit.
            var battlesLeft = DailyLimit - GetDailyWonBattles(difficulty);
            
            var energyTotal = GameMaster.Hero.Data.Energy;
            var currentBattleEnergyCost = Mathf.RoundToInt(GetBattleCost(difficulty));
            // How many battles the hero's energy pays for; for example, 50 energy at a cost of 6
            // gives 8, and a cost of 0 gives 0.
            var battleLimit = currentBattleEnergyCost > 0 ? (energyTotal / currentBattleEnergyCost) : 0;

            // The smallest of the energy limit, the daily remainder and the cap of 10; for
            // example, min(8, 7, 10) = 7.
            battleLimit = Mathf.Min(Mathf.Min(battleLimit, battlesLeft), MAX_AUTO_BATTLE_COUNT);
            
            return battleLimit > 0 ? battleLimit : MAX_AUTO_BATTLE_COUNT;
        }

        public bool HasQuest(BattleDifficulty difficulty)
        {
            var quests = GameMaster.Quests.GetQuestsByType(QuestType.Quest);
            
            for (int i = 0; i < quests.Count; i++)
            {
                if (!quests[i].HasCriterium)
                    continue;
                
                // Only an unfinished quest whose criterium names this exact location, stage and
                // difficulty counts.
                if (!quests[i].Completed &&
                    quests[i].Criterium.BattleLocationId == BattleLocationID && 
                    quests[i].Criterium.StageNumber == StageNumber &&
                    quests[i].Criterium.GetBattleDifficulty() == difficulty)
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsDone(BattleDifficulty difficulty)
        {
            // Done needs at least one win on this difficulty and the previous stage unlocked.
            return GetBattleCriteriaMet(difficulty) && AreCriteriaMet();
        }

        public bool AreCriteriaMet()
        {
            return IsPreviousStageUnlocked;
        }

        public int GetBattlesWon(BattleDifficulty difficulty)
        {
            return BattlesWon.ContainsKey(difficulty) ? BattlesWon[difficulty] : 0;
        }

        public int GetRewardExp(BattleDifficulty difficulty)
        {
            return RewardExp.ContainsKey(difficulty) ? RewardExp[difficulty] : 0;
        }

        public int GetRewardHeroExp(BattleDifficulty difficulty)
        {
            if (!ItemUpgradeCurrency.ContainsKey(difficulty))
                return 0;

            int heroExp = RewardHeroExp.ContainsKey(difficulty) ? RewardHeroExp[difficulty] : 0;

            // The event bonus is added on top of the base amount; for example, 100 experience with
            // modifier 0.5 gives 50 + 100 = 150.
            var eventConfig = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleExperience);
            if (eventConfig == null || !eventConfig.IsActive())
                return heroExp;

            var modifier = eventConfig.ModifierValue;

            if (modifier > 0)
                heroExp = (int) (heroExp * modifier) + heroExp;

            return heroExp;
        }

        public int GetItemUpgradeCurrency(BattleDifficulty difficulty)
        {
            if (!ItemUpgradeCurrency.ContainsKey(difficulty)) 
                return 0;
            
            int upgradeCurrency = ItemUpgradeCurrency[difficulty];

            var eventConfig = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleItemUpgradeCurrency);
            // Unlike the other rewards, this event bonus also needs the hero to reach the level
            // set in the world config.
            if (eventConfig == null || !eventConfig.IsActive() || GameMaster.Hero.Stats.Level < GameMaster.World.Config.EventBattleExperienceRequiredLevel) 
                return upgradeCurrency;

            var modifier = eventConfig.ModifierValue;

            if (modifier > 0)
                upgradeCurrency = (int) (upgradeCurrency * modifier) + upgradeCurrency;
            return upgradeCurrency;
        }

        public int GetRewardGold(BattleDifficulty difficulty)
        {
            return RewardGold.ContainsKey(difficulty) ? RewardGold[difficulty] : 0;
        }

        public int GetRewardPremium(BattleDifficulty difficulty)
        {
            return RewardPremium.ContainsKey(difficulty) ? RewardPremium[difficulty] : 0;
        }

        public int GetDailyWonBattles(BattleDifficulty difficulty)
        {
            return BattlesWonDaily.ContainsKey(difficulty) ? BattlesWonDaily[difficulty] : 0;
        }

        public int GetDailyLimitResetsDone(BattleDifficulty difficulty)
        {
            return DailyLimitResetsDone.ContainsKey(difficulty) ? DailyLimitResetsDone[difficulty] : 0;
        }

        public int GetRequiredTurnsForStars(BattleDifficulty difficulty, int starNumber)
        {
            if (StarsRequiredTurns.ContainsKey(difficulty))
            {
                // The list for a difficulty holds the 2-star turn limit first and the 3-star limit
                // second; any other star number, or a missing difficulty, gives 999.
                switch (starNumber)
                {
                    case 2:
                        return StarsRequiredTurns[difficulty][0];
                    case 3:
                        return StarsRequiredTurns[difficulty][1];
                }
            }

            return 999;
        }

        public int GetStarsForTurn(BattleDifficulty difficulty, int turnNumber)
        {
            // For example, with limits [10, 6]: turn 5 gives 3 stars, turn 8 gives 2, and turn 12
            // gives 1. With no limits, any turn up to 999 gives 3 stars.
            if (GetRequiredTurnsForStars(difficulty, 3) >= turnNumber)
                return 3;
            if (GetRequiredTurnsForStars(difficulty, 2) >= turnNumber)
                return 2;

            return 1;
        }

        public int GetOwnedStars(BattleDifficulty difficulty)
        {
            return OwnedStars.ContainsKey(difficulty) ? OwnedStars[difficulty] : 0;
        }

        public GearItem GetExtraItem(BattleDifficulty difficulty)
        {
            // Only an entry with a template id above 0 counts as a real item; IsBoss depends on
            // this.
            if (Data.ExtraItems.TryGetValue(difficulty, out var itemData))
                if (itemData.TemplateID > 0u)
                    return DataObject<ItemData>.Create<GearItem>(itemData);

            return null;
        }

        public long GetFirstCompletePremium(BattleDifficulty difficulty)
        {
            return FirstCompletePremium.ContainsKey(difficulty) ? FirstCompletePremium[difficulty] : 0;
        }

        public bool GetBattleCriteriaMet(BattleDifficulty difficulty)
        {
            if (BattlesWon.ContainsKey(difficulty))
                return BattlesWon[difficulty] >= 1; // 1 is the number of battle wins that is needed to mark the stage as done

            return false;
        }

        public bool IsUnlocked(BattleDifficulty difficulty, bool isEvent = false)
        {
            if (difficulty == BattleDifficulty.Normal)
            {
                // For an event, stage 1 on Normal is open without meeting the usual criteria.
                if (isEvent && StageNumber == 1)
                    return true;
                
                return AreCriteriaMet();
            }

            if (difficulty == BattleDifficulty.Hard)
                return HardUnlocked;

            if (difficulty == BattleDifficulty.Hell)
                return HellUnlocked;

            Log.Message(MessageType.Warning, "There is no difficulty with name: " + difficulty);
            return false;
        }

        public BattleLocation GetBattleLocation()
        {
            return GameMaster.World.BattleLocations.GetLocationById(BattleLocationID);
        }

        public int GetMinGoldReward(BattleDifficulty difficulty)
        {
            if (!ItemUpgradeCurrency.ContainsKey(difficulty)) 
                return 0;
            
            // Integer maths runs before the rounding. For example, 100 gold with a spread of 20
            // gives 100 - 2000/100 = 80, and GetMaxGoldReward gives 120.
            int goldReward = Mathf.RoundToInt(GetRewardGold(difficulty) - (GetRewardGold(difficulty) * RewardGoldSpread) / 100);

            var eventConfig = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleGold);
            if (eventConfig == null || !eventConfig.IsActive()) 
                return goldReward;

            var modifier = eventConfig.ModifierValue;

            if (modifier > 0)
                goldReward = (int) (goldReward * modifier) + goldReward;
            
            return goldReward;
        }

        public int GetMaxGoldReward(BattleDifficulty difficulty)
        {
            if (!ItemUpgradeCurrency.ContainsKey(difficulty)) 
                return 0;
            
            int goldReward = Mathf.RoundToInt(GetRewardGold(difficulty) + (GetRewardGold(difficulty) * RewardGoldSpread) / 100);

            var eventConfig = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleGold);
            if (eventConfig == null || !eventConfig.IsActive()) 
                return goldReward;

            var modifier = eventConfig.ModifierValue;

            if (modifier > 0)
                goldReward = (int) (goldReward * modifier) + goldReward;

            return goldReward;
        }

        public bool IsBoss(BattleDifficulty difficulty)
        {
            return GetExtraItem(difficulty) != null;
        }

        public StageSlotState GetState(BattleDifficulty difficulty)
        {
            // Done is checked first, so a stage that is won and unlocked never reports Current.
            if (IsDone(difficulty))
            {
                return StageSlotState.Done;
            }

            if (CheckCurrentCriteria(difficulty))
            {
                return StageSlotState.Current;
            }

            return StageSlotState.Blocked;
        }

        public bool IsBattleActive(BattleDifficulty difficulty)
        {
            bool isLimitReached = GetDailyWonBattles(difficulty) >= DailyLimit;
            StageSlotState currentState = GetState(difficulty);
            // Current and Done both count, so only a Blocked stage or a reached daily limit makes
            // this false.
            bool isStageLocked = currentState == StageSlotState.Done || currentState == StageSlotState.Current;
            
            return isStageLocked && !isLimitReached;
        }
        
        /// <summary>
        /// Uses the same unlock rules as IsUnlocked, except that the stage-1 event case doesn't
        /// apply here.
        /// </summary>
        private bool CheckCurrentCriteria(BattleDifficulty difficulty)
        {
            if (difficulty == BattleDifficulty.Normal)
                return AreCriteriaMet();
            if (difficulty == BattleDifficulty.Hard)
                return HardUnlocked;
            if (difficulty == BattleDifficulty.Hell)
                return HellUnlocked;

            return false;
        }

        public bool IsLowerDifficultyBattleFinished(BattleDifficulty difficulty)
        {
            // Hell needs both lower difficulties done, not just Hard.
            if (difficulty == BattleDifficulty.Normal)
                return true;
            if (difficulty == BattleDifficulty.Hard)
                return IsDone(BattleDifficulty.Normal);
            if (difficulty == BattleDifficulty.Hell)
                return IsDone(BattleDifficulty.Normal) && IsDone(BattleDifficulty.Hard);
            return false;
        }

        public List<GearItem> GetEventRewardItems(BattleDifficulty configDifficulty)
        {
            var items = new List<GearItem>();
            
            // A difficulty with no event loot gives an empty list, not null.
            if (!Data.EventLoot.TryGetValue(configDifficulty, out var itemDatas)) 
                return items;
            
            if (itemDatas == null)
            {
                GLog.Warning("Item datas are null");
                return items;
            }            

            for (int i = 0, iMax = itemDatas.Count; i < iMax; i++)
            {
                var itemData = itemDatas[i];
                var item = DataObject<ItemData>.Create<GearItem>(itemData);

                items.Add(item);
            }
            
            return items;
        }
    }
}
