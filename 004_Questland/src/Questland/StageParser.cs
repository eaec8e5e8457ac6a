/*
 * Updates the per-difficulty progress of existing battle stages and raises NewBattleLocations on
 * the next frame when done. Each entry is matched to a stage by location id and stage number. Its
 * won counts and stars are then written under the entry's own difficulty only.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class StageParser : Parser<BattleStage, BattleStageData>
    {
        protected const string TAG_CURRENT_STAGE = "current_stage";

        protected const string TAG_BATTLE_LOCATION_ID = "battle_location_id";
        protected const string TAG_STAGE_NO = "stage_no";
        protected const string TAG_STAGE_BATTLES_WON = "battles_won";
        protected const string TAG_STAGE_BATTLES_WON_TODAY = "battles_won_today";
        protected const string TAG_STAGE_BATTLE_DIFFICULTY = "difficulty";
        protected const string TAG_STAGE_BATTLE_STARS = "stars";

        public override void NotifyFinished()
        {
            GameMaster.Events.RiseNextFrame(GameEventType.NewBattleLocations);
        }

        protected override BattleStage GetTargetObject(Dictionary<string, object> data)
        {
            // Missing keys leave 0, so the lookup then asks for location 0, stage 0.
            int locationId = 0;
            int stageNo = 0;

            TryParseType(TAG_BATTLE_LOCATION_ID, data, ref locationId);
            TryParseType(TAG_STAGE_NO, data, ref stageNo);

            return GameMaster.World.BattleLocations.GetStageByLocationAndNumber(locationId, stageNo);
        }

        protected override void ParseData(Dictionary<string, object> data, BattleStageData storage)
        {
            // Null storage is ignored without error.
            if (storage == null)
            {
                return;
            }

            int stars = 0, battlesWon = 0, battlesWonToday = 0;
            BattleDifficulty difficulty = BattleDifficulty.Unknown;

            TryParseType(TAG_STAGE_BATTLES_WON, data, ref battlesWon);
            TryParseType(TAG_STAGE_BATTLES_WON_TODAY, data, ref battlesWonToday);

            TryParseType(TAG_STAGE_BATTLE_STARS, data, ref stars);
            TryParseEnum(TAG_STAGE_BATTLE_DIFFICULTY, data, ref difficulty, ServerDictionary.GetBattleDifficultyFromString);

            // Only the entry's difficulty slot is written, and other difficulties keep their
            // values. Missing counters write 0, and if the difficulty key is absent the values
            // land under Unknown.
            storage.BattlesWon[difficulty] = battlesWon;
            storage.BattlesWonDaily[difficulty] = battlesWonToday;
            storage.OwnedStars[difficulty] = stars;
        }
    }
}
