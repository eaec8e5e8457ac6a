/*
 * Wraps one quest's server data with typed accessors, progress, reward building and per-quest seen
 * tracking stored in GameplaySettings.QuestsSeen. The nested CriteriumInfo copies the criterium
 * fields, and its Go method takes the player to the place the criterium names. Go first resolves
 * the difficulty and checks that it is unlocked. It then switches place, and in the callback shows
 * a stage info popup, the stage list, or an alert. Criterium, Reward and RewardLoot build new
 * objects on every read.
 */
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Network;

namespace Questland
{
    public class Quest : DataObject<QuestData>
    {
        public uint ID => Data.Id;

        public QuestType QuestType => Data.QuestType;

        public int Level => Data.Level;

        public uint RequiredAchievementID => Data.RequiredAchievementId;

        public int RequireLevel => Data.RequireLevel;

        /// <summary>
        /// A new copy on each read, so changing it does not change Data.
        /// </summary>
        public CriteriumInfo Criterium => new CriteriumInfo(Data.Criterium);

        /// <summary>
        /// A criterium whose required value is 0 or below counts as absent.
        /// </summary>
        public bool HasCriterium => Data.Criterium.RequiredValue > 0;

        public Currency Reward => new Currency(Data.RewardMoneyBasic, Data.RewardMoneyPremium);

        public int RewardExperience => Data.RewardExperience;

        public int RewardShipID => Data.RewardShipId;
        
        public GearItem RewardLoot => Create<GearItem>(Data.RewardLoot);
        
        public int RewardDailyPoints => Data.RewardDailyPoints;

        public int RewardItemUpgradeCurrency => Data.RewardItemUpgradeCurrency;

        public string Name => Data.Name;

        public string Description => Data.Description;

        /// <summary>
        /// Stored as an int; only exactly 1 counts as true, and Completed and Collected follow the
        /// same rule.
        /// </summary>
        public bool IsDaily => Data.IsDaily == 1;

        public NPCType NPCKind => Data.NPCKind;

        public NPCBackgroundTypes NPCBackground => Data.NPCBackground;

        public BattleDifficulty Difficulty => Data.Criterium.Difficulty;

        public double Deadline => Data.Deadline;

        public double UpdateTimestamp => Data.UpdateTimestamp;

        public double DateStartSec => Data.DateStartSec;

        public double DateEndSec => Data.DateEndSec;

        public bool Completed => Data.Completed == 1;

        public bool Collected => Data.Collected == 1;

        public int ChainIndex => Data.ChainIndex;

        public bool Show => Data.Show;

        public uint RequiredItemTplId => Data.RequiredItemTplId;

        public int QuestLimit => Data.QuestLimit;

        public float Progress()
        {
            float required = Data.Criterium.RequiredValue;
            float completed = Data.Criterium.CompletedValue;

            // Returns 0 when nothing is required, which avoids dividing by zero. The ratio is not
            // clamped: 15 done out of 10 required gives 1.5.
            return (required <= 0) ? 0.0f : completed / required;
        }

        public Reward CurrentReward()
        {
            // A collected quest has no reward left to show.
            if(Collected)
            {
                return null;
            }

            // Built fresh from the quest's reward fields; the ship and daily-point rewards are not
            // copied into it.
            RewardData rewardData = new RewardData
            {
                Gold = Data.RewardMoneyBasic,
                Premium = Data.RewardMoneyPremium,
                Experience = Data.RewardExperience,
                ItemUpgradeCurrency = Data.RewardItemUpgradeCurrency
            };

            GearItem loot = RewardLoot;
            
            if (loot != null)
            {
                // The loot item goes in as raw data among the custom items.
                rewardData.CustomItems.Add(loot.Data);
            }

            return DataObject<RewardData>.Create<Reward>(rewardData);
        }

        /// <summary>
        /// Shown and not yet collected; Quests uses this to hide quests that require this one as
        /// their achievement.
        /// </summary>
        public bool IsToCollect => Data.Show && Data.Collected != 1;

        public void MarkSeen()
        {
            // The early return keeps QuestViewed from being raised again for a quest that was
            // already seen.
            if(GameplaySettings.QuestsSeen.Get().Contains(ID))
            {
                return;
            }

            GameplaySettings.QuestsSeen.Modify((List<uint> seen) =>
            {
                // AddUnique keeps the stored list free of duplicate ids.
                seen.AddUnique(ID);
                return seen;
            });
            
            GameMaster.Events.Rise(GameEventType.QuestViewed, ID);
        }

        /// <summary>
        /// Stays true until MarkSeen has stored this quest's ID.
        /// </summary>
        public bool IsNew()
        {
            return !GameplaySettings.QuestsSeen.Get().Contains(ID);
        }

        /// <summary>
        /// A copy of the quest's criterium data, together with navigation to the place it refers
        /// to.
        /// </summary>
        public class CriteriumInfo
        {
            public string Description;
            
            public int RequiredValue;
            
            public int CompletedValue;

            public BattleLocationType BattleLocation;
            
            public Place Place;
            
            public uint BattleLocationId;

            public int StageNumber;
            
            public BattleDifficulty Difficulty;
                    
            public GearItem.EquipSlot Slot;
            
            public GearItem.ItemQuality Quality;

            public GearItem.ItemGroup Group;

            public uint EmblemId;

            public CriteriumInfo(QuestData.CriteriumInfo criteriumData)
            {
                Description = criteriumData.Description;
                CompletedValue = criteriumData.CompletedValue;
                RequiredValue = criteriumData.RequiredValue;
                BattleLocation = criteriumData.BattleLocation;
                Place = criteriumData.Place;
                BattleLocationId = criteriumData.BattleLocationId;
                StageNumber = criteriumData.StageNumber;
                Difficulty = criteriumData.Difficulty;
                Slot = criteriumData.Slot;
                Quality = criteriumData.Quality;
                Group = criteriumData.Group;
                EmblemId = criteriumData.EmblemId;
            }

            public void Go()
            {
                // An explicit difficulty wins; otherwise it is derived from Place, which never
                // yields Unknown.
                BattleDifficulty difficulty = Difficulty != BattleDifficulty.Unknown ? Difficulty : GetBattleDifficulty();

                // Saved before the unlock check, so it is stored even when navigation is refused
                // below.
                GameplaySettings.LastPlayedDifficulty = difficulty;

                // A locked difficulty shows an alert and stops before any place switch.
                if(!GameMaster.World.FeaturesUnlock.IsDifficultyUnlocked(difficulty))
                {
                    AlertManager.Instance.ShowAlert("I_LOWER_DIFFICULTY_NOT_FINISHED");
                    
                    return; 
                }

                // The lambda is the callback passed to GoToPlace; everything inside depends on
                // BattleLocationId and StageNumber.
                GameMaster.Switcher.GoToPlace(Place, BattleLocation, null, () => 
                {
                    // With no location id, navigation ends at the place itself.
                    if (BattleLocationId <= 0) 
                    {
                        return;
                    }

                    // A StageNumber of 0 or below counts as unlocked, because there is no single
                    // stage to check.
                    bool isStageUnlocked = StageNumber <= 0 || IsStageUnlocked(difficulty);
                    
                    // A locked stage collapses to 0, so the stage popup below is not opened for
                    // it.
                    int currentStageNumber = isStageUnlocked ? StageNumber : 0;
                    
                    BattleLocation location = GameMaster.World.BattleLocations.GetLocationById((int)BattleLocationId);

                    // A locked location shows its own popup and ends navigation.
                    if(location != null && location.TryShowLockedPopup())
                    {
                        return;
                    }

                    QLBattleMapBehaviour.LastLocationType = BattleLocation;

                    // A locked stage always reaches this check with currentStageNumber 0, so it
                    // shows the unlock alert and opens nothing.
                    if (!isStageUnlocked && currentStageNumber == 0)
                    {
                        AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_NEED_TO_UNLOCK_FIRST);
                        
                        return;
                    }

                    // Stage specified
                    if (currentStageNumber > 0)
                    {
                        // The popup opens on the quest's own stage at the resolved difficulty.
                        QLStageListInfoPopup.Config stageInfoPopupConfig = new QLStageListInfoPopup.Config
                        {
                            LocationID = (int)BattleLocationId,
                            StageNumber = StageNumber,
                            Difficulty = difficulty
                        };
                        
                        PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, stageInfoPopupConfig);
                    }
                    // There is no stage number -> open the stage list
                    else
                    {
                        if(!isStageUnlocked && StageNumber > 0)
                        {
                            AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_YOU_NEED_TO_UNLOCK_FIRST);
                        }

                        // The stage list opens only when the location was found; otherwise nothing
                        // is shown.
                        if(location != null)
                        {
                            QLStageListBehaviour.Config stageListPopupConfig = new QLStageListBehaviour.Config
                            {
                                LocationDifficulty = difficulty,
                                LocationType = location.Type
                            };
                            
                            PopupManager.Instance.ShowPopup(PopupType.BattleStages, stageListPopupConfig);
                        }
                    }
                });
            }
                        
            /// <summary>
            /// A missing stage or Unknown difficulty gives false. Hell and Hard read the stage's
            /// own unlock flags. Normal and any other difficulty fall back to AreCriteriaMet.
            /// </summary>
            private bool IsStageUnlocked(BattleDifficulty difficulty = BattleDifficulty.Normal)
            {
                var stage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber((int)BattleLocationId, StageNumber);
                
                if (stage == null)
                {
                    return false;
                }

                if (difficulty == BattleDifficulty.Unknown)
                {
                    return false;
                }

                if (difficulty == BattleDifficulty.Hell)
                {
                    return stage.HellUnlocked;
                }

                if (difficulty == BattleDifficulty.Hard)
                {
                    return stage.HardUnlocked;
                }

                return stage.AreCriteriaMet();
            }

            /// <summary>
            /// Maps each stage and stage-loot place to its difficulty; any other place defaults to
            /// Normal.
            /// </summary>
            public BattleDifficulty GetBattleDifficulty()
            {
                switch (Place)
                {
                    case Place.BattleLocationStage_Normal:
                    case Place.BattleLocationStageLoot_Normal:
                        return BattleDifficulty.Normal;

                    case Place.BattleLocationStage_Hard:
                    case Place.BattleLocationStageLoot_Hard:
                        return BattleDifficulty.Hard;

                    case Place.BattleLocationStage_Hell:
                    case Place.BattleLocationStageLoot_Hell:
                        return BattleDifficulty.Hell;

                    default:
                        return BattleDifficulty.Normal;
                }
            }
        }
    }
}
