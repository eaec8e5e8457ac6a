/*
 * Renders one milestone of a spin sub-event: its reward item icon, a progress/required label, a
 * claim button and a claimed marker. SetupMilestone stores the sub-event and the milestone and
 * draws each part. NewEventProgressInfo game events redraw the claim button and the label as
 * progress moves. Clicking claims the reward locally, marks it taken on both the milestone and the
 * sub-event, sends the reward request and raises EventMilestoneClaimed.
 */
using System;
using TMPro;
using UnityEngine;
using Tornelia.Stone.Extensions;
using UnityEngine.UI;

namespace Questland
{
    public class SpinMilestoneSlotBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// Filled with current progress and then the required value, for example "7/10".
        /// </summary>
        private const string REQ_VALUE_FORMAT = "{0}/{1}";
        
        [SerializeField]
        private QLButtonLoader _claimButton;
        [SerializeField] 
        private CanvasGroup _fakeClaimedButton;
        [SerializeField]
        private RectTransform _itemIconParent;
        [SerializeField]
        private TextMeshProUGUI _reqValue;
        
        private SubEvent _subEvent;
        private EventMilestone _milestone;
        private QLItemIcon _itemIcon;

        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.NewEventProgressInfo
            });
            
            base.Awake();
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            var type = gameEvent.Type;
            switch (type)
            {
                case GameEventType.NewEventProgressInfo:
                    // Progress changes affect only the button state and the label. The icon and
                    // the claimed marker are set in SetupMilestone.
                    SetupClaimButton();
                    SetupRequiredValueText();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        public void SetupMilestone(SubEvent subEvent, EventMilestone milestone)
        {
            _subEvent = subEvent;
            _milestone = milestone;
            
            SetupFakeClaimedButton();
            SetupItemIcon(); 
            SetupClaimButton();
            SetupRequiredValueText();
        }

        private void SetupRequiredValueText()
        {
            if (_milestone == null || _subEvent == null)
            {
                _reqValue.text = string.Empty;
                return;
            }
            
            _reqValue.text = string.Format(REQ_VALUE_FORMAT, _subEvent.MilestoneProgress, _milestone.RequiredValue);
        }

        private void SetupClaimButton()
        {
            // The button is hidden when there is no data or no reward, or once the reward is
            // taken.
            if (_milestone == null || _subEvent == null || _milestone.Reward == null || _milestone.Reward.IsTaken)
            {
                _claimButton.gameObject.Deactivate();
                return;
            }

            // The button stays visible but disabled and not blinking until progress reaches the
            // requirement. Progress 7 of 10 leaves both off; 10 of 10 turns both on.
            bool isEnabled = _subEvent.MilestoneProgress >= _milestone.RequiredValue && !_milestone.Reward.IsTaken;
            
            _claimButton.gameObject.Activate();
            _claimButton.IsBlinkActive = isEnabled;
            _claimButton.IsEnabled = isEnabled;
        }

        private void SetupItemIcon()
        {
            QLItemIcon icon = GetIcon();
            if (_milestone == null || _milestone.Reward == null)
            {
                icon.gameObject.Deactivate();
                return;
            }
            // Only the reward's first item is shown. Without one, the icon is hidden.
            GearItem item = _milestone.Reward.GetFirstItem;
            if (item == null)
            {
                icon.gameObject.Deactivate();
                return;
            }
            
            icon.gameObject.Activate();

            // The icon takes its size from the parent's width, hides the listed extra elements and
            // opens the item popup when selected.
            QLItemIcon.Config itemIconConfig = new QLItemIcon.Config()
            {
                Item = item, 
                IconSize = (int)_itemIconParent.sizeDelta.x,
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats,
                OnItemSelected = (long l) => item.ShowPopup(),
                HoldActionEnabled = true,
            };
            
            icon.Set(itemIconConfig);
        }

        private void SetupFakeClaimedButton()
        {
            // The claimed marker is enabled only when the milestone's reward exists and is taken.
            if (_milestone == null || _milestone.Reward == null || !_milestone.Reward.IsTaken)
            {
                _fakeClaimedButton.Disable();
            }
            else
            {
                _fakeClaimedButton.Enable();
            }
        }

        public void OnClick()
        {
            if (_subEvent == null)
            {
                return;
            }

            // Stops when the hero's inventory cannot take an item, before anything is claimed.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory(true))
            {
                return;
            }
            
            if (_milestone == null)
            {
                return;
            }

            // The reward is claimed, shown and marked taken locally before the server request is
            // sent.
            _milestone.Reward.Claim();
            _milestone.Reward.Show();
            _milestone.Reward.Data.IsTaken = true;
            
            _claimButton.IsEnabled = false;
            // SetMilestoneAsTaken is passed Number - 1, while the request carries Number itself.
            _subEvent.SetMilestoneAsTaken(_milestone.Number - 1);
            GameMaster.Network.SendRequest<EventsGetRewardRequest>(new EventsGetRewardRequest(_subEvent.Type, _milestone.Number));
            GameMaster.Events.Rise(GameEventType.EventMilestoneClaimed);
        }

        /// <summary>
        /// Creates the icon under its parent on first use and reuses it afterwards.
        /// </summary>
        private QLItemIcon GetIcon()
        {
            if (_itemIcon == null)
            {
                _itemIcon = ResourceLoader.CreateIcon(_itemIconParent);
            }
            return _itemIcon;
        }
    }
}
