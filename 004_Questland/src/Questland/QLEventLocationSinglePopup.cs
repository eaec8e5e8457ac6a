/*
 * Fills one difficulty page of an event location with a scrolling grid of stages, a star counter
 * and a row of star-reward slots. Setup stores the location and difficulty, then fills the grid,
 * the reward progress bars and the owned/total star text. The grid builds its slots through
 * CreateSlot and fills them through SetComponent, both hooked up in Awake. Clicking a reward slot
 * checks that it is not yet collected and that enough stars are owned, then updates the slot
 * locally, shows the reward and sends the claim to the server.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLEventLocationSinglePopup : MonoBehaviour
    {
        public class Config
        {
            public BattleLocation Location;
            public BattleDifficulty Difficulty;
        }

        /// <summary>
        /// UI for one star-reward threshold. Its index in _stars is the reward index passed to the
        /// location.
        /// </summary>
        [System.Serializable]
        public class LocationStars
        {
            public QLProgressBar ProgressBar;

            public TMPro.TextMeshProUGUI RequairedValue;

            public SwitchBehaviour IsRewardCollected;

            public SwitchBehaviour IsRewardToCollect;

            public RectTransform IconParent;

            public Button Button;
        }

        private const float COLLECTED_ICON_ALPHA = 0.5f;
        private const string STARS_PROGRESS_FORMAT = "{0}/{1}";


        [SerializeField]
        private QLLoopGrid _grid;

        [SerializeField]
        private GameObject _stageSlotPrefab;

        [SerializeField]
        private CanvasGroup _gridCanvasGroup;

        [SerializeField]
        private ScrollRect _scroll;

        [SerializeField]
        private TMPro.TextMeshProUGUI _currentStarsValue; 

        [SerializeField]
        private List<LocationStars> _stars;

        private Config _config = null;

        /// <summary>
        /// Reward icons cached by reward index, so each slot builds its icon once and reuses it on
        /// later setups.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>(); 

        /// <summary>
        /// Subscribed once in Awake, before any Setup can ask the grid for slots.
        /// </summary>
        private void Awake()
        {
            _grid.OnGridItemCreateDelegate += CreateSlot;
            _grid.OnUpdateGridItemDelegate += SetComponent;
        }

        public void Setup(Config config)
        {
            _config = config;

            if (_config == null)
            {
                GLog.Warning("Given _config is null");
            }

            SetupSlots();
            SetupStarsProgress();
            SetupCurrentStarsValue();
        }

        private void SetupCurrentStarsValue()
        {
            if (_config == null || _config.Location == null)
            {
                _currentStarsValue.text = string.Empty;
                return;
            }

            // Shows owned and total stars for the chosen difficulty, for example "7/30".
            _currentStarsValue.text = string.Format(STARS_PROGRESS_FORMAT, _config.Location.GetOwnedStars(_config.Difficulty), _config.Location.TotalStarCount(_config.Difficulty));
        }

        /// <summary>
        /// With no config, bars are emptied and requirement texts cleared without animation.
        /// </summary>
        private void SetupStarsProgress()
        {
            if (_config == null || _config.Location == null)
            {
                for (int i = 0, iMax = _stars.Count; i < iMax; ++i)
                {
                    _stars[i].ProgressBar.SetValue(0f, false);
                    _stars[i].RequairedValue.text = string.Empty;
                }

                return;
            }

            int ownedStars = _config.Location.GetOwnedStars(_config.Difficulty);
            
            for (int i = 0, iMax = _stars.Count; i < iMax; ++i)
            {
                LocationStars star = _stars[i];
	            
                star.IsRewardCollected.Value = _config.Location.IsRewardCollected(_config.Difficulty, i);
                star.IsRewardToCollect.Value = _config.Location.CanRewardBeCollected(_config.Difficulty, i);
                
                //Cache for lambda exp
                int tmpIndex = i;
                
                // Old listeners are removed first so that repeated Setup calls do not stack
                // several claims on one click.
                star.Button.onClick.RemoveAllListeners();
                star.Button.onClick.AddListener(() => { OnClickRewardSlot(tmpIndex); });
                
                int reqValue = _config.Location.GetStarRequirement(_config.Difficulty, i);

                string reqString = reqValue.ToString();

                if (star.RequairedValue.text != reqString)
                {
                    star.RequairedValue.text = reqString;
                }

                var reward = _config.Location.GetStarReward(_config.Difficulty, i);

                SetupStarReward(reward, star.IconParent, i, star.IsRewardCollected.Value);
                
                // Once the requirement is met, the bar is set full at once. Below it, the bar
                // animates over 0.2 s to the fraction from the location, unless it already sits
                // within 0.001 of that value.
                if (ownedStars >= reqValue) //Progress 1
                {
                    star.ProgressBar.SetValue(1f, false);
                    continue;
                }
                else //Progress x [0, 1)
                {
                    float progressValue = _config.Location.GetStarsProgressForRewardIndex(_config.Difficulty, i);
                    
                    //Do not animate when animation already at the same value
                    if (GMath.AlmostEquals(star.ProgressBar.Value, progressValue, 0.001f))
                    {
                        continue;
                    }

                    star.ProgressBar.SetValue(progressValue, true, 0.2f);
                }
            }
        }

        private void SetupSlots()
        {
            if (_config == null || _config.Location == null)
            {
                _gridCanvasGroup.Disable();
                return;
            }

            _gridCanvasGroup.Enable();

            var classics = _config.Location.GetAllStages();

            if (classics == null || classics.Count <= 0)
            {
                _gridCanvasGroup.Disable();
                return;
            }

            // Read before the grid refresh and used in the delayed job below.
            var progressOfCurrentDifficulty = _config.Location.GetStagesUnlockProgress(_config.Difficulty, true);

            _grid.AddGridItems(classics, true);
            _grid.RefreshCurrent(true);

            // Runs two frames later and skips if the page has been destroyed. Scroll position 1 is
            // the top, so progress 0.25 scrolls to 0.75.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }

                _scroll.verticalNormalizedPosition = 1 - progressOfCurrentDifficulty;
            }, this));
        }

        private void SetupStarReward(GearItem reward, RectTransform iconParent, int i, bool isCollected)
        {
            if (iconParent == null)
            {
                GLog.Warning("Icon parent is null");
                return;
            }

            QLItemIcon icon = GetSlot(i, iconParent);

            if (icon == null)
            {
                GLog.Warning("Can't get icon for star reward");
                return;
            }
            
            // Strips most of the icon decorations, sizes the icon to the parent's width and dims
            // it to half alpha once the reward is collected.
            var config = new QLItemIcon.Config
            {
                Item = reward,
                ElementsToRemove = 
                    QLItemIcon.RemovableElement.Enahance | 
                    QLItemIcon.RemovableElement.Price |
                    QLItemIcon.RemovableElement.Selected |
                    QLItemIcon.RemovableElement.Frame |
                    QLItemIcon.RemovableElement.Level |
                    QLItemIcon.RemovableElement.New |
                    QLItemIcon.RemovableElement.Stats,
                IconSize = (int)iconParent.sizeDelta.x,
                Alpha = isCollected ? COLLECTED_ICON_ALPHA : 1f
            };
            
            icon.Set(config);
        }

        /// <summary>
        /// An icon is created under the given parent only the first time its index is asked for.
        /// </summary>
        private QLItemIcon GetSlot(int i, RectTransform parent)
        {
            QLItemIcon icon;
            
            if (_spawnedIcons.TryGetValue(i, out icon))
            {
                return icon;
            }
            
            icon = ResourceLoader.CreateIcon(parent);
            _spawnedIcons[i] = icon;
            return icon;
        }

        private void OnClickRewardSlot(int index)
        {
            if (_config == null || _config.Location == null)
            {
                GLog.Warning("Can't claim reward config or location is null");
                return;
            }

            // The checks run in order: already collected returns silently, too few stars shows an
            // alert, and a failed collect stops before any UI or network change.
            bool isCollected = _config.Location.IsRewardCollected(_config.Difficulty, index);

            if (isCollected)
            {
                //Do not display alert when player wants to claim reward that is already claimed
                return;
            }

            int req = _config.Location.GetStarRequirement(_config.Difficulty, index);
            int current = _config.Location.GetOwnedStars(_config.Difficulty);

            if (req > current)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_YOU_NEED_MORE_STARS_TO_CLAIM_THIS_REWARD");
                return;
            }

            bool collected = _config.Location.CollectReward(_config.Difficulty, index);

            if (collected == false)
            {
                //Collecting failed, because config was changed. Most likely, difficulty or location was changed.
                return;
            }

            // The index is range-checked before the local UI is marked collected.
            if (index >= 0 && index < _stars.Count)
            {
                LocationStars star = _stars[index];
                star.IsRewardCollected.Value = true;
                star.IsRewardToCollect.Value = false;

                QLItemIcon itemIcon = GetSlot(index, star.IconParent);

                if (itemIcon != null)
                {
                    itemIcon.SetAlpha(COLLECTED_ICON_ALPHA);
                }
            }

            GearItem rewardItem = _config.Location.GetStarReward(_config.Difficulty, index);

            if (rewardItem != null)
            {
                Reward reward = new Reward();
                reward.AddCustomItem(rewardItem);
                reward.Show();
            }

            // The claim request is sent after the local state has been updated and the reward
            // shown.
            GameMaster.Network.SendRequest(new GetStarsRewardRequest(_config.Location.ID, _config.Difficulty, index));
        }

        private void SetComponent(object item, MonoBehaviour slot, int slotindex)
        {
            // Grid items are the stages passed to AddGridItems, so the cast assumes only
            // BattleStage objects are in the grid.
            BattleStage stage = (BattleStage)item;

            var btn = slot as QLEventLocationStageSlotBehaviour;
            if (btn == null)
            {
                return;
            }

            btn.SetSlot(stage, _config.Difficulty);
        }

        private MonoBehaviour CreateSlot()
        {
            GameObject newSlot = GameObject.Instantiate(_stageSlotPrefab, Vector3.zero, Quaternion.identity);

            if (newSlot == null)
            {
                return null;
            }

            // Puts the new slot on the page's layer so it renders with the rest of the page.
            ResourceLoader.SetLayer(newSlot.transform, this.gameObject.layer);

            return newSlot.GetComponent<QLEventLocationStageSlotBehaviour>();
        }
    }
}
