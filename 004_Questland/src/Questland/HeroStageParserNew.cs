/*
 * Applies the same stage parsing to the new battle locations set. Stages are looked up in
 * NewBattleLocations, list parsing uses FakeBattleStagesNew, and finishing stamps the new set's
 * update time. It raises the same NewBattleLocations event as the parser for the old set.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroStageParserNew : HeroStageParser
    {
        public HeroStageParserNew()
        {
        }

        public override void NotifyFinished()
        {
            GameMaster.World.NewBattleLocations.Data.UpdateTimestamp = Timer.Timestamp();
            GameMaster.Events.RiseNextFrame(GameEventType.NewBattleLocations);
        }

        /// <summary>
        /// Same lookup as the base class but against the new locations. A missing id gives no
        /// target.
        /// </summary>
        protected override BattleStage GetTargetObject(Dictionary<string, object> data)
        {
            int id = 0;
            if (TryParseType(TAG_STAGE_ID, data, ref id))
            {
                return GameMaster.World.NewBattleLocations.GetStageByID(id);
            }
            else
            {
                return null;
            }
        }

        protected override MultiDataContainer<BattleStage, BattleStageData> GetMultipleContainer()
        {
            return GameMaster.World.FakeBattleStagesNew;
        }
    }
}
