using System;
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// The boss of the boss challenge: its looks, the hero's damage and rank against it, the loot
	/// it may drop and when the challenge pauses for maintenance. The maintenance times arrive as
	/// seconds from the moment the data was parsed.
	/// </summary>
	public class BossChallengeBossInfo : DataObject<BossChallengeBossInfoData>
	{
		public uint Id => Data.Id;

		public string Name => Data.Name;

		public int SmallGraphicId => Data.SmallGraphicId;

		public int BigGraphicId => Data.BigGraphicId;

		public int AvatarGraphicId => Data.AvatarGraphicId;

		public int BigGraphicScaleBattle => Data.BigGraphicScaleBattle;

		public int BigGraphicScalePanel => Data.BigGraphicScalePanel;

		public long InflictedDamage => Data.InflictedDamage;

		public long InflictedDamageMax => Data.InflictedDamageMax;

		public int RankPosition => Data.RankingPosition;

		public int LootTurns => Data.LootTurns;

		/// <summary>The boss of the previous round, or null when the reply had none.</summary>
		public BossChallengeBossInfo PrevBoss => Data.PrevBoss != null ? Create<BossChallengeBossInfo>(Data.PrevBoss) : null;

		public List<GearItem> GetLootRewards()
		{
			var items = new List<GearItem>();
			for (int i = 0; i < Data.LootRewards.Count; i++)
			{
				items.Add(DataObject<ItemData>.Create<GearItem>(Data.LootRewards[i]));
			}
			return items;
		}

		/// <summary>The damage ladder of the boss challenge.</summary>
		public static List<RankingPosition> GetRankingPositions()
		{
			return GameMaster.World.Rankings.GetRankingPositions(RankingType.BossChallengeDamageRanking);
		}

		/// <summary>Seconds until the challenge pauses; zero or less once it has.</summary>
		public int GetSecondsToMaintenanceStart()
		{
			return SecondsFromUpdate(Data.MaintenanceStartIn);
		}

		/// <summary>Seconds until the maintenance ends and a new boss comes.</summary>
		public int GetSecondsToMaintenanceEnd()
		{
			return SecondsFromUpdate(Data.MaintenanceEndIn);
		}

		public bool IsMaintenance()
		{
			return GetSecondsToMaintenanceStart() <= 0 && GetSecondsToMaintenanceEnd() > 0;
		}

		/// <summary>Sets the challenge and respawn timers to the times of the newest data.</summary>
		public void ResetTimer()
		{
			Timer.ResetTimer(TimerType.BossChallengeChallenge, Math.Max(0, GetSecondsToMaintenanceStart()));
			Timer.ResetTimer(TimerType.BossChallengeRespawn, Math.Max(0, GetSecondsToMaintenanceEnd()));
		}

		private int SecondsFromUpdate(int secondsAfterUpdate)
		{
			return (int)Math.Ceiling(Data.UpdateTimestamp + secondsAfterUpdate - Timer.Timestamp());
		}
	}
}
