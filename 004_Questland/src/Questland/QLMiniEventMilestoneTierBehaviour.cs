/*
 * Draws one milestone row of the milestones popup: its number, claim state, first requirement with
 * the hero's score, and reward icons. It sends the claim to the server when the claim button is
 * pressed. Setup reads everything from a MiniEventMilestone and uses the popup for item lookups
 * and for refreshing after a claim. Reward icons are kept in a list and reused across setups, and
 * a new slot is cloned from a sample parent only when a milestone has more rewards than before.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLMiniEventMilestoneTierBehaviour : MonoBehaviour
    {
        [SerializeField] private GameObject _iconParentSample;
        [SerializeField] private GameObject _rewardsItemsParent;
        [SerializeField] private QLButtonLoader _claimButton;
        [SerializeField] private GameObject _fakeClaimedButton;
        [SerializeField] private GameObject _blocker;
        [SerializeField] private TextMeshProUGUI _number;
        [SerializeField] private TextMeshProUGUI _requirementText;
        [SerializeField] private Transform _requirementParent;
        [SerializeField] private HorizontalLayoutGroup _requiredItemsLayoutGroup;
        [SerializeField] private HorizontalLayoutGroup _rewardItemsLayoutGroup;

        private QLMiniEventMilestonesPopup _claimPopup;
        private MiniEventMilestone _milestone;
        /// <summary>
        /// Set on the first claim press and left set, so the row ignores any later presses.
        /// </summary>
        private bool _claimClicked = false;

        private QLItemIcon _requirementIcon;
        private List<QLItemIcon> _rewardIcons;

        private void Awake()
        {
            _rewardIcons = new List<QLItemIcon>();
        }

        public void Setup(MiniEventMilestone milestone, int milestoneIndex, QLMiniEventMilestonesPopup claimPopup)
        {
            // Passing the same milestone object again does nothing, so showing changed state needs
            // a new MiniEventMilestone instance.
            if (milestone == _milestone)
            {
                return;
            }

            _milestone = milestone;
            _claimPopup = claimPopup;

            _blocker.SetActive(milestone.IsClaimed);
            bool canBeClaimed = milestone.CanBeClaimed();
            // A claimed row shows the static claimed button over a blocker; otherwise the live
            // button is enabled only when the milestone can be claimed.
            if (milestone.IsClaimed)
            {
                _fakeClaimedButton.SetActive(true);
            }
            else if (canBeClaimed)
            {
                _fakeClaimedButton.SetActive(false);
                _claimButton.IsEnabled = true;
            }
            else
            {
                _fakeClaimedButton.SetActive(false);
                _claimButton.IsEnabled = false;
            }

            // Rows are numbered from 1, so index 0 reads "1.".
            _number.text = $"{milestoneIndex + 1}.";
            SetupRequirements(_milestone.Requirements, _milestone.Score);
            SetupRewards(milestone.Rewards);
            
            // Forcing the horizontal layout right away positions the icons added or hidden above
            // within the same frame.
            _requiredItemsLayoutGroup.CalculateLayoutInputHorizontal();
            _requiredItemsLayoutGroup.SetLayoutHorizontal();
            _rewardItemsLayoutGroup.CalculateLayoutInputHorizontal();
            _rewardItemsLayoutGroup.SetLayoutHorizontal();
        }

        private int GetCurrentAmount(uint itemId)
        {
            return _claimPopup.GetItemByTemplateID(itemId).Amount;
        }

        private void SetupRequirements(List<MiniEventMilestoneTier.Item> requirements, long score)
        {
            if (requirements == null || requirements.Count < 1)
            {
                GLog.Warning("MiniEvent Milestone requirements can not be null or empty");
                return;
            }

            // Only the first requirement is shown. The text tag receives the hero's event score
            // and that requirement's count, for example 150 and 200.
            _requirementText.text = Lexicon.GetByTextTag("L_MINIEVENT_MILESTONE_REQUIREMENT", score, requirements[0].Count);

            if (_requirementIcon == null)
            {
                _requirementIcon = ResourceLoader.CreateIcon(_requirementParent);
            }
            
            // Passing no amount hides the icon's amount label.
            SpawnItemIcon(_requirementIcon, _claimPopup.GetItemByTemplateID(requirements[0].ItemId), size: 44);
        }

        private void SetupRewards(List<MiniEventMilestoneTier.Item> rewards)
        {
            if (rewards == null || rewards.Count < 1)
            {
                GLog.Warning("MiniEvent Milestone rewards can not be null or empty");
                return;
            }

            for (int rewardIndex = 0; rewardIndex < rewards.Count; rewardIndex++)
            {
                if (_rewardIcons.Count <= rewardIndex)
                {
                    Transform parent =
                        Instantiate(_iconParentSample, _rewardItemsLayoutGroup.transform).transform;
                    _rewardIcons.Add(ResourceLoader.CreateIcon(parent));
                }

                QLItemIcon icon = _rewardIcons[rewardIndex];
                // An item id of 0 hides that reward slot but keeps it in the list for reuse.
                if (rewards[rewardIndex].ItemId == 0)
                {
                    icon.transform.parent.gameObject.ChangeActive(false);
                }
                else
                {
                    icon.transform.parent.gameObject.ChangeActive(true);
                    SpawnItemIcon(icon, _claimPopup.GetItemByTemplateID(rewards[rewardIndex].ItemId),
                        amount: rewards[rewardIndex].Count, size: 56);
                }
            }
        }

        private void SpawnItemIcon(QLItemIcon icon, GearItem item, int amount = 0, bool disabled = false, int size = 56)
        {
            QLItemIcon.Config config = new QLItemIcon.Config
            {
                Item = item,
                IconSize = size,
                Alpha = disabled ? 0.5f : 1f,
                OnItemSelected = x => GearItem.OnRewardTap(item, amount),
            };
            // A positive amount is forced onto the icon; an amount of 0 removes the amount label
            // instead.
            if (amount > 0)
            {
                config.ForceAmount = amount;
            }
            else
            {
                config.ElementsToRemove = QLItemIcon.RemovableElement.Amount;
            }

            icon.Set(config);
        }

        public void OnClaimButtonClicked()
        {
            if (_claimClicked)
            {
                return;
            }

            _claimClicked = true;

            // A milestone without hero event data has ID -1 and is not claimed.
            if (_milestone.ID < 0)
            {
                return;
            }

            // The claim is recorded locally first. The request uses a 1-based tier, so Index 0 is
            // sent as 1.
            _milestone.Claim(_milestone.Index);
            GameMaster.Network.SendRequest(
                new CollectMiniEventMilestoneRequest(_milestone.Index + 1, _milestone.ID),
                fourthRequest =>
                {
                    // The popup may be gone by the time the response arrives, and the refresh is
                    // then skipped.
                    if (_claimPopup == null)
                    {
                        return;
                    }

                    // The refresh runs one frame later and checks the popup again, since the popup
                    // can be destroyed in between.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1,
                        () =>
                        {
                            if (_claimPopup != null)
                            {
                                _claimPopup.Refresh();
                            }
                        }, this));
                });
        }
    }
}
