/*
 * Parses hero updates only for the local hero. While requests are still queued to send, it keeps
 * the locally held basic and premium money and daily tasks taken, and lets the base hero parser
 * fill every other field.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class HeroPartialParser : HeroParser
    {
        public HeroPartialParser()
        {
        }

        protected override void ParseData(Dictionary<string, object> data, HeroData storage)
        {
            int userID = 0;
            TryParseType(TAG_USER_ID, data, ref userID);
            
            // Updates for any other user are dropped before anything is written. A missing tag
            // leaves userID at 0.
            if (userID != GameMaster.Hero.ID)
            {
                return;
            }

            if (GameMaster.Network.RequestsToSendCount() > 0)
            {
                storage.TempMoneyBasic = storage.MoneyBasic;
                storage.TempMoneyPremium = storage.MoneyPremium;
                storage.TempDailyTasksTaken = storage.DailyTasksTaken;
            }

            base.ParseData(data, storage);

            // Writes back the values saved above, so the parsed numbers do not replace local
            // values whose requests have not gone out yet.
            if (GameMaster.Network.RequestsToSendCount() > 0)
            {
                storage.MoneyBasic = storage.TempMoneyBasic.Value;
                storage.MoneyPremium = storage.TempMoneyPremium.Value;
                storage.DailyTasksTaken = storage.TempDailyTasksTaken.Value;
            }
        }
    }
}
