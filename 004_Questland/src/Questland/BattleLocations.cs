/*
 * Keeps every battle location keyed by its BattleLocationType, so each type has at most one
 * location, and answers campaign-wide queries over them: ordering by OrderBy, next and previous
 * location, stage lookups by ID or number, and star and reward totals. Many of these queries leave
 * event locations out. SaveHistoryData records the last battle's location, difficulty and stage
 * here and also snapshots every location through BattleLocation.SaveHistoryData.
 * GetLastLocationInfo returns the recorded values.
 */
namespace Questland
{
    using Tornelia.Questland;
    using Tornelia.Questland.Battle;
    using Tornelia.Questland.MVC;
    using Tornelia.Stone.Extensions;
    using Tornelia.Stone.Network;
    using System;
    using System.Collections.Generic;

    public class BattleLocations : DictionaryMultiDataContainer<BattleLocation, BattleLocationData>
    {
        public BattleLocationType _battleLocationTypeToUnlock;
        /// <summary>
        /// Last battle context, written by SaveHistoryData and read back by GetLastLocationInfo;
        /// these hold defaults until the first save.
        /// </summary>
        private BattleDifficulty _lastDifficulty;
        private BattleLocationType _lastLocation;
        private int _lastStageNumber;

        public double UpdateTimestamp
        {
            get
            {
                return base.Data.UpdateTimestamp;
            }
        }

        /// <summary>
        /// Counts every stored location, event ones included, unlike the lists from GetAll(false,
        /// ...).
        /// </summary>
        public int Count
        {
            get
            {
                return base.DictObjects.Count;
            }
        }

        /// <summary>
        /// Entries match by location type, in line with DataKey using the type as the dictionary
        /// key.
        /// </summary>
        protected override bool AreSame(BattleLocationData a, BattleLocationData b)
        {
            return (a.Type == b.Type);
        }

        protected override BattleLocation Create(BattleLocationData data)
        {
            return DataObject<BattleLocationData>.Create<BattleLocation>(data);
        }

        protected override long DataKey(BattleLocationData data)
        {
            return (long) data.Type;
        }

        /// <summary>
        /// Keeps a location when the one ordered just before it is unlocked, when it is not an
        /// event location unless withEventLocation is set, and, while the ShowLocationLockedPopup
        /// flag is on and onlyEnabled is set, when it is enabled. The result follows dictionary
        /// enumeration order, so callers sort it themselves.
        /// </summary>
        public List<BattleLocation> GetAll(bool withEventLocation = false, bool onlyEnabled = false)
        {
            List<BattleLocation> list = new List<BattleLocation>();
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation location = pair.Value;
                BattleLocation previousLocation = this.GetPreviousLocation(location);
                if (((previousLocation == null) || previousLocation.Unlocked) && ((withEventLocation || (location.Type != BattleLocationType.Event)) && (!GameMaster.Flags.ShowLocationLockedPopup || !onlyEnabled || location.IsEnabled)))
                {
                    list.Add(location);
                }
            }
            return list;
        }

        public BattleLocation GetBattleLocationByType(BattleLocationType type)
        {
            BattleLocation location;
            base.DictObjects.TryGetValue((long) type, out location);
            return location;
        }

        /// <summary>
        /// The stars the hero owns over every campaign location and difficulty (event locations
        /// are left out); talents ask for a number of them.
        /// </summary>
        public int TotalStarsCount
        {
            get
            {
                int ownedStars = 0;
                foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
                {
                    if (pair.Value != null && pair.Value.Type != BattleLocationType.Event)
                        ownedStars += pair.Value.GetOwnedStarsOnAllDifficulties();
                }
                return ownedStars;
            }
        }

        /// <summary>
        /// Counts non-event locations whose stage numbered 1 is not unlocked.
        /// </summary>
        public int GetLockedLocationsCount()
        {
            int lockedCount = 0;
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation location = pair.Value;
                if (location.Type == BattleLocationType.Event)
                {
                    continue;
                }
                if (!location.Unlocked)
                {
                    lockedCount++;
                }
            }
            return lockedCount;
        }

        /// <summary>
        /// Searches the locations in enumeration order and returns the first stage with that ID.
        /// </summary>
        public BattleStage GetStageByID(int id)
        {
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleStage stageByID = pair.Value.GetStageByID(id);
                if (stageByID != null)
                {
                    return stageByID;
                }
            }
            return null;
        }

        public BattleStage GetStageByLocationAndNumber(int locationID, int number)
        {
            BattleLocation locationById = this.GetLocationById(locationID);
            return ((locationById != null) ? locationById.GetStageByNumber(number) : null);
        }

        public BattleStage GetStageByLocationTypeAndNumber(BattleLocationType locationType, int stageNumber)
        {
            BattleLocation battleLocationByType = this.GetBattleLocationByType(locationType);
            return ((battleLocationByType != null) ? battleLocationByType.GetStageByNumber(stageNumber) : null);
        }

        /// <summary>
        /// Finds the owning location by the stage's BattleLocationID and replaces its stage data
        /// there; a null stage or an unknown location is ignored.
        /// </summary>
        public void AddStage(BattleStage stage)
        {
            if (stage == null)
            {
                return;
            }
            BattleLocation location = this.GetLocationById(stage.BattleLocationID);
            if (location == null)
            {
                return;
            }
            location.AddStage(stage);
        }

        /// <summary>
        /// The first check is against all stored locations and the second against the filtered list
        /// sorted by OrderBy ascending. The filtered list can be shorter because GetAll drops event
        /// locations and locations whose predecessor is locked.
        /// </summary>
        public BattleLocation GetLocationByIndex(int index)
        {
            if ((index >= this.Count) || (index < 0))
            {
                return null;
            }
            List<BattleLocation> source = this.GetAll(false, false);
            source.Sort(delegate (BattleLocation a, BattleLocation b) {
                    return a.OrderBy.CompareTo(b.OrderBy);
                });
            if (index >= source.Count)
            {
                return null;
            }
            return source[index];
        }

        /// <summary>
        /// Linear scan, since the dictionary is keyed by type rather than ID.
        /// </summary>
        public BattleLocation GetLocationById(int id)
        {
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation location = pair.Value;
                if (location.ID == id)
                {
                    return location;
                }
            }
            return null;
        }

        /// <summary>
        /// Sorts the non-event locations through BattleLocation.CompareTo and returns the one right
        /// after the given ID; the last location in that order, or one missing from the list, gives
        /// null.
        /// </summary>
        public BattleLocation GetNextLocation(BattleLocation location)
        {
            if ((location == null) || (this.Count == 0))
            {
                return null;
            }
            List<BattleLocation> all = this.GetAll(false, false);
            all.Sort();
            int index = 0;
            int lastIndex = all.Count - 1;
            while (index < lastIndex)
            {
                if (location.ID == all[index].ID)
                {
                    return all[index + 1];
                }
                index++;
            }
            return null;
        }

        /// <summary>
        /// Same walk as above, matching by type instead of ID.
        /// </summary>
        public BattleLocation GetNextLocation(BattleLocationType type)
        {
            if (this.Count == 0)
            {
                return null;
            }
            List<BattleLocation> all = this.GetAll(false, false);
            all.Sort();
            int index = 0;
            int lastIndex = all.Count - 1;
            while (index < lastIndex)
            {
                if ((all[index].Type == type) && (index < (all.Count - 1)))
                {
                    return all[index + 1];
                }
                index++;
            }
            return null;
        }

        /// <summary>
        /// Ends with the location of highest OrderBy below the given one: for OrderBy values 1, 3,
        /// 5 and a location at 5, it picks 1, replaces it with 3, then skips 5. When nothing lies
        /// below, it keeps whichever location the enumeration yielded first.
        /// </summary>
        public BattleLocation GetPreviousLocation(BattleLocation nextLocation)
        {
            int orderBy = nextLocation.OrderBy;
            BattleLocation previousLocation = null;
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation candidate = pair.Value;
                int candidateOrderBy = candidate.OrderBy;
                if ((previousLocation == null) || ((candidateOrderBy < orderBy) && ((candidateOrderBy > previousLocation.OrderBy) || (previousLocation.OrderBy >= orderBy))))
                {
                    previousLocation = candidate;
                }
            }
            return previousLocation;
        }

        public void GetLastLocationInfo(out BattleLocationType locationType, out int difficulty, out int stageNumber)
        {
            locationType = this._lastLocation;
            difficulty = (int) this._lastDifficulty;
            stageNumber = this._lastStageNumber;
        }

        /// <summary>
        /// True when any non-event location has that difficulty unlocked and one of its first three
        /// star rewards ready to collect.
        /// </summary>
        public bool IsAnyRewardToCollectOnDifficulty(BattleDifficulty difficulty)
        {
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation location = pair.Value;
                if ((location.IsDifficultyUnlocked(difficulty) && location.IsAnyRewardToCollect(difficulty)) && (location.Type != BattleLocationType.Event))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the location of the given type records lastStageNumber. Every other location gets
        /// 0, which refreshes its unlock and star snapshot while keeping its earlier last stage.
        /// </summary>
        public void SaveHistoryData(BattleDifficulty difficulty, BattleLocationType type, int lastStageNumber)
        {
            this._lastDifficulty = difficulty;
            this._lastLocation = type;
            this._lastStageNumber = lastStageNumber;
            foreach (KeyValuePair<long, BattleLocation> pair in base.DictObjects.Each())
            {
                BattleLocation location = pair.Value;
                if (location.Type == type)
                {
                    location.SaveHistoryData(difficulty, lastStageNumber);
                }
                else
                {
                    location.SaveHistoryData(difficulty, 0);
                }
            }
        }
    }
}
