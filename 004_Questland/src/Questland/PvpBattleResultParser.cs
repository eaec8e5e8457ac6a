/*
 * Checks the server's PvP battle result against the result computed locally in CurrentBattleInfo.
 * ParseCustom sets a mismatch flag and logs details; NotifyFinished shows an alert with a reload
 * when that flag is set. ParseData does nothing because the payload is handled in ParseCustom.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;
using Tornelia.Stone.Utils;
using Tornelia.Stone;

namespace Questland
{
    public class PvpBattleResultParser : Parser<NullRevertible, NullData>
    {
        private bool _resultMismatch;
        public override void NotifyFinished()
        {
            if (_resultMismatch)
            {
                NetworkManager.ShowAlertAndReload(HTTPRequest.ErrorType.ServerError, "pvp battle result mismatch");
                // The flag is cleared so the same mismatch triggers the alert only once.
                _resultMismatch = false;
            }
        }

        protected override void ParseData(Dictionary<string, object> data, NullData storage)
        {
        }

        public override void ParseCustom(object data)
        {
            _resultMismatch = false;

            var resultStr = Converter.ConvertToObject<string>(data);
            var resultType = ServerDictionary.GetBattleResultType(resultStr);

            // This reads as (Result == resultType) == false, so the flag is true exactly when the
            // two results differ.
            _resultMismatch = GameMaster.World.CurrentBattleInfo.Result == resultType == false;

            if (_resultMismatch)
            {
                // The log records the server string, the computed result and the battle's raw
                // config data.
                GLog.Error("pvp battle result mismatch",
                    "server result: ", resultStr,
                    "\ncomputed result: ", GameMaster.World.CurrentBattleInfo.Result,
                    "\ninit:\n", GameMaster.World.CurrentBattleInfo.Config.RawData);
            }
        }
    }
}
