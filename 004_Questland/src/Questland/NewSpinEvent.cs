/*
 * Shows a spin sub event: a label with the current spin count, a fixed set of milestone slots and
 * a spin panel. Setup fills all three after the base setup, while new event progress refreshes
 * only the label and the milestones. Slot i shows milestone i, and a slot with no matching
 * milestone is hidden.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class NewSpinEvent : QLNewSubEventBehaviour
    {
        [SerializeField] private TextMeshProUGUI                _currentAmountLabel;

        [SerializeField] private CanvasGroup                    _milestonesWrapper;
        [SerializeField] private List<SpinMilestoneSlotBehaviour> _spinMilestones;
        [SerializeField] private QLSpinPanelBehaviour             _spinPanel;

        public override void Setup(SubEvent subevent)
        {
            base.Setup(subevent);
            SetupMilestones();
            SetupCurrentAmountLabel();
            SetupSpinPanel();
        }

        protected override void OnNewEventProgress()
        {
            SetupCurrentAmountLabel();
            SetupMilestones();
            base.OnNewEventProgress();
        }

        private void SetupMilestones()
        {
            if (SubEvent == null)
            {
                _milestonesWrapper.Disable();
                return;
            }
            var milestones = SubEvent.GetMilestones();
            if (milestones == null || milestones.Count <= 0)
            {
                _milestonesWrapper.Disable();
                return;
            }
            // Loops over the serialized slots, not the milestones, so milestones beyond the slot
            // count are not shown.
            for (int i = 0, count = _spinMilestones.Count; i < count; i++)
            {
                var behaviour = _spinMilestones[i];
                var milestone = SubEvent.GetMilestone(i);
                if (milestone == null)
                {
                    behaviour.gameObject.Deactivate();
                    continue;
                }
                // The wrapper is enabled once a slot gets a milestone; with no sub event or no
                // milestones it is disabled instead.
                _milestonesWrapper.Enable();
                behaviour.gameObject.Activate();
                behaviour.SetupMilestone(SubEvent, milestone);
            }
        }

        private void SetupCurrentAmountLabel()
        {
            _currentAmountLabel.text = string.Empty;
            if (SubEvent == null)
            {
                _currentAmountLabel.gameObject.SetActive(false);
                return;
            }
            _currentAmountLabel.gameObject.SetActive(true);
            // The progress value is passed as the argument of the localized text.
            _currentAmountLabel.text = Lexicon.GetByTextTag("T_SUBEVENT_TYPE_SPIN_YOUR_SPIN_AMOUNT_2", SubEvent.MilestoneProgress);
        }

        private void SetupSpinPanel()
        {
            // Spin1 to Spin5 select Event1 to Event5; any other sub event type keeps the panel's
            // current selection, and the panel is set up either way.
            switch (SubEventType)
            {
                case SubeventType.Spin1:
                _spinPanel.SelectedSpinType = SpinType.Event1;
                break;
                case SubeventType.Spin2:
                _spinPanel.SelectedSpinType = SpinType.Event2;
                break;
                case SubeventType.Spin3:
                _spinPanel.SelectedSpinType = SpinType.Event3;
                break;
                case SubeventType.Spin4:
                _spinPanel.SelectedSpinType = SpinType.Event4;
                break;
                case SubeventType.Spin5:
                _spinPanel.SelectedSpinType = SpinType.Event5;
                break;
            }
            _spinPanel.Setup();
        }
    }

}
