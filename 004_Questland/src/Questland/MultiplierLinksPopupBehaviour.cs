/*
 * Shows a popup that borrows the caller's modifier slot views for a while and lists the bonus
 * links of one bonus row. Each link is highlighted when the inserted items meet its needs. Show
 * moves the slots under this popup's holder and spawns the link rows once. It then refreshes the
 * highlights right away and again one frame later. RefreshRows events refresh the highlights again
 * while the popup listens. Hide puts the borrowed slots back under their former parents. Rows are
 * looked up at _slotNumber + 1.
 */
using System.Linq;
using DataEntity;
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class MultiplierLinksPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private GameObject _slotsHolder;
        [SerializeField] private GameObject _linksHolder;

        [SerializeField] private MultiplierLinksSlotBehaviour _linksTemplate;

        /// <summary>
        /// Set on the first Show only, so SetupLinks runs once. Later shows refresh the highlights
        /// on the rows already spawned and do not rebuild them.
        /// </summary>
        private bool _wasInitialized;

        private EventBattleModifierSlotBehaviour[] _slots;
        /// <summary>
        /// Parallel to _slots by index. It holds each slot's parent from before the move so
        /// MoveSlotsBack can restore it; entries stay null for slots that were skipped.
        /// </summary>
        private Transform[] _prevParents;
        private MultiplierLinksSlotBehaviour[] _spawnedLinks;

        private int _slotNumber;

        private BattleEventMultipliers Multipliers
        {
            get
            {
                return GameMaster.World.BattleEvent.EventMultipliers;
            }
        }
        
        protected override void Awake()
        {
            ListenToEvents(GameEventType.RefreshRows);
            base.Awake();
        }

        private void OnDestroy()
        {
            // Removes the delayed refresh queued by Show in case the popup is destroyed before
            // that frame.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshRows:
                    RefreshActiveSlots();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }


        public void OnClickClose()
        {
            CloseSelf();
        }

        public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            MoveSlots((MultiplierLinksPopupParams)parameter);
            Initialize();
            RefreshActiveSlots();
            // Queued with this popup as its creator so OnDestroy can cancel it.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, RefreshActiveSlots, this));
            return base.Show(parameter);
        }

        public override Tornelia.Stone.TweenBase Hide()
        {
            // Slots go back before the base hide runs, so the caller gets its views back even
            // while the popup animates out.
            MoveSlotsBack();
            return base.Hide();
        }


        private void MoveSlots(MultiplierLinksPopupParams parameter)
        {
            // Zero-based here. Both SetupLinks and RefreshActiveSlots add one to get the row key.
            _slotNumber = parameter.BonusesSlotNumber;
            _slots = parameter.Slots;
            _prevParents = new Transform[parameter.Slots.Length];
            for (int i = 0; i < parameter.Slots.Length; i++)
            {
                var slot = parameter.Slots[i];
                if (slot == null)
                {
                    continue;
                }

                var go = slot.gameObject;
                
                if (go == null)
                {
                    continue;
                }
                _prevParents[i] = go.transform.parent;
                
                // Passing false keeps the slot's local position, rotation and scale rather than
                // its world placement.
                go.transform.SetParent(_slotsHolder.transform, false);
                var uvAnimationIndexSetter = go.GetComponentInChildren<UVAnimationIndexSetter>();
                if (uvAnimationIndexSetter != null)
                {
                    uvAnimationIndexSetter.SetChannels();
                }
            }
        }

        private void Initialize()
        {
            if (_wasInitialized)
            {
                return;
            }

            _wasInitialized = true;
            SetupLinks();
        }

        private void MoveSlotsBack()
        {
            if (_slots == null)
            {
                return;
            }
            // _prevParents was created with the length of _slots, so both arrays share the index.
            for (int i = 0; i < _prevParents.Length; i++)
            {
                var slot = _slots[i];
                var prevParent = _prevParents[i];
                if (slot == null || slot.gameObject == null)
                {
                    continue;
                }
                // A slot whose former parent no longer exists is hidden rather than left inside
                // the popup holder.
                if (prevParent == null || prevParent.gameObject == null)
                {
                    slot.gameObject.SetActive(false);
                    continue;
                }

                slot.gameObject.transform.SetParent(prevParent, false);
            }
        }

        private void SetupLinks()
        {
            var bonuses = Multipliers.Bonuses;
            BattleEventMultipliersBonusesRow bonusRow;
            // Row keys start at one: slot number 0 reads row 1.
            var modifierRowNumber = _slotNumber + 1;
            if (!bonuses.TryGetValue(modifierRowNumber, out bonusRow))
            {
                GLog.Error("Could not display bonus links: invalid slot number: " + modifierRowNumber);
                return;
            }

            var bonusSlots = bonusRow.GetSlots();
            var linksCount = bonusSlots.Count;
            var links = SpawnLinks(linksCount);
            // Link i is bound to the i-th bonus slot in the row's enumeration order, and
            // RefreshActiveSlots relies on that same order.
            for (int i = 0; i < links.Length; i++)
            {
                var bonusSlot = bonusSlots.ElementAt(i).Value;
                links[i].Setup(bonusSlot);
            }
        }

        private void RefreshActiveSlots()
        {
            var bonuses = Multipliers.Bonuses;
            BattleEventMultipliersBonusesRow bonusRow;
            var modifierRowNumber = _slotNumber + 1;
            if (!bonuses.TryGetValue(modifierRowNumber, out bonusRow))
            {
                GLog.Error("Could not display bonus links: invalid slot number: " + modifierRowNumber);
                return;
            }

            var bonusSlots = bonusRow.GetSlots();
            var insertedItems = Multipliers.GetRow(modifierRowNumber).GetSlots().Select(x => x.Value.GetInsertedItem()).ToArray();
            // Stays null when SetupLinks failed or the row had no bonus slots, and in that case
            // nothing is highlighted.
            if (_spawnedLinks == null)
            {
                return;
            }

            for (int i = 0; i < _spawnedLinks.Length; i++)
            {
                var bonusSlot = bonusSlots.ElementAt(i).Value;
                var activeSlots = GetActiveSlots(bonusSlot, insertedItems);
                _spawnedLinks[i].SetSlotsActive(activeSlots);
            }

            // All separators are cleared first. Each active link then lights its own separator and
            // the one of the link before it. For example, links [off, on, off] light the
            // separators of links 0 and 1.
            for (var index = 0; index < _spawnedLinks.Length; index++)
            {
                var link = _spawnedLinks[index];
                link.SetSeparatorActive(false);
            }

            MultiplierLinksSlotBehaviour prevRow = null;
            for (var index = 0; index < _spawnedLinks.Length; index++)
            {
                var link = _spawnedLinks[index];
                if (link.IsActive)
                {
                    link.SetSeparatorActive(true);
                    if (prevRow != null)
                    {
                        prevRow.SetSeparatorActive(true);
                    }
                }
                prevRow = link;
            }
        }

        /// <summary>
        /// Each required equip slot takes the first unused inserted item of that type, so one item
        /// can't satisfy two positions. For example, needs [Ring, Ring] with one ring inserted give
        /// [true, false].
        /// </summary>
        private bool[] GetActiveSlots(BattleEventBonusSlot bonusSlot, GearItem[] insertedItems)
        {
            var slotsCount = bonusSlot.GetSlotsCount();
            var activeSlots = new bool [slotsCount];
            // A new list, so removing matches doesn't change the shared array used for the other
            // links.
            var insertedItemsList = insertedItems.ToList();
            for (int i = 0; i < slotsCount; i++)
            {
                var targetSlot = bonusSlot.GetEquiptSlotForSlot(i);
                var index = insertedItemsList.FindIndex(x => x != null && targetSlot == x.Slot);
                if (index == -1)
                {
                    activeSlots[i] = false;
                    continue;
                }

                insertedItemsList.RemoveAt(index);
                activeSlots[i] = true;
            }

            return activeSlots;
        }
        
        private MultiplierLinksSlotBehaviour[] SpawnLinks(int count)
        {
            // With zero links the template is hidden and an empty array is returned without being
            // stored, so _spawnedLinks stays null.
            if (count == 0)
            {
                _linksTemplate.gameObject.SetActive(false);
                return new MultiplierLinksSlotBehaviour[0];
            }

            _spawnedLinks = new MultiplierLinksSlotBehaviour[count];
            // The template itself becomes link 0, and the clones are placed under the same parent.
            _spawnedLinks[0] = _linksTemplate;
            for (int i = 1; i < count; i++)
            {
                var go = Instantiate(_linksTemplate.gameObject, _linksTemplate.gameObject.transform.parent, false);
                var linksSlotBehaviour = go.GetComponent<MultiplierLinksSlotBehaviour>();
                linksSlotBehaviour.Initliaze();
                _spawnedLinks[i] = linksSlotBehaviour;
            }

            // The template is set up only after cloning. This keeps its three extra item slots out
            // of the clones, which each build their own in Initliaze.
            _linksTemplate.Initliaze();

            return _spawnedLinks;
        }
    }

    /// <summary>
    /// Carries the slot views that the popup borrows and the zero-based number of the bonus row to
    /// show.
    /// </summary>
    public class MultiplierLinksPopupParams
    {
        public EventBattleModifierSlotBehaviour[] Slots;
        public int BonusesSlotNumber;
    }
}
