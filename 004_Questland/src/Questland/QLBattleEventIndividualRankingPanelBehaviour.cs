/*
 * Each time the panel is enabled, its ranking view is set up again with a newly created
 * BEIndividualRankingMock as the data source.
 */
using DG.Tweening;
using Questland.UniversalRanking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBattleEventIndividualRankingPanelBehaviour : GenericPanel
    {
        [SerializeField] private Questland.UniversalRanking.RankingPanelBase _rankingPanel = default;

        protected override void CustomOnEnable()
        {
            base.CustomOnEnable();
            _rankingPanel.Setup(new Questland.UniversalRanking.BEIndividualRankingMock());
        }
    }
}
