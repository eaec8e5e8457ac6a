/*
 * A top bar panel showing the hero's name, level, experience, VIP level, energy with a
 * regeneration countdown, and gold and premium counters. It refreshes from GameMaster.Hero on
 * enable and on hero stat or currency events. Freeze events pause those refreshes and the unfreeze
 * event triggers one immediate refresh. Its button handlers open the gem shop, energy popup, hero
 * screen, console and VIP info, and the canvas sorting order is applied one frame late through the
 * job system.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QLHeroTopBarBehaviour : GenericPanel {
        [Header("Canvases To set Depth")] 
        [SerializeField] private Canvas _mainPanelCanvas;

        [SerializeField] private TMPro.TextMeshProUGUI _heroName;

        [SerializeField] private TMPro.TextMeshProUGUI _levelShortcut;
        [SerializeField] private TMPro.TextMeshProUGUI _levelValueLabel;

        [SerializeField] private TMPro.TextMeshProUGUI _experienceLabel;
        [SerializeField] private TMPro.TextMeshProUGUI _experienceShortcut;

        [SerializeField] private TMPro.TextMeshProUGUI _vipShortcut;
        [SerializeField] private TMPro.TextMeshProUGUI _vipLevelValue;

        [SerializeField] private TMPro.TextMeshProUGUI _energyValue;
        [SerializeField] private TMPro.TextMeshProUGUI _energyTimer;

        [SerializeField] private TMPro.TextMeshProUGUI _maxLevelReached;

        [SerializeField] private QLProgressBar _energyProgressBar;
        [SerializeField] private QLProgressBar _experienceProgressBar;

        [SerializeField] private Image _backgroundToColor;
        [SerializeField] private QLCurrencyCounter _premiumCounter;
        [SerializeField] private QLCurrencyCounter _goldCounter;

        /// <summary>
        /// Stays false between StatsUpdateFreeze and StatsUpdateUnfreeze. Stat and currency events
        /// arriving in that window are dropped, not queued.
        /// </summary>
        private bool _updateStats = true;


        public TMPro.TextMeshProUGUI HeroName => _heroName;
#region Initialization
        /// <summary>
        /// Of these events, LocalizationChanged is not in this class's switch and reaches only
        /// base.OnGameEvent.
        /// </summary>
        protected override void Awake() {
            ListenToEvents(new[] {
                GameEventType.HeroStatsChanged,
                GameEventType.LocalizationChanged,
                GameEventType.HeroCurrencyChanged,
                GameEventType.StatsUpdateFreeze,
                GameEventType.StatsUpdateUnfreeze
            });

            base.Awake();
        }

        protected override void OnEnable() {
            base.OnEnable();

            // Passes instant as true to the currency counters on enable; event-driven refreshes
            // pass false.
            UpdateDataContent(true);

            // Re-applies the canvas's current sortingOrder, with overrideSorting switched on as
            // well.
            SetDepth(_mainPanelCanvas.sortingOrder);
        }

        /// <summary>
        /// The depth is captured now and written one frame later by a job that is given this
        /// component.
        /// </summary>
        public void SetDepth(int depth) {
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, delegate {
                _mainPanelCanvas.overrideSorting = true;
                _mainPanelCanvas.sortingOrder = depth;
            }, this));
        }
#endregion

        protected override void UpdateLocalization() {
            _levelShortcut.text = Lexicon.Get(LexiconTags.T_LEVEL_SHORTCUT);
            _experienceShortcut.text = Lexicon.Get(LexiconTags.T_EXPERIENCE_SHORTCUT);
            _vipShortcut.text = Lexicon.Get(LexiconTags.T_VIP);

            if (_maxLevelReached != null) {
                _maxLevelReached.text = Lexicon.GetByTextTag("I_MAX_LEVEL_REACHED");
            }
        }

        protected override void OnGameEvent(GameEvent gameEvent) {
            switch (gameEvent.Type) {
                case GameEventType.HeroStatsChanged:
                case GameEventType.HeroCurrencyChanged:
                    if (_updateStats) {
                        UpdateDataContent();
                    }
                    break;
                case GameEventType.StatsUpdateFreeze:
                    _updateStats = false;
                    break;
                case GameEventType.StatsUpdateUnfreeze:
                    _updateStats = true;
                    UpdateDataContent();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Returns without touching any label when GameMaster.Hero is null, so the panel keeps its
        /// previous values.
        /// </summary>
        private void UpdateDataContent(bool instant = false) {
            var hero = GameMaster.Hero;

            if (hero == null) {
                return;
            }

            _heroName.text = hero.Stats.Name;

            _levelValueLabel.text = hero.Stats.Level.ToString();

            _experienceShortcut.gameObject.ChangeActive(!hero.Stats.MaxLevelReached);
            _experienceLabel.gameObject.ChangeActive(!hero.Stats.MaxLevelReached);

            if (_maxLevelReached != null) {
                _maxLevelReached.gameObject.ChangeActive(hero.Stats.MaxLevelReached);
            }

            // At max level the bar is full and the experience label keeps its old text, but the
            // label is hidden above.
            if (hero.Stats.MaxLevelReached) {
                _experienceProgressBar.Value = 1;
            } else {
                //Make progress bar not invisible if progress is close to 0
                _experienceProgressBar.Value = (float) (hero.Stats.Experience - hero.Stats.ExperiencePreviousLevel) /
                                               (hero.Stats.ExperienceNextLevel - hero.Stats.ExperiencePreviousLevel);
                
                // Example: previous-level 100, next-level 200, experience 150 gives 0.5 and the
                // label "50/100". Experience equal to 100 gives 0, which is raised to 0.01 so the
                // bar stays visible.
                if (_experienceProgressBar.Value < 0.01f)
                    _experienceProgressBar.Value = 0.01f;

                _experienceLabel.text = (hero.Stats.Experience - hero.Stats.ExperiencePreviousLevel).ToString() +
                                        "/" + (hero.Stats.ExperienceNextLevel - hero.Stats.ExperiencePreviousLevel);
            }

            // Tweens the energy bar from its current value to Energy/EnergyMax over 1 s; 30 of 60
            // gives 0.5. The 0.01 floor is applied only when the tween finishes, so the bar can
            // dip below it while animating.
            new TweenProgressBar(_energyProgressBar, _energyProgressBar.Value,
                (float) hero.Stats.Energy / GameMaster.World.Config.EnergyMax) {
                Time = 1,
                Easing = { Method = EasingType.EaseInOut, TimeRate = 2f },
                OnFinish = () =>  {
                    //Make progress bar not invisible if progress is close to 0
                    if (_energyProgressBar.Value < 0.01f)
                        _energyProgressBar.Value = 0.01f;
                }
            }.Play();

            var gold = hero.Stats.Money.Basic;
            var premium = hero.Stats.Money.Premium;

            if (_goldCounter != null) {
                _goldCounter.CurrencyUpdate(gold, instant);
            }

            // Premium also checks _updateStats and gold does not. When the panel is enabled during
            // a freeze, gold refreshes but premium does not.
            if (_updateStats && _premiumCounter != null) {
                _premiumCounter.CurrencyUpdate(premium, instant);
            }

            _vipLevelValue.text = hero.Stats.VipStatus.ToString();
            _energyValue.text = GameMaster.Hero.Stats.Energy + "/" + GameMaster.World.Config.EnergyMax;
        }

        protected void Update() {
            if (GameMaster.World != null && GameMaster.Hero != null) {
                SetEnergyTimer();
            }
        }

        /// <summary>
        /// The countdown shows only while energy is below the maximum and a HeroEnergy timer
        /// exists, with its remaining seconds formatted as a clock.
        /// </summary>
        private void SetEnergyTimer() {
            if (GameMaster.Hero.Stats.Energy < GameMaster.World.Config.EnergyMax &&
                Timer.HasTimer(TimerType.HeroEnergy)) {
                _energyTimer.gameObject.Activate();
                _energyTimer.text = StringFormatter.Clock(Timer.GetSecondsLeft(TimerType.HeroEnergy));
            } else {
                _energyTimer.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Represents top gem button that brings you to gem store.
        /// </summary>
        public void BuyGems() {
            // Purchases started from this button are tagged with the origin "top_menu"; BuyEnergy
            // below does the same.
            GameMaster.Store.SetBuyOrigin("top_menu");
            GameMaster.Switcher.ShowPremiumShops(QLPremiumShopsBehaviour.PremiumShopTabs.Gems, true);
        }

        public void BuyEnergy() {
            GameMaster.Store.SetBuyOrigin("top_menu");
            PopupManager.Instance.ShowPopup(PopupType.EnergyPopup);
        }

        public void ShowHeroScreen() {
            GameMaster.Switcher.ShowHeroScreen();
        }

        public void ShowConsole() {
            GameMaster.Switcher.ShowConsole();
        }

        public void SetBackgroundColor(Color color) {
            if (_backgroundToColor == null) {
                return;
            }

            _backgroundToColor.color = color;
        }

        public void ShowVipStatusInfo() {
            PopupManager.Instance.ShowPopup(PopupType.Perks, new PerksPopupBehaviour.Config {Type = "vip_status"});
        }
    }
}
