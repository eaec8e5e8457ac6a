/*
 * Follows an enemy's bar. Setup asks for the bar of one enemy ID, and the first reply sets the
 * follow target to the replying behaviour's transform and stops listening. Destruction
 * unsubscribes in case no reply came.
 */
using UnityEngine;

namespace Questland {
    public class FollowEnemyBarBehaviour : FollowTransform {
        private void OnDestroy() {
            GameMaster.Events.RemoveDelegate(GameEventType.SendEnemyBar, OnGameEvent);
        }

        public void Setup(int enemyID) {
            GameMaster.Events.AddDelegate(GameEventType.SendEnemyBar, OnGameEvent);
            GameMaster.Events.Rise(GameEventType.RequestEnemyBar, enemyID);
        }

        private void OnGameEvent(GameEvent gameEvent) {
            GameMaster.Events.RemoveDelegate(GameEventType.SendEnemyBar, OnGameEvent);
            var go = gameEvent.Parameter as MonoBehaviour;
            Target = go != null ? go.transform : null;
        }
    }
}
