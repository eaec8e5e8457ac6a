using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of Chest, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class ChestData
	{
		public bool Active;
		public List<object> BattleCampaignLoot = new List<object>();
		public int Chest;
		public int ChestRollGraphicId;
		public List<object> CustomTexts = new List<object>();
		public DropRatesData DropRates;
		public List<object> FeaturedItemTemplateIds = new List<object>();
		public SubeventFlowType FlowType;
		public long GiftboxId;
		public int GraphicsID;
		public uint Id;
		public List<object> Items = new List<object>();
		public int JumpingChestGraphicId;
		public ChestKind Kind;
		public int LegendaryRollGraphicId;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public string Name;
		public bool NewItems;
		public List<object> NewMilestones = new List<object>();
		public int PreviewPriority;
		public int PriceBasic;
		public int PricePremium;
		public int PricePremiumX10;
		public int Priority;
		public List<object> RankingRewards = new List<object>();
		public int Rewards;
		public int Spin;
		public int TabId;
		public string Text1;
		public string Text2;
		public SubeventType Type;
	}
}
