/*
 * Wraps one battle location's data and derives campaign progress from its stage list: which
 * difficulties are unlocked, how many stars are owned, and which star rewards can be claimed.
 * Stage queries build fresh BattleStage wrappers over the stored stage data on each call. Claimed
 * star rewards are tracked per difficulty as a bitmask of reward indexes. A separate in-memory
 * layer of per-difficulty snapshots (unlock state, owned stars, last stage played) is written by
 * SaveHistoryData and read back through the TryGet methods and WasUnlockedBefore.
 */
using Tornelia.Stone;
namespace Questland
{
    using Tornelia.Questland.Battle;
    using Tornelia.Stone.Network;
    using Tornelia.Stone.Resources;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class BattleLocation : DataObject<BattleLocationData>, IComparable
    {
        /// <summary>
        /// Snapshots written only by SaveHistoryData; they are fields of this object, not part of
        /// the data record.
        /// </summary>
        private readonly Dictionary<BattleDifficulty, int> _lastOwnedStars = new Dictionary<BattleDifficulty, int>();
        private readonly Dictionary<BattleDifficulty, int> _lastPlayedStages = new Dictionary<BattleDifficulty, int>();
        private readonly Dictionary<BattleDifficulty, bool> _wasUnlockedBefore = new Dictionary<BattleDifficulty, bool>();

        /// <summary>
        /// Replaces the stored data of the stage with the same ID at the same position in the list;
        /// when no stage matches, nothing is added and the list stays unchanged.
        /// </summary>
        public void AddStage(BattleStage stage)
        {
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (base.Data.Stages[i].ID == stage.ID)
                {
                    base.Data.Stages.RemoveAt(i);
                    base.Data.Stages.Insert(i, stage.Data);
                    return;
                }
            }
        }

        /// <summary>
        /// A stage counts as cleared when it is open on that difficulty (criteria met for Normal,
        /// the hard or hell unlock flag otherwise) and has at least one win there. The result is
        /// true only when every stage counts, so an empty list or any other difficulty value gives
        /// false.
        /// </summary>
        public bool AllStagesCleared(BattleDifficulty difficulty)
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return false;
            }
            int clearedCount = 0;
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                BattleStage stage = DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]);
                if (((difficulty == BattleDifficulty.Normal) && stage.AreCriteriaMet()) || ((difficulty == BattleDifficulty.Hard) && stage.HardUnlocked) || ((difficulty == BattleDifficulty.Hell) && stage.HellUnlocked))
                {
                    int battlesWon = stage.GetBattlesWon(difficulty);
                    if (battlesWon > 0)
                    {
                        clearedCount++;
                    }
                }
            }
            return (clearedCount == base.Data.Stages.Count);
        }

        /// <summary>
        /// Needs both enough owned stars for that reward's threshold and the reward's bit not yet
        /// set.
        /// </summary>
        public bool CanRewardBeCollected(BattleDifficulty difficulty, int index)
        {
            return ((this.GetStarRequirement(difficulty, index) <= this.GetOwnedStars(difficulty)) && !this.IsRewardCollected(difficulty, index));
        }

        /// <summary>
        /// Claimed rewards are bits in one int per difficulty: collecting index 2 on a mask of 1
        /// stores 1 | 4 = 5. A missing entry reads as 0 from TryGetValue. Returns false without
        /// change when the bit is already set.
        /// </summary>
        public bool CollectReward(BattleDifficulty difficulty, int index)
        {
            if (this.IsRewardCollected(difficulty, index))
            {
                return false;
            }
            int claimedMask;
            base.Data.StarRewardsClaimed.TryGetValue(difficulty, out claimedMask);
            base.Data.StarRewardsClaimed[difficulty] = claimedMask | (1 << index);
            return true;
        }

        /// <summary>
        /// Orders by OrderBy ascending, so List.Sort in BattleLocations puts lower OrderBy first;
        /// any object that is not a BattleLocation compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (!(obj is BattleLocation))
            {
                return 0;
            }
            BattleLocation location = (BattleLocation) obj;
            return (base.Data.OrderBy - location.Data.OrderBy);
        }

        /// <summary>
        /// Sums each stage's stars for the difficulty; stages with no entry for it add nothing.
        /// </summary>
        public int GetOwnedStars(BattleDifficulty difficulty)
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return 0;
            }
            int ownedStars = 0;
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                int stageStars;
                if (base.Data.Stages[i].OwnedStars.TryGetValue(difficulty, out stageStars))
                {
                    ownedStars += stageStars;
                }
            }
            return ownedStars;
        }

        /// <summary>
        /// Walks the difficulty values 1 through 3 and adds up the owned stars on each.
        /// </summary>
        public int GetOwnedStarsOnAllDifficulties()
        {
            int ownedStars = 0;
            for (int i = 1; i <= 3; i++)
            {
                BattleDifficulty difficulty = (BattleDifficulty) i;
                ownedStars += this.GetOwnedStars(difficulty);
            }
            return ownedStars;
        }

        /// <summary>
        /// Same walk over difficulty values 1 to 3, but summing each difficulty's third reward
        /// threshold through TotalStarCount.
        /// </summary>
        public int GetTotalStarsOnAllDifficulties()
        {
            int totalStars = 0;
            for (int i = 1; i <= 3; i++)
            {
                BattleDifficulty difficulty = (BattleDifficulty) i;
                totalStars += this.TotalStarCount(difficulty);
            }
            return totalStars;
        }

        /// <summary>
        /// Finds the first locked stage at index i and returns (i - 1) / (count - 1); with 5 stages
        /// and index 3 locked that is 2 / 4 = 0.5. Returns 1 if none is locked, and 0 for a
        /// difficulty value of 0 or a location with no stages.
        /// </summary>
        public float GetStagesUnlockProgress(BattleDifficulty selectedDifficulty, bool isEvent = false)
        {
            if (selectedDifficulty == 0)
            {
                return 0f;
            }
            List<BattleStage> allStages = this.GetAllStages();
            if (allStages == null)
            {
                GLog.Warning("Stages are null", new object[0]);
                return 0f;
            }
            int count = allStages.Count;
            for (int i = 0; i < count; i++)
            {
                BattleStage stage = allStages[i];
                if (!stage.IsUnlocked(selectedDifficulty, isEvent))
                {
                    return (((float) (i - 1)) / ((float) (count - 1)));
                }
            }
            return 1f;
        }

        public int GetStageCount()
        {
            return base.Data.Stages.Count;
        }

        public int GetStagesCount()
        {
            return base.Data.Stages.Count;
        }

        /// <summary>
        /// A reward with a positive Premium becomes a gems item of that amount; otherwise the
        /// stored item data is wrapped. An unknown difficulty or an index past the list gives null.
        /// </summary>
        public GearItem GetStarReward(BattleDifficulty difficulty, int index)
        {
            if (!base.Data.StarRewards.ContainsKey(difficulty) || (base.Data.StarRewards[difficulty].Count <= index))
            {
                return null;
            }
            int premium = base.Data.StarRewards[difficulty][index].Premium;
            ItemData item = base.Data.StarRewards[difficulty][index].Item;
            return ((premium > 0) ? GearItem.CreateGemsItem(premium) : DataObject<ItemData>.Create<GearItem>(item));
        }

        /// <summary>
        /// Builds the whole reward list the same way as GetStarReward, but returns null, not an
        /// empty list, when the difficulty has no rewards.
        /// </summary>
        public List<GearItem> GetStarRewards(BattleDifficulty difficulty)
        {
            if (!base.Data.StarRewards.ContainsKey(difficulty))
            {
                return null;
            }
            List<GearItem> list = new List<GearItem>();
            for (int i = 0; i < base.Data.StarRewards[difficulty].Count; i++)
            {
                int premium = base.Data.StarRewards[difficulty][i].Premium;
                ItemData item = base.Data.StarRewards[difficulty][i].Item;
                list.Add((premium > 0) ? GearItem.CreateGemsItem(premium) : DataObject<ItemData>.Create<GearItem>(item));
            }
            return list;
        }

        /// <summary>
        /// Owned-star threshold for a reward index on a difficulty; a missing difficulty or index
        /// falls back to 999, which CanRewardBeCollected passes only once owned stars reach that
        /// value.
        /// </summary>
        public int GetStarRequirement(BattleDifficulty difficulty, int index)
        {
            return (!base.Data.StarRequirments.ContainsKey(difficulty) || (base.Data.StarRequirments[difficulty].Count <= index) ? 999 : base.Data.StarRequirments[difficulty][index]);
        }

        /// <summary>
        /// Progress within the band between the previous threshold and this one: with thresholds
        /// 10, 20, 30 and 15 owned stars, index 1 gives (15 - 10) / (20 - 10) = 0.5 and index 0
        /// gives 15 / 10, clamped to 1. The result stays within 0 to 1, and equal neighbouring
        /// thresholds give 0 with a warning.
        /// </summary>
        public float GetStarsProgressForRewardIndex(BattleDifficulty selectedDifficulty, int i)
        {
            int ownedStars = this.GetOwnedStars(selectedDifficulty);
            int requiredStars = this.GetStarRequirement(selectedDifficulty, i);
            if (i >= 1)
            {
                ownedStars -= this.GetStarRequirement(selectedDifficulty, i - 1);
                requiredStars -= this.GetStarRequirement(selectedDifficulty, i - 1);
            }
            if (requiredStars == 0)
            {
                GLog.Warning("Can't divide by zero, star progress will be returned 0", new object[0]);
                return 0f;
            }
            return Math.Max(0f, Math.Min(1f, ((float) ownedStars) / ((float) requiredStars)));
        }

        /// <summary>
        /// Unlike the Stages property, which returns an empty list, this returns null when the
        /// location has no stages.
        /// </summary>
        public List<BattleStage> GetAllStages()
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return null;
            }
            List<BattleStage> list = new List<BattleStage>();
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                list.Add(DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]));
            }
            return list;
        }

        /// <summary>
        /// Takes the final entry in list order, not the highest StageNumber; null for an empty
        /// list.
        /// </summary>
        public BattleStage GetLastStage()
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return null;
            }
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (i == (base.Data.Stages.Count - 1))
                {
                    return DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Matches on stage ID, whereas GetStageByNumber matches on StageNumber; both return the
        /// first match in list order or null.
        /// </summary>
        public BattleStage GetStageByID(int id)
        {
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (base.Data.Stages[i].ID == id)
                {
                    return DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]);
                }
            }
            return null;
        }

        public BattleStage GetStageByNumber(int battleStageNumber)
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return null;
            }
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (base.Data.Stages[i].StageNumber == battleStageNumber)
                {
                    return DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]);
                }
            }
            return null;
        }

        public bool IsAnyRewardToCollect(BattleDifficulty difficulty)
        {
            // Only the first three reward indexes are checked.
            return (this.CanRewardBeCollected(difficulty, 0) || (this.CanRewardBeCollected(difficulty, 1) || this.CanRewardBeCollected(difficulty, 2)));
        }

        public bool IsDifficultyUnlocked(BattleDifficulty difficulty)
        {
            switch (difficulty)
            {
                case BattleDifficulty.Normal:
                    return this.IsNormalUnlocked();

                case BattleDifficulty.Hard:
                    return this.IsHardUnlocked();

                case BattleDifficulty.Hell:
                    return this.IsHellUnlocked();
            }
            return false;
        }

        /// <summary>
        /// Applies only to event locations: Normal is always open, and each higher difficulty needs
        /// the last stage done on the difficulty value one below it.
        /// </summary>
        public bool IsEventDifficultyUnlocked(BattleDifficulty difficulty)
        {
            if (this.Type != BattleLocationType.Event)
            {
                return false;
            }
            if (difficulty == BattleDifficulty.Normal)
            {
                return true;
            }
            BattleStage lastStage = this.GetLastStage();
            return ((lastStage != null) && lastStage.IsDone(difficulty - 1));
        }

        /// <summary>
        /// Requires both the BattleHard feature to be unlocked and at least one stage flagged as
        /// hard-unlocked.
        /// </summary>
        public bool IsHardUnlocked()
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return false;
            }
            if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleHard))
            {
                return false;
            }
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (base.Data.Stages[i].HardUnlocked)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as IsHardUnlocked, using the BattleHell feature and the hell flags.
        /// </summary>
        public bool IsHellUnlocked()
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return false;
            }
            if (!GameMaster.World.FeaturesUnlock.IsFeatureUnlocked(FeatureType.BattleHell))
            {
                return false;
            }
            for (int i = 0; i < base.Data.Stages.Count; i++)
            {
                if (base.Data.Stages[i].HellUnlocked)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the flag from the first list entry, while the Unlocked property looks for the
        /// stage numbered 1.
        /// </summary>
        public bool IsNormalUnlocked()
        {
            if (base.Data.Stages.Count < 1)
            {
                Log.Message(MessageType.Debug, new object[] { "There is no stages for this location: " + this.Name });
                return false;
            }
            return base.Data.Stages[0].IsPreviousStageUnlocked;
        }

        /// <summary>
        /// Tests the index bit in the mask written by CollectReward; a difficulty with no mask
        /// reads as not collected.
        /// </summary>
        public bool IsRewardCollected(BattleDifficulty difficulty, int index)
        {
            return (base.Data.StarRewardsClaimed.ContainsKey(difficulty) && ((base.Data.StarRewardsClaimed[difficulty] & (1 << index)) > 0));
        }

        /// <summary>
        /// Records the current unlock state and owned stars for the difficulty. The last stage is
        /// stored only when lastStageNumber is positive, so passing 0 keeps the earlier value.
        /// </summary>
        public void SaveHistoryData(BattleDifficulty difficulty, int lastStageNumber = 0)
        {
            this._wasUnlockedBefore[difficulty] = this.IsDifficultyUnlocked(difficulty);
            this._lastOwnedStars[difficulty] = this.GetOwnedStars(difficulty);
            if (lastStageNumber > 0)
            {
                this._lastPlayedStages[difficulty] = lastStageNumber;
            }
        }

        public bool TryGetLastOwnedStars(BattleDifficulty difficulty, out int stars)
        {
            return this._lastOwnedStars.TryGetValue(difficulty, out stars);
        }

        public bool TryGetLastPlayedStages(BattleDifficulty difficulty, out int stage)
        {
            return this._lastPlayedStages.TryGetValue(difficulty, out stage);
        }

        /// <summary>
        /// Shows the locked-location popup and returns true only when the ShowLocationLockedPopup
        /// flag is set and this location is disabled.
        /// </summary>
        public bool TryShowLockedPopup()
        {
            if (!GameMaster.Flags.ShowLocationLockedPopup || this.IsEnabled)
            {
                return false;
            }
            PopupManager.Instance.ShowPopup(PopupType.LocationLockedPopup, null, null, null);
            return true;
        }

        /// <summary>
        /// The third star-reward threshold (index 2) serves as the total star count for the
        /// difficulty, or 999 if it is absent.
        /// </summary>
        public int TotalStarCount(BattleDifficulty difficulty)
        {
            return this.GetStarRequirement(difficulty, 2);
        }

        /// <summary>
        /// False when no snapshot was saved for the difficulty, since TryGetValue leaves the
        /// default.
        /// </summary>
        public bool WasUnlockedBefore(BattleDifficulty difficulty)
        {
            bool wasUnlocked;
            this._wasUnlockedBefore.TryGetValue(difficulty, out wasUnlocked);
            return wasUnlocked;
        }

        public int EndDialogId
        {
            get
            {
                return base.Data.EndDialogId;
            }
        }

        public AssetBundleInfo AssetBundleInfo
        {
            get
            {
                return GameMaster.Resources.GetAssetBundleInfo(base.Data.GraphicsID);
            }
        }

        /// <summary>
        /// True when the stage numbered 1 has its previous-stage unlock flag set; false when no
        /// stage carries number 1.
        /// </summary>
        public bool Unlocked
        {
            get
            {
                for (int i = 0; i < base.Data.Stages.Count; i++)
                {
                    if (base.Data.Stages[i].StageNumber == 1)
                    {
                        return base.Data.Stages[i].IsPreviousStageUnlocked;
                    }
                }
                return false;
            }
        }

        public Vector3 MapLocation
        {
            get
            {
                return new Vector3(base.Data.MapLocationX, base.Data.MapLocationY, 0f);
            }
        }

        public string Name
        {
            get
            {
                return base.Data.Name;
            }
        }

        public int ID
        {
            get
            {
                return base.Data.Id;
            }
        }

        public int OrderBy
        {
            get
            {
                return base.Data.OrderBy;
            }
        }

        public BattleLocationType Type
        {
            get
            {
                return base.Data.Type;
            }
        }

        /// <summary>
        /// Builds new wrappers on every read and returns an empty list when there are no stages.
        /// </summary>
        public List<BattleStage> Stages
        {
            get
            {
                List<BattleStage> list = new List<BattleStage>();
                for (int i = 0; i < base.Data.Stages.Count; i++)
                {
                    BattleStage item = DataObject<BattleStageData>.Create<BattleStage>(base.Data.Stages[i]);
                    list.Add(item);
                }
                return list;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return base.Data.IsEnabled;
            }
        }

        public class StarReward
        {
            public GearItem Item;
            public int Premium;

            public StarReward(int premium, GearItem item)
            {
                this.Premium = premium;
                this.Item = item;
            }
        }
    }
}
