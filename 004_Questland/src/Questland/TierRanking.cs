/*
 * Wraps one tier-ranking entry from the data tree and reads its "myscore", "tiers" and "top100"
 * children fresh on every access. Every tier lookup (GetMyTier, GetByIndex, GetTierByRewardId,
 * TiersProgress) goes through the Tiers getter, so each call rebuilds the tier list. Refresh
 * timing comes from the TierRankings service resolved through Di, keyed by this ranking's type.
 */
using System.Collections.Generic;

namespace Questland {
	public class TierRanking : InfoEntityData {
		private readonly string _type;

		public TierRanking(DataEntity.InterEntity entity, string type) : base(entity) {
			this._type = type;
		}
		public string RankingType() {
			return _type;
		}

		public int SecondsLeftToReload() {
			return Di.Resolve<TierRankings>().TimeLeftToNextRefresh(_type);
		}

		public int MyScore => Entity.Value<int>(false, "myscore");


		public List<SingleTier> Tiers {
			get {
				var tiers = new DataEntity.InterEntity(Entity, false, new object[] {"tiers"});
				// index is a fresh local on each getter call and the factory increments it, so
				// tiers are numbered 0, 1, 2… in the order GetMyChildren creates them. GetByIndex
				// relies on this numbering.
				var index = 0;
				return tiers.GetMyChildren<SingleTier>(entity => new SingleTier(entity, _type, index++));
			}
		}

		public List<SingleTier> Top100Tiers {
			get {
				var tiers = new DataEntity.InterEntity(Entity, false, new object[] {"tiers"});
				var index = 0;
				var myTiers = tiers.GetMyChildren<SingleTier>(entity => new SingleTier(entity, _type, index++));
				var result = new List<SingleTier>();
				for (int i = 0, iMax = myTiers.Count; i < iMax; i++) {
					// Keeps only tiers whose Min and Max are both nonzero. A tier with either
					// bound at 0 is left out.
					if (myTiers[i].Min!=0 && myTiers[i].Max!=0) {
						result.Add(myTiers[i]);
					}
				}
				return result;
			} 
		}

		public List<PlayerRankingPosition> RankingPositions {
			get {
				var top100 = new DataEntity.InterEntity(Entity, false, new object[] {"top100"});
				return top100.GetMyChildrenWithKeys<PlayerRankingPosition>((entity, o) => new PlayerRankingPosition(entity));
			} 
		}

		public float TiersProgress() {
			var tiers = Tiers;
			if (tiers==null) {
				return 0f;
			}
			SingleTier myTier = null;
			var tiersFromEnd = 0;
			// Scans from the last tier backwards and counts the tiers visited, including the
			// match. For example, with 5 tiers and the player's tier at index 3, the loop visits 4
			// then 3, so tiersFromEnd is 2 and the result is 2/5 = 0.4. With no matching tier the
			// result is 0.
			for (int i = tiers.Count - 1; i >= 0; i--) {
				tiersFromEnd++;
				if (tiers[i].IsMyTier()) {
					myTier = tiers[i];
					break;
				}
			}
			if (myTier==null || tiers.Count==0) {
				return 0f;
			}
			return ((float) tiersFromEnd) / ((float) tiers.Count);
		}

		public bool IsNeededToBeRefreshed => Di.Resolve<TierRankings>().IsNeedToBeRefreshed(_type);

		public SingleTier GetTierByRewardId(int id) {
			var tiers = Tiers;
			for (int i = 0, iMax = tiers.Count; i < iMax; i++) {
				if (tiers[i].GetRewardId() == id) {
					return tiers[i];
				}
			}
			return null;
		}

		public SingleTier GetMyTier() {
			var tiers = Tiers;
			if (tiers==null) {
				GLog.Warning("Tiers are null");
				return null;
			}
			for (int i = 0, iMax = tiers.Count; i < iMax; i++) {
				var tier = tiers[i];
				if (tier.IsMyTier()) {
					return tier;
				}
			}
			return null;
		}

		public SingleTier GetByIndex(int index) {
			var tiers = Tiers;
			if (tiers==null) {
				GLog.Warning("Tiers are null");
				return null;
			}
			for (int i = 0, iMax = tiers.Count; i < iMax; i++) {
				var tier = tiers[i];
				if (tier.GetIndex()==index) {
					return tier;
				}
			}
			return null;
		}

		public bool IsValid() => Entity.IsValid;
	}
}
