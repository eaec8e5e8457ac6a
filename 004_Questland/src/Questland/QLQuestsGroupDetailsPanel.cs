/*
 * Shows the details of one quests group: a top slot spawned once from a normal or championship
 * prefab, a looping grid of quest rows, reward icons for the selected milestone, an inactive
 * overlay and an optional ranking bar. The public Setup(QuestsGroup) must run first, because it
 * stores the group, spawns the top slot and subscribes to its reward selection; every later
 * refresh path checks for a stored group and logs instead of drawing when there is none. The top
 * slot's reward selection drives ShowRequirements, and the chosen index is kept so a later Refresh
 * redraws the same milestone. Inventory changes, claimed rewards and group updates arrive as game
 * events and lead to either a full rebuild or a lighter redraw.
 */
using System.Linq;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class QLQuestsGroupDetailsPanel : ExtendedMonoBehaviour
    {
        /// <summary>
        /// The normal and championship prefab/parent pairs; Setup picks one pair from the group's
        /// IsChampionship flag.
        /// </summary>
        [SerializeField] private Transform _questSlotParent = null;
        [SerializeField] private QLQuestsGroupSlot _questSlotPrefab = null;
        [SerializeField] private Transform _championshipsSlotParent = null;
        [SerializeField] private QLQuestsGroupSlotChampionships _questSlotPrefabChampionships = null;
        [SerializeField] private TextMeshProUGUI _nextRewardRequiremenet = null;
        [SerializeField] private TextMeshProUGUI _nextRewardPoints = null;
        [SerializeField] private ScrollRectEx _questsDetailsScroll = null;
        [SerializeField] private QLLoopGrid _questsDetailsGrid = null;
        [SerializeField] private QLQuestsGroupDetailsSlot _detailsSlotPrefab = null;
        /// <summary>
        /// The length of this array caps how many rewards of a milestone can be shown, and it also
        /// sizes _spawnedRewardsIcons.
        /// </summary>
        [SerializeField] private Transform[] _rewardsParents = null;
        [SerializeField] private GameObject _foregroundInactive = null;        
        [SerializeField] private QuestsGroupRankingBar _rankingBar = null;
        [SerializeField] private RectTransform _rewardsInnerBox = null;
        /// <summary>
        /// Y positions applied to _rewardsInnerBox, one for normal groups and one for
        /// championships.
        /// </summary>
        [SerializeField] private int _rewardsInnerBoxYPosNormal = 0;
        [SerializeField] private int _rewardsInnerBoxYPosChampionships = 0;
        private QuestsGroup _questsGroup = null;
        private QLQuestsGroupSlot _spawnedQuestSlot = null;
        /// <summary>
        /// Icons are created lazily, one per reward parent index, and reused across milestones by
        /// toggling them active.
        /// </summary>
        private QLItemIcon[] _spawnedRewardsIcons = null;
        private QuestsGroupMilestoneTier _currentMilestoneTier = null;
        /// <summary>
        /// The milestone last picked in the top slot; Refresh shows it again, and it starts at the
        /// first milestone.
        /// </summary>
        private int _currentRewardIndex = 0;
        private bool _requestSent = false;

        protected override void CustomAwake()
        {
            // These three event types are the ones handled in OnGameEvent.
            ListenToEvents(GameEventType.HeroInventoryChanged, GameEventType.QuestsGroupRewardClaimed, GameEventType.HeroQuestsGroupUpdated);
            // Two frames after Awake the grid positioner is reset; the null check covers a panel
            // whose grid reference is not assigned.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, () =>
            {
                if (_questsDetailsGrid != null)
                {
                    _questsDetailsGrid.ResetPositioner();
                }
            }, this, Job.ExecuteType.Update));
            base.CustomAwake();
        }

        protected void Update()
        {
            // Polled every frame so the overlay appears as soon as the group stops being active
            // while the panel is open; Update only ever turns it on, and SetContent sets it both
            // ways.
            if (_foregroundInactive.gameObject.activeSelf == false && _questsGroup != null)
            {
                if (_questsGroup.IsActive == false)
                {
                    _foregroundInactive.ChangeActive(true);
                }
            }
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroInventoryChanged:
                
                // Deferred one frame; RefreshIfNeeded(false) reports whether the top slot's data
                // changed, and only then does the parameterless Setup rebuild the grid and badge.
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                    {
                        //could be destroyed in the meantime. Jobs dont cancel automatically on gameevens OnDestroy
                        if (this != null)
                        {
                            if (_spawnedQuestSlot != null)
                            {
                                var needsRefresh = _spawnedQuestSlot.RefreshIfNeeded(false);
                                if (needsRefresh)
                                {
                                    Setup();
                                }
                            }
                        }
                    },
                    this, Job.ExecuteType.Update));
                
                break;
                
                case GameEventType.QuestsGroupRewardClaimed:
                case GameEventType.HeroQuestsGroupUpdated:
                // Unity's overloaded == makes this false once the component is destroyed. Refresh
                // redraws only the requirements and the top slot, not the grid.
                if (this != null)
                {
                    Refresh();
                }
                
                break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Draws the newly selected milestone first and then remembers the index for later Refresh
        /// calls.
        /// </summary>
        private void SpawnedQuestSlotOnOnSelectedRewardChanged(object sender, SelectedRewardChangedEventArgs selectedRewardChangedEventArgs)
        {
            ShowRequirements(selectedRewardChangedEventArgs.Index);
            _currentRewardIndex = selectedRewardChangedEventArgs.Index;
        }

        private void Refresh()
        {
            if (_questsGroup == null)
            {
                GLog.Info("Could not refresh: _questsGroup is null");
                return;
            }
            
            ShowRequirements(_currentRewardIndex);
            SetupTopSlot();
        }

        protected override void CustomOnEnable()
        {
            // The grid calls CreateSlot to build row objects and SetComponent to bind a quest to a
            // row, so both delegates must be in place before it fills.
            _questsDetailsGrid.OnGridItemCreateExpandedDelegate = CreateSlot;
            _questsDetailsGrid.OnUpdateGridItemDelegate = SetComponent;
            base.CustomOnEnable();
        }

        public void Setup(QuestsGroup guestsGroup)
        {
            _questsGroup = guestsGroup;
            // The prefab, parent and reward box position are chosen only on the first call; later
            // calls reuse the slot spawned then and only update the group.
            if (_spawnedQuestSlot == null)
            {
                var currentSlotPrefab = _questSlotPrefab;
                var parent = _questSlotParent;
                if (_questsGroup.IsChampionship)
                {
                    currentSlotPrefab = _questSlotPrefabChampionships;
                    parent = _championshipsSlotParent;
                }
                
                _rewardsInnerBox.anchoredPosition = new Vector2(0, _questsGroup.IsChampionship ? _rewardsInnerBoxYPosChampionships : _rewardsInnerBoxYPosNormal);
                
                _spawnedQuestSlot = Instantiate(currentSlotPrefab, parent, false);
                var slotTransform = (RectTransform) _spawnedQuestSlot.transform;
                // The spawned slot takes its parent's layer and is pinned to the parent's anchor.
                slotTransform.SetLayer(parent.gameObject.layer);
                slotTransform.anchoredPosition = Vector2.zero;
                // Subscribed once, because the slot is spawned only once per panel.
                _spawnedQuestSlot.OnSelectedRewardChanged += SpawnedQuestSlotOnOnSelectedRewardChanged;
            }

            Setup();
        }

        private void Setup()
        {
            if (_questsGroup == null)
            {
                GLog.Info("_questsGroup is null");
                return;
            }
            SetContent();
            RefreshBadge();
        }
        
        /// <summary>
        /// Marks the group as seen, adding its ID only if it is absent so the set holds no
        /// duplicates, and then raises QuestEventSeen so listeners can update.
        /// </summary>
        private void RefreshBadge()
        {
            GameplaySettings.SeenQuestsGroups.ModifyInPlace(x =>
            {
                if (x.Contains(_questsGroup.GroupID) == false)
                {
                    x.Add(_questsGroup.GroupID);
                }
            });
            
            GameMaster.Events.Rise(GameEventType.QuestEventSeen);
        }

        private void SetupTopSlot()
        {
            if (_spawnedQuestSlot == null)
            {
                GLog.Info("Could not SetupTopSlot: _spawnedQuestSlot is null");
                return;
            }
            _spawnedQuestSlot.Setup(_questsGroup, true);
        }

        private void SetContent()
        {
            var questsGroupQuest = _questsGroup.Quests;
            if (questsGroupQuest == null)
            {
                GLog.Warning("quest group quests are null");
                return;
            }

            // Quests without hero progress data are dropped. OrderBy on a bool puts false first
            // and is stable, so unfinished quests keep their order ahead of finished ones:
            // DoneLimit 3 with CompletedTimes 3 gives true and moves to the end, while DoneLimit 0
            // (unlimited) gives false and stays in front.
            var quests = questsGroupQuest
                .Where(x => x.HeroQuestsGroup != null && x.HeroQuestsGroupQuest != null)
                .OrderBy(x => x.DoneLimit > 0 && x.DoneLimit <= x.HeroQuestsGroupQuest.CompletedTimes);
            
            _questsDetailsGrid.AddGridItems(quests, true);
            // A value of 1 is the top of a ScrollRect, so the list opens at its first row.
            _questsDetailsScroll.verticalNormalizedPosition = 1;
            SetupTopSlot();
            _foregroundInactive.SetActive(_questsGroup.IsActive == false);
            // The ranking bar is hidden when ranking is not available, and it is set up only when
            // it is shown.
            _rankingBar.gameObject.SetActive(_questsGroup.IsRankingAvailable);
            if (_questsGroup.IsRankingAvailable)
            {
                _rankingBar.Setup(_questsGroup, true);
            }
        }

        private void ShowRequirements(int milestoneIndex)
        {
            if (_questsGroup == null)
            {
                GLog.Info("Could not ShowRequirements: _questsGroup is null");
                return;
            }
            // Allocated once to match the number of reward parents.
            if (_spawnedRewardsIcons == null)
            {
                _spawnedRewardsIcons = new QLItemIcon[_rewardsParents.Length];
            }
            var questsGroupMilestones = _questsGroup.Milestones;
            if (questsGroupMilestones == null)
            {
                _nextRewardRequiremenet.text = "-";
                GLog.Warning("Quest event Milestones are null");
                return;
            }

            // A negative index returns silently without changing anything, while an index past the
            // end logs a warning.
            if (milestoneIndex < 0)
            {
                return;
            }
            if (milestoneIndex >= questsGroupMilestones.Count)
            {
                GLog.Warning("Could not show requirements for milestone", "index: " + milestoneIndex);
                return;
            }

            _currentMilestoneTier = questsGroupMilestones[milestoneIndex];
            _nextRewardPoints.text = StringFormatter.StatNumber(_currentMilestoneTier.RequiredPoints, false);
            var rewards = _currentMilestoneTier.Rewards;
            for (int i = 0; i < rewards.Count; i++)
            {
                // Rewards beyond the number of parents are not shown.
                if (_rewardsParents.Length <= i)
                {
                    break;
                }
                var icon = _spawnedRewardsIcons[i];
                var reward = rewards[i];
                // An empty reward (null or template 0) hides any icon already at that position
                // instead of drawing it.
                if (reward == null || reward.TemplateId == 0)
                {
                    if (icon != null)
                    {
                        icon.gameObject.SetActive(false);
                    }
                    continue;
                }
                
                var rewardParent = _rewardsParents[i];
                if (icon == null)
                {
                    icon = ResourceLoader.CreateIcon(rewardParent);
                    _spawnedRewardsIcons[i] = icon;
                }
                icon.gameObject.SetActive(true);
                var item = GearItem.CreateItem(reward.TemplateId, reward.Amount);
                // The item is built once per redraw and captured, so a tap reports that item with
                // the reward's amount.
                icon.Set(new QLItemIcon.Config()
                {
                    Item = item,
                    OnItemSelected = x =>
                    {
                        if (item != null)
                        {
                            item.OnRewardTap(reward.Amount);
                        }
                    },
                    IconSize = 50,
                    ForceAmountFontSize = 14
                });
            }

            // Hides icons left from a milestone with more rewards: if the previous milestone had 3
            // rewards and this one has 1, indices 1 and 2 are hidden.
            for (int i = rewards.Count; i < _spawnedRewardsIcons.Length; i++)
            {
                var icon = _spawnedRewardsIcons[i];
                if (icon != null)
                {
                    icon.gameObject.SetActive(false);                    
                }
            }
        }

        /// <summary>
        /// Builds one grid row on the panel's layer and returns its row component for the grid to
        /// bind.
        /// </summary>
        private MonoBehaviour CreateSlot(Transform parent)
        {
            var createdGameObject = Instantiate(_detailsSlotPrefab.gameObject, parent, false);
            createdGameObject.transform.SetLayer(gameObject.layer);
            return createdGameObject.GetComponent<QLQuestsGroupDetailsSlot>();
        }
        
        /// <summary>
        /// Rows whose item is not a QuestsGroupQuest are left as they were; a row without the
        /// expected component only logs a warning.
        /// </summary>
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            var questsGroupQuest = itemObject as QuestsGroupQuest;
            var detailsSlot = slot as QLQuestsGroupDetailsSlot;
            if (detailsSlot == null)
            {
                Log.Message(MessageType.Warning, "event quest slot behaviour is null");
                return;
            }
            if (questsGroupQuest != null)
            {
                detailsSlot.Setup(questsGroupQuest);
            }
        }

        public void Close()
        {
            GameMaster.Switcher.SwitchToPreviousScreen(null);
        }

        public void EnqueueDialog()
        {
            _questsGroup.EnqueueToShowNextTime();
        }
    }
}
