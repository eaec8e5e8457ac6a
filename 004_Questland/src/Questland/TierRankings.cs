/*
 * Holds the "data/tier_rankings" node and records, per ranking type, when that ranking was last
 * fetched. Refresh sends a request; once it is answered, Refresh stamps the time and raises
 * OnTierRankingsRefreshed two frames later. A data policy on the same path also raises the event
 * one frame after any update. IsNeedToBeRefreshed combines a GetByRankingType lookup with the
 * countdown from TimeLeftToNextRefresh.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Utils;
using Zenject;

namespace Questland {
	public class TierRankings {
		public static Action OnTierRankingsRefreshed;
		public const string BATTLE_EVENT = "battle_event";

		private readonly DataEntity.InterEntity _entity;
		private readonly Dictionary<string, double> _lastRefreshTimestamp = new Dictionary<string, double>();


		[Inject]
		public TierRankings(IDataRoot root) {
			_entity = new DataEntity.InterEntity(false, "data", "tier_rankings");
			root.Policies.Add(DataRoot.CreatePolicyPath("tier_rankings"), new DataEntity.Policy(new DataEntity.Policy.ExecuteOnUpdate( () => {
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => {
					if (OnTierRankingsRefreshed!=null) {
						OnTierRankingsRefreshed();
					}
				}, this));
			} )));
		}

		public bool IsValid => _entity.IsValid;

		public int TimeLeftToNextRefresh(string type) {
			// A type that was never refreshed reads 0 here, so its countdown runs from timestamp
			// 0. For example, with last 1000, interval 60 and now 1030 the result is 30; any time
			// past 1060 clamps to 0.
			_lastRefreshTimestamp.TryGetValue(type, out var lastTimestamp);
			return (int)Math.Max(0, lastTimestamp + GameMaster.Flags.SecondsBetweenTierRankingsReload - Timer.Timestamp());
		}

		public bool IsNeedToBeRefreshed(string type) {
			var ranking = GetByRankingType(type);
			return ranking == null || TimeLeftToNextRefresh(type) <= 0;
		}

		public void Refresh(string type, Action onRefreshed = null) {
			var request = new RankingsGetTierRankingRequest(type);
			GameMaster.Network.SendRequest(request, r => {
				_lastRefreshTimestamp[type] = Timer.Timestamp();
				GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () => {
					if (OnTierRankingsRefreshed != null) {
						OnTierRankingsRefreshed();
					}
					if (onRefreshed != null) {
						onRefreshed();
					}
				}, this));
			}, false, true);
		}

		public TierRanking GetByRankingType(string type, bool log = false) {
			// Builds new wrappers on every call, each taking its child key converted to a string
			// as its type. The first match wins.
			var rankings = _entity.GetMyChildrenWithKeys<TierRanking>((entity, o) => {
				return new TierRanking(entity, Converter.ConvertToObject<string>(o));
			});
			for (int i = 0, iMax = rankings.Count; i<iMax; i++) {
				if (rankings[i].RankingType()==type) {
					return rankings[i];
				}
			}
			if (log) {
				GLog.Warning("Can't get tier ranking by type", "Selected ranking type: "+type);
			}
			return null;
		}
	}
}
