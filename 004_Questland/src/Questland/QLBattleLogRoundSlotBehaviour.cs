/*
 * Fills one round row of the battle log with its round label and, for campaign battles only, the
 * number of stars still reachable in that round. Stars are shown only for rounds where that count
 * drops compared with the round before.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLBattleLogRoundSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _roundCount;

        [SerializeField]
        private GameObject _starsParent;

        [SerializeField]
        private List<GameObject> _activeStars;

        public void SetRound(int round)
        {
            // Writes the round label, then sets up the stars for the same round number.
            _roundCount.text = Lexicon.GetByTextTag("I_PVP_ROUND", round);
            SetupStars(round);
        }

        private void SetupStars(int roundNumber)
        {
            Tornelia.Questland.Battle.BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
            // Stars apply only to campaign battles; any other mode, or no battle, hides them.
            if (currentBattleInfo == null || currentBattleInfo.Config.Mode != Tornelia.Questland.Battle.BattleModeType.Campaign)
            {
                _starsParent.Deactivate();
                return;
            }
            BattleStage stageByLocationTypeAndNumber = GameMaster.World.BattleLocations.GetStageByLocationTypeAndNumber(currentBattleInfo.Config.LocationType, currentBattleInfo.Config.StageNumber);
            // Round 1 has no earlier round to compare against, so its stars stay hidden, as they
            // do when no stage is found.
            if (stageByLocationTypeAndNumber == null || roundNumber <= 1)
            {
                _starsParent.Deactivate();
                return;
            }
            int starsForTurn = stageByLocationTypeAndNumber.GetStarsForTurn((BattleDifficulty)currentBattleInfo.Config.Difficulty, roundNumber);
            int starsForPreviousTurn = stageByLocationTypeAndNumber.GetStarsForTurn((BattleDifficulty)currentBattleInfo.Config.Difficulty, roundNumber - 1);
            // When the star count does not change between the two rounds, the row shows no stars.
            if (starsForTurn == starsForPreviousTurn)
            {
                _starsParent.Deactivate();
                return;
            }
            _starsParent.Activate();
            int i = 0;
            // Turns on the first starsForTurn stars and turns off the rest. Example: with 3 star
            // objects and starsForTurn of 2, stars 0 and 1 are active and star 2 is inactive.
            for (int count = _activeStars.Count; i < count; i++)
            {
                if (starsForTurn >= i + 1)
                {
                    _activeStars[i].Activate();
                }
                else
                {
                    _activeStars[i].Deactivate();
                }
            }
        }
    }
}
