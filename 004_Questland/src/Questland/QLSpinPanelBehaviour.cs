/*
 * Drives a spin wheel panel. Setup obtains a spin strategy for the selected or serialized spin
 * type and lets it configure the token count, buttons, limit label and slot views. A spin button
 * calls StartSpinning, which blocks input, screen switching, every event except SpinResult and
 * RewardReceived, and further Setup calls, then triggers the animator. OnGameEvent stores the stop
 * angle and the reward; an x10 result is first counted down in Update, floating up one slot icon
 * every two seconds. Once both the result and reward flags are set, StopSpinning fixes the final
 * angle, and OnAnimationEnd undoes the blocking, shows the reward and runs Setup again.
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
    public class QLSpinPanelBehaviour : GenericPanel
    {
        private const string ANIMATOR_PARAMETER_STOP_NUMBER_NAME = "StopNumber";
        private const string ANIMATOR_BOOL_REWARD_RECIVED = "IsRewardSet";
        private const string ANIMATOR_BOOL_RESULT_IS_SET = "IsResultSet";
        private const string ANIMATOR_TRIGGER_START_SPINNING = "StartSpinning";

        private const float TIME_COOLDOWN_BETWEEN_SLOT_SPAWNING = 2f;

        private const int MAX_ANIMATION_PARAM_VALUE = 3;

        /// <summary>
        /// Set true by StartSpinning and cleared by OnEnable and OnAnimationEnd. While true, Setup
        /// does nothing, so currency or inventory changes can't rebuild the buttons in mid-spin.
        /// </summary>
        private bool _lockSetup;
        
        [SerializeField] private TextMeshProUGUI _spinTokensAmount;

        [Header("Spin type")]
        [SerializeField] private SpinType _spinType;
        public bool IsEventPanel;
        [Header("Spin Buttons")]
        [SerializeField] private QLButtonLoader _spinByPremiumButton;
        [SerializeField] private QLButtonLoader _spinByTokenButton;
        [SerializeField] private QLButtonLoader _freeSpinButton;
        [SerializeField] private QLButtonLoader _x10SpinButton;
        [SerializeField] private QLButtonLoader _spinByAdsWatchButton;

        [Header("Other info")]
        [SerializeField] private TextMeshProUGUI _limitReachedLabel;
        
        [Header("Spin Animation")]
        [SerializeField] private Animator _circleAnimator;
        [SerializeField] private Transform _wholeCircle;
        [SerializeField] private RectTransform _parentForSpawnedRewards;
        [SerializeField] private List<Image> _slotsGraphics;
        [SerializeField] private List<QLNewSpinSlot> _newSpinSlots;
        
        
        private Reward _reward;
        private SpinResult _result;

        /// <summary>
        /// Countdown of x10 result slots still to float up. Update takes one off every two seconds
        /// and sets the result flag when it reaches zero.
        /// </summary>
        private int _slotsAmountToSpawn;
        /// <summary>
        /// Wheel rotation in degrees for the slot the wheel stops on, taken from _slotAngle for the
        /// first shown slot and applied in StopSpinning.
        /// </summary>
        private float _currentAngle;

        private bool _isResultSet;
        private bool _isRewardSet;
        private bool _isWaitingForAd;

        [HideInInspector]
        public SpinType SelectedSpinType;

        private float _deltaTimeForSpawnedSlot;
        
        private SpinStrategyBase _spinStrategy;

        /// <summary>
        /// Maps a 1-based slot number to wheel rotation in 45-degree steps for eight slots: slot 1
        /// is 0°, slot 3 is 90° and slot 8 is 315°.
        /// </summary>
        private readonly Dictionary<int, int> _slotAngle = new Dictionary<int, int>
        {
            {1, 0},
            {2, 45},
            {3, 90},
            {4, 135},
            {5, 180},
            {6, 225},
            {7, 270},
            {8, 315}
        };

        protected override void Awake()
        {
            ListenToEvents(
                GameEventType.SpinResult,
                GameEventType.RewardReceived,
                GameEventType.HeroInventoryChanged,
                GameEventType.HeroCurrencyChanged,
                GameEventType.LocalizationChanged,
                GameEventType.AdsRewardedVideoSuccess,
                GameEventType.AdsRewardedVideoFail
            );
            
            base.Awake();
        }

        protected void Update()
        {
            // Update does nothing until Setup has created a strategy. The strategy is updated
            // every frame, but the x10 countdown only moves while it reports CanPerformUpdate.
            if (_spinStrategy == null)
            {
                return;
            }
            
            _spinStrategy.UpdateStrategy();

            if (!_spinStrategy.CanPerformUpdate)
            {
                return;
            }
            
            
            // With nothing to spawn, the timer is held at zero, so the first icon of the next x10
            // result also waits the full two seconds.
            if (_slotsAmountToSpawn <= 0)
            {
                _deltaTimeForSpawnedSlot = 0;
                return;
            }

            _deltaTimeForSpawnedSlot += Time.deltaTime;

            if (_deltaTimeForSpawnedSlot >= TIME_COOLDOWN_BETWEEN_SLOT_SPAWNING)
            {
                _deltaTimeForSpawnedSlot = 0;
                
                // Icons are spawned from the last shown slot back to the second. For 10 results,
                // indexes 9 down to 1 float up over nine ticks. The tenth tick, at count 1, spawns
                // nothing, because SlotsToShow[0] is the slot the wheel itself stops on. Counting
                // from the first spawn-timed tick, the result flag comes after 20 seconds.
                if (_result.SlotsToShow.Count > _slotsAmountToSpawn - 1 && _slotsAmountToSpawn > 1)
                {
                    SpawnIconOfSlot(_result.SlotsToShow[_slotsAmountToSpawn - 1]);
                }

                _slotsAmountToSpawn--;

                if (_slotsAmountToSpawn <= 0)
                {
                    _isResultSet = true;
                    _circleAnimator.SetBool(ANIMATOR_BOOL_RESULT_IS_SET, true);
                }
            }
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroCurrencyChanged:
                case GameEventType.HeroInventoryChanged:
                    Setup();
                    break;

                case GameEventType.SpinResult:
                    SpinResult spinResult = gameEvent.Parameter as SpinResult;
                    if (spinResult != null)
                    {
                        // The first shown slot must be one of the keys 1–8 of _slotAngle, since
                        // the indexer throws for any other number; an empty list stops at 0°.
                        _currentAngle = spinResult.SlotsToShow.Count > 0 ? _slotAngle[spinResult.SlotsToShow[0]] : 0 ;
                        _result = spinResult;

                        // Single spins, and every result on an Event-type panel, mark the result
                        // as set at once; only x10 results on other panels go through the timed
                        // countdown in Update.
                        if (!_result.IsSpinX10Result || _spinType == SpinType.Event)
                        {
                            _isResultSet = true;
                            _circleAnimator.SetBool(ANIMATOR_BOOL_RESULT_IS_SET, true);
                        }
                        else
                        {
                            _slotsAmountToSpawn = _result.SlotsToShow.Count;
                        }
                    }

                    break;
                
                case GameEventType.RewardReceived:
                    // The reward flag is set for every RewardReceived event, but only rewards from
                    // a spin are kept for showing at the end of the animation.
                    _isRewardSet = true;
                    _circleAnimator.SetBool(ANIMATOR_BOOL_REWARD_RECIVED, true);
                    Reward respondReward = gameEvent.Parameter as Reward;

                    if (respondReward != null && respondReward.Origin == RewardOrigin.Spin)
                    {
                        _reward = respondReward;
                    }

                    Setup();
                    break;
                
                case GameEventType.AdsRewardedVideoSuccess:
                    OnAdWatched();
                    break;
                
                case GameEventType.AdsRewardedVideoFail:
                    Setup();
                    break;
            }
            
            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _lockSetup = false;

            ClearReward();

            // Event panels under the new events system skip Setup here. Until something calls
            // Setup, _spinStrategy stays null and Update returns at once.
            if (GameMaster.World.EventNew.IsUsingNewEventsSystem 
                && (this.IsEventPanel || this._spinType == SpinType.Event ))
            {
                return;
            }

            Setup();
        }

        protected override void OnDisable()
        {
            _spinStrategy?.OnSpinPanelDisable();
            base.OnDisable();
        }

        public void Setup()
        {
            if(_lockSetup)
                return;

            // A SelectedSpinType of 0 falls back to the serialized _spinType. ClearReward is
            // handed to the strategy as a callback so it can reset the panel's spin state.
            _spinStrategy = SpinStrategyBase.ObtainStrategyForSpinType(this.SelectedSpinType == 0 ? this._spinType : SelectedSpinType, ClearReward);

            SetupTokensAmount();
            SetupButtons();
            SetupLimitReachedLabel();
            SetupNewSpinSlots();
        }

        void SetupButtons()
        {
            SetupX10Button();
            SetupForFreeButton();
            SetupForGemsButton();
            SetupForTokensButton();
            SetupForWatchAdButton();
        }

        void ClearReward()
        {
            _reward = null;
            _result = null;

            _isResultSet = false;
            _isRewardSet = false;

            _slotsAmountToSpawn = 0;
            _currentAngle = 0f;
        }

        void SetupNewSpinSlots()
        {
            if (_newSpinSlots == null || _newSpinSlots.Count == 0)
            {
                return;
            }

            SpinInfo info = GetSpinInfo();

            if (info == null)
            {
                for (int i = 0, iMax = _newSpinSlots.Count; i < iMax; i++)
                {
                    _newSpinSlots[i].gameObject.Deactivate();
                }

                return;
            }
            
            for (int i = 0, iMax = _newSpinSlots.Count; i < iMax; i++)
            {
                SpinInfo.Slot slot = info.GetSlot(i);

                if (slot == null)
                {
                    _newSpinSlots[i].gameObject.Deactivate();
                    continue;
                }

                _newSpinSlots[i].gameObject.Activate();
                _newSpinSlots[i].Setup(slot);
            }
        }

        void SetupTokensAmount()
        {
            _spinStrategy.SetupTokensAmount(_spinTokensAmount);
        }

        void SetupForFreeButton()
        {
            if (_freeSpinButton != null)
            {
                _freeSpinButton.gameObject.SetActive(_spinStrategy.SetupForFreeSpinButton(_freeSpinButton));
            }
        }

        void SetupForGemsButton()
        {
            if (_spinByPremiumButton == null)
            {
                return;
            }

            _spinByPremiumButton.IsEnabled = true;
            // The gems button starts out visible only when there are no free spins and the spin is
            // not paid with tokens; the checks below can still hide it.
            _spinByPremiumButton.gameObject.SetActive(!IsForFree() && !IsForTokens());

            SpinInfo spin = GetSpinInfo();

            if (spin == null)
            {
                _spinByPremiumButton.gameObject.SetActive(false);
                return;
            }
            
            int freeSpins = _spinStrategy.GetFreeSpins;

            // check if hero not have free spins
            if (freeSpins <= 0)
            {
                // A zero or negative free-spin count gives the index of the paid spin: 0 free
                // spins asks for price 0, and -2 asks for price 2.
                int spinNumber = -freeSpins;

                Currency price = spin.GetSpinPrice(spinNumber);

                if (price != null)
                {
                    // A price of zero in both premium and basic currency hides and disables the
                    // button instead of offering a free purchase.
                    if (price.Premium == 0 && price.Basic == 0)
                    {
                        Log.Message(MessageType.Warning, "Spin price premium/gold equal zero - wrong set from serwer");
                        _spinByPremiumButton.IsEnabled = false;
                        _spinByPremiumButton.gameObject.SetActive(false);
                        return;
                    }

                    // A gem price is shown in preference to gold when both are set.
                    if (price.Premium > 0)
                    {
                        _spinByPremiumButton.UpdateContent(Lexicon.GetByTextTag("B_SPIN_PANEL_BUY_SPIN"), price.Premium, QLTextIconType.Gems);
                    }
                    else
                    {
                        _spinByPremiumButton.UpdateContent(Lexicon.GetByTextTag("B_SPIN_PANEL_BUY_SPIN"), price.Basic, QLTextIconType.Gold);
                    }
                }
                else
                {
                    Log.Message(MessageType.Warning, "Spin price premium/gold not set");
                    _spinByPremiumButton.IsEnabled = false;
                    _spinByPremiumButton.gameObject.SetActive(false);
                }
            }
        }

        void DisableButtons()
        {
            if (_spinByTokenButton != null) _spinByTokenButton.IsEnabled = false;
            if (_x10SpinButton  != null) _x10SpinButton.IsEnabled = false;
            if (_freeSpinButton  != null) _freeSpinButton.IsEnabled = false;
            if (_spinByPremiumButton  != null) _spinByPremiumButton.IsEnabled = false;
            if (_spinByAdsWatchButton  != null) _spinByAdsWatchButton.IsEnabled = false;
        }

        void SetupForTokensButton()
        {
            if (_spinByTokenButton != null && _spinStrategy != null)
            {
                _spinByTokenButton.gameObject.SetActive(_spinStrategy.SetupForTokensButton(_spinByTokenButton));
            }
        }

        void SetupX10Button()
        {
            if (_x10SpinButton != null && _spinStrategy != null)
            {
                _x10SpinButton.gameObject.SetActive(_spinStrategy.SetupX10Button(_x10SpinButton));
            }
        }

        void SetupForWatchAdButton()
        {
            if (_spinByAdsWatchButton != null && _spinStrategy != null)
            {
                _spinByAdsWatchButton.gameObject.SetActive(_spinStrategy.SetupForWatchAdsButton(_spinByAdsWatchButton));
            }
        }

        void SetupLimitReachedLabel()
        {
            if (_limitReachedLabel != null && _spinStrategy != null)
            {
                _limitReachedLabel.gameObject.SetActive(_spinStrategy.SetupLimitReachedLabel(_limitReachedLabel));
            }
        }

        void SpawnIconOfSlot(int slotNumber)
        {
            // Slot numbers are 1-based indexes into _slotsGraphics: with 8 graphics only 1–8 are
            // accepted, and slot 3 clones _slotsGraphics[2].
            if (slotNumber - 1 < 0 || slotNumber - 1 >= _slotsGraphics.Count)
            {
                Log.Message(MessageType.Warning, "wrong slot number, :", slotNumber);
                return;
            }

            Image spawnedRewardSlot = Instantiate(_slotsGraphics[slotNumber - 1]);
            if (spawnedRewardSlot == null)
            {
                Log.Message(MessageType.Warning, "spawned reward slot is null");
                return;
            }

            // The clone is reparented and its scale, rotation and position are reset, so it starts
            // at the parent's origin whatever the source image's transform was.
            spawnedRewardSlot.transform.SetParent(_parentForSpawnedRewards.transform);
            spawnedRewardSlot.transform.localScale = Vector3.one;
            spawnedRewardSlot.transform.localEulerAngles = Vector3.zero;
            spawnedRewardSlot.transform.localPosition = Vector3.zero;

            // The clone rises 1000 units over 2 seconds and is destroyed 1 second after that tween
            // finishes, while its alpha fades to zero over the first 1.5 seconds.
            TweenPosition positionTween = new TweenPosition(spawnedRewardSlot.transform, spawnedRewardSlot.transform.localPosition,
                spawnedRewardSlot.transform.localPosition + (1000f * Vector3.up))
            {
                OnFinish = () => { Destroy(spawnedRewardSlot.gameObject, 1f); },
                Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
                Time = 2f
            };

            Image image = spawnedRewardSlot.GetComponent<Image>();
            if (image != null)
            {
                TweenImageAlpha tweenAlpha = new TweenImageAlpha(image, 1f, 0f)
                {
                    Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
                    Time = 1.5f
                };

                tweenAlpha.Play();
            }

            positionTween.Play();
        }

        bool IsForFree()
        {
            return _spinStrategy.GetFreeSpins > 0;
        }

        bool IsForTokens()
        {
            return _spinStrategy.IsForTokens;
        }

        SpinInfo GetSpinInfo()
        {
            return GameMaster.World.Spins.GetSpin(SelectedSpinType == 0 ? this._spinType : SelectedSpinType);
        }

        bool IsAbleToSpinForGems()
        {
            return _spinStrategy.IsAbleToSpinForGems;
        }
        
        #region Button callbacks

        public void OnClickForFreeButton()
        {
            // A spin is refused when the hero's inventory can't take any more items, because the
            // reward may be an item.
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }
            
            SpinInfo spin = GetSpinInfo();
            if (spin == null)
            {
                Log.Message(MessageType.Warning, "spin info is null");
                return;
            }
            // AfterStartSpinning is called after StartSpinning, so the strategy runs it with the
            // spin already under way and the panel locked.
            StartSpinning();
            _spinStrategy.AfterStartSpinning();
        }

        public void OnClickForGemsButton()
        {
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }
            
            if (!IsAbleToSpinForGems())
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_BUY_SPIN_COUNT_FOR_GEMS);
                return;
            }

            SpinInfo spin = GetSpinInfo();
            if (spin == null)
            {
                Log.Message(MessageType.Warning, "spin info is null");
                return;
            }

            int freeSpins = _spinStrategy.GetFreeSpins;

            // check if hero not have free spins...
            if (freeSpins > 0)
            {
                Log.Message(MessageType.Warning, "no free spin here");
                return;
            }

            int spinNumber = -freeSpins;

            Currency price = spin.GetSpinPrice(spinNumber);
            if (price != null)
            {
                // The spin starts only when the strategy reports that the money spin went ahead.
                if (_spinStrategy.SpinForMoney(price))
                {
                    StartSpinning();
                }
            }
            else
            {
                Log.Message(MessageType.Warning, "Spin price premium/gold not set");
            }
        }
        
        public void OnClickForTokensButton()
        {
            if (_spinStrategy.HandleClickForTokenButton())
            {
                StartSpinning();
            }
        }

        public void OnClickForTokensX10Button()
        {
            if (!GameMaster.Hero.Gear.IsAbleToAddAnyItemToInventory())
            {
                return;
            }
            // The token count is clamped to 2–10: 7 tokens spend 7, 15 spend 10, and 1 token still
            // spends 2.
            int maxX10Value = Mathf.Max(2, Mathf.Min(10, GameMaster.Hero.Gear.GetItemAmount(GearItem.ItemEffect.SpinToken)));
            GameMaster.Hero.Gear.SpendUsableItemFromInventory(maxX10Value, byEffect: GearItem.ItemEffect.SpinToken);
            // Clearing first ensures the SpinResult and RewardReceived from this request fill
            // fresh state rather than leftovers from an earlier spin.
            ClearReward();
            GameMaster.Network.SendRequest(new SpinBuyRequest(true));
            StartSpinning();
        }

        public void OnClickForWatchAds()
        {
            // Buttons are disabled while the ad is pending. If the ad check fails, Setup restores
            // them; otherwise the spin starts only in OnAdWatched.
            DisableButtons();
            _isWaitingForAd = true;
            if (!GameMaster.Ads.CheckBeforeRewardedVideoView(WatchAdType.JungleSpin))
            {
                Setup();
                return;
            }
            GameMaster.Ads.ShowRewardedVideo(WatchAdType.JungleSpin);
        }

        public void OnAdWatched()
        {
            // The flag ties an AdsRewardedVideoSuccess event to a watch-ad click on this panel and
            // is cleared after one spin, so a second success event starts nothing.
            if (_isWaitingForAd)
            {
                StartSpinning();
                _isWaitingForAd = false;
            }
        }
        
        #endregion Button callbacks
        
        #region Animation Callback and helpers

        void StartSpinning()
        {
            _spinStrategy.BeforeStartSpinning();
            // Only SpinResult and RewardReceived get through, since those two events set the flags
            // that let the wheel stop; currency and inventory refreshes wait until OnAnimationEnd
            // unblocks.
            GameMaster.Events.BlockExcept(new List<GameEventType> { GameEventType.SpinResult, GameEventType.RewardReceived });

            if (_spinByTokenButton != null) _spinByTokenButton.IsEnabled = false;
            if (_x10SpinButton  != null) _x10SpinButton.IsEnabled = false;
            if (_freeSpinButton  != null) _freeSpinButton.IsEnabled = false;
            if (_spinByPremiumButton  != null) _spinByPremiumButton.IsEnabled = false;
            if (_spinByAdsWatchButton  != null) _spinByAdsWatchButton.IsEnabled = false;

            // Input is blocked only for spins that are not event spins; popups are blocked in both
            // cases.
            UUIBlocker.Enable(UUIBlockerType.Input, !SpinInfo.IsEventSpin(_spinType));
            UUIBlocker.Enable(UUIBlockerType.Popup, false);

            GameMaster.Switcher.LockScreenSwitching();
            GameMaster.Events.Rise(GameEventType.StatsUpdateFreeze);

            _lockSetup = true;

            _circleAnimator.SetTrigger(ANIMATOR_TRIGGER_START_SPINNING);

            Audio.PlaySound("spin_start");
            Audio.PlaySound("spin_loop", 0.4f, false, true, false, 25f);
        }

        void IsReadyToStopSpinning()
        {
            // The wheel stops only after both the server result and the reward have arrived, in
            // whichever order they come.
            if (_isRewardSet && _isResultSet)
            {
                StopSpinning();
            }
        }

        void StopSpinning()
        {
            // Random.Range with integers excludes the upper bound, so the stop parameter is 1 or
            // 2.
            int randomValueBetweenTwo = UnityEngine.Random.Range(1, 3);
            
            Vector3 rotaion = _wholeCircle.localEulerAngles;
            // Only z is replaced, with the stored angle: a first shown slot of 5 turns the wheel
            // to 180°.
            rotaion.z = _currentAngle;
            _wholeCircle.localEulerAngles = rotaion;
            
            _circleAnimator.SetInteger(ANIMATOR_PARAMETER_STOP_NUMBER_NAME, randomValueBetweenTwo);

            Audio.StopSound("spin_loop");
            Audio.PlaySound("spin_end");
        }

        void OnAnimationEnd()
        {
            // Undoes StartSpinning in roughly reverse order. _lockSetup is cleared before the
            // final Setup, so the buttons really are rebuilt for the next spin.
            GameMaster.Events.Unblock();
            _spinStrategy.BeforeAnimationEnd();
            _lockSetup = false;
            UUIBlocker.Enable(UUIBlockerType.Input, false);
            UUIBlocker.Enable(UUIBlockerType.Popup, true);
            GameMaster.Switcher.UnlockScreenSwitching();

            _isResultSet = false;
            _isRewardSet = false;

            _circleAnimator.SetBool(ANIMATOR_BOOL_RESULT_IS_SET, false);
            _circleAnimator.SetBool(ANIMATOR_BOOL_REWARD_RECIVED, false);
            // The animator parameters are reset so that the next spin waits for both flags again,
            // starting from stop number 0.
            _circleAnimator.SetInteger(ANIMATOR_PARAMETER_STOP_NUMBER_NAME, 0);

            GameMaster.Events.Rise(GameEventType.StatsUpdateUnfreeze);

            // The cached spin reward is shown and cleared; when only a non-spin reward came back,
            // nothing is shown.
            if (_reward != null)
            {
                _reward.Show();
                ClearReward();
            }
            Setup();
        }

        #endregion Animation Callback and helpers
    }
}
