/*
 * Parses a realtime PvP server reply. It reads the player's team number and hands any nested
 * battle data to the battle-data parser. When a current battle exists, it also feeds the server
 * data into that battle. ParseData records whether the battle log had entries, and NotifyFinished
 * raises the new-attacks event only in that case, so the two must run in that order for each
 * reply.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Tornelia.Questland.Battle;

namespace Questland
{
    public class RealtimePvpParser : Parser<NullRevertible, NullData>
    {
        private readonly RealtimePvpBattleDataParser _battleDataParser = new RealtimePvpBattleDataParser();
        private bool _newAttacks;

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
            // Reset on every reply so that attacks seen in an earlier reply do not fire the event
            // again.
            _newAttacks = false;
            TryParseType("team_no", data, ref _battleDataParser.MyTeamID);

            var serverData = ConvertToDict("server_data", data);
            var battleSim = ConvertToDict("battle_sim", serverData);
            var battleData = ConvertToDict("battle_data", battleSim);
            if (battleData != null)
                _battleDataParser.ParseSingle(battleData);

            if (serverData != null && GameMaster.World.CurrentBattleInfo != null)
            {
                // Only a non-empty log counts as new attacks. The sim is still parsed into the
                // current battle even when the log is empty.
                var battleLog = ConvertToList("log", battleSim);
                if (battleLog != null && battleLog.Count > 0)
                {
                    BattleFlow.LogBattleLogic($"action from battle logic: \n{JsonHelper.Serialize(battleSim, false)}");
                    _newAttacks = true;
                }

                BattleSimParser.ParseBattleSim(serverData, GameMaster.World.CurrentBattleInfo);
            }
        }

        public override void NotifyFinished()
        {
            if (_newAttacks)
                GameMaster.Events.Rise(GameEventType.NewRealtimePvpAttacks);
        }
    }
}
