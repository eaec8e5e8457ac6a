/*
 * Drives a popup panel that lists the stages of one battle location at one difficulty, together
 * with the star total, three star-threshold progress bars and three claimable star rewards.
 * SetupContent finds the location from its Config, then Show fills the loop grid with one slot
 * config per stage and refreshes the story button, title, icon, star texts, reward icons and bars
 * in that order. The grid builds its slots through CreateSlot and binds each one through
 * SetComponent. SetDepth shifts particle and canvas sorting orders by the popup depth, and Update
 * fades a bottom gradient as the list scrolls.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Questland.Battle;
using BattleLocationType = Tornelia.Questland.Battle.BattleLocationType;
namespace Questland
{
    public class QLStageListBehaviour : ExtendedMonoBehaviour
    {
        #region Editor properties

        [Header("Texts")]
        [SerializeField] TextMeshProUGUI _textStarsAmount;
        [SerializeField] TextMeshProUGUI _textStarAmount1;
        [SerializeField] TextMeshProUGUI _textStarAmount2;
        [SerializeField] TextMeshProUGUI _textStarAmount3;
        [SerializeField] TextMeshProUGUI _textStageTitle;
        [SerializeField] TextMeshProUGUI _textButtonReplay;

        [SerializeField] QLProgressBar _progressBarStar1;
        [SerializeField] QLProgressBar _progressBarStar2;
        [SerializeField] QLProgressBar _progressBarStar3;

        [SerializeField] List<RectTransform> _rectStarRewardsContainer;
        
        [SerializeField] ScrollRectEx _vertivalView;
        
        [SerializeField] QLLoopGrid _grid;
        
        [SerializeField] Image _locationPreview;
        [SerializeField] RectTransform _titleBg;
        
        [SerializeField] GameObject _stageSlotPrefab;
        
        [SerializeField] Image _bottomGradient;
        
        [SerializeField] GameObject _storyButton;
        
        [SerializeField] List<GameObject> _rewardParticles;
        [SerializeField] List<GameObject> _rewardDoneIcons;

        [SerializeField] List<Canvas> _iconCanvases;
        [SerializeField] List<Canvas> _rewardCollectedCanvases;
        [SerializeField] List<Renderer> _particleRenderers;
        #endregion

        private GenericPopupBehaviour _popupBehaviour;
        private Config _config;
        private TweenBase _gradientAnim;
        private readonly List<QLItemIcon> _itemIcons = new List<QLItemIcon>();
        private BattleLocationType _locationType;
        private BattleDifficulty _difficulty;
        private BattleLocation _location;
        private List<BattleStage> _stages;
        /// <summary>
        /// These sorting orders are captured on the first SetDepth call and serve as the baseline
        /// for later calls, so a new popup depth is added to the original value each time instead
        /// of piling up.
        /// </summary>
        private Dictionary<Renderer, int> _initialParticlesDepths;
        private Dictionary<Canvas, int> _initialIconDepths;
        private Dictionary<Canvas, int> _initialRewardColectedDepths;
        /// <summary>
        /// True while the three star-bar tweens are running. SetProgressBar then skips writing bar
        /// values directly, so a refresh does not snap the bars in the middle of an animation.
        /// </summary>
        private bool _progressAnimationPlaying;
        /// <summary>
        /// Becomes true when the last stage has at least one win on Normal. It shows the story
        /// button and blocks the gradient fade-in.
        /// </summary>
        private bool _canShowDialogue;
        /// <summary>
        /// Stage numbers up to this value keep the list at the top, and higher numbers scroll it to
        /// the bottom.
        /// </summary>
        private const int MAX_STAGE_SLOTS_VISIBLE = 5;

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);
            base.Awake();
            
            // The grid calls CreateSlot to build each slot instance and SetComponent to bind every
            // config that Show adds through AddGridItem.
            _grid.OnGridItemCreateDelegate = CreateSlot;
            _grid.OnUpdateGridItemDelegate = SetComponent;
            
            HideParticlesWithPopup();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (enabled)
            {
                _grid.RemoveAllGridItems();
            }
            
            base.OnDisable();
        }
        
        /// <summary>
        /// The item must be a QLStageSlotBehaviour.Config, because the cast throws on any other
        /// type. A slot that is not a QLStageSlotBehaviour is skipped quietly.
        /// </summary>
        private static void SetComponent(object item, MonoBehaviour slot, int slotindex)
        {
            var config = (QLStageSlotBehaviour.Config)item;
            var Slot = slot as QLStageSlotBehaviour;
            if (Slot == null)
            {
                return;
            }
            Slot.SetSlot(config);
        }

        private MonoBehaviour CreateSlot()
        {
            // The slot is created at the origin and moved to this object's layer. It returns null
            // if the prefab has no QLStageSlotBehaviour component.
            GameObject slot = Instantiate(_stageSlotPrefab, Vector3.zero, Quaternion.identity);
            if (slot == null)
            {
                return null;
            }

            ResourceLoader.SetLayer(slot.transform,gameObject.layer);
            
            return slot.GetComponent<QLStageSlotBehaviour>();
        }

        /// <summary>
        /// This is the entry point. A null config logs an error, and a location type with no
        /// location returns quietly, so the stage list from the previous call stays in place. Depth
        /// is applied last, after Show has configured the reward particles.
        /// </summary>
        public void SetupContent(Config parameter, int depth)
        {
            _config = parameter;

            if (_config == null)
            {
                Log.Message(MessageType.Error, "Config cannot be null.");
                return;
            }

            _locationType = _config.LocationType;
            _location = GameMaster.World.BattleLocations.GetBattleLocationByType(_locationType);
            
            if (_location == null)
            {
                return;
            }

            _stages = _location.GetAllStages();

            SetDimmensions();
            Show(_config.LocationDifficulty);
            
            SetDepth(depth);
        }

        protected void Update()
        {
            SetViewGradient();
        }

        public void SetDepth(int popupDepth)
        {
            // The baselines are recorded only once, so objects added to the serialized lists later
            // get no baseline and are skipped below.
            if (_initialParticlesDepths == null)
            {
                _initialParticlesDepths = new Dictionary<Renderer, int>();
                for (int i = 0; i < _particleRenderers.Count; i++)
                {
                    var renderer = _particleRenderers[i];
                    _initialParticlesDepths[renderer] = renderer.sortingOrder;
                }
            }

            if (_initialIconDepths == null)
            {
                _initialIconDepths = new Dictionary<Canvas, int>();
                for (int i = 0; i < _iconCanvases.Count; i++)
                {
                    var canvas = _iconCanvases[i];
                    _initialIconDepths[canvas] = canvas.sortingOrder;
                }
            }

            if (_initialRewardColectedDepths == null)
            {
                _initialRewardColectedDepths = new Dictionary<Canvas, int>();
                for (int i = 0; i < _rewardCollectedCanvases.Count; i++)
                {
                    var canvas = _rewardCollectedCanvases[i];
                    _initialRewardColectedDepths[canvas] = canvas.sortingOrder;
                }
            }

            for (int i = 0; i < _particleRenderers.Count; i++)
            {
                var renderer = _particleRenderers[i];
                if (renderer == null || !_initialParticlesDepths.TryGetValue(renderer, out var initialRendererDepth))
                {
                    continue;
                }
                // For example, a base order of 10 with popupDepth 200 gives 210; a later call with
                // 300 gives 310, not 510.
                renderer.sortingOrder = initialRendererDepth + popupDepth;
            }

            for (int i = 0; i < _iconCanvases.Count; i++)
            {
                var canvas = _iconCanvases[i];
                if (canvas == null || !_initialIconDepths.TryGetValue(canvas, out var initialCanvasDepth))
                {
                    continue;
                }
                canvas.sortingOrder = initialCanvasDepth + popupDepth;
            }

            for (int i = 0; i < _rewardCollectedCanvases.Count; i++)
            {
                var canvas = _rewardCollectedCanvases[i];
                if (canvas == null ||
                    !_initialRewardColectedDepths.TryGetValue(canvas, out var rewardCollectedDefaultdepth))
                {
                    continue;
                }
                
                canvas.sortingOrder = rewardCollectedDefaultdepth + popupDepth;
            }
        }
        
        /// <summary>
        /// Runs every frame. At the top of the list (normalized position 1), with alpha below 0.55
        /// and no story button, the gradient fades toward 0.55 over 0.2 s. Once scrolled away with
        /// alpha at or above 0.55, it fades to 0. If the alpha is, say, 0.3 mid-fade when scrolling
        /// starts, neither branch matches until it reaches 0.55. Each running tween is stopped
        /// before a new one starts, so two tweens never drive the alpha at once.
        /// </summary>
        private void SetViewGradient()
        {
            if (_bottomGradient.color.a < 0.55f && _vertivalView.verticalNormalizedPosition >= 1f && !_canShowDialogue)
            {
                if (_gradientAnim != null)
                {
                    _gradientAnim.Stop();
                }
                _gradientAnim = new TweenImageAlpha(_bottomGradient, _bottomGradient.color.a, 0.55f) { Time = 0.2f };
                _gradientAnim.Play();
            }
            else if (_bottomGradient.color.a >= 0.55f && _vertivalView.verticalNormalizedPosition < 1f)
            {
                if (_gradientAnim != null)
                {
                    _gradientAnim.Stop();
                }
                _gradientAnim = new TweenImageAlpha(_bottomGradient, _bottomGradient.color.a, 0) { Time = 0.2f };
                _gradientAnim.Play();
            }
        }
        
        private void HideParticlesWithPopup()
        {
            // After a five-frame delay, it finds the enclosing GenericPopupBehaviour (cached after
            // the first lookup) and appends the reward particle objects to its
            // ObjectsToMoveFromCameraOnHide list, creating that list if it is null.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(5, 
            () => 
            {
                if (_popupBehaviour == null)
                {
                    _popupBehaviour = GetComponentInParent<GenericPopupBehaviour>();
                }
                var list = new List<GameObject>();
                list.AddRange(_rewardParticles);
                
                if (_popupBehaviour.ObjectsToMoveFromCameraOnHide == null)
                {
                    _popupBehaviour.ObjectsToMoveFromCameraOnHide = new List<GameObject>();
                }
                _popupBehaviour.ObjectsToMoveFromCameraOnHide.AddRange(list);
            },
            this));
        }

        private void SetDimmensions()
        {
            // For example, a screen 900 px tall scales the title background to 0.6, while 1080 px
            // gives 0.91.
            bool isSmallScreen = Screen.height < 1000;

            float scale = isSmallScreen ? 0.6f : 0.91f;
            _titleBg.localScale = new Vector3(scale, scale, 1);
        }

        /// <summary>
        /// Rebuilds the panel for one difficulty and can be called again to switch difficulty. It
        /// reads _location and _config, so SetupContent must have found a location first. If there
        /// are no stages, _canShowDialogue keeps its previous value. It is always judged on the
        /// Normal wins of the last stage, whatever difficulty is shown.
        /// </summary>
        public void Show(BattleDifficulty difficulty)
        {
            _grid.RemoveAllGridItems();
            _difficulty = difficulty;
            _grid.RemoveAllGridItems();
            if (_stages != null)
            {
                for (int i = 0; i < _stages.Count; i++)
                {
                    var passCondition = new QLStageSlotBehaviour.Config
                    {
                        Location = _location,
                        Stage = _stages[i],
                        LocationID = _location.ID,
                        Difficulty = difficulty,
                        AnimateStages = _config.AnimateStage
                    };
                    _grid.AddGridItem(passCondition);
                    if (i == _stages.Count-1)
                    {
                        _canShowDialogue = _stages[i].GetBattlesWon(BattleDifficulty.Normal) > 0;
                    }
                }
            }
            SetStoryButton();
            SetText();
            LoadLocationIcon(_location.Data.Type);
            // These refreshes all read _difficulty, which was set above.
            SetStarAmounts();
            SetStarRewards();
            SetProgressBar();
            // The grid is laid out first and the view reset to the top; it then scrolls further
            // only when the config's location type equals the loaded location's type.
            _grid.Reposition(false);
            ResetContentView();
            if (_config.LocationType == _location.Type)
            {
                ScrollToStage();
            }
            else
            {
                ResetContentView();
            }
        }

        /// <summary>
        /// For example, StageNumber 3 keeps the view at the top, while StageNumber 6 jumps to the
        /// bottom (normalized 0).
        /// </summary>
        private void ScrollToStage()
        {
            if (_config.StageNumber <= MAX_STAGE_SLOTS_VISIBLE)
            {
                ResetContentView();
                return;
            }
            _vertivalView.verticalNormalizedPosition = 0f;
        }
        
        private void SetStoryButton()
        {
            _storyButton.SetActive( _canShowDialogue);
        }

        private void SetText()
        {
            _textStageTitle.text = _location.Name.ToUpper();
            _textButtonReplay.text = Lexicon.Get(LexiconTags.T_REPLAY_STORY);
        }

        public void ResetContentView()
        {
            _vertivalView.verticalNormalizedPosition = 1f;
        }
        
        private void LoadLocationIcon(BattleLocationType type)
        {
            ResourceLoader.GetQuestIcon(Place.Battle, type, _locationPreview);
        }

        public void HidePopup()
        {
            PopupManager.Instance.HidePopup(PopupType.BattleStages);
        }

        /// <summary>
        /// Looks the location up again by type. If it is missing, it logs a warning and closes the
        /// popup; otherwise it opens the location's end dialog.
        /// </summary>
        public void ShowLocationDialogue()
        {
            BattleLocation location = GameMaster.World.BattleLocations.GetBattleLocationByType(_locationType);

            if (location == null)
            {
                Log.Message(MessageType.Warning, "Can't get battle location of type: ", _locationType);
                HidePopup();
                return;
            }

            LocationDialogues.ShowDialog(location.EndDialogId);
        }
            
        /// <summary>
        /// Hands the outer scroll and snap to the inner vertical view so the nested scrolling works
        /// together.
        /// </summary>
        public void SetParetns(ScrollRectEx scroll, ScrollRectSnap snap)
        {
            _vertivalView.SetParentScroll(scroll);
            _vertivalView.SetParentSnap(snap);
        }

        public BattleLocationType GetLocationType()
        {
            return _locationType;
        }

        private void SetStarAmounts()
        {
            // Shown as owned over total, for example "7/30". Indices 0 to 2 are the three star
            // thresholds.
            int ownedStars = _location.GetOwnedStars(_difficulty);
            int totalStars = _location.TotalStarCount(_difficulty);
            
            _textStarsAmount.text = $"{ownedStars}/{totalStars}";
            _textStarAmount1.text = _location.GetStarRequirement(_difficulty,0).ToString();
            _textStarAmount2.text = _location.GetStarRequirement(_difficulty,1).ToString();
            _textStarAmount3.text = _location.GetStarRequirement(_difficulty,2).ToString();
        }

        /// <summary>
        /// Icons are created once, one per container, and reused on later calls. Per index: a null
        /// reward hides its container; otherwise a collected reward is drawn at half alpha with its
        /// done mark, and particles show only while the reward can be collected. The particle and
        /// done-icon lists are indexed alongside the containers.
        /// </summary>
        private void SetStarRewards()
        {
            if (_itemIcons.Count == 0)
            {
                for (var i = 0; i < _rectStarRewardsContainer.Count; i++)
                {
                    _itemIcons.Add(ResourceLoader.CreateIcon(_rectStarRewardsContainer[i]));
                }
            }

            for (var i = 0; i < _itemIcons.Count; i++)
            {
                var item = _location.GetStarReward(_difficulty,i);
                if (item == null)
                {
                    _rectStarRewardsContainer[i].gameObject.SetActive(false);
                    continue;
                }
                
                bool isCollected = _location.IsRewardCollected(_difficulty,i);
                bool canCollect = _location.CanRewardBeCollected(_difficulty,i);

                var config = new QLItemIcon.Config
                {
                    Item = item,
                    IconSize = 60
                };
                
                _rectStarRewardsContainer[i].gameObject.SetActive(true);
                _itemIcons[i].Set(config);
                _itemIcons[i].SetAlpha(isCollected ? .5f : 1f);
                _rewardParticles[i].SetActive(canCollect);
                _rewardParticles[i].transform.SetPositionInCanvasSpace(_rectStarRewardsContainer[i]);
                _rewardDoneIcons[i].SetActive(isCollected);

                // Play is called even when the particle object was just deactivated because the
                // reward cannot be collected.
                var particleSys = _rewardParticles[i].GetComponent<ParticleSystem>();
                if (particleSys != null)
                {
                    particleSys.Play();
                }
            }
        }

        /// <summary>
        /// True only when a last-recorded star count exists and is below the current count, for
        /// example last 4 and now 6.
        /// </summary>
        private bool ShouldAnimateProgress()
        {
            
            if (!_location.TryGetLastOwnedStars(_difficulty, out int lastOwnedStars))
            {
                return false;                    
            }
            return lastOwnedStars < _location.GetOwnedStars(_difficulty);
        }
        
        /// <summary>
        /// Each bar covers one band between thresholds. With thresholds 5, 10 and 20 and 4 owned
        /// stars, the bars read 0.8, 0 and 0. When animating, the bars start from the last-recorded
        /// count and tween to clamped current values. For example, going from 4 to 12 stars, bar 1
        /// tweens 0.8 to 1, then bar 2 goes 0 to 1 after 0.5 s, then bar 3 goes 0 to 0.2 after 1 s.
        /// </summary>
        private void SetProgressBar()
        {
            bool animate = ShouldAnimateProgress();
            // lastOwnedStars is used only when animate is true, so a failed lookup here does no
            // harm.
            _location.TryGetLastOwnedStars(_difficulty, out int lastOwnedStars);
            int ownedStars = animate ? lastOwnedStars : _location.GetOwnedStars(_difficulty);
            int star1 = _location.GetStarRequirement(_difficulty,0);
            int star2 = _location.GetStarRequirement(_difficulty,1);
            int star3 = _location.GetStarRequirement(_difficulty,2);
            
            if (!_progressAnimationPlaying)
            {
                // The casts to float keep integer division from truncating fractions to 0.
                _progressBarStar1.Value = (float) ownedStars / star1;
                _progressBarStar2.Value = ownedStars > star1 ?(float) (ownedStars - star1) / (star2 - star1) : 0f;
                _progressBarStar3.Value = ownedStars > star2 ? (float) (ownedStars - star2) / (star3 - star2) : 0f;
            }

            if (animate)
            {
                _progressAnimationPlaying = true;
                ownedStars = _location.GetOwnedStars(_difficulty);
                float star1Progress = Mathf.Min((float) ownedStars / star1, 1);
                float star2Progress = ownedStars > star1 ? Mathf.Min((float) (ownedStars - star1) / (star2 - star1), 1) : 0f;
                float star3Progress = ownedStars > star2 ? Mathf.Min((float) (ownedStars - star2) / (star3 - star2), 1) : 0f;
                
                TweenProgressBar progressBar1 = new TweenProgressBar(_progressBarStar1, _progressBarStar1.Value, star1Progress) { Time = 0.5f };
                TweenProgressBar progressBar2 = new TweenProgressBar(_progressBarStar2, _progressBarStar2.Value, star2Progress) { Time = 0.5f, Delay = 0.5f };
                // Bar 3 has the longest delay, so it finishes last and clears the playing flag for
                // all three bars.
                TweenProgressBar progressBar3 = new TweenProgressBar(_progressBarStar3, _progressBarStar3.Value, star3Progress) { Time = 0.5f, Delay = 1f, OnFinish = () =>
                {
                    _progressAnimationPlaying = false;
                }};
                progressBar1.Play();
                progressBar2.Play();
                progressBar3.Play();
            }
        }

        /// <summary>
        /// Checks in order: enough stars (otherwise an alert), not already collected (otherwise
        /// ignored), then a successful CollectReward. After that it refreshes the icons, raises the
        /// refresh event, shows the reward popup, and sends the request with location, difficulty
        /// and index, with no callback.
        /// </summary>
        public void OnRewardClicked(int index)
        {
            if (_location.GetStarRequirement(_difficulty, index) > _location.GetOwnedStars(_difficulty))
            {
                AlertManager.Instance.ShowAlert("I_ALERT_YOU_NEED_MORE_STARS_TO_CLAIM_THIS_REWARD");
                return;
            }

            if (_location.IsRewardCollected(_difficulty, index))
            {
                return;
            }
            
            if (!_location.CollectReward(_difficulty, index))
            {
                return;
            }
            
            SetStarRewards();
            GameMaster.Events.Rise(GameEventType.RefreshLocationRewards);
            var item = _location.GetStarReward(_difficulty, index);
            if (item != null)
            {
                var rewards = new Reward();
                rewards.AddCustomItem(item);
                rewards.Show(null);
            }
            GameMaster.Network.SendRequest(new GetStarsRewardRequest(_location.ID, _difficulty, index), null, false, true);
        }

        /// <summary>
        /// Filled in by the caller. LocationDifficulty picks the initial difficulty, StageNumber
        /// drives the scroll, and AnimateStage is passed to every slot. CurrentLocationType is not
        /// read here.
        /// </summary>
        public class Config
        {
            public bool AnimateStage;
            public int StageNumber;
            public BattleLocationType LocationType, CurrentLocationType;
            public BattleDifficulty LocationDifficulty;
        }
    }
}
