/*
 * Fills the single GameMaster.World.MonthlyCard from a monthly card reward entry. Premium and gold
 * rewards are read by key into MonthlyCardData, and the two item rewards go through one shared
 * TemplateRewardParser.
 */
using System.Collections.Generic;

namespace Questland
{
	public class BankMonthlyCardParser : Tornelia.Stone.Network.Parser<MonthlyCard, MonthlyCardData>
	{
		//tags
		protected const string TAG_BANK_MONTHLY_CARD_PREMIUM = "premium";
		protected const string TAG_BANK_MONTHLY_CARD_GOLD = "gold";
		protected const string TAG_BANK_MONTHLY_CARD_ITEM1 = "item1";
		protected const string TAG_BANK_MONTHLY_CARD_ITEM2 = "item2";

		readonly TemplateRewardParser _templateRewardParser = new TemplateRewardParser();

		public override MonthlyCard GetTargetObject ()
		{
			return GameMaster.World.MonthlyCard;
		}

		/// <summary>
		/// Both item rewards pass through the same TemplateRewardParser instance: ConvertToList
		/// hands it the list found under item1 or item2, and its results are stored in Item1ID and
		/// Item2ID.
		/// </summary>
		protected override void ParseData(Dictionary<string, object> data, MonthlyCardData storage)
		{
		    TryParseType(TAG_BANK_MONTHLY_CARD_PREMIUM, data, ref storage.RewardPremium);
		    TryParseType(TAG_BANK_MONTHLY_CARD_GOLD, data, ref storage.RewardGold);

		    storage.Item1ID = _templateRewardParser.ParseItem(ConvertToList(TAG_BANK_MONTHLY_CARD_ITEM1, data));
            storage.Item2ID = _templateRewardParser.ParseItem(ConvertToList(TAG_BANK_MONTHLY_CARD_ITEM2, data));
		}

	    public override void NotifyFinished()
	    {
	        //do nothing - not in use
	    }
	}
}
