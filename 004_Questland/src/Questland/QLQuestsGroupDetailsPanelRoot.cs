/*
 * Hosts the quests details panel and the ranking panel as the two pages of a snapping scroll, page
 * 0 for quests and page 1 for ranking. The group to show comes from the static TargetQuestsGroup,
 * which a caller sets before the panel is enabled. On enable both panels are set up, and one frame
 * later the view jumps to the requested page. Two button switches mirror the current page after
 * every snap.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class QLQuestsGroupDetailsPanelRoot : GenericPanel
    {
        /// <summary>
        /// Carries the group to open and whether to start on the ranking page.
        /// </summary>
        public class TargetQuestsGroupInfo
        {
            public QuestsGroup QuestsGroup { get; set; }
            public bool GoToRanking = false;
        }

        /// <summary>
        /// Static and shared by every instance; it is not cleared when the panel closes.
        /// </summary>
        public static TargetQuestsGroupInfo TargetQuestsGroup { get; set; } = null;
        
        [SerializeField] private QLQuestsGroupDetailsPanel _detailsPanel = null;
        [SerializeField] private ScrollRectSnap _snap = null;
        [SerializeField] private SwitchBehaviour _questsButtonSwitch = null;
        [SerializeField] private SwitchBehaviour _rankingButtonSwitch = null;
        [SerializeField] private QLQuestsGroupRankingPanel _rankingPanel = null;
        [SerializeField] private SwitchBehaviour _championshipsBackgroundSwitch = null;

        protected override void CustomAwake()
        {
            _snap.OnSnapEndEvent += SnapOnOnSnapEndEvent;
            base.CustomAwake();
        }

        private void SnapOnOnSnapEndEvent()
        {
            // For example, snap index 1 turns the quests switch off and the ranking switch on.
            _questsButtonSwitch.SetValue(_snap.GetCurrentIndex() == 0, false);
            _rankingButtonSwitch.SetValue(_snap.GetCurrentIndex() == 1, false);
        }

        protected override void CustomOnEnable()
        {
            // Without a target group the panel stays unconfigured, and base.CustomOnEnable is
            // skipped as well.
            if (TargetQuestsGroup == null || TargetQuestsGroup.QuestsGroup == null)
            {
                GLog.Error("Quests group is null");
                return;
            }

            _detailsPanel.Setup(TargetQuestsGroup.QuestsGroup);
            // Only championship groups show and set up the ranking page.
            if (TargetQuestsGroup.QuestsGroup.IsChampionship)
            {
                _rankingPanel.Setup(TargetQuestsGroup.QuestsGroup, true);
                _rankingPanel.gameObject.SetActive(true);
            }
            else
            {
                _rankingPanel.gameObject.SetActive(false);
            }
            _championshipsBackgroundSwitch.SetValue(TargetQuestsGroup.QuestsGroup.IsChampionship, false);
            
            // Waits a frame before snapping and returns if the panel was destroyed meanwhile; the
            // Snap call with true then places the page immediately.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (this == null)
                {
                    return;
                }
                if (TargetQuestsGroup.GoToRanking)
                {
                    ShowRanking(false);
                    _snap.Snap(1, true);
                }
                else
                {
                    ShowQuests();
                    _snap.Snap(0, true);
                }
            }, this, Job.ExecuteType.Update));
            
            base.CustomOnEnable();
        }

        public void ShowQuests()
        {
            // Starts an animated snap and updates the switches at once instead of waiting for the
            // snap-end event.
            _snap.Snap(0, false);
            SnapOnOnSnapEndEvent();
        }

        public void ShowRanking(bool instant = false)
        {
            _snap.Snap(1, instant);
            SnapOnOnSnapEndEvent();
        }
    }
}
