/*
 * Parses battle stage state for the older battle locations set. Each stage object carries its ID,
 * its location ID and a positional array under tag a. That array holds won counts, daily won
 * counts and daily limit resets per difficulty, then three unlock flags and owned stars. Stages
 * are found by ID in the old locations, while FakeBattleStages serves list parsing. Finishing
 * stamps the old set's update time and raises NewBattleLocations on the next frame.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroStageParser : Parser<BattleStage, BattleStageData>
    {
        /// <summary>
        /// Protected so the subclass for the new locations looks stages up by the same tag.
        /// </summary>
        protected const string TAG_STAGE_ID = "id";
        private const string TAG_LOCATION_ID = "loc_id";
        
        private const string TAG_STAGE_VARIABLE_DATA = "a";

        public HeroStageParser()
        {
        }

        public override void NotifyFinished()
        {
            // Stamped before the event is queued, so the timestamp is already set when listeners
            // run on the next frame.
            GameMaster.World.OldBattleLocations.Data.UpdateTimestamp = Timer.Timestamp();
            GameMaster.Events.RiseNextFrame(GameEventType.NewBattleLocations);
        }

        protected override BattleStage GetTargetObject(Dictionary<string, object> data)
        {
            int id = 0;
            if (TryParseType(TAG_STAGE_ID, data, ref id))
            {
                return GameMaster.World.OldBattleLocations.GetStageByID(id);
            }
            else
            {
                return null;
            }
        }

        protected override MultiDataContainer<BattleStage, BattleStageData> GetMultipleContainer()
        {
            return GameMaster.World.FakeBattleStages;
        }

        protected override void ParseData(Dictionary<string, object> data, BattleStageData storage)
        {
            TryParseType(TAG_STAGE_ID, data, ref storage.ID);
            TryParseType(TAG_LOCATION_ID, data, ref storage.BattleLocationId);

            // Without the a array only the ID and location ID are updated, and all per-difficulty
            // values keep what they held.
            var variableData = ConvertToList(TAG_STAGE_VARIABLE_DATA, data);
            if (variableData != null)
            {
	            // wonCount is reused for indexes 0 to 8. Each entry is written only when its own
	            // element parsed, so a short array [3, 1] sets Normal to 3 and Hard to 1 and
	            // leaves Hell untouched.
	            int wonCount = 0;
	            if (TryParseFromList(0, variableData, ref wonCount))
	            {
	                storage.BattlesWon[BattleDifficulty.Normal] = wonCount;
	            }
                if (TryParseFromList(1, variableData, ref wonCount))
	            {
		            storage.BattlesWon[BattleDifficulty.Hard] = wonCount;
	            }
                if (TryParseFromList(2, variableData, ref wonCount))
	            {
		            storage.BattlesWon[BattleDifficulty.Hell] = wonCount;
	            }

                // Indexes 3 to 5 are daily won counts in the order Normal, Hard, Hell.
                if (TryParseFromList(3, variableData, ref wonCount))
	            {
	                storage.BattlesWonDaily[BattleDifficulty.Normal] = wonCount;
	            }
                if (TryParseFromList(4, variableData, ref wonCount))
	            {
		            storage.BattlesWonDaily[BattleDifficulty.Hard] = wonCount;
	            }
                if (TryParseFromList(5, variableData, ref wonCount))
	            {
		            storage.BattlesWonDaily[BattleDifficulty.Hell] = wonCount;
	            }
	
                // Indexes 6 to 8 count daily limit resets per difficulty, in the same order.
                if (TryParseFromList(6, variableData, ref wonCount))
	            {
	                storage.DailyLimitResetsDone[BattleDifficulty.Normal] = wonCount;
	            }
                if (TryParseFromList(7, variableData, ref wonCount))
	            {
		            storage.DailyLimitResetsDone[BattleDifficulty.Hard] = wonCount;
	            }
                if (TryParseFromList(8, variableData, ref wonCount))
	            {
		            storage.DailyLimitResetsDone[BattleDifficulty.Hell] = wonCount;
	            }

                // Indexes 9 to 11 are unlock flags sent as integers.
                TryParseBoolFromIntInList(9, variableData, ref storage.IsPreviousStageUnlocked);
	            TryParseBoolFromIntInList(10, variableData, ref storage.HardUnlocked);
	            TryParseBoolFromIntInList(11, variableData, ref storage.HellUnlocked);

                // Unlike the counts above, each star value is written whether or not its element
                // parsed. Each difficulty takes whatever stars holds after its attempt, starting
                // from 0.
                int stars = 0;
	            TryParseFromList(12, variableData, ref stars);
                storage.OwnedStars[BattleDifficulty.Normal] = stars;
	            TryParseFromList(13, variableData, ref stars);
                storage.OwnedStars[BattleDifficulty.Hard] = stars;
	            TryParseFromList(14, variableData, ref stars);
                storage.OwnedStars[BattleDifficulty.Hell] = stars;
            }
        }
    }
}
