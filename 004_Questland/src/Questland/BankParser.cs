/*
 * Fills the world's one bank record from a server response that has a "now" section for the
 * current level and a "next" section for the upgrade after it, then announces the change.
 * GetTargetObject points the parser at GameMaster.World.Bank, ParseData copies each section into
 * the matching BankData fields, and NotifyFinished raises the bank events and restarts the bank
 * timer. Both sections use the same key names, so one set of tag constants serves both.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
    public class BankParser : Parser<Bank, BankData>
    {
        protected const string TAG_BANK_CURRENT = "now";
        protected const string TAG_BANK_NEXT = "next";
        protected const string TAG_BANK_LEVEL = "level";
        protected const string TAG_BANK_REQUIRED_USER_LEVEL = "req_user_level";
        protected const string TAG_BANK_UPGRADE_COST = "upgrade_cost";
        protected const string TAG_BANK_GOLD_INCOME = "gold_income";
        protected const string TAG_BANK_GOLD_CAPACITY = "gold_capacity";
        protected const string TAG_BANK_GOLD_TIME = "gold_time";

        /// <summary>
        /// Raises BankUpgraded and NewBankInfo, then calls SetupTimer on the bank after the new
        /// values have been stored.
        /// </summary>
        public override void NotifyFinished()
        {
            GameMaster.Events.Rise(GameEventType.BankUpgraded);
            GameMaster.Events.Rise(GameEventType.NewBankInfo);
            GameMaster.World.Bank.SetupTimer();
        }

        public override Bank GetTargetObject()
        {
            return GameMaster.World.Bank;
        }

        protected override void ParseData(Dictionary<string, object> data, BankData storage)
        {
            // When ConvertToDict returns null, the current-level fields and the timestamp keep
            // their old values.
            Dictionary<string, object> curInfo = ConvertToDict(TAG_BANK_CURRENT, data);
            if (curInfo != null)
            {
                TryParseType(TAG_BANK_LEVEL, curInfo, ref storage.Level);
                TryParseType(TAG_BANK_REQUIRED_USER_LEVEL, curInfo, ref storage.RequiredUserLevel);
                TryParseType(TAG_BANK_UPGRADE_COST, curInfo, ref storage.UpgradeCost);
                TryParseType(TAG_BANK_GOLD_INCOME, curInfo, ref storage.Income);
                TryParseType(TAG_BANK_GOLD_CAPACITY, curInfo, ref storage.Capacity);
                TryParseType(TAG_BANK_GOLD_TIME, curInfo, ref storage.GoldTime);
                // The timestamp is set only when the current section is present, so it marks when
                // these current values were read.
                storage.TimeStamp = Timer.Timestamp();
            }

            Dictionary<string, object> nextInfo = ConvertToDict(TAG_BANK_NEXT, data);
            if (nextInfo != null)
            {
                // Only five keys are read here; gold_time is not read for the next level.
                TryParseType(TAG_BANK_LEVEL, nextInfo, ref storage.NextLevel);
                TryParseType(TAG_BANK_REQUIRED_USER_LEVEL, nextInfo, ref storage.NextRequiredUserLevel);
                TryParseType(TAG_BANK_UPGRADE_COST, nextInfo, ref storage.NextUpgradeCost);
                TryParseType(TAG_BANK_GOLD_INCOME, nextInfo, ref storage.NextIncome);
                TryParseType(TAG_BANK_GOLD_CAPACITY, nextInfo, ref storage.NextCapacity);
            }
        }
    }
}
