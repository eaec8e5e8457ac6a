/*
 * Fills a victory popup from a `Config`, or from default values when none is passed. It sets up
 * buttons, loot icons, experience bar, hero level, stars and reward labels, in that order, from
 * the reward and the stage lookups. `Show` reads `WithoutAnimation` before `ParseParameter` sets
 * it to true. So the first show of a `Config` object plays music and animates the experience bar,
 * and any later show of the same object jumps the animator straight to the instant state. Hero
 * bodies are hidden while the popup is set up and shown again in `OnDisable`. `AnimateLoot` later
 * scales up the icons that `SetupItems` left at zero scale.
 */
using System.Collections.Generic;
using TMPro;
using Tornelia.Questland.Battle;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Questland
{
    public class QLVictoryPopup : GenericPopupBehaviour
    {
        /// <summary>
        /// Values `ParseParameter` reads; a null or non-`Config` parameter is replaced by a
        /// `Config` with default values, so stage number 0, no reward and zero turns.
        /// </summary>
        public class Config
        {
            public int StageNumber;
            public Reward Reward;
            public BattleDifficulty Difficulty;
            public BattleModeType BattleMode;
            public BattleLocationType CurrentLocationType;
            public bool AutoBattle;
            public int Turns;
            /// <summary>
            /// `ParseParameter` sets this to true after setup, so reusing the same object makes the
            /// next `Show` skip the victory music and use the instant trigger.
            /// </summary>
            public bool WithoutAnimation;
        }

        private const string ANIMATOR_TRIGGER_NAME = "Instant";
        /// <summary>
        /// Static, so the value is shared by every instance of this popup and outlives any single
        /// one; it starts as true.
        /// </summary>
        private static bool _battleEndRequstComplete = true;

        [SerializeField]
        private QLButtonLoader _replayButton;

        [SerializeField]
        private TextMeshProUGUI _labelGold;
        [SerializeField]
        private Image _iconGold;
        [SerializeField]
        private TextMeshProUGUI _labelExp;
        [SerializeField]
        private Image _iconExp;
        [SerializeField]
        private TextMeshProUGUI _labelExpItem;
        [SerializeField]
        private Image _iconExpItem;
        [SerializeField]
        private TextMeshProUGUI _labelLevelUp;
        [SerializeField]
        private TextMeshProUGUI _labelNoLoot;
        [SerializeField]
        private TextMeshProUGUI _labelLevel;

        [SerializeField]
        private QLButtonLoader _goToNextStageButton;
        [SerializeField]
        private string _goToNextStageButtonText;

        [SerializeField]
        private Transform _rewardsParent;
        [SerializeField]
        private QLProgressBar _levelProgress;
        [SerializeField]
        private QLProgressBar _levelUpProgress;

        [SerializeField]
        private GameObject _battleLogButton;
        [SerializeField]
        private RectTransform _battleLogAltPosition;

        [SerializeField]
        private List<Image> _starSprites;

        [SerializeField]
        private Animator _animator;

        private Config _config;
        /// <summary>
        /// Icons are pooled by index and reused across shows; entries are deactivated rather than
        /// destroyed.
        /// </summary>
        protected readonly List<QLItemIcon> SpawnedIcons = new List<QLItemIcon>();
        private int _animatedObjectIndex;

        private readonly List<TweenBase> _lootAnimations = new List<TweenBase>();

        /// <summary>
        /// Local position of the battle log button as captured in `Awake`, restored whenever the
        /// next-stage button is hidden.
        /// </summary>
        private Vector3 _battleLogOrgPosition;

        protected int StageNumber;
        protected int GainedExperience;
        protected int GainedGold;
        protected BattleStage CurrentStage;
        protected BattleStage NextBattleStage;
        protected BattleLocation CurrentLocation;
        protected BattleLocation NextLocation;
        protected BattleDifficulty BattleDifficulty;
        protected BattleModeType BattleType;
        protected BattleLocationType CurrentLocationType;
        protected bool IsBossBattle { get; set; }
        protected Dictionary<long, int> ItemsAmount;
        protected int AnimationSpeed { get; set; }
        public static bool BattleEndRequstComplete { get { return _battleEndRequstComplete; } set { _battleEndRequstComplete = value; } }

        // virtual methods
        // -------------------------------------------------

        public override TweenBase Show(object parameter)
        {
            // Reset on every show; nothing else in this class reads it.
            AnimationSpeed = 1;

            var currentConfig = parameter as Config;
            if (currentConfig != null && currentConfig.WithoutAnimation) {
                // The flag is checked here, before `ParseParameter` overwrites it, so this
                // reflects the caller's value or the value left by an earlier show of the same
                // `Config`.
                _animator.SetTrigger(ANIMATOR_TRIGGER_NAME);
            } else {
                Audio.PlayBattleWonMusic();
            }

            ParseParameter(parameter);

            return base.Show(parameter);
        }

        protected override void Awake()
        {
            // Captured once, before `ParseParameter` can move the button to the alternate
            // position, so the original spot can be restored later.
            _battleLogOrgPosition = _battleLogButton.gameObject.transform.localPosition;

            ListenToEvents(GameEventType.LocalizationChanged);

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _replayButton.UpdateContent(Lexicon.Get(LexiconTags.B_CLOSE));
            _labelNoLoot.text = Lexicon.Get(LexiconTags.I_NO_LOOT).ToUpper();

            base.UpdateLocalization();
        }

        protected virtual void ParseParameter(object parameter)
        {
            _config = parameter as Config;

            if (_config == null)
            {
                _config = new Config();
            }

            CurrentLocationType = _config.CurrentLocationType;

            StageNumber = _config.StageNumber;
            GainedExperience = _config.Reward != null ? _config.Reward.ExperienceReward : 0;
            GainedGold = _config.Reward != null ? _config.Reward.GoldReward : 0;
            BattleDifficulty = _config.Difficulty;
            BattleType = _config.BattleMode;

            SetupNormalVictoryPopup();

            // Set after `SetupNormalVictoryPopup` has run, so `SetupExpoints` still saw the
            // caller's value this time.
            _config.WithoutAnimation = true;

            if (_goToNextStageButton != null)
            {
                // The next-stage button appears only for event locations when the flag
                // `BattleEventShowNextStage` is on; in every other case the battle log returns to
                // its original position.
                if (CurrentLocationType != BattleLocationType.Event || !GameMaster.Flags.BattleEventShowNextStage)
                {
                    _goToNextStageButton.gameObject.SetActive(false);
                    _battleLogButton.gameObject.transform.localPosition = _battleLogOrgPosition;
                }
                else
                {
                    _goToNextStageButton.gameObject.SetActive(true);
                    _battleLogButton.gameObject.transform.localPosition = _battleLogAltPosition.localPosition;

                    if (NextBattleStage != null)
                    {
                        _goToNextStageButton.SetContentType(QLButtonContentType.TitleIconPrice);
                        _goToNextStageButton.UpdateContent(Lexicon.GetByTextTag(_goToNextStageButtonText),
                                                           NextBattleStage.GetBattleCost(_config.Difficulty),
                                                           QLTextIconType.BattleEventEnergy);
                    }

                    // The button stays visible but disabled when the event has no stage after the
                    // current one.
                    _goToNextStageButton.IsEnabled = NextBattleStage != null;
                }
            }
        }

        protected virtual void SetupNormalVictoryPopup()
        {
            // A missing location leaves all stage references null, which makes `SetupStars` do
            // nothing and `GoToNextStage` bail out.
            CurrentLocation = GameMaster.World.BattleLocations.GetBattleLocationByType(CurrentLocationType);
            if (CurrentLocation == null)
            {
                NextLocation = null;
                CurrentStage = null;
                NextBattleStage = null;
            }
            else
            {
                 if (CurrentLocation.Type == BattleLocationType.Event)
                {
                    // Event locations look up stages on the location itself and stay in the same
                    // location; other types ask the world for the following location and look
                    // stages up by location ID.
                    NextLocation = CurrentLocation;
                    CurrentStage = CurrentLocation.GetStageByNumber(StageNumber);
                    NextBattleStage = CurrentLocation.GetStageByNumber(StageNumber + 1);
                }
                else
                {
                    NextLocation = GameMaster.World.BattleLocations.GetNextLocation(CurrentLocation);
                    CurrentStage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(CurrentLocation.ID, StageNumber);
                    NextBattleStage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(CurrentLocation.ID, StageNumber + 1);
                }
            }

            // Hidden here and shown again in `OnDisable`; the two calls must stay paired.
            HeroBodiesManager.Instance.gameObject.Deactivate();

            // Order matters: `SetupStars` needs `CurrentStage`, and `SetupExpoints` needs
            // `GainedExperience`, both set earlier in `ParseParameter`.
            SetupButtons();
            SetupItems();
            SetupExpoints();
            SetupLevel();
            SetupStars();
            SetupTextRewards();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (!GameMaster.IsAppClosing())
            {
                // Skipped while the app is closing, when the manager instance may already be torn
                // down.
                HeroBodiesManager.Instance.gameObject.Activate();
            }
        }

        protected virtual void SetupButtons()
        {
            _replayButton.gameObject.SetActive(true);
            _replayButton.IsEnabled = true;

            if (_battleLogButton != null)
            {
                _battleLogButton.ChangeActive(true);
            }
        }

        public void OnAnimationFinished()
        {
            GameMaster.Events.Rise(GameEventType.TutorialCustomEvent);
        }

        public void OnAnimationSpawnItems()
        {
            // Public hook with no arguments that starts the loot reveal; it must come after
            // `SetupItems` has filled `SpawnedIcons`.
            AnimateLoot();
        }

        public void SetupItems()
        {
            _labelNoLoot.gameObject.SetActive(false);
            List<GearItem> itemList = _config.Reward != null ? _config.Reward.AllItems() : null;
            int itemCount = itemList?.Count ?? 0;

            // Every pooled icon is hidden first, so icons left over from a larger earlier reward
            // don't linger.
            foreach (var item in SpawnedIcons.Each())
            {
                item.gameObject.Deactivate();
            }

            if (itemCount == 0)
            {
                _labelNoLoot.gameObject.SetActive(true);
                return;
            }

            for (var i = 0; i < itemCount; i++)
            {
                GearItem rewardItem = itemList[i];

                // A null item is skipped but still uses up its index, so the pooled icon at that
                // slot stays hidden.
                if (rewardItem == null)
                {
                    continue;
                }

                QLItemIcon iconToSet;

                // Reuses the pooled icon at this index when one exists; otherwise creates one
                // under `_rewardsParent` and appends it, which keeps pool index equal to reward
                // index.
                if (SpawnedIcons.Count > i)
                {
                    iconToSet = SpawnedIcons[i];
                }
                else
                {
                    iconToSet = ResourceLoader.CreateIcon(_rewardsParent);
                    SpawnedIcons.Add(iconToSet);
                }

                if (iconToSet == null)
                {
                    continue;
                }

                var config = new QLItemIcon.Config
                {
                    Item = rewardItem
                };

                iconToSet.gameObject.Activate();
                iconToSet.Set(config);
                // Starts at zero scale so the icon stays invisible until `AnimateLoot` scales it
                // up.
                iconToSet.transform.localScale = Vector3.zero;
            }
        }

        protected virtual void AnimateLoot()
        {
            // Stops and unregisters any tweens from an earlier call, so a repeated trigger
            // restarts the reveal cleanly.
            for (int i = 0, count = _lootAnimations.Count; i < count; i++) {
                var lootAnimation = _lootAnimations[i];
                lootAnimation.Stop();
                TweensManager.RemoveAnimation(lootAnimation);
            }
            _lootAnimations.Clear();

            float delay = 0f;
            for (int j = 0, count = SpawnedIcons.Count; j < count; j++)
            {
                QLItemIcon item = SpawnedIcons[j];

                if (item == null)
                {
                    continue;
                }

                // Each pooled icon scales from 0 to 1 over 0.2 s of unscaled time. Delays step by
                // 0.2 s per non-null pool entry, so three icons start at 0, 0.2 and 0.4 s.
                var scaleAnimation = new TweenScale(item.transform, Vector3.zero, Vector3.one) {Time = 0.2f, Delay = delay, Loop = false, UnscaledTime = true};
                scaleAnimation.Play();
                _lootAnimations.Add(scaleAnimation);
                delay += 0.2f;
            }
        }

        protected virtual void SetupTextRewards()
        {
            Reward reward = _config.Reward;

            if (reward == null)
            {
                return;
            }

            // Looks up the reward's item with the upgrade-currency template ID; it feeds the third
            // label and icon pair below.
            var goldItem = _config.Reward.GetTemplateItemReward(GameMaster.World.Config.ItemUpgradeCurrencyTplId);

            var goldEventValue = 0f;
            var experienceEventValue = 0f;

            SubEvent subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleGold);
            if (subEvent != null && subEvent.IsActive())
            {
                goldEventValue = subEvent.ModifierValue;
                subEvent = null;
            }
            subEvent = GameMaster.World.EventNew.GetSubEventByType(SubeventType.BattleExperience);
            if (subEvent != null && subEvent.IsActive())
            {
                experienceEventValue = subEvent.ModifierValue;
            }

            // A positive event modifier adds its share to the base amount. For example, 100 gold
            // with modifier 0.5 gives (int)50 + 100 = 150; a modifier of 0 or less shows the base
            // amount.
            var goldToDisplay = goldEventValue > 0 ? (int)(reward.GoldReward * goldEventValue) +  reward.GoldReward : reward.GoldReward;
            var experienceToDisplay = experienceEventValue > 0 ? (int)(reward.ExperienceReward * experienceEventValue) + reward.ExperienceReward : reward.ExperienceReward;

            // gold
            if (goldToDisplay > 0)
            {
                // A bonus is appended in brackets, so 150 with a bonus of 20 shows "150 (+20)".
                _labelGold.text = reward.GoldBonusReward > 0 ? $"{goldToDisplay} (+{reward.GoldBonusReward})" : goldToDisplay.ToString();
                _labelGold.gameObject.SetActive(true);
                _iconGold.gameObject.SetActive(true);
            }
            else
            {
                _labelGold.gameObject.SetActive(false);
                _iconGold.gameObject.SetActive(false);
            }

            // experience
            if (experienceToDisplay > 0)
            {
                _labelExp.text = reward.ExperienceBonusReward > 0 ? $"{experienceToDisplay} (+{reward.ExperienceBonusReward})" : experienceToDisplay.ToString();
                _labelExp.gameObject.SetActive(true);
                _iconExp.gameObject.SetActive(true);
            }
            else
            {
                _labelExp.gameObject.SetActive(false);
                _iconExp.gameObject.SetActive(false);
            }

            // experience cookie (item)
            if (goldItem != null && goldItem.Amount > 0)
            {
                _labelExpItem.text = goldItem != null ? goldItem.Amount.ToString() : string.Empty;
                _labelExpItem.gameObject.SetActive(true);
                _iconExpItem.gameObject.SetActive(true);
            }
            else
            {
                _labelExpItem.gameObject.SetActive(false);
                _iconExpItem.gameObject.SetActive(false);
            }
        }

        protected virtual void SetupStars()
        {
            if (CurrentStage == null || _starSprites == null || _config == null)
            {
                return;
            }

            // Star count depends on difficulty and the turns taken. With 2 stars and 3 sprites,
            // sprites 0 and 1 are shown and sprite 2 is hidden.
            int stars = CurrentStage.GetStarsForTurn(BattleDifficulty, _config.Turns);

            for (int i = 0; i < _starSprites.Count; i++)
            {
                _starSprites[i].gameObject.SetActive(i < stars);
            }
        }

        protected virtual void SetupExpoints()
        {
            // Cleared first, so a missing hero or max level never shows values from an earlier
            // show.
            _labelLevelUp.text = string.Empty;
            _levelProgress.Value = 0f;
            _levelUpProgress.Value = 0f;

            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }

            if (GameMaster.Hero.Stats.MaxLevelReached == true)
            {
                _labelLevelUp.text = Lexicon.GetByTextTag("I_MAX_LEVEL_REACHED");
                _levelUpProgress.Value = 1f;
                return;
            }

            // Experience is measured within the level held before the battle. With previous
            // experience 150, 20 gained, level start 100 and next level 200: flow = 70 of 100
            // needed, so the bar shows 0.7. With 80 gained, flow = 130, which is at least 100, so
            // it is a level-up and is clamped to 100.
            var heroExpPointsFlow = GameMaster.Hero.Stats.PrevExperience + GainedExperience - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;
            var heroExpPointsNeededToLvlUpInFlow = GameMaster.Hero.Stats.PrevExperienceNextLevel - GameMaster.Hero.Stats.PrevExperiencePreviousLevel;
            bool hasLvlUp = heroExpPointsFlow >= heroExpPointsNeededToLvlUpInFlow;
            if (heroExpPointsFlow > heroExpPointsNeededToLvlUpInFlow)
            {
                heroExpPointsFlow = heroExpPointsNeededToLvlUpInFlow;
            }

            if (_config != null && _config.WithoutAnimation)
            {
                // Instant mode sets the final fill and level-up label at once; otherwise the bar
                // tweens from the pre-battle progress after a 1 s delay, and the label appears
                // when the tween finishes.
                _levelProgress.Value = hasLvlUp ? 1f : ((float)heroExpPointsFlow / heroExpPointsNeededToLvlUpInFlow);
                if (hasLvlUp)
                {
                    _labelLevelUp.text = Lexicon.Get(LexiconTags.I_LEVEL_UP).ToUpper();
                }
                return;
            }


            _levelProgress.Value = GameMaster.Hero.Stats.NextLevelProgressBeforeBattle;
            new TweenProgressBar(_levelProgress, _levelProgress.Value, hasLvlUp ? 1f : ((float)heroExpPointsFlow / heroExpPointsNeededToLvlUpInFlow)) {Time = 1f, UnscaledTime = true, Delay = 1f, OnFinish = () =>
            {
                if (hasLvlUp)
                {
                    _labelLevelUp.text = Lexicon.Get(LexiconTags.I_LEVEL_UP).ToUpper();
                }
            }}.Play();
        }

        protected virtual void SetupLevel()
        {
            _labelLevel.text = string.Empty;

            if (GameMaster.Hero == null || GameMaster.Hero.Stats == null)
            {
                return;
            }

            var lvl = GameMaster.Hero.Stats.Level;
            _labelLevel.text = lvl.ToString();
        }

        protected GearItem GetItemUpgradeCurrencyAndDelete()
        {
            // Only returns the reward's upgrade-currency item, or null without a reward; nothing
            // in this method removes it.
            return _config.Reward == null ? null : _config.Reward.GetTemplateItemReward(GameMaster.World.Config.ItemUpgradeCurrencyTplId);
        }

        public virtual void NextBattle()
        {
            // Passes both the current and next stage so the switcher can decide where to go after
            // leaving the battle.
            GameMaster.Switcher.ExitBattle(BattleType, CurrentLocationType, BattleDifficulty, CurrentStage, NextBattleStage);
            CloseSelf();
        }

        public virtual void GoToNextStage()
        {
            if (NextLocation == null || NextBattleStage == null)
            {
                GLog.Warning("Could not go to next stage");
                return;
            }

            if (_goToNextStageButton != null)
            {
                // Disabled before the start request, so repeated clicks can't start the battle
                // twice; `CloseSelf` is handed over as the callback to close the popup later.
                _goToNextStageButton.IsEnabled = false;
            }

            if (!GameMaster.Switcher.StartEventBattle(NextLocation.ID, NextBattleStage, BattleDifficulty, CloseSelf))
            {
                GLog.Info("Could not go to next stage");
            }
        }

        public void ShowBattleLog()
        {
            // The game setting picks which of the two battle log popups opens.
            PopupManager.Instance.ShowPopup(GameplaySettings.IsNewBattleLogEnabled.Get() ? PopupType.BattleLogNew : PopupType.BattleLog);
        }
    }
}
