/*
 * Wraps one battle-event boss from its server entry and reads most values afresh from the entry on
 * each access; only the reward is cached. RunAwayTimestamp drives the fight timing: zero means no
 * fight has started, and for hero bosses a past timestamp means the boss ran away. Guild bosses
 * follow the server's status and go through claim and refresh requests, while OnTapHasRanAway
 * resets hero bosses locally. IsNew compares Level with the level recorded by MarkAsViewed, and
 * sorting puts guild bosses first, then ascending id.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Utils;
using Tornelia.Questland.Battle;
using UnityEngine;
using Converter = Tornelia.Stone.Utils.Converter;
using Debug = UnityEngine.Debug;
using Math = System.Math;

// ReSharper disable All

namespace Questland
{
	public class Boss : InfoEntityData, IComparable<Boss>
	{
		#region SERVER TAGS


		private const string TAG_BOSS_REWARDS = "rewards";

		private const string TAG_BOSS_TYPE_KEY = "kind";

		private const string TAG_BOSS_AVATAR_KEY = "av";

		private const string TAG_BOSS_HOME_IMAGE = "homeimg";

		private const string TAG_BOSS_RUNAWAY_KEY = "renew";

		private const string TAG_BOSS_NAME_KEY = "name";

		private const string TAG_BOSS_LVL_KEY = "lvl";

		private const string TAG_BOSS_CURRENT_HP_KEY = "hp";

		private const string TAG_BOSS_HP_MAX_KEY = "hp0";

		private const string TAG_BOSS_GUILD_RANKING = "ladder";

		private const string TAG_BOSS_GUILD_LOGS = "last_fights";

		private const string TAG_BOSS_STATUS = "status";

		private const string TAG_BOSS_SHIELD_KEY = "shield";

		private const string TAG_BOSS_SHIELD_MAX_KEY = "shield0";

		private const string TAG_BOSS_GRAPHIC_KEY = "graphic";

		#endregion

		private readonly int _id;
		/// <summary>
		/// This value is held only in this object and starts at 0, so a boss above level 0 counts
		/// as new until MarkAsViewed records its level.
		/// </summary>
		private int _lastViewedLevel;
		private RewardInfo _cachedReward;
		/// <summary>
		/// Time of the last guild refresh request. Refresh sets it to -1 when the countdown ends.
		/// </summary>
		private double _lastRefreshTimestamp;
		/// <summary>
		/// -1 matches no real countdown, so the first Refresh always records the current value.
		/// </summary>
		private int _lastSeconds = -1;

		public Boss(DataEntity.InterEntity entity, int id) : base(entity)
		{
			_id = id;
		}

		public int Id
		{
			get { return _id; }
		}

		public long MaxHp
		{
			get
			{
				return Entity.Value<long>(false, TAG_BOSS_HP_MAX_KEY);
			}
		}

		public long CurrentHp
		{
			get
			{
				return Entity.Value<long>(false, TAG_BOSS_CURRENT_HP_KEY);
			}
			private set
			{
				// Writes into the boss's own entry, so later CurrentHp reads and HpProgress see
				// the new value.
				new DataEntity.InterEntity(Entity, false, TAG_BOSS_CURRENT_HP_KEY).Update(value);
			}
		}

		public BossStatus BossStatus
		{
			get
			{
				var statusStr = Entity.Value<string>(false, TAG_BOSS_STATUS);
				return ServerDictionary.GetBossStatus(statusStr);
			}
		}

		public double RunAwayTimestamp
		{
			get
			{
				return Entity.Value<double>(false, TAG_BOSS_RUNAWAY_KEY);
			}
			private set
			{
				new DataEntity.InterEntity(Entity, false, TAG_BOSS_RUNAWAY_KEY).Update(value);
			}
		}

		public bool IsGuildBoss
		{
			get { return BossType == BossType.Guild; }
		}

		public string Name
		{
			get
			{
				return Entity.Value<string>(false, TAG_BOSS_NAME_KEY);
			}
		}

		public int HomeImageId
		{
			get
			{
				return Entity.Value<int>(false, TAG_BOSS_HOME_IMAGE);
			}
		}

		public int Level
		{
			get
			{
				return Entity.Value<int>(false, TAG_BOSS_LVL_KEY);
			}
		}

		public string Kind
		{
			get
			{
				return Entity.Value<string>(false, TAG_BOSS_TYPE_KEY);
			}
		}

		public float HpProgress
		{
			get
			{
				// Example: 250 of 1000 HP gives 0.25. A MaxHp of 0 or less gives 0 instead of
				// dividing by zero, and any ratio outside 0..1 is clamped.
				if (MaxHp <= 0) return 0;
				return Math.Max(0f, Math.Min(1f, ((float) CurrentHp) / MaxHp));
			}
		}

		public long MaxShield
		{
			get
			{
				return Entity.Value<long>(false, TAG_BOSS_SHIELD_MAX_KEY);
			}
		}

		public long CurrentShield
		{
			get
			{
				return Entity.Value<long>(false, TAG_BOSS_SHIELD_KEY);
			}
		}

		/// <summary>
		/// Clamped to 0..1 like HpProgress; a boss without a shield shows 0.
		/// </summary>
		public float ShieldProgress
		{
			get
			{
				if (MaxShield <= 0) return 0;
				return Math.Max(0f, Math.Min(1f, ((float) CurrentShield) / MaxShield));
			}
		}

		/// <summary>
		/// The graphic the boss's model is loaded from; 0 when the server gives none.
		/// </summary>
		public int GraphicID
		{
			get
			{
				return Entity.Value<int>(false, TAG_BOSS_GRAPHIC_KEY);
			}
		}

		/// <summary>
		/// The boss as a battle warrior, read from its entry the way the battle parser reads a
		/// fighter (the entry holds the fighter's stats, skills and passives); null without data.
		/// </summary>
		public Tornelia.Questland.MVC.IWarriorModel GetWarriorModel()
		{
			var stats = BattleParser.ParseWarriorStats(Entity.Value<Dictionary<string, object>>());
			return stats == null ? null : new Warrior(stats);
		}

		public BossType BossType
		{
			get
			{
				// BossType and BossProfession both parse the same kind tag, each through its own
				// ServerDictionary lookup.
				return ServerDictionary.GetBossType(Entity.Value<string>(false, TAG_BOSS_TYPE_KEY));
			}
		}

		public BossProffesion BossProfession
		{
			get
			{
				return ServerDictionary.GetBossProffesion(Entity.Value<string>(false, TAG_BOSS_TYPE_KEY));
			}
		}

		public BattleLocation BossLocation
		{
			get
			{
				// Null when the event has no bosses mode; otherwise a new location is built on
				// each read, using that mode's bosses graphic.
				var battleEvent = GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses);
				if (battleEvent == null)
				{
					return null;
				}
				return Tornelia.Stone.Network.DataObject<BattleLocationData>.Create<BattleLocation>(new BattleLocationData
				{
					Type = Tornelia.Questland.Battle.BattleLocationType.BattleEventBossLocation,
					Name = "BattleEventBossLocation",
					GraphicsID = battleEvent.GetBossesLocationGraphicId()
				});
			}
		}

		public int AvatarId
		{
			get
			{
				return Entity.Value<int>(false, TAG_BOSS_AVATAR_KEY);
			}
		}

		public uint CurrencyTplId
		{
			get
			{
				// Each boss type pays with its own ticket template from the config, and an
				// unmatched type gives 0.
				switch (BossType)
				{
					case BossType.Mage: return GameMaster.World.Config.BattleEventBossTicketMageTplID;
					case BossType.Warrior: return GameMaster.World.Config.BattleEventBossTicketWarriorTplID;
					case BossType.Guild: return GameMaster.World.Config.BattleEventGuildBossTicketTplID;
					default: return 0;
				}
			}
		}

		public RewardInfo GetReward()
		{
			// Built on the first call and then reused, so reward changes in the entry after that
			// are not picked up.
			return _cachedReward ?? (_cachedReward = new RewardInfo(new DataEntity.InterEntity(Entity, false, TAG_BOSS_REWARDS)));
		}



		public bool IsNew
		{
			get
			{
				// A guild boss that is not Living is never new. Otherwise a boss is new when no
				// fight has started, it has not run away and its level is above the last viewed
				// one.
				if (IsGuildBoss)
				{
					if (BossStatus != BossStatus.Living)
					{
						return false;
					}
				}

				return !HasFightStarted() && !HasRunAway() && _lastViewedLevel < Level;
			}
		}

		public void MarkAsViewed()
		{
			_lastViewedLevel = Level;
		}

		public bool HasFightStarted()
		{
			// A fight counts as started once the run-away timestamp is nonzero; the 0.001
			// tolerance avoids an exact floating-point compare with 0.
			return Math.Abs(RunAwayTimestamp) > 0.001f;
		}

		public bool HasRunAway()
		{
			// A hero boss runs away when a started fight's deadline has passed; a guild boss only
			// when the server status says RanAway.
			if (!IsGuildBoss)
			{
				return HasFightStarted() && RunAwayTimestamp < Timer.Timestamp();
			}
			return BossStatus == BossStatus.RanAway;
		}

		public int SecondsLeft()
		{
			// Rounded up and never negative: 2.3 seconds left reads as 3, and a passed deadline
			// reads as 0.
			return (int)Math.Ceiling(Math.Max(0, RunAwayTimestamp - Timer.Timestamp()));
		}

		public void OnTapHasRanAway()
		{
			// A hero boss is reset only locally: the timer is cleared, HP is refilled, the list
			// refresh is raised once for the next frame and the level is marked viewed.
			if (BossType != BossType.Guild)
			{
				RunAwayTimestamp = 0;
				CurrentHp = MaxHp;
				GameMaster.Events.RiseNextFrameUnique(GameEventType.RefreshEventBossesList);

				MarkAsViewed();
			}
			else
			{
				//Guild
				if (BossStatus != BossStatus.RanAway)
				{
					GLog.Warning("guild boss is not in ranaway statusso the boss cant be dismissed");
					return;
				}
				var request = new BossesClaimGuildBossRequest();
				GameMaster.Network.SendRequest(request);
			}
		}

		public uint GetFightCost(BossFightType type)
		{
			var mode = GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses);
			return mode != null ? mode.GetFightCost(type) : 0;
		}

		public List<GuildMemberBossRankPosition> BossRanking
		{
			get
			{
				return Entity.GetChildren(entity => new GuildMemberBossRankPosition(entity), TAG_BOSS_GUILD_RANKING);
			}
		}

		public List<GuildBossAttackLog> BossLog
		{
			get
			{
				return Entity.GetChildren(entity => new GuildBossAttackLog(entity), TAG_BOSS_GUILD_LOGS);
			}
		}

		public int CompareTo(Boss other)
		{
			if (ReferenceEquals(this, other)) return 0;
			if (ReferenceEquals(null, other)) return 1;

			// Bools order false before true, so with the operands swapped a guild boss sorts ahead
			// of a hero boss; within the same group, ids go in ascending order.
			var compareTo = other.IsGuildBoss.CompareTo(IsGuildBoss);

			compareTo = compareTo == 0 ? _id.CompareTo(other._id) : compareTo;
			return compareTo;
		}

		public QLTextIconType GetIconType()
		{
			switch (BossType)
			{
				case BossType.Mage: return QLTextIconType.MageTicket;
				case BossType.Warrior: return QLTextIconType.WarriorTicket;
				case BossType.Guild: return QLTextIconType.BossTicket;
				default: return QLTextIconType.Unknown;
			}
		}

		public void ClaimRewards()
		{
			if (BossType != BossType.Guild)
			{
				GLog.Warning("Boss is not guild boss, can't claim rewards");
				return;
			}

			if (BossStatus != BossStatus.Killed)
			{
				GLog.Warning("The Boss is not killed, player should not be able to claim Boss");
				return;
			}

			var request = new BossesClaimGuildBossRequest();
			GameMaster.Network.SendRequest(request);
		}

		public void Refresh()
		{
			if (BossType != BossType.Guild)
			{
				return;
			}

			// When the countdown first reads 0, the last refresh time drops to -1, so the throttle
			// below measures from -1 instead of from the last request.
			var secondsLeft = SecondsLeft();
			if (secondsLeft != _lastSeconds)
			{
				_lastSeconds = secondsLeft;
				if (_lastSeconds == 0)
				{
					_lastRefreshTimestamp = -1;
				}
			}

			var now = Timer.Timestamp();
			// Sends at most one refresh request per SecondsBetweenGuildBossRefresh. With a
			// 10-second interval and a request at 100, calls up to 110 return early and the first
			// call after 110 sends.
			if (now <= _lastRefreshTimestamp + GameMaster.Flags.SecondsBetweenGuildBossRefresh)
			{
				return;
			}

			_lastRefreshTimestamp = now;
			GameMaster.Network.SendRequest(new BossesRefreshGuildBossRequest());
		}
	}
}
