/*
 * Shows the battle skip button, decides when it may be used, and animates it from a locked state
 * to a usable one. Start hides the container for battles that cannot be skipped; otherwise
 * ShowButton reveals it and calls AnimateButton. AnimateButton either unlocks the button at once
 * or fills a progress bar before unlocking it. CanUseSkip is the shared gate: SkippBattle checks
 * it before raising the SkipBattle event, and AnimateButton checks it silently. A BattleEnded
 * event hides the container.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLBattleGuiSkipBehaviour : QLBattleGuiBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _labelSkip;

        [SerializeField]
        private GameObject _container;

        [SerializeField]
        private Button _button;

        [SerializeField]
        private Button _disabledButton;

        [SerializeField]
        private QLProgressBar _progress;

        [SerializeField]
        private Transform _animationSparkles;

        [SerializeField]
        private RectTransform _mainRect;

        /// <summary>
        /// Vertical anchored position applied to _mainRect only when the TestDots gameplay setting
        /// is on.
        /// </summary>
        [SerializeField]
        private float _dotsRectY = 380f;

        /// <summary>
        /// Added to the canvas sortingOrder in Awake, so this GUI draws above canvases with a lower
        /// order.
        /// </summary>
        [SerializeField]
        private int _sortingOrderOffset = 1;

        private const float START_DELAY = 0.5f;

        private const float DURATION = 7f;

        protected override void Awake()
        {
            // BattleEnded hides the button in OnGameEvent; LocalizationChanged is received
            // alongside it.
            ListenToEvents(new GameEventType[2]
            {
                GameEventType.BattleEnded,
                GameEventType.LocalizationChanged
            });
            base.Awake();
            if (Canvas != null)
            {
                // Example: a sortingOrder of 5 with the default offset of 1 becomes 6.
                Canvas.sortingOrder += _sortingOrderOffset;
            }
        }

        protected override void UpdateLocalization()
        {
            _labelSkip.text = Lexicon.Get(LexiconTags.B_BATTLE_SKIP);
            base.UpdateLocalization();
        }

        protected void Start()
        {
            if (GameplaySettings.TestDots.Get())
            {
                _mainRect.anchoredPosition = new Vector2(_mainRect.anchoredPosition.x, _dotsRectY);
            }
            // Replays skip all battle-mode checks and show the button directly.
            if (QLBattleBehaviour.IsReplay)
            {
                ShowButton();
                return;
            }
            Tornelia.Questland.Battle.BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
            // Without battle info, or in an Event location while the BattleEventShowSkip flag is
            // off, the skip GUI stays hidden.
            if (currentBattleInfo == null || (currentBattleInfo.Config.LocationType == Tornelia.Questland.Battle.BattleLocationType.Event && !GameMaster.Flags.BattleEventShowSkip))
            {
                _container.Deactivate();
                return;
            }
            // Only these modes may show the skip button; every other mode hides it and returns.
            switch (currentBattleInfo.Config.Mode)
            {
                case Tornelia.Questland.Battle.BattleModeType.Campaign:
                case Tornelia.Questland.Battle.BattleModeType.League:
                case Tornelia.Questland.Battle.BattleModeType.Winstreak:
                case Tornelia.Questland.Battle.BattleModeType.Unranked:
                case Tornelia.Questland.Battle.BattleModeType.BossChallenge:
                    break;
                default:
                    _container.Deactivate();
                    return;
            }
            // Campaign battles also need their location and stage to resolve; if either lookup
            // returns null, the button stays hidden.
            if (currentBattleInfo.Config.Mode == Tornelia.Questland.Battle.BattleModeType.Campaign)
            {
                BattleLocation battleLocationByType = GameMaster.World.BattleLocations.GetBattleLocationByType(currentBattleInfo.Config.LocationType);
                if (battleLocationByType == null)
                {
                    _container.Deactivate();
                    return;
                }
                BattleStage stageByLocationAndNumber = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(battleLocationByType.ID, currentBattleInfo.Config.StageNumber);
                if (stageByLocationAndNumber == null)
                {
                    _container.Deactivate();
                    return;
                }
            }
            ShowButton();
        }

        protected override void OnDisable()
        {
            if (enabled)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);
            }
            base.OnDisable();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.BattleEnded:
                    _container.SetActive(false);
                    break;
            }
            base.OnGameEvent(gameEvent);
        }

        private bool IsSkipForward()
        {
            Tornelia.Questland.Battle.BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
            // True when there is no battle info or no battle has been won yet, meaning a skip
            // would have to jump ahead.
            return currentBattleInfo == null || currentBattleInfo.BattlesWon() <= 0;
        }

        /// <summary>
        /// Checks run in order, and the first one that passes grants the skip. Boss challenges,
        /// recreated battles and battles with at least one win always pass. After that, a VIP perk
        /// or a high enough hero level is needed. For example, with SkipForwardEnableLevel at 10, a
        /// level 12 hero passes. When every check fails and showAlerts is true, an alert shows the
        /// required level and VIP level.
        /// </summary>
        private bool CanUseSkip(bool showAlerts = true)
        {
            Tornelia.Questland.Battle.BattleInfo currentBattleInfo = GameMaster.World.CurrentBattleInfo;
            if (currentBattleInfo == null)
            {
                return false;
            }
            if ((currentBattleInfo.Config.LocationType == Tornelia.Questland.Battle.BattleLocationType.BossChallenge) || (currentBattleInfo.IsRecreating))
            {
                return true;
            }
            if (currentBattleInfo.BattlesWon() > 0)
            {
                return true;
            }
            if (!IsSkipForward())
            {
                return true;
            }
            Perks perks = GameMaster.Hero.Activity.VipStatus();
            if (perks == null)
            {
                return false;
            }
            if (perks.IsSkipForwardEnabled() || GameMaster.Hero.Stats.Level >= GameMaster.World.Config.SkipForwardEnableLevel)
            {
                return true;
            }
            if (showAlerts)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_REQUIRED_HIGHER_LEVEL_OR_VIP_STATUS, new object[2]
                {
                    GameMaster.World.Config.SkipForwardEnableLevel,
                    perks.GetSkipForwardReqVipLevel()
                });
            }
            return false;
        }

        public void SkippBattle()
        {
            if (!CanUseSkip())
            {
                return;
            }
            // Hiding the container before raising the event removes the button, so it cannot be
            // pressed again.
            _container.SetActive(false);
            GameMaster.Events.Rise(GameEventType.SkipBattle);
        }

        public void UnableToSkipBattleYet()
        {
            if (CanUseSkip())
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_NEED_MONTHLY_CARD);
            }
        }

        public void ShowButton()
        {
            // Before the initial tutorial is completed, the container is set inactive, even though
            // AnimateButton still runs.
            bool initialTutorialCompleted = QLTutorialManager.IsTutorialCompleted(TutorialType.Initial);
            if (!(GameMaster.World.CurrentBattleInfo == null))
            {
                _container.SetActive(initialTutorialCompleted);
                AnimateButton();
            }
        }

        public void AnimateButton()
        {
            Perks perks = GameMaster.Hero.Activity.VipStatus();
            // Replays, the skip-forward VIP perk, a battle that is not a skip-forward, and battle
            // recreation all show the button fully charged and usable at once.
            if (QLBattleBehaviour.IsReplay || (perks != null && perks.IsSkipForwardEnabled()) || !IsSkipForward() || QLBattleBehaviour.IsRecreatingBattle)
            {
                _button.interactable = true;
                _disabledButton.gameObject.SetActive(false);
                _progress.Value = 1f;
                _animationSparkles.gameObject.SetActive(false);
                return;
            }
            // Otherwise the button starts locked, with an empty bar and the disabled overlay
            // showing.
            _animationSparkles.gameObject.SetActive(false);
            _button.interactable = false;
            _disabledButton.gameObject.SetActive(true);
            _progress.Value = 0f;
            // showAlerts is false, so a hero who cannot skip gets no alert here; the button simply
            // stays locked.
            if (CanUseSkip(showAlerts: false))
            {
                // After a 0.7 second delay, the bar fills from 0 to 1 over 9.8 seconds while
                // sparkles play. Both the job and the tween are created by this component.
                GameMaster.Jobs.AddJob(Job.CreateDelayedSec(0.7f, delegate
                {
                    _animationSparkles.gameObject.SetActive(true);
                    new TweenProgressBar(_progress, 0f, 1f)
                    {
                        Time = 9.8f,
                        Creator = this,
                        UnscaledTime = false,
                        OnFinish = delegate
                        {
                            _animationSparkles.gameObject.SetActive(false);
                            _button.interactable = true;
                            _disabledButton.gameObject.SetActive(false);
                            // When the fill finishes, the button is unlocked and its scale pops
                            // from 1.3 times its size back to its normal scale over 0.5 seconds.
                            new TweenScale(_button.transform, _button.transform.localScale * 1.3f, _button.transform.localScale)
                            {
                                Time = 0.5f,
                                Creator = this
                            }.Play();
                        }
                    }.Play();
                }, this));
            }
        }
    }
}
