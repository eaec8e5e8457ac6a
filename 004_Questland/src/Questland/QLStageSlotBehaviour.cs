/*
 * Displays one battle stage as a selectable slot in a stage list, for a chosen location and
 * difficulty. SetSlot is the entry point. It compares the incoming Config with the data stored by
 * the previous call. When something differs, it stores the new stage, location and difficulty,
 * derives the boss and unlock flags, and runs state, text, reward, widget, icon and star setup in
 * that order before activating the object; otherwise it only refreshes the widgets. The derived
 * Done, Current or Blocked state drives the button, lock and cover, while the stage icon loads
 * asynchronously and is matched to the slot's current location ID. Split, position and scale calls
 * are passed to a QLHierarchySplitter on the same object.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLStageSlotBehaviour : ExtendedMonoBehaviour, ISplittableUI
    {
        /// <summary>
        /// Input for SetSlot. Location, Stage, Difficulty and LocationID are copied into the slot's
        /// fields, and AnimateStages requests a canvas fade-in after setup.
        /// </summary>
        public class Config
        {
            public BattleLocation Location;
            public BattleStage Stage;
            public BattleDifficulty Difficulty;

            public int LocationID;
            public int LastStarCount;
            public bool AnimateStages;
        }

        [SerializeField] protected Canvas _slotCanvas;
        [SerializeField] protected Renderer _particlesRenderer;
        [SerializeField] protected Transform _extraRewardContainer;

        [SerializeField] protected TextMeshProUGUI _stageTitle;
        [SerializeField] protected TextMeshProUGUI _stageNumber;
        [SerializeField] protected TextMeshProUGUI _rewardPremium;
        [SerializeField] protected TextMeshProUGUI _stageLimitReached;

        [SerializeField] protected GameObject _stageNumberBossBG;
        [SerializeField] protected GameObject _questIcon;
        [SerializeField] protected GameObject _slotImageBorder;
        [SerializeField] protected GameObject _iconLocked;
        [SerializeField] protected GameObject _cover;
        [SerializeField] protected GameObject _bossRibbon;

        [SerializeField] protected Button _slotButton;
        [SerializeField] protected Image _spawnedSprite;

        [SerializeField] protected Color _bossActiveColor;
        [SerializeField] protected Color _bossInactiveColor;

        [Header("Stars")]
        [SerializeField] protected List<GameObject> _stars;
        [SerializeField] protected List<GameObject> _inactiveStars;

        protected int _battleLocationID;
        protected int _stageNO;

        protected BattleStage _stage;
        protected BattleLocation _location;

        protected BattleDifficulty _difficulty;
        
        protected StageSlotState _state;
        
        private QLHierarchySplitter _splitter;
        
        private int _initialPremiumBurstSortingOrder;
        
        private bool _isUnlocked;
        /// <summary>
        /// True when the stage has an extra item for the current difficulty; it drives the boss
        /// background, ribbon, border and number colour.
        /// </summary>
        private bool _isBossStage;
        
        private QLItemIcon _rewardIcon;
        
        private QLItemIcon _extraReward;

        private TweenBase _progressAnim;
        private TweenBase _stageIconAnim;

        protected override void Awake()
        {
            // May be null; the ISplittableUI members then do nothing.
            _splitter = gameObject.GetComponent<QLHierarchySplitter>();
        }
        
        public virtual void SetSlot(Config config)
        {
            // When IsDataChanged returns false, including when the config, its location or its
            // stage is null, the slot keeps its stored data and only refreshes widgets from it.
            if (!IsDataChanged(config))
                SetWidgets();
            else
            {
                _difficulty = config.Difficulty;
                _stage = config.Stage;
                _location = config.Location;
                
                _battleLocationID = config.LocationID;
                _stageNO = config.Stage.StageNumber;
                
                if (_stage == null)
                {
                    gameObject.Deactivate();

                    GLog.Warning("Stage data is equal to null");

                    return;
                }

                GearItem gearItem = _stage.GetExtraItem(_difficulty);
                _isBossStage = gearItem != null;
                // Unlock is taken from the stage's general criteria whatever the difficulty, while
                // SetState uses per-difficulty checks; this flag gates ShowStageInfo and the
                // first-completion premium text.
                _isUnlocked = config.Stage.AreCriteriaMet();

                // Order matters: SetWidgets reads _state from SetState, and SetRewards runs after
                // SetValues so that it can replace the premium text for unlocked stages.
                SetState();
                SetValues();
                SetRewards();
                SetWidgets();
                SetupStageIcon();
                SetStars();
                gameObject.Activate();
                
                if (config.AnimateStages)
                    AnimateSlot();
            }
        }

        private void SetStars()
        {
            // Computed before any star changes, so the comparison uses the history as it stood
            // before this refresh.
            bool animateStars = ShouldAnimateStars();

            int starCount = _stage.GetOwnedStars(_difficulty);
            float startDelay = 0.5f;
            float inactiveStartDelay = 0;
            for (int i = 0; i < _stars.Count; i++)
            {
                // A star shows when its index is below the owned count; for example, with 2 owned
                // stars out of 3, indices 0 and 1 show.
                _stars[i].SetActive(i < starCount);

                if (animateStars)
                {
                    _stars[i].transform.localScale = Vector3.zero;
                    _inactiveStars[i].transform.localScale = Vector3.zero;
                    
                    // Filled stars start at 0.5 s and each later one waits another 0.2 s, while
                    // inactive stars start at 0 s; with three stars that gives 0.5, 0.7, 0.9 and
                    // 0, 0.2, 0.4.
                    TweenScale startTween = new TweenScale(_stars[i].transform, new Vector3(0,0,0), Vector3.one)
                    {
                        Delay = startDelay,
                        Time = 2f,
                        Easing = TweenEasing.CreateSimple(EasingType.BounceOut, 5)
                    };
                    
                    TweenScale inactiveStartTween = new TweenScale(_inactiveStars[i].transform, new Vector3(0,0,0), Vector3.one)
                    {
                        Delay = inactiveStartDelay,
                        Time = 2f,
                        Easing = TweenEasing.CreateSimple(EasingType.BounceOut, 5)
                    };

                    startDelay += 0.2f;
                    inactiveStartDelay += 0.2f;
                    
                    startTween.Play();
                    inactiveStartTween.Play();
                }
            }

            // History is saved only when the star animation was started.
            if (animateStars)
                _location.SaveHistoryData(_difficulty, _stageNO);
        }

        private void SetWidgets()
        {
            if (_stageLimitReached != null)
            {
                // The daily-limit label is optional and shows once today's won battles reach or
                // pass the stage's DailyLimit.
                _stageLimitReached.gameObject.SetActive(_stage.GetDailyWonBattles(_difficulty) >= _stage.DailyLimit);
            }
            
            // A Blocked slot cannot be pressed and shows the lock icon and cover instead.
            _slotButton.interactable = _state != StageSlotState.Blocked;
            
            _questIcon.SetActive(_stage.HasQuest(_difficulty));
            _iconLocked.gameObject.SetActive(_state == StageSlotState.Blocked);
            
            _stageNumberBossBG.SetActive(_isBossStage);
            _bossRibbon.SetActive(_isBossStage);
            _cover.gameObject.SetActive(_state == StageSlotState.Blocked);
        }

        private void AnimateSlot()
        {
            if (_slotCanvas != null)
            {
                // Fades the whole slot canvas from transparent to opaque over 0.3 s, with
                // UnscaledTime set; without a canvas nothing is animated.
                TweenCanvasAlpha animation = new TweenCanvasAlpha(_slotCanvas, 0f, 1f)
                {
                    Time = 0.3f,
                    UnscaledTime = true,
                    Creator = this,
                };

                animation.Play();
            }
        }

        private void SetValues()
        {
            if (_stage == null)
            {
                GLog.Warning("Trying to set stage slot, but data is equal to null");
                return;
            }

            // A null or empty name gives an empty title rather than calling ToUpper on null.
            _stageTitle.text = string.IsNullOrEmpty(_stage.Name) ? string.Empty : _stage.Name.ToUpper();
            _stageNumber.text = _stageNO.ToString();
            _stageNumber.color = _isBossStage ? _bossActiveColor : _bossInactiveColor;
            
            _rewardPremium.text = "x" + _stage.GetRewardPremium(_difficulty);
            
            if (_stageLimitReached != null)
            {
                _stageLimitReached.text = Lexicon.Get(LexiconTags.I_DAILY_LIMIT_REACHED);
            }
        }

        private void SetRewards()
        {
            if (_isUnlocked)
            {
                // For unlocked stages, this replaces the regular premium text written by SetValues
                // with the first-completion premium.
                _rewardPremium.text = "x" + _stage.GetFirstCompletePremium(_difficulty);
            }

            GearItem extraRewardItem = _stage.GetExtraItem(_difficulty);

            if (extraRewardItem == null)
            {
                if (_extraReward != null)
                    _extraReward.gameObject.Deactivate();
                
                return;
            }

            // The extra-reward icon is created once in the container and then reused and re-set on
            // later refreshes; it is hidden, not destroyed, when the stage has no extra item.
            if (_extraReward == null)
            {
                _extraReward = ResourceLoader.CreateIcon(_extraRewardContainer);
            }

            _extraReward.gameObject.Activate();

            _extraReward.Set(new QLItemIcon.Config()
            {
                
                Item = extraRewardItem,
                IconSize = 70,
                ShowLevel = false,
                
                OnItemSelected = (l) =>
                {
                    extraRewardItem.ShowPopup();
                }  
            });
        }

        /// <summary>
        /// Stores the computed state. Done takes priority over the per-difficulty unlock check, and
        /// a stage that is neither done nor unlocked becomes Blocked.
        /// </summary>
        public virtual void SetState()
        {
            if (_stage == null)
            {
                Log.Message(MessageType.Error, "Stage is null");
                
                return;
            }

            if (CheckDoneCriteria())
            {
                _state = StageSlotState.Done;
            }
            else
            {
                _state = CheckCurrentCriteria() ? StageSlotState.Current : StageSlotState.Blocked;
            }
        }

        /// <summary>
        /// Computes the same result as SetState without storing it; IsDataChanged compares it with
        /// _state to detect progress since the last refresh.
        /// </summary>
        public virtual StageSlotState GetState()
        {
            if (_stage == null)
            {
                return StageSlotState.Blocked;
            }

            if (CheckDoneCriteria())
            {
                return StageSlotState.Done;
            }

            return CheckCurrentCriteria() ? StageSlotState.Current : StageSlotState.Blocked;
        }
        
        private bool IsDataChanged(Config config)
        {
            if (config == null)
            {
                Log.Message(MessageType.Error, "Config in stage slot is null");
                
                return false;
            }

            if (config.Location == null)
            {
                Log.Message(MessageType.Error, "Location param is null");
                
                return false;
            }

            if (config.Stage == null)
            {
                Log.Message(MessageType.Error, "Stage param is null");
                
                return false;
            }
            
            if (_location == null || _stage == null)
                return true;
            
            // The first valid call, with no stored location or stage, always counts as changed.
            // After that, any difference in difficulty, location ID, stage number, unlock result
            // or recomputed state triggers a full rebuild.
            return _difficulty != config.Difficulty || _location.ID != config.Location.ID || _stage.StageNumber != config.Stage.StageNumber || _isUnlocked != config.Stage.AreCriteriaMet() || (_state != GetState());
        }
        
        private bool ShouldAnimateStars()
        {
            // Animation needs both saved values for this difficulty. It runs only when this slot
            // is the last played stage and the location's owned stars now exceed the saved count,
            // for example saved 4 against 6 now owned.
            int lastPlayerStage;
            if (!_location.TryGetLastPlayedStages(_difficulty, out lastPlayerStage))
                return false;
            
            int lastOwnerStar;
            if (!_location.TryGetLastOwnedStars(_difficulty, out lastOwnerStar))
                return false;
            
            return lastPlayerStage == _stageNO && lastOwnerStar < _location.GetOwnedStars(_difficulty);
        }
        
        private bool CheckDoneCriteria()
        {
            if (_stage == null)
            {
                Log.Message(MessageType.Error, "Stage is null");
                
                return false;
            }

            return _stage.IsDone(_difficulty);
        }
        
        private bool CheckCurrentCriteria()
        {
            // Each difficulty has its own unlock flag; any difficulty other than Normal, Hard or
            // Hell is never current, so the slot becomes Blocked.
            if (_difficulty == BattleDifficulty.Normal)
            {
                return _stage.AreCriteriaMet();
            }
            
            if (_difficulty == BattleDifficulty.Hard)
            {
                return _stage.HardUnlocked;
            }

            if (_difficulty == BattleDifficulty.Hell)
            {
                return _stage.HellUnlocked;
            }

            return false;
        }
        
        private void ShowTutorial()
        {
            // The boss-stage tutorial starts only when this slot has created an extra-reward icon
            // and that tutorial has not been completed.
            if (_extraReward == null || QLTutorialManager.IsTutorialCompleted(TutorialType.BossStage))
                return;
            
            QLTutorialManager.Instance.StartTutorial(TutorialType.BossStage);
        }

        protected virtual void SetupStageIcon(bool bigSlot = false)
        {
            if (_slotImageBorder != null)
                _slotImageBorder.SetActive(_isBossStage);
            
            // Stops any fade left from a previous setup before it is replaced; the new tween is
            // only built here and plays later, from the load callback.
            if (_stageIconAnim != null)
                _stageIconAnim.Stop();

            _spawnedSprite.SetAlpha(0);

            _stageIconAnim = new TweenImageAlpha(_spawnedSprite,0f, 1f)
            {
                Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1),
                Time = 0.2f,
            };
            
            // Clears the old sprite so a reused slot does not show the previous stage's icon while
            // the new one loads.
            _spawnedSprite.sprite = null;
            
            ResourceLoader.LoadStageIcon(_stage.Image, _battleLocationID, (sprite, locationID, fromCache) =>
            {
                // The callback may arrive after the slot was destroyed, or after it was reassigned
                // to another location; in either case the result is ignored, so a stale icon is
                // not applied.
                if (this == null || this.Destroyed() || _battleLocationID != locationID)
                    return;

                _spawnedSprite.sprite = sprite;

                // Cached sprites appear at full alpha at once; freshly loaded ones fade in over
                // 0.2 s.
                if (fromCache)
                {
                    _spawnedSprite.SetAlpha(1);
                }
                else
                {
                    _stageIconAnim.Play();
                }
            });
        }
        
        /// <summary>
        /// Does nothing for stages that fail their criteria. Otherwise it may start the boss
        /// tutorial and then opens the stage info popup for this slot's location, stage number and
        /// difficulty.
        /// </summary>
        public void ShowStageInfo()
        {
            if (!_isUnlocked)
                return;
            
            ShowTutorial();

            QLStageListInfoPopup.Config config = new QLStageListInfoPopup.Config()
            {
                LocationID = _battleLocationID, 
                StageNumber = _stageNO,
                Difficulty = _difficulty,
            };

            PopupManager.Instance.ShowPopup(PopupType.BattleStageInfo, config);
        }

        /// <summary>
        /// Returns the state stored by the last SetState, without recomputing it as GetState does.
        /// </summary>
        public StageSlotState GetStageState()
        {
            return _state;
        }
        /// <summary>
        /// False when there is no splitter component; otherwise reports the splitter's own flag.
        /// </summary>
        public bool IsSplitted => _splitter != null && _splitter.IsSplitted;

        public void ChangeLocalPosition(Vector2 newPosition)
        {
            if (_splitter == null)
                return;
            
            _splitter.ChangeLocalPosition(newPosition);
        }

        public void ChangeLocalScale(Vector3 localScale)
        {
            if (_splitter == null)
                return;
            
            _splitter.ChangeLocalScale(localScale);
        }

        public void Split()
        {
            if (_splitter == null)
                return;
            
            _splitter.Split();
        }
    }
}
