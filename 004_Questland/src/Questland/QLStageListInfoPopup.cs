/*
 * Shows the stages of one battle location as a horizontally snapping list of large stage slots,
 * with a row of pagination markers beneath and energy and premium currency readouts. Show stores
 * the Config, then builds pagination, sets the currency text, fills the grid and picks the
 * currency bar, in that order. The loop grid calls back into CreateSlot and SetComponent to build
 * and fill slots, while the main snap's begin event feeds OnCenter, which copies the centred index
 * and redraws pagination. _currentIndex is the state both lists share, and HeroStatsChanged
 * refreshes the currency text while the popup listens.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
    public class QLStageListInfoPopup : GenericPopupBehaviour
    {
        /// <summary>
        /// Parameters passed to Show: the location to list, the stage to centre on, and the
        /// difficulty and event flag used for unlock checks and copied into each slot.
        /// </summary>
        public class Config
        {
            public int LocationID;
            /// <summary>
            /// Compared with each stage's StageNumber in SetSlots to choose the index the list
            /// snaps to on open.
            /// </summary>
            public int StageNumber;
            public int ActiveSmallSlots;
            public BattleDifficulty Difficulty;
            public bool IsEvent;
        }

        [SerializeField] private ScrollRectEx        _scroll;
        [SerializeField] private ScrollRectSnap      _snap;
        [SerializeField] private ScrollRectSnap      _paginationSnap;
        [SerializeField] private QLLoopGrid          _grid;
        [SerializeField] private QLGrid              _paginationGrid;
        [SerializeField] private TMPro.TextMeshProUGUI      _energyText;
        [SerializeField] private TMPro.TextMeshProUGUI      _premiumText;
        [SerializeField] private GameObject          _slotPrefab;
        [SerializeField] private GameObject          _slotPrefabWithPets;
        [SerializeField] private GameObject          _paginationPrefab;
        [SerializeField] private GameObject          _eventCurrencies;
        [SerializeField] private GameObject          _normalCurrencies;
        
        private Config                              _config;
        private BattleDifficulty                    _difficulty;
        /// <summary>
        /// Pool of pagination markers created once by CreatePagination, then only activated,
        /// deactivated and reconfigured.
        /// </summary>
        private readonly List<QLStageInfoPaginationBehaviour>  _paginationSlots = new List<QLStageInfoPaginationBehaviour>();
        private bool                                _animateStage;
        /// <summary>
        /// Index shared by the stage list and pagination: set from the config in SetSlots, from the
        /// snap in OnCenter and from RefreshPagination, and read to highlight the current marker
        /// and to snap both scrolls.
        /// </summary>
        private int                                 _currentIndex;
        /// <summary>
        /// Size of the marker pool; SetPagination activates nothing for a location with more stages
        /// than this.
        /// </summary>
        private const int                           PAGINATION_SLOTS_COUNT              = 30;
        /// <summary>
        /// Distance from either end of the list that ScrollPagination uses to decide whether to
        /// snap the pagination row.
        /// </summary>
        private const int                           LIMIT_PAGINATION_SCROLL             = 3;

        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.HeroStatsChanged
                });

            // The loop grid owns slot instances: it calls CreateSlot when it needs a new one and
            // SetComponent to bind a stage to it.
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            // Each time the main list starts snapping to a page, OnCenter refreshes the pagination
            // highlight.
            _snap.OnSnapBeginEvent += OnCenter;

            base.Awake();
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                    SetText();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }
        
        protected override void OnDisable()
        {
            // In Unity, enabled is still true here when the GameObject is deactivated and false
            // when only this component is disabled, so grid items are cleared only in the first
            // case.
            if (enabled)
            {
                _grid.RemoveAllGridItems();
            }
            
            base.OnDisable();
        }
        
        public override TweenBase Show(object parameter)
        {
            _config = parameter as Config;

            // Runs before SetSlots, which is what assigns _currentIndex from the config, so the
            // pagination built here uses the index held before this call.
            SetupPagination();
            SetText();
            SetSlots(true);
            SetupCorrectCurrencyBar();
            
            return base.Show(parameter);
        }
        
        private void SetText()
        {
            _premiumText.text   = GameMaster.Hero.Stats.Money.Premium.ToString();

            // Shown as current over maximum, for example energy 12 with EnergyMax 30 reads 12/30.
            _energyText.text    = GameMaster.Hero.Stats.Energy + "/" + GameMaster.World.Config.EnergyMax;
        }
        
        private void SetSlots(bool reposition = false)
        {
            var location = GameMaster.World.BattleLocations.GetLocationById(_config.LocationID);

            var showCount = 0;
            
            // No location or no stage list leaves the grid untouched, keeping whatever items it
            // already holds.
            if (location == null)
                return;
            
            var stages = location.GetAllStages();
            if (stages == null)
                return;
            
            _grid.RemoveAllGridItems();
            // _currentIndex is the position i in the full stage list, while the grid holds
            // unlocked stages only; for example, with stages 1 to 5, stage 3 locked and
            // StageNumber 5 configured, the grid holds four items and _currentIndex becomes 4.
            for (int i = 0; i < stages.Count; i++)
            {
                // Only stages unlocked for the configured difficulty and event flag become grid
                // items.
                if (stages[i].IsUnlocked(_config.Difficulty, _config.IsEvent))
                {
                    _grid.AddGridItem(stages[i]);
                    showCount++;
                }
                // ak je config slot v positione i
                if (stages[i].StageNumber == _config.StageNumber)
                    _currentIndex = i;
            }
            
            // The snap is given the number of added items, so page snapping covers only unlocked
            // stages.
            _snap.OverrideChildsCount(showCount);
            _grid.RefreshAllItems();

            // Show passes true, so opening lays out the grid and jumps straight to _currentIndex
            // without animation.
            if (reposition)
            {
                _grid.Reposition(false);
                _snap.Snap(_currentIndex, true);
            }
        }
        
        private MonoBehaviour CreateSlot()
        {
            GameObject originalPrefab;

            // With the TestDots setting on, the prefab with pets is used when assigned, otherwise
            // the normal slot prefab.
            if (GameplaySettings.TestDots.Get())
            {
                originalPrefab = _slotPrefabWithPets ?? _slotPrefab;
            }
            else
            {
                originalPrefab = _slotPrefab;
            }

            var slotObject = Instantiate(originalPrefab, Vector3.zero, Quaternion.identity);
            
            if (slotObject == null)
                return null;
            
            // New slots take this popup's layer so they render with it.
            ResourceLoader.SetLayer(slotObject.transform, gameObject.layer);
            
            // Gives null when the prefab lacks a QLStageSlotBigBehaviour, and SetComponent then
            // ignores that slot.
            return slotObject.GetComponent<QLStageSlotBigBehaviour>();
        }
        
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            // Items come from SetSlots, so each is a BattleStage; the popup's location, difficulty
            // and event flag are copied into each slot's config.
            var stage           = (BattleStage)itemObject;
            var stageSlot       = slot as QLStageSlotBigBehaviour;

            if (stageSlot == null)
                return;

            var slotConfig      = new QLStageSlotBigBehaviour.Config
            {
                Stage           = stage, 
                LocationID      = _config.LocationID,
                Difficulty      = _config.Difficulty,
                IsEventLocation = _config.IsEvent
                };

            if (stage != null)
                stageSlot.SetSlot(slotConfig);
        }
        
        private void CreatePagination()
        {
            // The pool is built once; later Show calls reuse it.
            if (_paginationSlots.Count >= PAGINATION_SLOTS_COUNT)
                return;

            for (int i = 0; i < PAGINATION_SLOTS_COUNT; i++)
            {
                var paginationSlot = Instantiate(_paginationPrefab, Vector3.zero, Quaternion.identity);
                _paginationGrid.AddChild(paginationSlot.transform);
                paginationSlot.name = i.ToString();
                var slot = paginationSlot.GetComponent<QLStageInfoPaginationBehaviour>();
                _paginationSlots.Add(slot);
            }
        }
        
        /// <summary>
        /// Hides every marker so only those that SetPagination activates for the current location
        /// stay visible.
        /// </summary>
        private void ResetPagination()
        {
            for (int i = 0; i < _paginationSlots.Count; i++)
            {
                _paginationSlots[i].gameObject.Deactivate();
            }
        }
        
        private void SetPagination(bool reposition = true)
        {
            var location = GameMaster.World.BattleLocations.GetLocationById(_config.LocationID);
            
            // A missing location gives an empty list, so no markers are shown and the pagination
            // snap gets a count of zero.
            var stages = location == null ? new List<BattleStage>() : location.GetAllStages();
            
            var createdItems = 0;

            // With more stages than pooled markers, nothing is activated, counted or snapped.
            if (_paginationSlots.Count < stages.Count)
                return;

            for (var i = 0; i < stages.Count; i++)
            {
                _paginationSlots[i].gameObject.Activate();
                createdItems++;
                // Each marker gets boss status, whether it is the current index, unlock state,
                // whether it is the last one, the location's OrderBy and the stage number.
                _paginationSlots[i].SetSlot(
                    stages[i].IsBoss(_config.Difficulty),
                    i == _currentIndex,
                    stages[i].IsUnlocked(_config.Difficulty, _config.IsEvent),
                    i+1 == stages.Count,
                    location.OrderBy, 
                    stages[i].StageNumber);
            }

            _paginationSnap.OverrideChildsCount(stages.Count);

            // OnCenter and Show relayout the pagination grid; RefreshPagination passes false and
            // skips it.
            if (reposition)
            {
                _paginationGrid.Reposition(false);
            }

            ScrollPagination(stages.Count);
        }
        
        private void SetupPagination()
        {
            CreatePagination();
            ResetPagination();
            SetPagination();
        }
        
        /// <summary>
        /// Sets the shared index, animates the main list to it and redraws pagination without
        /// relayout.
        /// </summary>
        private void RefreshPagination(int index, bool instant)
        {
            _currentIndex = index;
            _snap.Snap(index, false);
            SetPagination(false);
        }
        
        private void OnCenter()
        {
            // Reads the page the main snap is moving to and redraws pagination around it.
            _currentIndex = _snap.GetCurrentIndex();
            SetPagination();
        }
        
        private void ScrollPagination(int count)
        {
            // Snaps unless the index is within three of both ends; for example, count 5 and index
            // 2 gives 5 < 5 false and -1 > 0 false, so the row stays put, while count 10 and index
            // 2 gives 5 < 10 and snaps.
            if (_currentIndex + LIMIT_PAGINATION_SCROLL < count || _currentIndex - LIMIT_PAGINATION_SCROLL > 0)
            {
                _paginationSnap.Snap(_currentIndex, false);
            }
        }
        
        public void SetupCorrectCurrencyBar()
        {
            // Without an event bar nothing changes, including the normal bar.
            if (_eventCurrencies == null)
                return;

            if (_eventCurrencies != null)
            {
                // The event bar is shown only for a non-null config with IsEvent set.
                _eventCurrencies.gameObject.ChangeActive(_config != null && _config.IsEvent);
            }

            if (_normalCurrencies != null)
            {
                // The normal bar shows whenever the event bar is not active itself, so the two
                // bars alternate.
                _normalCurrencies.gameObject.ChangeActive(_eventCurrencies == null || !_eventCurrencies.activeSelf);
            }
        }
    }
}
