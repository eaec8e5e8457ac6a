/*
 * Shows the battle's dot grid. It keeps one dot view for each dot ID in the current battle info,
 * places the views by column and by row parity, and turns the drag callbacks from those views into
 * merge previews and merge requests. While a drag points in a direction, ShowAvailability finds
 * the dots that would merge and gathers them around their centre. It then shows the pet skill for
 * that count and raises events that highlight the enemies the skill would hit. Dropping calls
 * MergeMultipleDots, which locks input for a delay and notifies the dots model. RemoveMergedDots
 * later destroys the views of the removed dots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Questland;
using Tornelia.Questland.Battle;
using Tornelia.Questland.Battle2.BattleSimulator;
using Tornelia.Questland.MVC;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TapticPlugin;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// Reposition reads _rect, which comes from this required RectTransform; without it Reposition
    /// does nothing.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class BattleDotsGridBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// What a merged-skill card shows for a number of merged dots: the spell (null for the basic
        /// attack), the warrior using it, and the damage range in percent of the base damage.
        /// </summary>
        public class SkillDescription
        {
            public int DotCount;
            public ISpellModel Spell;
            public IWarriorModel Warrior;
            public int Min;
            public int Max;
        }

        /// <summary>
        /// Anchored position of column 0 on even rows. Y is negated in Reposition, so a positive
        /// value moves dots down.
        /// </summary>
        [SerializeField]
        private Vector2 _offset;
        /// <summary>
        /// X is the step per column. Y is added only on odd rows (row % 2), so rows alternate
        /// between two heights instead of stacking.
        /// </summary>
        [SerializeField]
        private Vector2 _padding;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private GraphicRaycaster _raycaster;
        
        [Header("New dots animation")]
        [SerializeField]
        private float _dotsAnimTime = 0.3f;
        [SerializeField]
        private EasingType _easing = EasingType.ExponentialInOut;
        [SerializeField]
        private float _easingParam = 4f;
        
        [Header("Skills Descriptions")]
        [SerializeField]
        private GameObject _skillsDescriptions;

        [SerializeField]
        private PetSkillDescriptionBehaviour _petSkill;

        [Space]
        [Header("Pet Icons")]
        [SerializeField]
        private QLBattleEquipedPetBehaviour[] _petIcons;

        [Space]
        [Header("Initial Dots Animation")]
        [SerializeField]
        private Animator _initialAnimator;
        [SerializeField]
        private DotInitialAnimBehaviour[] _initAnimObjects;

        [Space]
        [Header("Dots")]
        [SerializeField]
        private GameObject _overDots;
        [SerializeField]
        private RectTransform _dotsRect;

        [Header("Config")]
        [SerializeField]
        private float _nextMoveDelay = 0.5f;

        private RectTransform _rect;
        /// <summary>
        /// Keyed by dot ID. Entries are created lazily by GetDotBehaviour and removed in
        /// RemoveDots.
        /// </summary>
        private readonly Dictionary<int, BattleDotBehaviour> _dotBehaviours = new Dictionary<int, BattleDotBehaviour>();
        /// <summary>
        /// Cleared on every enable. A null pet is cached too, so its warning logs once per slot per
        /// enable.
        /// </summary>
        private readonly Dictionary<GearItem.EquipSlot, GearItem> _cachedPets = new Dictionary<GearItem.EquipSlot, GearItem>();
        /// <summary>
        /// Guards against a second dot starting a drag while one is already being dragged.
        /// </summary>
        private bool _isDragging;

        private bool _movesEnabled;
        /// <summary>
        /// The setter cancels every delayed job created by this component before applying the new
        /// state. That includes the pending re-enable from DelayMoves and the random-target cycle.
        /// A disabled grid is drawn at alpha 0.5.
        /// </summary>
        public bool MovesEnabled
        {
            get
            {
                return _movesEnabled;
            }
            set
            {
                _movesEnabled = value;
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);

                _canvasGroup.interactable = value;
                _canvasGroup.alpha = value ? 1f : 0.5f;
                _raycaster.enabled = value;

                foreach (var behaviour in _dotBehaviours.Values)
                {
                    behaviour.EnableMoves(value);
                }

                if (_overDots != null)
                {
                    _overDots.ChangeActive(!value);
                }

                // Enabling while the intro animator is still active forces it to finish, so dots
                // snap to the grid instead of staying on their proxies.
                if (value && _initialAnimator.gameObject.activeSelf)
                {
                    GLog.Warning("dots initial animation still active");
                    OnInitialAnimationFinished();
                }
            }
        }

        /// <summary>
        /// Set by BattleBegin and null until then. GetEnemiesToShow returns null while it is null.
        /// </summary>
        private BattleFlow _flow;
        private int _selectedEnemyID;

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.BattleBegin,
                GameEventType.BattleEnemySelected,
                GameEventType.NewBattleEnemyCamera);

            base.Awake();

            _rect = GetComponent<RectTransform>();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (!Application.isPlaying)
            {
                return;
            }

            // Clearing the cache makes the pets of a new battle be read again.
            _cachedPets.Clear();

            // Instant, so the dots snap into place with no animation.
            RecreateItems(true);

            // The dots stay locked until MovesEnabled is set to true.
            MovesEnabled = false;

            SetupPetIcons();
        }

        protected override void OnDisable()
        {
            // Pending jobs such as the move re-enable or the target cycle would otherwise fire on
            // a disabled object.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);

            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleBegin:
                    var param = gameEvent.Parameter as BattleBeginEventParam;
                    if (param != null)
                    {
                        _flow = param.BattleFlow;
                    }
                    break;
                case GameEventType.BattleEnemySelected:
                    // The parameter is unboxed directly, so anything other than a boxed int throws
                    // here.
                    _selectedEnemyID = (int) gameEvent.Parameter;
                    break;
                case GameEventType.NewBattleEnemyCamera:
                    StartInitialDotsAnimation();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void SetupPetIcons()
        {
            for (int i = 0, count = _petIcons.Length; i < count; i++)
            {
                var equippedIcon = _petIcons[i];
                if (equippedIcon != null)
                {
                    var slot = equippedIcon.Slot;
                    equippedIcon.Setup(GetPet(slot));
                }
            }
        }

        /// <summary>
        /// Returns the cached pet for the slot when there is one; otherwise it reads the equipped
        /// gear from the current battle info and caches the result, even a null one.
        /// </summary>
        private GearItem GetPet(GearItem.EquipSlot slot)
        {
            GearItem pet;
            if (_cachedPets.TryGetValue(slot, out pet))
            {
                return pet;
            }

            var battleInfo = GameMaster.World.CurrentBattleInfo;
            pet = battleInfo.GetEquippedGear(slot);

            if (pet == null)
            {
                GLog.Warning("pet item is null but it shouldn't be");
            }

            _cachedPets[slot] = pet;

            return pet;
        }

        /// <summary>
        /// Passed to each dot as StartDragging. It returns false while another dot is being
        /// dragged, and true after claiming the drag.
        /// </summary>
        private bool StartDraggingDot()
        {
            if (_isDragging)
            {
                return false;
            }

            _isDragging = true;
            return true;
        }

        private void EndDraggingDot()
        {
            _isDragging = false;
        }

        /// <summary>
        /// A cached entry that is null or destroyed counts as missing. A new view is instantiated
        /// under this transform from "maindottemplate". It is parked off-grid at x 1000 until
        /// Reposition moves it, and it takes the current move state.
        /// </summary>
        private BattleDotBehaviour GetDotBehaviour(int id, bool createIfMissing)
        {
            BattleDotBehaviour behaviour;
            if (_dotBehaviours.TryGetValue(id, out behaviour) && behaviour != null)
            {
                return behaviour;
            }

            if (!createIfMissing)
            {
                return null;
            }

            var prefab = ResourceLoader.Temporary.GetInstant("maindottemplate");
            var instantiated = prefab != null ? Instantiate(prefab, transform, false) : null;
            behaviour = instantiated != null ? instantiated.GetComponent<BattleDotBehaviour>() : null;
            if (behaviour == null)
            {
                GLog.Error("unable to load dot template");
                return null;
            }

            behaviour.transform.localPosition = new Vector3(1000, 0, 0);
            behaviour.EnableMoves(MovesEnabled);
            if (_overDots != null)
            {
                _overDots.ChangeActive(!MovesEnabled);
            }

            _dotBehaviours[id] = behaviour;

            return behaviour;
        }

        /// <summary>
        /// Walks the model's columns (outer index x) and their dots. It reuses or creates a view
        /// per dot ID, rewires its callbacks and activates it, then repositions the whole grid.
        /// </summary>
        public void RecreateItems(bool instant)
        {
            var info = GameMaster.World.CurrentBattleInfo;
            BattleDots dotItems = info.Dots;

            for (int x = 0; x < dotItems.Dots.Count; x++)
            {
                for (int y = 0; y < dotItems.Dots[x].Count; y++)
                {
                    var item = dotItems.Dots[x][y];
                    var dotBehaviour = GetDotBehaviour(item.ID, true);
                    // EndDrag leads to a real merge and Availability to the preview. StartDragging
                    // and EndDragging share the single-drag guard.
                    dotBehaviour.Setup(new BattleDotBehaviour.ShowConfig
                    {
                        Dot = item,
                        StartDragging = StartDraggingDot,
                        EndDragging = EndDraggingDot,
                        EndDrag = MergeMultipleDots,
                        Availability = ShowAvailability,
                        ValidRect = _dotsRect
                    });
                    dotBehaviour.gameObject.SetActive(true);
                }
            }

            Reposition(instant);
        }

        /// <summary>
        /// Each animation proxy gets a dot's RectTransform; from then on it copies its own animated
        /// position onto that dot every LateUpdate.
        /// </summary>
        private void StartInitialDotsAnimation()
        {
            var index = 0;
            foreach (var dotBehaviour in _dotBehaviours.Values)
            {
                if (index < _initAnimObjects.Length)
                {
                    _initAnimObjects[index].MovableObject = dotBehaviour.GetComponent<RectTransform>();
                }

                index++;
            }

            _initialAnimator.SetTrigger("start");
        }

        /// <summary>
        /// Detaches the proxies before the instant reposition, so they stop overwriting the grid
        /// positions.
        /// </summary>
        public void OnInitialAnimationFinished()
        {
            _initialAnimator.gameObject.Deactivate();
            for (int i = 0; i < _initAnimObjects.Length; i++)
            {
                _initAnimObjects[i].MovableObject = null;
            }

            Reposition(true);
        }

        /// <summary>
        /// Last previewed dot and direction, used to skip recomputing an unchanged preview.
        /// </summary>
        private BattleDots.Dot _currentShowingDot;
        private BattleDots.Direction _currentShowingDirection;
        private uint _jobID;
        /// <summary>
        /// Handle of the pending random-target cycle job, so it can be cancelled.
        /// </summary>
        private uint _selectJobID;

        private void ShowAvailability(BattleDots.Dot dot, BattleDots.Direction direction)
        {
            // The dot is compared by reference, so an equal but distinct dot object still
            // recomputes.
            if (ReferenceEquals(_currentShowingDot, dot) && direction == _currentShowingDirection)
            {
                return;
            }

            _currentShowingDot = dot;
            _currentShowingDirection = direction;
            var showMerged = GetMerged(dot, direction);

            // No merge in this direction hides the skill panel, signals the merge end and
            // undarkens the scene.
            if (showMerged.Count == 0)
            {
                _skillsDescriptions.Deactivate();
                GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
                GameMaster.Events.Rise(GameEventType.BattleDotsMergeFinished);
                DisableShowedSpellEnemies();
                return;
            }

            // Runs before the pet check, so the merge layout is applied even when there is no pet
            // to show.
            SetupMergePosition(showMerged);

            // The dot's Type is used as the pet's equip slot.
            var item = GetPet(dot.Type);
            if (item == null)
            {
                _skillsDescriptions.Deactivate();
                GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
                GameMaster.Events.Rise(GameEventType.BattleDotsMergeFinished);
                DisableShowedSpellEnemies();
                return;
            }
            _petSkill.Setup(showMerged.Count, item);

            _skillsDescriptions.Activate();

            // Null means nothing is highlighted, for example a friend-targeted skill, a missing
            // skill or a missing simulator.
            var enemiesToShow = GetEnemiesToShow(item, showMerged.Count, out var isRandom);

            if (enemiesToShow == null)
            {
                DisableShowedSpellEnemies();
            }
            else
            {
                RiseShowEnemiesEvents(enemiesToShow, isRandom);
            }
            
            // Only merge counts 1, 2 and 4 produce a haptic pulse.
            AddHapticFeedback(showMerged.Count);

            GameMaster.Events.Rise(GameEventType.BattleDotsMergeStarted, dot.Type);
        }

        /// <summary>
        /// Finds the first attacker's spell with the pet skill's Id and asks the simulator for its
        /// team, range and row. Self gives an empty set and Friend gives null. Example: front
        /// {5,6}, back {7}, Single, row Back, selected enemy 5. Enemy 5 is in the front line, so
        /// the result is {7}, the first back-line enemy.
        /// </summary>
        private HashSet<int> GetEnemiesToShow(GearItem item, int mergeCount, out bool isRandom)
        {
            isRandom = false;
            var skill = item != null ? item.GetPetSkill(mergeCount) : null;
            if (skill == null || _flow == null)
            {
                return null;
            }

            var battleInfo = GameMaster.World.CurrentBattleInfo;
            var sourceWarrior = battleInfo.GetFirstAttacker();
            if (sourceWarrior == null)
            {
                return null;
            }

            var enemies = battleInfo.GetDefendersInWave(battleInfo.Wave).Where(e => e.IsAlive).ToArray();
            var spell = sourceWarrior.GetSpell(skill.Id);


            var simulator = _flow.GetSimulator2();
            if (simulator == null)
            {
                return null;
            }

            ActiveTargetTeam team;
            ActiveTargetRow row;
            ActiveTargetRange range;
            var frontLineEnemies = enemies.Where(e => e.InitialStats.BattleLine == 0).ToArray();
            var backLineEnemies = enemies.Where(e => e.InitialStats.BattleLine == 1).ToArray();
            simulator.GetActiveSkillTargets(spell.Stats.ID, out team, out range, out row);
            
            // Set before the team checks, so the caller gets it even for Self or Friend.
            isRandom = range == ActiveTargetRange.RandomOne;

            if (team == ActiveTargetTeam.Self)
            {
                return new HashSet<int>();
            }

            if (team == ActiveTargetTeam.Friend)
            {
                return null;
            }

            switch (range)
            {
                case ActiveTargetRange.Single:
                {
                    // A row is enforced only when both lines have living enemies and the row is
                    // not Any; otherwise the selected enemy is used as it is.
                    if (frontLineEnemies.Length > 0 && backLineEnemies.Length > 0 && row != ActiveTargetRow.Any)
                    {
                        var selectedEnemy = battleInfo.GetWarrior(_selectedEnemyID);
                        if (selectedEnemy != null && selectedEnemy.IsAlive)
                        {
                            if ((selectedEnemy.InitialStats.BattleLine == 1 && row == ActiveTargetRow.Back) ||
                                (selectedEnemy.InitialStats.BattleLine == 0 && row == ActiveTargetRow.Front))
                            {
                                return new HashSet<int> { _selectedEnemyID };
                            }
                        }
                        var warriors = row == ActiveTargetRow.Back ? backLineEnemies : frontLineEnemies;
                        return new HashSet<int> { warriors[0].InitialStats.ID };
                    }
                    else
                    {
                        return new HashSet<int> { _selectedEnemyID };
                    }
                }
                case ActiveTargetRange.RandomOne:
                case ActiveTargetRange.All:
                {
                    if (frontLineEnemies.Length > 0 && backLineEnemies.Length > 0 && row != ActiveTargetRow.Any)
                    {
                        switch (row)
                        {
                            case ActiveTargetRow.Front:
                                return new HashSet<int>(frontLineEnemies.Select(e => e.InitialStats.ID));
                            case ActiveTargetRow.Back:
                                return new HashSet<int>(backLineEnemies.Select(e => e.InitialStats.ID));
                        }
                    }

                    // Reached when the row does not restrict the targets: every living enemy in
                    // the wave.
                    return new HashSet<int>(enemies.Select(enemy => enemy.InitialStats.ID));
                }
            }

            // Any other range gives nothing to highlight.
            return null;
        }

        /// <summary>
        /// Darkens the location, then highlights the set. In random mode it shows one random enemy
        /// and calls itself again every 0.15 s. The cycle runs until a new call,
        /// DisableShowedSpellEnemies or the MovesEnabled setter cancels the job.
        /// </summary>
        private void RiseShowEnemiesEvents(HashSet<int> enemies, bool randomEnemy)
        {
            // Cancels the previous cycle so only one runs at a time.
            GameMaster.Jobs.RemoveDelayedJob(ref _selectJobID);

            // With one or no enemies a random cycle would change nothing, so the set is shown as
            // it is.
            if (enemies.Count <= 1)
            {
                randomEnemy = false;
            }

            GameMaster.Events.Rise(GameEventType.DarkenLocation, new Color(0, 0, 0, 0.5f));

            if (randomEnemy)
            {
                var random = new System.Random();
                var enemiesArray = enemies.ToArray();
                GameMaster.Events.Rise(GameEventType.ShowSelectedEnemies,
                    new SelectedEnemiesParam {EnemyIDs = new HashSet<int> {enemiesArray[random.Next(enemiesArray.Length)]}});
                _selectJobID = GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.15f, () =>
                {
                    RiseShowEnemiesEvents(enemies, true);
                }, this));
            }
            else
            {
                GameMaster.Events.Rise(GameEventType.ShowSelectedEnemies, new SelectedEnemiesParam {EnemyIDs = enemies});
            }
        }

        private void DisableShowedSpellEnemies()
        {
            GameMaster.Jobs.RemoveDelayedJob(ref _selectJobID);
            GameMaster.Events.Rise(GameEventType.UndarkenEnemies);
            GameMaster.Events.Rise(GameEventType.UndarkenLocation);
        }

        /// <summary>
        /// Gets the merging dot IDs from the model. Views in that set are returned in dictionary
        /// order; every other view has its merge preview hidden.
        /// </summary>
        private List<BattleDotBehaviour> GetMerged(BattleDots.Dot dot, BattleDots.Direction direction)
        {
            List<BattleDotBehaviour> showMerged = new List<BattleDotBehaviour>();
            var mergeUpdate = BattleDots.GetMergedDots(dot, direction);

            foreach (var behaviour in _dotBehaviours.Values)
            {
                int id = behaviour.GetCurrentDotId();

                if (mergeUpdate.Contains(id))
                {
                    showMerged.Add(behaviour);
                }
                else
                {
                    behaviour.HideMerge();
                }
            }
            return showMerged;
        }

        /// <summary>
        /// Averages the positions of the merging views and lays each one out around that centre by
        /// its index. For example, views at (0,0) and (100,0) gather around (50,0). The list is
        /// never empty here, because the caller returns earlier on zero.
        /// </summary>
        private void SetupMergePosition(List<BattleDotBehaviour> showMerged)
        {
            Vector2 center = Vector2.zero;
            for (int i = 0; i < showMerged.Count; i++)
            {
                center += showMerged[i].CurrentPosition;
            }

            center /= showMerged.Count;

            for (int i = 0; i < showMerged.Count; i++)
            {
                showMerged[i].ShowMerge(center, i, showMerged.Count);
            }
        }

        private void AddHapticFeedback(int showMergedCount)
        {
            switch (showMergedCount)
            {
                case 1: TapticManager.Impact(ImpactFeedback.Light); break;
                case 2: TapticManager.Impact(ImpactFeedback.Midium); break;
                case 4: TapticManager.Impact(ImpactFeedback.Heavy); break;
            }
        }

        /// <summary>
        /// Example: offset (10,20), padding (100,50), column 2, row 3 gives x = 10 + 200 = 210 and
        /// y = -(20 + 50*1) = -70. An even row would give y = -20.
        /// </summary>
        private void Reposition(bool instant)
        {
            if (_rect == null)
            {
                return;
            }
            
            foreach (var item in _dotBehaviours.Values)
            {
                if (item == null)
                {
                    continue;
                }
                
                var x = (_offset.x + _padding.x * item.GetCurrentColumn());
                var y = -(_offset.y + _padding.y * (item.GetCurrentRow() % 2));
                var position = new Vector2(x, y);

                item.AnimateToPosition(position, instant ? 0 : _dotsAnimTime, _easing, _easingParam);
            }
        }

        /// <summary>
        /// A drop is ignored while moves are disabled. Input is locked before the model is
        /// notified, so another merge cannot start in the meantime.
        /// </summary>
        private void MergeMultipleDots(BattleDots.Dot dot, BattleDots.Direction direction)
        {
            if (!_movesEnabled)
            {
                return;
            }

            DelayMoves();
            
            var info = GameMaster.World.CurrentBattleInfo;
            info.Dots.NotifyMerge(dot, direction);
        }

        /// <summary>
        /// The dictionary key is dropped even when no live view exists. The skill panel and the
        /// enemy highlight are then cleared.
        /// </summary>
        private void RemoveDots(List<int> dotIDs)
        {
            for (int i = 0; i < dotIDs.Count; i++)
            {
                var dotBehaviour = GetDotBehaviour(dotIDs[i], false);
                if (dotBehaviour != null)
                {
                    Destroy(dotBehaviour.gameObject);
                }

                _dotBehaviours.Remove(dotIDs[i]);
            }

            GameMaster.Jobs.RemoveDelayedJob(ref _jobID);
            _skillsDescriptions.Deactivate();
            DisableShowedSpellEnemies();
        }

        /// <summary>
        /// The model decides which dots this merge count removes; their views are removed by ID.
        /// </summary>
        public void RemoveMergedDots(int mergedDots)
        {
            var removedDots = GameMaster.World.CurrentBattleInfo.Dots.RemoveDots(mergedDots);
            RemoveDots(removedDots.Select(dot => dot.ID).ToList());
        }

        /// <summary>
        /// Disabling first cancels this component's earlier jobs, so the re-enable added next is
        /// the only pending one.
        /// </summary>
        private void DelayMoves()
        {
            MovesEnabled = false;
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(_nextMoveDelay, () => { MovesEnabled = true; }, this));
        }
        
        /// <summary>
        /// Applies the same state as setting MovesEnabled to false, but assigns the field directly
        /// instead of going through the setter.
        /// </summary>
        public void DisableMoves()
        {
            _movesEnabled = false;
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);

            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0.5f;
            _raycaster.enabled = false;

            foreach (var behaviour in _dotBehaviours.Values)
            {
                behaviour.EnableMoves(false);
            }

            if (_overDots != null)
            {
                _overDots.Activate();
            }
        }
    }
}
