/*
 * Shows every battle location as a horizontally snapping list, each page a QLStageListBehaviour
 * for that location, with a row of pagination slots and energy and premium readouts. Show reads a
 * QLStageListBehaviour.Config, chooses the difficulty, fills the list and builds the pagination,
 * while the loop grid calls CreateSlot and SetComponent to make and fill pages. _currentIndex and
 * _config.LocationType are the state shared by the list, the pagination and the snap callbacks:
 * OnCenter updates them when a snap begins, SetConfig hands them to the popup manager after a
 * drag, and ScrollPagination moves the battle map to the selected location. Difficulty change
 * events rebuild both lists for the new difficulty.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using Tornelia.Questland.Battle;
using UnityEngine;

namespace Questland
{
    public class QLStageListPopup : GenericPopupBehaviour
    {
        [SerializeField] private ScrollRectEx       _scroll;
        [SerializeField] private ScrollRectSnap     _snap;
        [SerializeField] private ScrollRectSnap     _paginationSnap;
        [SerializeField] private QLLoopGrid         _grid;
        [SerializeField] private QLGrid             _paginationGrid;
        [SerializeField] private TMPro.TextMeshProUGUI     _energyText;
        [SerializeField] private TMPro.TextMeshProUGUI     _premiumText;
        [SerializeField] private GameObject         _listPrefab;
        [SerializeField] private GameObject         _paginationPrefab;
        
        /// <summary>
        /// Shared with the pages and the popup manager; LocationType and LocationDifficulty are
        /// rewritten here as the player scrolls or changes difficulty.
        /// </summary>
        private QLStageListBehaviour.Config         _config;
        private BattleDifficulty                    _difficulty;
        /// <summary>
        /// Location type from the config at the last SetDifficulty, passed to every page; reset to
        /// Unknown when the GameObject is deactivated.
        /// </summary>
        private BattleLocationType                  _currentLocationType;
        /// <summary>
        /// Pages bound so far, kept so SetDepth can pass a new depth on; SetComponent appends on
        /// each bind.
        /// </summary>
        private readonly List<QLStageListBehaviour> _createdLists        = new List<QLStageListBehaviour>();
        private readonly List<QLStagePaginationSlot> _paginationSlots    = new List<QLStagePaginationSlot>();
        /// <summary>
        /// Set on a difficulty change and cleared after a SetDifficulty with a known difficulty;
        /// passed to pages as AnimateStage.
        /// </summary>
        private bool                                _animateStage;
        private int                                 _currentIndex;

        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.HeroStatsChanged,
                GameEventType.DifficultyChanged,
                GameEventType.UnPauseCurrencyUpdateAnimations
            });

            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            // A snap start updates the current index and location, and the end of a drag stores
            // the chosen location in the popup parameter.
            _snap.OnSnapBeginEvent += OnCenter;
            _snap.OnDragEndEvent += SetConfig;

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.UnPauseCurrencyUpdateAnimations:
                    SetText();
                    break;
                case GameEventType.HeroStatsChanged:
                    SetText();
                    break;
                case GameEventType.DifficultyChanged:
                    // A missing parameter counts as Normal.
                    var difficulty = gameEvent.Parameter != null ? (BattleDifficulty)gameEvent.Parameter : BattleDifficulty.Normal;
                    // Repeating the current known difficulty returns early, which also skips
                    // base.OnGameEvent; Unknown always goes through.
                    if (difficulty != BattleDifficulty.Unknown && difficulty == _difficulty)
                        return;
                    OnDifficultyChanged(difficulty);
                    break;
            }

            base.OnGameEvent(gameEvent);
        }
        
        protected override void OnDisable()
        {
            if (enabled)
            {
                // In Unity, enabled stays true when the GameObject is deactivated, so this reset
                // and the grid clear happen then and not when only the component is disabled.
                _currentLocationType = BattleLocationType.Unknown;
                _grid.RemoveAllGridItems();
            }
            
            base.OnDisable();
        }

        public override TweenBase Show(object parameter)
        {
            _config = parameter as QLStageListBehaviour.Config;

            // Called with no argument, so Show always takes the last played difficulty and snaps
            // to the configured location.
            SetDifficulty();
            SetupPagination();
            SetText();

            return base.Show(parameter);
        }
        
        private void SetConfig(Transform obj)
        {
            // Stops if this popup or the dragged transform is null or destroyed, or if the config
            // or snap is missing.
            if (transform == null || transform.Destroyed() || obj == null || obj.Destroyed() || _config == null || _snap == null) 
                return;

            var index = _snap.GetCurrentIndex();
            // The snap index is used directly as a location index; a miss falls back to Ruins and
            // logs an error.
            var location = GameMaster.World.BattleLocations.GetLocationByIndex(index);
            if (location != null) _config.LocationType = location.Type;
            else
            {
                _config.LocationType = BattleLocationType.Ruins;
                GLog.Error("location is null for location index: ", index);
            }

            _config.LocationDifficulty = _difficulty;
            // Overriding the BattleStages popup parameter stores this config, with its current
            // location and difficulty, for that popup.
            PopupManager.Instance.OverridePopupParam(PopupType.BattleStages, _config);
        }
        
        private void SetText()
        {
            _premiumText.text   = GameMaster.Hero.Stats.Money.Premium.ToString();

            _energyText.text    = GameMaster.Hero.Stats.Energy + "/" + GameMaster.World.Config.EnergyMax;
        }
        
        /// <summary>
        /// With no difficulty in the config or none given, the last played difficulty is used,
        /// stored in the config, and the list is rebuilt and snapped to the configured location;
        /// otherwise the given difficulty becomes current and is saved as last played.
        /// _animateStage is cleared only after SetSlots, so pages rebuilt here still get the flag
        /// set by OnDifficultyChanged.
        /// </summary>
        private void SetDifficulty(BattleDifficulty difficulty = BattleDifficulty.Unknown)
        {
            _currentLocationType = _config.LocationType;
            
            if (_config.LocationDifficulty == BattleDifficulty.Unknown || difficulty == BattleDifficulty.Unknown)
            {
                _difficulty = GameplaySettings.LastPlayedDifficulty;
                _config.LocationDifficulty = _difficulty;
                SetSlots(true);
                return;
            }

            _difficulty = difficulty;
            GameplaySettings.LastPlayedDifficulty = _difficulty;
            
            SetSlots();
            _animateStage = false;
        }
        
        private void SetSlots(bool reposition = false)
        {
            _grid.RemoveAllGridItems();

            // GetAll(false, true) is the same list the pagination uses, so grid, snap and
            // pagination indexes refer to the same location.
            var locations = GameMaster.World.BattleLocations.GetAll(false, true);
            
            // The snap count is set before items are added; every location becomes a page, locked
            // or not.
            _snap.OverrideChildsCount(locations.Count);
            
            for (int i = 0; i < locations.Count; i++)
            {
                _grid.AddGridItem(locations[i].Type);
                // The page whose type matches the config becomes _currentIndex; with no match the
                // previous index stays.
                if (locations[i].Type == _config.LocationType)
                    _currentIndex = i;
            }

            if (reposition)
            {
                _grid.Reposition(false);
                _snap.Snap(_currentIndex, true);
            }
            
            // Refresh runs after the optional reposition and snap, binding every page with the
            // current difficulty.
            _grid.RefreshAllItems();
        }
        
        private MonoBehaviour CreateSlot()
        {
            var slotObject = Instantiate(_listPrefab, Vector3.zero, Quaternion.identity);
            
            if (slotObject == null)
                return null;

            ResourceLoader.SetLayer(slotObject.transform, gameObject.layer);

            return slotObject.GetComponent<QLStageListBehaviour>();
        }
        
        private void SetComponent(object itemObject, MonoBehaviour slot, int index)
        {
            // Items are the BattleLocationType values added by SetSlots.
            var locationType    = (BattleLocationType)itemObject;
            var stageSlot       = slot as QLStageListBehaviour;

            if (stageSlot == null)
                return;

            var slotConfig      = new QLStageListBehaviour.Config
            {
                LocationType    = locationType, 
                CurrentLocationType = _currentLocationType,
                LocationDifficulty = _difficulty,
                StageNumber = _config.StageNumber,
                AnimateStage = _animateStage

            };

            // Pages get this popup's depth, plus the scroll and snap so they can work with the
            // outer list.
            stageSlot.SetupContent(slotConfig, GetDepth());
            stageSlot.SetParetns(_scroll, _snap);
            _createdLists.Add(stageSlot);
        }

        /// <summary>
        /// Passes depth changes on to every page bound so far.
        /// </summary>
        public override void SetDepth(int depth)
        {
            base.SetDepth(depth);
            for (int i = 0, count = _createdLists.Count; i < count; i++)
            {
                _createdLists[i].SetDepth(depth);
            }
        }

        private void OnDifficultyChanged(BattleDifficulty difficulty)
        {
            // Turned on before the rebuild so the new pages animate.
            _animateStage = true;
            SetDifficulty(difficulty);
            SetPagination();
        }

        private void CreatePagination()
        {
            var locations = GameMaster.World.BattleLocations.GetAll(false, true);
            // Built once for the current location count; a shorter pool gets new slots appended.
            if (_paginationSlots.Count >= locations.Count)
                return;

            for (int i = 0; i < locations.Count; i++)
            {
                var paginationSlot = Instantiate(_paginationPrefab, Vector3.zero, Quaternion.identity); 
                // A failed instantiation is skipped, which leaves the pool short and makes
                // SetPagination return early.
                if(paginationSlot == null)
                   continue;
                _paginationGrid.AddChild(paginationSlot.transform);
                paginationSlot.name = i.ToString();
                var slot = paginationSlot.GetComponent<QLStagePaginationSlot>();
                _paginationSlots.Add(slot);
            }
        }
        
        private void ResetPagination()
        {
            for (int i = 0; i < _paginationSlots.Count; i++)
            {
                _paginationSlots[i].gameObject.Deactivate();
            }
        }
        
        private void SetPagination(bool reposition = true)
        {
            var locations = GameMaster.World.BattleLocations.GetAll(false, true);

            if (_paginationSlots.Count < locations.Count)
                return;

            // Each slot gets name, OrderBy number, unlock state for the current difficulty, first
            // and last flags, and its index.
            for (var i = 0; i < locations.Count; i++)
            {
                _paginationSlots[i].gameObject.Activate();
                var config = new QLStagePaginationSlot.Config();

                config.IsCurrent = _currentIndex == i;
                config.Name = locations[i].Name;
                config.Number = locations[i].OrderBy;
                config.IsUnlocked = locations[i].IsDifficultyUnlocked(_difficulty);
                config.Type = locations[i].Type;
                config.IsFirst = i == 0;
                config.IsLast = i == locations.Count -1;
                config.LocationIndex = i;
                // Choosing a slot calls RefreshPagination with its index, which snaps the main
                // list there.
                config.PaginationSelected = RefreshPagination;
                
                _paginationSlots[i].SetSlot(config);
            }
            _paginationSnap.OverrideChildsCount(locations.Count);

            if(reposition)
                _paginationGrid.Reposition(false);
            
            // ScrollPagination also moves the battle map and rewrites _config.LocationType, so
            // every SetPagination call has these effects.
            ScrollPagination(locations.Count);
        }
        
        private void SetupPagination()
        {
            CreatePagination();
            ResetPagination();
            SetPagination(true);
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
            // Returns quietly while the popup or game world is gone, and logs and returns when the
            // snap, config or location is missing.
            if (this == null || this.Destroyed() || transform == null || GameMaster.Instance == null || GameMaster.World == null || GameMaster.World.BattleLocations == null)
            {
                return;
            }

            if (_snap == null)
            {
                Log.Message(MessageType.Info, "_snap is null");
                return;
            }
            if (_config == null)
            {
                Log.Message(MessageType.Info, "_config is null");
                return;
            }

            // The centred page's location is stored into the config before pagination is redrawn.
            _currentIndex = _snap.GetCurrentIndex();
            var location = GameMaster.World.BattleLocations.GetLocationByIndex(_currentIndex);
            if (location == null)
            {
                Log.Message(MessageType.Info, "location is null");
                return;
            }

            _config.LocationType = location.Type;
            SetPagination();
        }
        
        private void ScrollPagination(int count)
        {
            if (transform == null || transform.Destroyed() || _paginationSnap == null || _paginationSnap.Destroyed())
                return;
            // Snaps the pagination row to the current index every time, with no distance check.
            _paginationSnap.Snap(_currentIndex, false);

            // Then raises BattleMapMoveToLocation on the next frame and records the location in
            // QLBattleMapBehaviour.LastLocationType; an index with no location stops after the
            // snap.
            var locationByIndex = GameMaster.World.BattleLocations.GetLocationByIndex(_currentIndex);
            if (locationByIndex == null)
                return;
            var type = locationByIndex.Type;
            GameMaster.Events.RiseNextFrame(GameEventType.BattleMapMoveToLocation, type);
            QLBattleMapBehaviour.LastLocationType = type;

            _config.LocationType = type;
        }
    }
}
