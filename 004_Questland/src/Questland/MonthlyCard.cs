/*
 * Exposes a monthly card's reward values from its data. RewardItems builds up to two reward
 * GearItems from the card's two item slots and skips any slot whose item is null or has template
 * 0.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Network;

namespace Questland
{
	[Serializable]
	public class MonthlyCard : DataObject<MonthlyCardData>
	{
		public int ExpireIn{get{return GameMaster.World.Timers.TowerReload;}}
		public int RewardPremium{get{return Data.RewardPremium;}}
		public int RewardGold{get{return Data.RewardGold;}}
		
		public List<GearItem> RewardItems()
		{
			List<GearItem> result=new List<GearItem>();

			GearItem item = DataObject<ItemData>.Create<GearItem>(Data.Item1ID);
			if (item!=null && item.TemplateID > 0)
			{
				result.Add(item);
			}

			item = DataObject<ItemData>.Create<GearItem>(Data.Item2ID);
			if (item!=null && item.TemplateID > 0)
			{
				result.Add(item);
			}
			
			return result;
		}
	}
}
