/*
 * Keeps a row of small chest previews in step with the current event's sub-events for one group,
 * event or limited, chosen per instance. Enabling the component, and the NewChests, ChestPurchased
 * and HeroInventoryChanged events, each run Setup. Setup filters and sorts the sub-events, reuses
 * or clones preview objects by index, and hides the surplus. The pool only grows, and nothing is
 * rebuilt unless the UseEventChestsPreviews flag is set. An attached LayoutElement is kept out of
 * layout until a rebuild shows at least one chest.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLChestGroupBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private QLChestSmallPreviewBehaviour _template;
        [SerializeField]
        private ChestGroupType _groupType;

        /// <summary>
        /// Pool of cloned previews indexed by display slot; entries past the current sub-event
        /// count stay hidden for reuse.
        /// </summary>
        private readonly List<QLChestSmallPreviewBehaviour> _chests = new List<QLChestSmallPreviewBehaviour>();
        
        private LayoutElement _layoutElement;

        protected override void CustomAwake()
        {
            // LocalizationChanged is subscribed here, but OnGameEvent only forwards it to the base
            // handler and does not rebuild.
            ListenToEvents(new[]
            {
                GameEventType.LocalizationChanged,
                GameEventType.NewChests,
                GameEventType.ChestPurchased,
                GameEventType.HeroInventoryChanged
            });
            base.CustomAwake();
        }

        protected override void CustomOnEnable()
        {
            base.CustomOnEnable();
            
            // The layout element is fetched on every enable and first marked ignoreLayout, so a
            // group with nothing shown, or with the flag off, takes no layout space.
            _layoutElement = GetComponent<LayoutElement>();
            if (_layoutElement != null)
            {
                _layoutElement.ignoreLayout = true;
            }

            if (!GameMaster.Flags.UseEventChestsPreviews) return;
            
            Setup();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewChests:
                case GameEventType.ChestPurchased:
                case GameEventType.HeroInventoryChanged:
                    Setup();
                    break;
            }
            base.OnGameEvent(gameEvent);
        }
        
        /// <summary>
        /// Slot i gets the i-th sorted sub-event and is placed by SetPivotAndAnchor(i). For
        /// example, with 3 sub-events and 5 pooled previews, slots 0 to 2 are set up and activated,
        /// and slots 3 and 4 are hidden and given null. An empty result hides every preview but
        /// leaves ignoreLayout as it was.
        /// </summary>
        private void Setup()
        {
            if (!GameMaster.Flags.UseEventChestsPreviews) return;
            
            var chestSubEvents = GetChestSubEvents();
            if (chestSubEvents == null || chestSubEvents.Count == 0)
            {
                Clear();
                return;
            }

            for (int i = 0; i < chestSubEvents.Count; i++)
            {
                var chest = GetChest(i);
                chest.Setup(chestSubEvents[i]);
                chest.SetPivotAndAnchor(i);
                chest.gameObject.Activate();
            }

            for (int i = chestSubEvents.Count; i < _chests.Count; i++)
            {
                var chest = _chests[i];
                _chests[i].gameObject.Deactivate();
                chest.Setup(null);
            }

            if (_layoutElement != null)
            {
                _layoutElement.ignoreLayout = false;
            }
        }

        /// <summary>
        /// Returns null when the event has no sub-events at all, but an empty list when none pass
        /// the filters; Setup treats both as empty. A sub-event qualifies only if it has a chest
        /// and an unexpired tab, and the chest's group flag matches this instance's type.
        /// </summary>
        private List<SubEvent> GetChestSubEvents()
        {
            var subEvents = GameMaster.World.EventNew.SubEvents;
            if (subEvents == null || subEvents.Count == 0) return null;
            var result = new List<SubEvent>();
            for (int i = 0; i < subEvents.Count; i++)
            {
                var subEvent = subEvents[i];
                var chest = subEvent.Chest;
                var tab = subEvent.GetTab();
                if(tab == null || tab.IsExpired || chest == null) continue;
                if (chest.IsInEventGroup && _groupType == ChestGroupType.Event || 
                    chest.IsInLimitedGroup && _groupType == ChestGroupType.Limited)
                {
                    result.Add(subEvent);
                }
            }
            
            // The talents-loot sub-event is matched by its own IsEvent and IsLimited flags rather
            // than by chest flags.
            var talentsLootSubEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.TalentsLoot);
            if (talentsLootSubEvent != null && talentsLootSubEvent.Data.TalentsLoot != null)
            {
                if (talentsLootSubEvent.Data.TalentsLoot.IsEvent && _groupType == ChestGroupType.Event ||
                    talentsLootSubEvent.Data.TalentsLoot.IsLimited && _groupType == ChestGroupType.Limited)
                {
                    result.Add(talentsLootSubEvent);
                }
            }

            // Sorts by ascending PreviewPriority, so lower values show first; a sub-event with
            // neither a chest nor talents loot counts as 100. List.Sort is unstable, so equal
            // priorities keep no guaranteed order.
            result.Sort((s1, s2) =>
            {
                int pp1 = s1.Chest != null ? s1.Chest.Data.PreviewPriority :
                          s1.Data.TalentsLoot != null ? s1.Data.TalentsLoot.PreviewPriority : 100;
                int pp2 = s2.Chest != null ? s2.Chest.Data.PreviewPriority :
                          s2.Data.TalentsLoot != null ? s2.Data.TalentsLoot.PreviewPriority : 100;
                return pp1.CompareTo(pp2);
            });
            
            return result;
        }

        /// <summary>
        /// Returns the pooled preview for an existing index, otherwise clones the template under
        /// this transform and appends it. Setup calls this with consecutive indices from 0, so each
        /// new clone lands exactly at the requested index.
        /// </summary>
        private QLChestSmallPreviewBehaviour GetChest(int index)
        {
            if (index < 0) return null;
            if (index < _chests.Count)
            {
                return _chests[index];
            }
            var chest = Instantiate(_template, transform, false);
            _chests.Add(chest);
            return chest;
        }

        /// <summary>
        /// Hides and resets every pooled preview; Setup calls this when no sub-event qualifies.
        /// </summary>
        private void Clear()
        {
            for (int i = 0; i < _chests.Count; i++)
            {
                var chest = _chests[i];
                _chests[i].gameObject.Deactivate();
                chest.Setup(null);
            }
        }

        public enum ChestGroupType
        {
            Event,
            Limited
        }
    }
}
