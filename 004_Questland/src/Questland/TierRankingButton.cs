/*
 * Opens the tier ranking named by RankingToOpen, but shows an alert instead while no battle event
 * mode is available and the first mode has not yet begun.
 */
using Tornelia.Questland;
using UnityEngine;

namespace Questland
{
    public class TierRankingButton : MonoBehaviour
    {
        public string RankingToOpen;

        public void OnClick()
        {
            var battleEvent = GameMaster.World.BattleEvent;
            if (!battleEvent.IsAnyGameModeCurrentlyAvailable() && battleEvent.GetSecondsLeftTillFirstModeBegin() > 0)
            {
                AlertManager.Instance.ShowAlert("L_BATTLE_EVENT_RANKING_NOT_AVAILABLE");
                return;
            }

            GameMaster.Switcher.ShowTierRanking(RankingToOpen, true);
        }
    }
}
