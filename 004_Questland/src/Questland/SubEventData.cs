/*
 * Holds one sub-event as a serializable record: its type and flow, its tab and priority, its
 * reward and milestone lists, and optional chest, spin and talent-loot parts.
 */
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
		public List<ItemData> BattleCampaignLoot = new List<ItemData>();
		public int ChallengeCraftTabId;
		/// <summary>
		/// Chest, Spin and TalentsLoot have no initializer, unlike the lists, so they stay null
		/// until something assigns them. Check them before use.
		/// </summary>
		public ChestData Chest;
		public List<string> CustomTexts = new List<string>();
		public List<uint> FeaturedItemTemplateIds = new List<uint>();
		public SubeventFlowType FlowType;
		public int GraphicsID;
		public List<int> Milestones = new List<int>();
		public int ModifierValue;
		public List<EventMilestoneData> NewMilestones = new List<EventMilestoneData>();
		public int Priority;
		public List<RewardData> RankingRewards = new List<RewardData>();
		public List<RewardData> Rewards = new List<RewardData>();
		public SpinInfoData Spin;
		public int TabId;
		public TalentsLootData TalentsLoot;
		public List<uint> TradeRecipes = new List<uint>();
		public SubeventType Type;
	}
}
