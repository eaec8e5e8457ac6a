/*
 * Starts a three-on-three battle in the Canyon location: it builds the battle flow, marks the
 * battle as a replay, resets the current battle info and starts at once, with no server call.
 */
using UnityEngine;

using Tornelia.Questland.Battle;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Newtonsoft.Json.Linq;

namespace Questland
{
    public class QLBattleThreeOnThreePanel : QLBattleBehaviour
    {
        protected override void RequestBattle()
        {
            CreateBattleFlow();

            IsReplay = true;

            GameMaster.World.CurrentBattleInfo.Reset();
            StartBattle();
        }

        protected override BattleLocation GetBattleLocation()
        {
            return GameMaster.World.BattleLocations.GetBattleLocationByType(BattleLocationType.Canyon);
        }
    }
}
