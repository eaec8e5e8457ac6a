/*
 * Works out how many auto-battle tickets the next battle costs from a list of thresholds stored
 * under data/config/battle_config/auto_battle_thresholds. The list is built on first use and
 * sorted by battle count. A policy on the battle_config path drops the cache whenever that data is
 * created or updated, so the next lookup rebuilds it. GetAutoTicketsCostForBattle passes the
 * hero's used auto-battle count to GetThreshold and returns the cost of the matching row.
 */
using System.Collections.Generic;
using System.Linq;
using DataEntity;
using Tornelia.Stone;

namespace Questland {
    /// <summary>
    /// One threshold row, read by position from its entity: index 0 is the ticket cost and index 1
    /// is the battle count it applies below.
    /// </summary>
    public class AutoBattleThreshold : InfoEntityData {
        public AutoBattleThreshold(InterEntity entity) : base(entity) {
        }

        public int BattlesCount => Entity.Value<int>(false, 1);
        public int BattleCost => Entity.Value<int>(false, 0);
    }

    public class BattleConfig {
        private const string BATTLE_CONFIG = "battle_config";
        private const string AUTO_BATTLE_THRESHOLD = "auto_battle_thresholds";

        private readonly InterEntity _autoBattleThresholdEntity;

        private List<AutoBattleThreshold> _cachedAutoBattleThresholds;

        public BattleConfig() {
            IDataRoot data = Di.Resolve<IDataRoot>();
            data.Policies.Add(DataRoot.CreatePolicyPath(BATTLE_CONFIG),
                new Policy(new Policy.ExecuteOnCreate(ResetThresholdCache),
                    new Policy.ExecuteOnUpdate(ResetThresholdCache)));

            _autoBattleThresholdEntity =
                new InterEntity(isObservable: false,
                    pathElements: new object[] { "data", "config", BATTLE_CONFIG, AUTO_BATTLE_THRESHOLD });
        }

        public AutoBattleThreshold GetThreshold(int doneAutoBattlesCount) {
            CheckThresholdCache();

            if (_cachedAutoBattleThresholds == null || _cachedAutoBattleThresholds.Count == 0) return null;

            foreach (AutoBattleThreshold threshold in _cachedAutoBattleThresholds) {
                // The list is ascending, so the first row whose count exceeds the done count wins.
                // With rows (5, cost 1) and (10, cost 2), 3 done gives cost 1 and 5 done gives
                // cost 2. 12 done passes every row and falls through to the last one, cost 2.
                if (doneAutoBattlesCount < threshold.BattlesCount) {
                    return threshold;
                }
            }

            return _cachedAutoBattleThresholds.Last();
        }

        public int GetAutoTicketsCostForBattle() {
            int doneAutoBattlesCount = GameMaster.Hero.Data.AutoBattleUsedCount;

            var threshold = GetThreshold(doneAutoBattlesCount);

            // Null is returned only when the threshold data has no rows.
            if (threshold == null) {
                GLog.Warning("Could not determine auto battle cost.",
                    "Auto used count: ", doneAutoBattlesCount);

                // Default value as a defensive programming measure.
                return 1;
            }

            return threshold.BattleCost;
        }

        private void CheckThresholdCache() {
            if (_cachedAutoBattleThresholds == null) {
                BuildThresholdCache();
            }
        }

        private void BuildThresholdCache() {
            _cachedAutoBattleThresholds = null;
            _cachedAutoBattleThresholds = _autoBattleThresholdEntity
                .GetChildren(entity => new AutoBattleThreshold(entity))
                .OrderBy(x => x.BattlesCount)
                .ToList();
        }

        private void ResetThresholdCache() {
            _cachedAutoBattleThresholds = null;
        }
    }
}
