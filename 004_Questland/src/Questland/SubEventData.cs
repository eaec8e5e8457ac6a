using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of SubEvent, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class SubEventData
	{
		public List<object> BattleCampaignLoot = new List<object>();
		public int ChallengeCraftTabId;
		public ChestData Chest;
		public List<object> CustomTexts = new List<object>();
		public List<object> FeaturedItemTemplateIds = new List<object>();
		public SubeventFlowType FlowType;
		public int GraphicsID;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public List<object> NewMilestones = new List<object>();
		public int Priority;
		public List<object> RankingRewards = new List<object>();
		public int Rewards;
		public SpinInfoData Spin;
		public int TabId;
		public int TalentsLoot;
		public List<object> TradeRecipes = new List<object>();
		public SubeventType Type;
	}
}
