using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;

namespace Questland
{
	/// <summary>
	/// The server data of its parser, as its parser fills it from a reply.
	/// </summary>
	[Serializable]
	public class BossChallengeBossInfoData
	{
		public int AvatarGraphicId;
		public int BigGraphicId;
		public int BigGraphicScaleBattle;
		public int BigGraphicScalePanel;
		public uint Id;
		public long InflictedDamage;
		public long InflictedDamageMax;
		public List<ItemData> LootRewards = new List<ItemData>();
		public int LootTurns;
		public int MaintenanceEndIn;
		public int MaintenanceStartIn;
		public string Name;
		public BossChallengeBossInfoData PrevBoss;
		public int RankingPosition;
		public double RewardsUpdateTimestamp;
		public int SmallGraphicId;
		public double UpdateTimestamp;
	}
}
