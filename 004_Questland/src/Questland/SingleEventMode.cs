/*
 * Describes one event mode read from its entity: its type, image, start and end times, and
 * per-mode data such as event location stars, boss data and boss fight costs. Time checks compare
 * the stored timestamps with Timer.Timestamp. Mode-specific methods return 0 or null when the mode
 * does not match.
 */
using DataEntity;
using Tornelia.Stone.Resources;
using Tornelia.Stone;

namespace Questland
{
    public class SingleEventMode : InfoEntityData
    {
        private readonly EventMode _modeType;
        private Bosses _bosses;

        public SingleEventMode(InterEntity entity, string type) : base(entity)
        {
            // Missing-data warnings are off only while the type string is mapped. They are then
            // switched on again rather than restored to their earlier setting.
            ServerDictionary.WarnAboutMissingData = false;
            _modeType = ServerDictionary.GetEventModeType(type);
            ServerDictionary.WarnAboutMissingData = true;
        }

        public EventMode ModeType
        {
            get
            {
                return _modeType;
            }
        }

        public int GraphicId
        {
            get
            {
                return Entity.Value<int>("img");
            }
        }

        public double StartTimestamp
        {
            get
            {
                return Entity.Value<double>("start");
            }
        }

        public double EndTimestamp
        {
            get
            {
                return Entity.Value<double>("end");
            }
        }

        public bool HaveStarted
        {
            get
            {
                return StartTimestamp < Timer.Timestamp();
            }
        }

        public bool IsFinished
        {
            get
            {
                return Timer.Timestamp() >= EndTimestamp;
            }
        }

        /// <summary>
        /// Start is exclusive and end inclusive: with start 100 and end 200, the mode is unlocked
        /// at 150 but not at 100 or 200.
        /// </summary>
        public bool IsUnlocked()
        {
            return HaveStarted && !IsFinished;
        }

        /// <summary>
        /// The cast truncates, so 12.7 seconds left gives 12, and an end in the past gives 0.
        /// </summary>
        public int SecondsLeftToEnd()
        {
            return (int)System.Math.Max(0, EndTimestamp - Timer.Timestamp());
        }

        public int SecondsLeftToStart()
        {
            return (int)System.Math.Max(0, StartTimestamp - Timer.Timestamp());
        }

        public AssetBundleInfo GetBackgroundInfo()
        {
            // An image id of 0 means no background, so no asset lookup is made.
            if (GraphicId == 0)
            {
                return null;
            }

            return GameMaster.Resources.GetAssetBundleInfo(GraphicId);
        }

        /// <summary>
        /// Counts owned stars on all difficulties of the event-type battle location, giving 0
        /// outside event-location mode or when that location is missing.
        /// </summary>
        public int GetEventLocationStarsValue()
        {
            if (ModeType != EventMode.EventLocation)
            {
                return 0;
            }

            var location = GetEventLocation();
            if (location == null)
            {
                GLog.Warning("Can't get event location");
                return 0;
            }

            return location.GetOwnedStarsOnAllDifficulties();
        }

        public int GetEventLocationStarsMaximumStarsCount()
        {
            if (ModeType != EventMode.EventLocation)
            {
                return 0;
            }

            var location = GetEventLocation();
            if (location == null)
            {
                GLog.Warning("Can't get event location");
                return 0;
            }

            return location.GetTotalStarsOnAllDifficulties();
        }

        public int GetBossesLocationGraphicId()
        {
            if (ModeType != EventMode.Bosses)
            {
                return 0;
            }

            return Entity.Value<int>("location_asset_id");
        }

        /// <summary>
        /// Looks up the event battle location without checking the mode.
        /// </summary>
        public BattleLocation GetEventLocation()
        {
            return GameMaster.World.BattleLocations.GetBattleLocationByType(Tornelia.Questland.Battle.BattleLocationType.Event);
        }

        /// <summary>
        /// Created once in boss mode and reused, while other modes get null without creating it.
        /// </summary>
        public Bosses GetBosses()
        {
            if (ModeType != EventMode.Bosses)
            {
                return null;
            }

            if (_bosses != null)
            {
                return _bosses;
            }

            _bosses = new Bosses();

            return _bosses;
        }

        /// <summary>
        /// Only normal and power fights have a cost key, and any other type costs 0.
        /// </summary>
        public uint GetFightCost(BossFightType type)
        {
            string key;
            switch (type)
            {
                case BossFightType.Normal:
                    key = "normal_fight_cost";
                    break;
                case BossFightType.Power:
                    key = "power_fight_cost";
                    break;
                default:
                    return 0;
            }

            return Entity.Value<uint>(key);
        }
    }
}
