using Tornelia.Questland.Battle;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Utils;
using Zenject;
using Tornelia.Stone;

// ReSharper disable All

namespace Questland
{
	public class Bosses
	{
		private const string HERO_BOSSES_KEY = "hero_battle_event_bosses";

		private Dictionary<int, Boss> _cachedBosses;
		private readonly DataEntity.InterEntity _bossesListEntity;

		public Bosses()
		{
			var dataRoot = Di.Resolve<IDataRoot>();
			// Any create or update of the bosses data raises RefreshBoss two frames later.
			dataRoot.Policies.Add(DataRoot.CreatePolicyPath(HERO_BOSSES_KEY), new DataEntity.Policy(
				new DataEntity.Policy.ExecuteOnCreate(() =>
				{
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, RefreshBosses, this));
				}),
				new DataEntity.Policy.ExecuteOnUpdate(() =>
				{
					_cachedBosses = null;
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, RefreshBosses, this));

				})
			));
			_bossesListEntity = new DataEntity.InterEntity(false, "data", HERO_BOSSES_KEY);
		}
		

		private void RefreshBosses()
		{
			GameMaster.Events.Rise(GameEventType.RefreshBoss);
		}

		public List<Boss> GetAll()
		{
			// When the data is missing the cache is dropped, so the next valid read rebuilds it.
			if (!_bossesListEntity.IsValid)
			{
				_cachedBosses = null;
				return new List<Boss>();
			}

			// The cache is filled once and dropped when the server updates the boss set.
			if (_cachedBosses != null)
			{
				var bosses = new List<Boss>(_cachedBosses.Values);
				ModifyReturnedBossesList(bosses);
				return bosses;
			}

			_cachedBosses = new Dictionary<int, Boss>();

			var childrenWithKeys = _bossesListEntity.GetChildrenWithKeys((entity, id) =>
			{
				int intId;
				if (!Converter.TryConvert(id, out intId))
				{
					GLog.Warning("Couldnt convert boss id");
					// Ids that fail to parse produce null entries in the result.
					return null;
				}

				return new Boss(entity, intId);
			});

			foreach (var bossEntry in childrenWithKeys)
			{
				if (bossEntry == null)
					continue;
				// If ids repeat, the last entry with that id wins.
				_cachedBosses[bossEntry.Id] = bossEntry;
			}

			var updatedbosses = new List<Boss>(_cachedBosses.Values);
			ModifyReturnedBossesList(updatedbosses);

			return updatedbosses;
		}
		/// <summary>
		/// The bosses of that kind that can still be fought: living, and not run away.
		/// </summary>
		public List<Boss> GetAvailableToFightBosses(string kind)
		{
			return GetAll().Where(x => IsAvailableToFight(x) && x.Kind == kind).ToList();
		}

		/// <summary>
		/// For each kind, the highest-level boss that can still be fought.
		/// </summary>
		public List<Boss> GetHighestAvailableToFightBosses()
		{
			return GetAll().Where(IsAvailableToFight).GroupBy(x => x.Kind)
				.Select(group => group.OrderByDescending(x => x.Level).First()).ToList();
		}

		/// <summary>
		/// The boss of that kind and level, or null when the hero has none.
		/// </summary>
		public Boss GetBossByLevelOrDefault(string kind, int level)
		{
			return GetAll().FirstOrDefault(x => x != null && x.Kind == kind && x.Level == level);
		}

		private static bool IsAvailableToFight(Boss boss)
		{
			return boss != null && boss.BossStatus == BossStatus.Living && !boss.HasRunAway();
		}

		public void ModifyReturnedBossesList(List<Boss> bosses)
		{
		    bosses.Sort();
		}
	}
}
