using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SpinInfo, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SpinInfoData
	{
		[Serializable]
		public class SlotData
		{
			public int Amount;
			public int GraphicsID;
			public int Number;
			public int TemplateID;
		}

		public int Amount;
		public List<object> BattleCampaignLoot = new List<object>();
		public int Chest;
		public List<object> CustomTexts = new List<object>();
		public List<object> FeaturedItemTemplateIds = new List<object>();
		public SubeventFlowType FlowType;
		public int GraphicsID;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public List<object> NewMilestones = new List<object>();
		public int Number;
		public List<object> PricesGold = new List<object>();
		public bool PricesPremium;
		public int Priority;
		public List<object> RankingRewards = new List<object>();
		public int Rewards;
		public List<SlotData> Slots = new List<SlotData>();
		public int Spin;
		public SpinType SpinType;
		public int TabId;
		public int TemplateID;
		public SubeventType Type;
	}
}
