/*
 * Builds a popup whose texts come from the I_NOT_ENOUGH_GEMS and top-up tags. Its button closes
 * all popups and opens the premium shop on the gems tab. Show fills up to two reward cards from
 * the top-up premium milestone sub-event, then grows the message panel by the slot grid's content
 * height. The sub-event and its milestones come from different calls depending on whether the
 * world event uses the new events system. Cards are pooled in _spawnedMilestones by milestone
 * index, not by position on screen.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Questland;
using UnityEngine;

namespace Questland
{
    public class QLNotEnoughPopupBehaviour : GenericPopupBehaviour
    {
        /// <summary>
        /// A grid content height of 10 or less counts as empty and hides the slots label.
        /// </summary>
        private const float NO_CONTENT_HEIGHT = 10f;

        /// <summary>
        /// At most this many reward cards are shown; taken or null rewards do not count toward it.
        /// </summary>
        private const int SHOW_SLOT_NUMBER = 2;

        [SerializeField]
        private RectTransform _messagePanel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _notEnoughTitleLabel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _notEnoughDescLabel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _notEnoughSlotsLabel;

        [SerializeField]
        private QLGrid _slotGrid;

        [SerializeField]
        private QLButtonLoader _goToTopUpButton;
        
        [SerializeField]
        private GameObject _TopUpRewardSlotPrefab;

        [SerializeField]
        private GameObject _lineHorizontal;

        private readonly List<QLNotEnoughTopupRewardBehaviour> _spawnedMilestones = new List<QLNotEnoughTopupRewardBehaviour>();

        /// <summary>
        /// -1 means not measured yet. The first Setup records the panel's height, so later shows
        /// add content height to that first value rather than to an already grown panel.
        /// </summary>
        private float _baseMessagePanelHeight = -1f;
        
        protected Event Event => GameMaster.World.EventNew;
        
        /// <summary>
        /// Built anew on each access. In both branches it is empty when no sub-event exists.
        /// </summary>
        protected List<int> Milestones
        {
            get
            {
                var res = new List<int>();

                var subEvent = GetMilestoneSubEvent();
                if (GameMaster.World.EventNew.IsUsingNewEventsSystem == false)
                {
                    // The old system returns the sub-event's own list; the new one collects each
                    // milestone's RequiredValue into a new list.
                    return (subEvent != null && subEvent.Milestones != null) ? subEvent.Milestones : res;
                }

                if (subEvent == null)
                {
                    return res;
                }

                var milestones = subEvent.GetMilestones();
                for (int i = 0, count = milestones.Count; i < count; i++)
                {
                    res.Add(milestones[i].RequiredValue);
                }
                
                return res;
            }
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _notEnoughTitleLabel.text = Lexicon.GetByTextTag("I_NOT_ENOUGH_GEMS");
            _notEnoughDescLabel.text = Lexicon.GetByTextTag("I_TOPUP_NOW");
            _notEnoughSlotsLabel.text = Lexicon.GetByTextTag("I_TOPUP_FRENZY_REWARDS");
            if (_goToTopUpButton != null)
            {
                _goToTopUpButton.UpdateContent(Lexicon.GetByTextTag("I_TOPUP"));
            }

            base.UpdateLocalization();
        }

        public override TweenBase Show(object parameter)
        {
            Setup();
            return base.Show(parameter);
        }

        private void Setup()
        {
            SetupMilestones();
            // Measured after SetupMilestones so it reflects the cards just shown; e.g. a base of
            // 200 and content of 150 gives a panel height of 350.
            var contentHeight = _slotGrid.GetContentHeight();
            if (_baseMessagePanelHeight < 0f)
            {
                _baseMessagePanelHeight = _messagePanel.rect.height;
            }
            _messagePanel.SetUIHeight(_baseMessagePanelHeight + contentHeight);
            _notEnoughSlotsLabel.gameObject.SetActive(contentHeight > NO_CONTENT_HEIGHT);
        }

        public void OnClickGoToTopUpButton()
        {
            PopupManager.Instance.CloseAllPopups();
            GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Gems, true);
        }

        private SubEvent GetMilestoneSubEvent()
        {
            if (GameMaster.World.EventNew.IsUsingNewEventsSystem == false)
            {
                return Event.GetSubEventsByTypeAndFlow(SubeventType.TopupPremium, SubeventFlowType.Milestone);
            }

            return GameMaster.World.EventNew.GetSubEventByType(SubeventType.TopupPremium);
        }

        private void SetupMilestones()
        {
            SubEvent subEvent = GetMilestoneSubEvent();

            foreach (var spawned in _spawnedMilestones)
            {
                if (spawned != null)
                {
                    spawned.gameObject.SetActive(false);
                }
            }
            
            int behaviourCounter = 0;
            // Milestones.Count is read once. When there is no sub-event the count is 0, so
            // subEvent is never null inside the loop. The loop ends after two cards are filled.
            for (int i = 0, count = Milestones.Count; i < count && behaviourCounter < SHOW_SLOT_NUMBER; i++)
            {
                Reward reward = subEvent.GetReward(i);
                // In the new system the milestone's own reward replaces the one from GetReward(i)
                // when the milestone exists.
                if (GameMaster.World.EventNew.IsUsingNewEventsSystem)
                {
                    EventMilestone milestone = subEvent.GetMilestone(i);
                    if (milestone != null)
                    {
                        reward = milestone.Reward;
                    }
                }
                
                if (reward == null || reward.IsTaken)
                {
                    continue;
                }
                
                // Pooled by milestone index, so if milestones 0 and 1 are taken, milestones 2 and
                // 3 use pool entries 2 and 3.
                var behaviour = GetMilestone(i);
                
                if (behaviour == null)
                {
                    continue;
                }

                ++behaviourCounter;
                
                behaviour.Setup(GetMilestoneSubEvent(), i);
            }

            _slotGrid.Reposition();

            if (_lineHorizontal != null)
            {
                // The divider appears only when both card slots were filled.
                _lineHorizontal.SetActive(behaviourCounter == SHOW_SLOT_NUMBER);
            }
        }
        
        private QLNotEnoughTopupRewardBehaviour GetMilestone(int index)
        {
            if (index < 0)
            {
                Log.Message(MessageType.Warning, "index < 0");
                return null;
            }
            
            // A reused card is re-activated, since SetupMilestones hid every pooled card first.
            if (_spawnedMilestones.Count > index && _spawnedMilestones[index] != null)
            {
                var milestone = _spawnedMilestones[index];
                if (milestone.gameObject.activeSelf == false)
                {
                    milestone.gameObject.SetActive(true);
                }
                return milestone;
            }

            if (_TopUpRewardSlotPrefab == null)
            {
                Log.Message(MessageType.Warning, "Not Enough Reward Slot prefab is null");
                return null;
            }
            
            var go = Instantiate(_TopUpRewardSlotPrefab);
            if (go == null)
            {
                Log.Message(MessageType.Warning, "Not Enough Reward Slot not instantiate");
                return null;
            }
            
            go.name = StringFormatter.AddLeadingZeros(index, 4);
            _slotGrid.AddChild(go.transform);
            // The grid is repositioned as each card is added; SetupMilestones repositions it again
            // after the loop.
            _slotGrid.Reposition();
            var behaviour = go.GetComponent<QLNotEnoughTopupRewardBehaviour>();
            
            if (behaviour == null)
            {
                Log.Message(MessageType.Warning, "Spawned Not Enough Reward Slot don't have correct behaviour component");
                return null;
            }
            
            // The list is padded with nulls up to index so the card can be stored at its milestone
            // index; e.g. count 1 and index 3 adds entries 1–3, then sets 3. The null entries are
            // skipped when cards are hidden.
            while (_spawnedMilestones.Count <= index)
            {
                _spawnedMilestones.Add(null);
            }
            _spawnedMilestones[index] = behaviour;
            return behaviour;
        }
    }
}
