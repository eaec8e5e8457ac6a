/*
 * Shows a spend-premium sub event as a scrollable list of milestone entries. Setup adds a
 * PoolObjectsSaver to the milestone grid once, runs the base setup, then creates or reuses one
 * milestone behaviour per milestone and scrolls to the last reached milestone whose reward is not
 * taken. Behaviours are kept by milestone index, so repeated Setup calls reuse them. When the
 * ranking button is set up, the scroll view is first moved and resized depending on whether the
 * tab has ranking rewards.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class NewSpendPremiumEvent : QLNewSubEventBehaviour
    {
        [SerializeField] private RectTransform _gridForMilestones;
        private                  QLItemIcon _rankingItemIcon;
        private                  QLItemIcon _spawnedIcon;

        private          int                      _lastCalculatedSeconds;
        private          PoolObjectsSaver         _poolObjectsSaver;

        [Header("Ranking Button With Main reward")]
        [SerializeField] private float _yPositionOfScrollviewWhenRankingEnabled = 90f;
        [SerializeField] private float _heightOfScrollviewWhenRankingEnabled = 560;
        [SerializeField] private float _heightOfScrollviewWhenRankingDisabled = 651;

        /// <summary>
        /// Spawned milestone behaviours by milestone index, filled lazily by GetMilestone.
        /// </summary>
        private readonly Dictionary<int, EventMilestoneBehaviour> _spawnedMilestones = new Dictionary<int, EventMilestoneBehaviour>();

        private static  GameObject _milestonePrefab => InitialAssetsPreloader.UUIMilestoneTemplateNew;

        public override void Setup(SubEvent subEvent)
        {
            if (_poolObjectsSaver == null)
            {
                _poolObjectsSaver = _gridForMilestones.gameObject.AddComponent<PoolObjectsSaver>();
            }
            base.Setup(subEvent);
            SetupMilestones();
            SetupScrollOnFirstClaim();
        }

        private void SetupScrollOnFirstClaim()
        {
            if (SubEvent == null)
            {
                return;
            }
            var milestones = SubEvent.GetMilestones();
            if (milestones == null || milestones.Count == 0)
            {
                return;
            }

            // The loop keeps overwriting index, so it ends at the last milestone that is reached
            // but unclaimed, or 0 when there is none.
            int index = 0;
            var progress = SubEvent.MilestoneProgress;
            for (int i = 0, count = milestones.Count; i < count; i++)
            {
                var milestone = milestones[i];
                if (milestone == null)
                {
                    continue;
                }

                if (!milestone.Reward.IsTaken && milestone.RequiredValue <= progress)
                {
                    index = i;
                }
            }
            var difference = milestones.Count - 1;
            if (difference <= 0)
            {
                return;
            }
            // Maps index to a vertical position where 1 is the top: with 5 milestones and index 2,
            // 1 - 2/4 = 0.5. A single milestone gives difference 0 and no scroll.
            float normalied = 1f - (float) index / (float) difference;
            ScrollRectEx.verticalNormalizedPosition = normalied;
        }

        protected override void SetupRankingButton()
        {
            // Scroll view layout is set before the base sets up the ranking button.
            SetupScrollviewPosition();
            base.SetupRankingButton();
        }

        private void SetupMilestones()
        {
            var milestones = SubEvent.GetMilestones();
            for (int i = 0, count = milestones.Count; i < count; i++)
            {
                var milestoneBehaviour = GetMilestone(i);
                if (milestoneBehaviour == null)
                {
                    continue;
                }
                milestoneBehaviour.Setup(SubEvent, i);
            }
        }

        private EventMilestoneBehaviour GetMilestone(int index)
        {
            if (_spawnedMilestones.TryGetValue(index, out var behaviour))
            {
                return _spawnedMilestones[index];
            }
            var go = Instantiate(_milestonePrefab, _gridForMilestones, false);
            if (go == null)
            {
                Log.Message(MessageType.Warning, "Bottom event button prefab is null");
                return null;
            }
            // Name is the index padded to four digits; sibling index + 2 puts milestone 0 right
            // after the grid's first two children.
            go.name = StringFormatter.AddLeadingZeros(index, 4);
            go.transform.SetSiblingIndex(index + 2);
            behaviour = go.GetComponent<EventMilestoneBehaviour>();
            // An instance without the behaviour is destroyed and not cached, so the next call
            // instantiates again.
            if (behaviour == null)
            {
                Destroy(go);
                Log.Message(MessageType.Warning, "Spawned milestone dont have correct behaviour component");
                return null;
            }
            _spawnedMilestones[index] = behaviour;
            return behaviour;
        }

        private void SetupScrollviewPosition()
        {
            RectTransform scrollview = ScrollRectEx.GetComponent<RectTransform>();
            if (scrollview == null)
            {
                return;
            }

            Vector2 pos;
            // Without a ranking tab or ranking rewards the scroll view sits at y 0 with the taller
            // height (651 by default); otherwise it moves to y 90 and shrinks to 560, the
            // serialized defaults.
            if (RankingTab == null || SubEvent.RankingRewards.Count <= 0)
            {
                pos = scrollview.anchoredPosition;
                pos.y = 0;
                scrollview.anchoredPosition = pos;
                scrollview.sizeDelta = new Vector2(scrollview.sizeDelta.x, _heightOfScrollviewWhenRankingDisabled);
                return;
            }
            pos = scrollview.anchoredPosition;
            pos.y = _yPositionOfScrollviewWhenRankingEnabled;
            scrollview.anchoredPosition = pos;
            scrollview.sizeDelta = new Vector2(scrollview.sizeDelta.x, _heightOfScrollviewWhenRankingEnabled);
        }

        public void SetCanvasGroupVisible()
        {
            CanvasGroup.Enable();
        }
    }

}
