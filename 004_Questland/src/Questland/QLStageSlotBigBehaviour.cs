/*
 * Drives one large stage-slot panel for a battle stage, for both regular and event locations.
 * SetSlot stores a Config and then runs a fixed chain of setup methods that fill texts, stars,
 * skulls, reward icons, boss art, pets and the fight, auto-battle and reset buttons; event
 * locations branch off to their own button and reward setup. Game events re-run SetSlot or single
 * pieces of it, and Update refreshes the auto-battle cooldown text and reset button while that
 * timer runs. Click handlers check the stored state and the hero's currency, spend it, and then
 * hand off to hero activity, popups, screen switching or network requests. The stored _config is
 * the shared state every method reads.
 */
using UnityEngine;
using Tornelia.Questland;
using TMPro;
using UnityEngine.UI;
using Tornelia.Stone;
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;

namespace Questland
{
    /// <summary>
    /// Inherits event delivery from ExtendedMonoBehaviour: the event types passed to ListenToEvents
    /// in Awake are the ones routed into OnGameEvent below.
    /// </summary>
    public class QLStageSlotBigBehaviour : ExtendedMonoBehaviour
    {
        /// <summary>
        /// ShowTutorial only starts the boss-stage tutorial when Stage.StageNumber equals this
        /// value, the difficulty is Normal and the location is an unlocked Ruins location.
        /// </summary>
        private const int TUTORIAL_BOSS_STAGE_NUMBER = 3;
        /// <summary>
        /// Reward icon size used when _dropChanceGo is not assigned. SetExtraReward and
        /// SetupEventLocationRewards pick between this and SMALLER_ICON_SIZE on that one test.
        /// </summary>
        private const int ICON_SIZE = 80;
        private const int SMALLER_ICON_SIZE = 50;
        /// <summary>
        /// The auto-battle reset button is enabled only while more than this many seconds remain.
        /// With 4 seconds left it is enabled; with 3 it is disabled.
        /// </summary>
        private const int MIN_SECONDS_TO_RESET = 3;

        [Header("Stars")]
        [SerializeField] List<Image> _stars;
        /// <summary>
        /// Skull markers toggled by SetSkulls. Index i is active when i is below the numeric value
        /// of the current BattleDifficulty.
        /// </summary>
        [SerializeField] List<GameObject> _skulls;
        [SerializeField] Sprite _imageActiveStar;
        [SerializeField] Sprite _imageInactiveStar;

        [SerializeField] Transform _starWidgetContainer;
        [SerializeField] GameObject _starWidgetPrefab;
        /// <summary>
        /// Repositioned after the skulls are toggled, so the grid lays out only the markers that
        /// are now active.
        /// </summary>
        [SerializeField] QLGrid _skullsGrid;

        [Space(25)]
        [SerializeField] TextMeshProUGUI _txtLocationTitle;
        [SerializeField] TextMeshProUGUI _txtLocationDifficulty;
        [SerializeField] TextMeshProUGUI _txtStageNumber;
        [SerializeField] TextMeshProUGUI _txtStageName;
        [SerializeField] TextMeshProUGUI _txtRewardExpirence;
        [SerializeField] TextMeshProUGUI _txtRewardGold;
        [SerializeField] TextMeshProUGUI _txtRewardCurrencyItem;
        [SerializeField] TextMeshProUGUI _txtBattleCount;
        [SerializeField] TextMeshProUGUI _txtCoolDown;
        [SerializeField] TextMeshProUGUI _txtDailyLimit;
        [SerializeField] TextMeshProUGUI _txtDropChance;
        [SerializeField] QLButtonLoader _buttonBattle;
        [SerializeField] QLButtonLoader _buttonAutoBattle;
        [SerializeField] QLButtonLoader _buttonCapReset;
        [SerializeField] QLButtonLoader _buttonAutoBattleReset;
        [SerializeField] GameObject _mainContent;
        [SerializeField] Image _bossIcon;
        [SerializeField] RectTransform _dropChanceList;
        /// <summary>
        /// Receives the stage number as UserData in SetupTutorialElements, on regular locations
        /// only.
        /// </summary>
        [SerializeField] TutorialElementBehaviour _fightButtonTutorialElement;
        [SerializeField] TutorialElementBehaviour _rewardsAreaTutorialElement;
        [SerializeField] VerticalLayoutGroup _rewardsLayoutGroup;
        [SerializeField] GameObject _rewardsTopLayer;

        [Space]
        [Header("Pets only leave empty if non pet prefab")]
        [SerializeField] QLEquippedPetSlotBehaviour[] _petSlots;

        /// <summary>
        /// Shown only for event stages whose GetPotentialEventRewards result is non-null; it opens
        /// the popup through OnClickShowRewardsPopup.
        /// </summary>
        [SerializeField] GameObject _possibleRewardsButton;
        [SerializeField] GameObject _dropChanceGo;
        [SerializeField] RectTransform _eventRewardsParent;
        /// <summary>
        /// When true, event stages show an empty drop-chance heading instead of the rewards
        /// heading.
        /// </summary>
        [SerializeField] bool _dontSpawnEventRewards;
        /// <summary>
        /// Shown for regular stages. They are hidden for event stages when _smallCurrencies has
        /// entries, and the compact texts are shown instead.
        /// </summary>
        [SerializeField] GameObject[] _bigCurrencyGos;
        [Header("1-exp, 2-gold, 3-eternium")]
        [SerializeField] TextMeshProUGUI[] _smallCurrencies;
        [SerializeField] GameObject _smallCurrenciesParent;

        /// <summary>
        /// Whole-second timer value last drawn by Update. Update rebuilds the cooldown text and
        /// reset button state only when the value changes.
        /// </summary>
        private int _lastTimerSeconds;
        /// <summary>
        /// Cache of reward icons keyed by slot index and filled by GetIcon. Icons are deactivated
        /// between refreshes rather than destroyed, and they can move between _dropChanceList and
        /// _eventRewardsParent.
        /// </summary>
        private Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();
        /// <summary>
        /// Last config accepted by SetSlot. It stays null until the first call with a non-null
        /// Stage, which is why most members test it before use.
        /// </summary>
        private Config _config;
        /// <summary>
        /// Fade-in tween for the boss icon. It is stopped before a new one replaces it, so two
        /// fades never drive the same image.
        /// </summary>
        private TweenBase _bossIconAnim;
        /// <summary>
        /// Created lazily from _starWidgetPrefab on the first ShowStarWidget call and reused
        /// afterwards.
        /// </summary>
        private StarRequirementWidget _starWidget;

        /// <summary>
        /// On event locations only pet changes are acted on, and every other event skips straight
        /// to the base handler. On regular stages, stat, location and auto-battle events rebuild
        /// the whole slot through SetSlot, while block and unblock events only toggle the
        /// auto-battle reset button.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (_config != null && _config.IsEventLocation)
            {
                switch (gameEvent.Type)
                {
                    case GameEventType.PetConfigChanged:
                        SetupPets();
                        break;
                }
            }
            else
            {
                switch (gameEvent.Type)
                {
                    // The Stage test mirrors SetSlot's own guard, so a slot that was never set up
                    // does not log an error on every stat change.
                    case GameEventType.HeroStatsChanged:
                    {
                        if (_config != null && _config.Stage != null)
                        {
                            SetSlot(_config);
                        }
                        break;
                    }
                    case GameEventType.NewBattleLocations:
                    {
                        if (_config != null && _config.Stage != null)
                        {
                            SetSlot(_config);
                        }
                        break;
                    }
                    case GameEventType.AutoBattleActive:
                    {
                        if (_config != null && _config.Stage != null)
                        {
                            SetSlot(_config);
                        }
                        break;
                    }
                    // ResetAutoBattle raises this event itself before its network request. The
                    // reset button therefore stays disabled until the matching UnblockAllButtons
                    // arrives in the request callback.
                    case GameEventType.BlockAllButtons:
                    {
                        BlockResetButton(true);
                        break;
                    }
                    case GameEventType.PetConfigChanged:
                    {
                        SetupPets();
                        break;
                    }
                    case GameEventType.UnblockAllButtons:
                    {
                        // Unblocking does not simply re-enable the button: BlockResetButton
                        // re-checks the timer against MIN_SECONDS_TO_RESET.
                        BlockResetButton(false);
                        break;
                    }
                }
            }

            // Runs after the local handling for every event type, including those neither switch
            // handles.
            base.OnGameEvent(gameEvent);
        }

        protected override void Awake()
        {
            // Subscribes before base.Awake so the base setup already knows which event types this
            // slot wants.
            ListenToEvents(GameEventType.LocalizationChanged,
                GameEventType.AutoBattleActive,
                GameEventType.HeroStatsChanged,
                GameEventType.BlockAllButtons,
                GameEventType.UnblockAllButtons,
                GameEventType.PetConfigChanged);

            base.Awake();
        }

        protected override void OnDisable()
        {
            // Delayed jobs registered with this object as creator are dropped while it is
            // disabled. The call is skipped when the GameMaster instance has not been created.
            if (GameMaster.IsInstanceCreated() && enabled)
            {
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);
            }

            base.OnDisable();
        }

        /// <summary>
        /// Entry point for filling the slot. A null config or a null Stage is logged and leaves the
        /// previous _config and UI unchanged. _config is assigned before the chain because every
        /// setup method reads the field rather than a parameter.
        /// </summary>
        public void SetSlot(Config config)
        {
            if (config == null)
            {
                Log.Message(MessageType.Error, "stage slot config is null");
                return;
            }

            if (config.Stage == null)
            {
                Log.Message(MessageType.Error, "stage is null, locationID: " + config.LocationID);
                return;
            }

            _config = config;

            SetupDailyLimitText();
            // On event locations SetState calls SetupButtonsForEventLocation.
            // SetupAutoButtleButtonCostText and SetupFightButton return early for events, so they
            // do not overwrite those buttons later in the chain.
            SetState();
            // SetExtraReward returns without touching icons on event locations, and
            // SetupEventLocationRewards further down then clears and refills them.
            SetExtraReward();
            SetBossIcon();
            ShowTutorial();
            SetStars();
            SetSkulls();
            // Closes any star widget still open from a previously shown stage.
            HideStarWidget();
            SetupCooldownText();
            SetupAutoButtleButtonCostText();
            SetupDropChance();
            SetupStageNumberText();
            SetupStageNameText();
            SetupLocationDifficultyText();
            SetupLocationTitleText();
            SetupRewardTexts();
            SetupTextBattleCount();
            SetupTutorialElements();
            SetupFightButton();
            SetupButtonCapReset();
            SetupEventLocationRewards();
            SetupPets();
            SetupPotentialEventRewardsButton();
            SetupDropChanceGameObject();
        }

        /// <summary>
        /// The label's visibility is driven by SetState. Here it gets the daily-limit text on
        /// regular stages and is blanked on event stages.
        /// </summary>
        private void SetupDailyLimitText()
        {
            if (_config != null && _config.IsEventLocation)
            {
                _txtDailyLimit.text = string.Empty;
            }
            else
            {
                _txtDailyLimit.text = Lexicon.Get(LexiconTags.I_DAILY_LIMIT_REACHED);
            }
        }

        /// <summary>
        /// The price comes from the same world-config lookup by location, stage number and
        /// difficulty that ResetBattleCap uses to check and spend. With no stage the label is shown
        /// without a price.
        /// </summary>
        private void SetupButtonCapReset()
        {
            if (_buttonCapReset == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null)
            {
                _buttonCapReset.UpdateContent(Lexicon.GetByTextTag("B_RESET"), null, QLTextIconType.Unknown);
                return;
            }

            _buttonCapReset.UpdateContent(Lexicon.GetByTextTag("B_RESET"), GameMaster.World.Config.GetBattleStageCapResetPrice(_config.LocationID,
                _config.Stage.StageNumber, _config.Difficulty), QLTextIconType.Gems);
        }

        private void SetupFightButton()
        {
            if (_config != null && _config.IsEventLocation)
            {
                return; //not needed, will be overriden by SetupButtonsForEventLocation();
            }

            if (_buttonBattle == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null)
            {
                _buttonBattle.IsEnabled = false;
                return;
            }

            // The content type is set first so that UpdateContent fills a title, icon and price
            // layout. The price is the energy cost for the current difficulty.
            _buttonBattle.SetContentType(QLButtonContentType.TitleIconPrice);
            _buttonBattle.UpdateContent(Lexicon.GetByTextTag("B_FIGHT"), _config.Stage.GetBattleCost(_config.Difficulty), QLTextIconType.Energy);
        }

        private void SetupTutorialElements()
        {
            if (_fightButtonTutorialElement == null || _rewardsAreaTutorialElement == null ||
                _config == null || _config.Stage == null || _config.IsEventLocation)
            {
                return;
            }

            _fightButtonTutorialElement.UserData = _config.Stage.StageNumber;
            _rewardsAreaTutorialElement.UserData = _config.Stage.StageNumber;
        }

        /// <summary>
        /// Regular stages show the localized label with today's wins and the daily limit. For
        /// example, two wins against a limit of five gives ": 2/5" after the label.
        /// </summary>
        private void SetupTextBattleCount()
        {
            if (_txtBattleCount == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null || _config.IsEventLocation)
            {
                _txtBattleCount.text = string.Empty;
                return;
            }

            _txtBattleCount.text = Lexicon.GetByTextTag("I_BATTLE_COUNT") + ": " +
                                   _config.Stage.GetDailyWonBattles(_config.Difficulty) + "/" + _config.Stage.DailyLimit;
        }

        /// <summary>
        /// Reads all four reward values up front and then picks one of two layouts. Event stages
        /// with compact texts get single-line values. Everything else gets the big texts, each
        /// followed by a size-14 localized caption on a new line.
        /// </summary>
        private void SetupRewardTexts()
        {
            if (_config == null || _config.Stage == null)
            {
                return;
            }

            var expReward = _config.Stage.GetRewardHeroExp(_config.Difficulty);
            var goldRewardMin = _config.Stage.GetMinGoldReward(_config.Difficulty);
            var goldRewardMax = _config.Stage.GetMaxGoldReward(_config.Difficulty);
            var upgradeCurrency = _config.Stage.GetItemUpgradeCurrency(_config.Difficulty);

            if (_config.IsEventLocation && _smallCurrencies != null &&
                _smallCurrencies.Length > 0)
            {
                for (int i = 0, length = _bigCurrencyGos.Length; i < length; i++)
                {
                    var go = _bigCurrencyGos[i];
                    go.Deactivate();
                }

                _smallCurrenciesParent.Activate();
                // Example: exp 120, gold 30 to 45 and currency 2 produce "+120", "+30-45" and
                // "+2".
                _smallCurrencies[0].text = string.Format("+{0}", expReward);
                _smallCurrencies[1].text = string.Format("+{0}-{1}", goldRewardMin, goldRewardMax);
                _smallCurrencies[2].text = string.Format("+{0}", upgradeCurrency);
            }
            else
            {
                if (_bigCurrencyGos != null)
                {
                    for (int i = 0, length = _bigCurrencyGos.Length; i < length; i++)
                    {
                        var go = _bigCurrencyGos[i];
                        go.Activate();
                    }
                }

                if (_smallCurrenciesParent != null)
                {
                    _smallCurrenciesParent.Deactivate();
                }

                _txtRewardExpirence.text = "+" + expReward + "\n" +
                                           "<size=14>" + Lexicon.GetByTextTag("T_EXPIRENCE") + "</size>";
                _txtRewardGold.text = "+" + goldRewardMin + "-" + goldRewardMax + "\n" +
                                      "<size=14>" + Lexicon.GetByTextTag("T_GOLD") + "</size>";
                _txtRewardCurrencyItem.text = "x" + upgradeCurrency + "\n" +
                                              "<size=14>" + Lexicon.GetByTextTag("T_ITEM_UPGRADE_CURRENCY") + "</size>";

                // The top reward row is hidden only when exp, minimum gold and upgrade currency
                // are all zero; the maximum gold is not part of the test. The layout input is
                // recalculated so the vertical group reflects the change.
                if (_rewardsTopLayer != null && _rewardsLayoutGroup != null)
                {
                    _rewardsTopLayer.SetActive(expReward != 0 || goldRewardMin != 0 || upgradeCurrency != 0);
                    _rewardsLayoutGroup.CalculateLayoutInputVertical();
                }
            }
        }

        private void SetupLocationTitleText()
        {
            if (_txtLocationTitle == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null)
            {
                _txtLocationTitle.text = string.Empty;
                return;
            }

            // The title is the stage's location name in upper case, or empty when there is no
            // location or no name.
            var location = _config.Stage.GetBattleLocation();
            if (location == null || string.IsNullOrEmpty(location.Name))
            {
                _txtLocationTitle.text = string.Empty;
                return;
            }

            _txtLocationTitle.text = location.Name.ToUpper();
        }

        private void SetupLocationDifficultyText()
        {
            if (_txtLocationDifficulty == null)
            {
                return;
            }

            if (_config == null)
            {
                return;
            }

            // The difficulty label comes from Lexicon.GetDifficulty and is upper-cased. When
            // _config is null the label is left as it was.
            _txtLocationDifficulty.text = Lexicon.GetDifficulty(_config.Difficulty).ToUpper();
        }

        private void SetupStageNameText()
        {
            if (_txtStageName == null || _config == null || _config.Stage == null)
            {
                return;
            }

            _txtStageName.text = _config.Stage.Name != null ? _config.Stage.Name.ToUpper() : string.Empty;
        }

        private void SetupStageNumberText()
        {
            if (_txtStageNumber == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null)
            {
                _txtStageNumber.text = string.Empty;
                return;
            }

            // The stage number is passed through StringFormatter.ToRoman and placed after the
            // localized stage word, separated by one space.
            _txtStageNumber.text = string.Format("{0} {1}", Lexicon.GetByTextTag("T_STAGE"), (StringFormatter.ToRoman(_config.Stage.StageNumber)));
        }

        /// <summary>
        /// Event stages keep the label's object state and only swap its text. Regular stages show
        /// the label only for boss stages at the current difficulty, and hide it outright when
        /// there is no stage.
        /// </summary>
        private void SetupDropChance()
        {
            if (_txtDropChance == null)
            {
                return;
            }

            if (_config != null && _config.IsEventLocation)
            {
                if (_dontSpawnEventRewards)
                {
                    _txtDropChance.text = string.Empty;
                }
                else
                {
                    _txtDropChance.text = Lexicon.GetByTextTag("T_REWARDS");
                }
            }
            else
            {
                if (_config == null || _config.Stage == null)
                {
                    _txtDropChance.gameObject.Deactivate();
                    return;
                }

                var isBoss = _config.Stage.IsBoss(_config.Difficulty);
                _txtDropChance.gameObject.ChangeActive(isBoss);
                if (isBoss)
                {
                    _txtDropChance.text = Lexicon.GetByTextTag("T_DROP_CHANCE");
                }
            }
        }

        /// <summary>
        /// The auto-battle button shows the remaining auto-battle count and the energy price. With
        /// no stage it falls back to a plain disabled "auto" label.
        /// </summary>
        private void SetupAutoButtleButtonCostText()
        {
            if (_config != null && _config.IsEventLocation)
            {
                return; //not needed, will be overriden by SetupButtonsForEventLocation();
            }

            if (_buttonAutoBattle == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null)
            {
                _buttonAutoBattle.SetContentType(QLButtonContentType.Normal);
                _buttonAutoBattle.UpdateContent(Lexicon.GetByTextTag("B_AUTO"));
                _buttonAutoBattle.IsEnabled = false;
                return;
            }

            // The format inserts " x" after a space, so the label reads with a double space. For
            // example, seven battles left gives "<auto>  x7".
            var autoBattlesLeft = string.Format("{0} {1}{2}", Lexicon.GetByTextTag("B_AUTO"), " x", _config.Stage.GetAutoBattlesLeft(_config.Difficulty));
            var energyCostBattle = _config.Stage.GetEnergyCostAutoBattle(_config.Difficulty);

            _buttonAutoBattle.SetContentType(QLButtonContentType.TitleIconPrice);
            _buttonAutoBattle.UpdateContent(autoBattlesLeft, energyCostBattle, QLTextIconType.Energy);
        }

        /// <summary>
        /// Shows the cooldown only while an AutoBattle timer exists and the stage is not an event.
        /// The seconds left are formatted by StringFormatter.TimeWithSymbols behind a sprite tag;
        /// Update keeps this text current afterwards.
        /// </summary>
        private void SetupCooldownText()
        {
            if (_txtCoolDown == null)
            {
                return;
            }

            var hasTimer = Timer.HasTimer(TimerType.AutoBattle);
            if (!hasTimer || (_config != null && _config.IsEventLocation))
            {
                _txtCoolDown.gameObject.ChangeActive(false);
                return;
            }
            else
            {
                _txtCoolDown.gameObject.ChangeActive(true);
                var time = StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(TimerType.AutoBattle));
                _txtCoolDown.text = Lexicon.GetByTextTag("I_COOLDOWN") + "<sprite=\"text_icons\" name=\"text_icons_8\" color=#000000>" + time;
            }
        }

        /// <summary>
        /// Starts the boss-stage tutorial only when every check passes: Normal difficulty, a
        /// regular, unlocked Ruins location, and the tutorial stage number. The next stage must
        /// exist and not yet be unlocked on Normal, the stage must be a boss, the slot must be
        /// horizontally on screen, and the tutorial must not already be completed. Any failed check
        /// returns silently.
        /// </summary>
        private void ShowTutorial()
        {
            if (_config == null || _config.Stage == null || _config.IsEventLocation || _config.Difficulty != BattleDifficulty.Normal)
            {
                return;
            }
            var location = _config.Stage.GetBattleLocation();
            if (location == null ||
                !location.Unlocked ||
                location.Type != Tornelia.Questland.Battle.BattleLocationType.Ruins)
            {
                return;
            }

            if (_config.Stage.StageNumber != TUTORIAL_BOSS_STAGE_NUMBER)
            {
                return;
            }

            var nextStageNumber = _config.Stage.StageNumber + 1;
            var nextStage = GameMaster.World.BattleLocations.GetStageByLocationAndNumber(_config.LocationID,
                nextStageNumber);

            if (nextStage == null)
            {
                return;
            }

            // An already unlocked next stage means the boss stage has been passed, so there is
            // nothing left to teach.
            var alreadyCompletedNextStage = nextStage.IsUnlocked(BattleDifficulty.Normal, false);
            if (alreadyCompletedNextStage)
            {
                return;
            }

            var haveBossOnNormalDifficulty = _config.Stage.IsBoss(BattleDifficulty.Normal);
            // Without a main camera the position is zero. The x > 0 test then fails and the
            // tutorial is not started.
            var positionOnScreen = Camera.main == null
                ? Vector3.zero
                : Camera.main.WorldToScreenPoint(transform.position);

            var slotWithinScreenBounds = (positionOnScreen.x > 0 && positionOnScreen.x <= Screen.width);
            var tutorialCompleted = QLTutorialManager.IsTutorialCompleted(TutorialType.BossStage);
            if (!haveBossOnNormalDifficulty || !slotWithinScreenBounds || tutorialCompleted)
            {
                return;
            }

            QLTutorialManager.Instance.StartTutorial(TutorialType.BossStage);
        }

        /// <summary>
        /// Hides the icon unless the stage is a boss at a known difficulty on a regular location.
        /// Otherwise it starts an asynchronous sprite load and prepares a 0.2 second ease-in fade
        /// from alpha 0 to 1.
        /// </summary>
        private void SetBossIcon()
        {
            if (_bossIcon == null)
            {
                return;
            }

            if (_config == null || _config.Stage == null || _config.IsEventLocation || _config.Difficulty == BattleDifficulty.Unknown)
            {
                _bossIcon.gameObject.Deactivate();
                return;
            }

            var isBoss = _config.Stage.IsBoss(_config.Difficulty);
            if (!isBoss)
            {
                _bossIcon.gameObject.Deactivate();
                return;
            }

            if (_bossIconAnim != null)
            {
                _bossIconAnim.Stop();
            }

            // Alpha is reset before the load, so an old sprite left on the image is not seen at
            // full opacity while the new one loads.
            _bossIcon.SetAlpha(0);
            _bossIconAnim = new TweenImageAlpha(_bossIcon, 0, 1)
            {
                Easing = TweenEasing.CreateSimple(EasingType.EaseIn, 1f),
                Time = 0.2f,
            };

            ResourceLoader.LoadStageIcon(_config.Stage.Image, _config.LocationID, (sprite, locationID, fromCache) =>
            {
                // The callback may arrive after this slot is destroyed or reassigned. Unity's
                // overloaded null test catches destruction, and the location check drops sprites
                // requested for a stage this slot no longer shows.
                if (this == null || gameObject == null || gameObject.Destroyed() || _config.LocationID != locationID)
                {
                    return;
                }
                _bossIcon.sprite = sprite;
                _bossIcon.gameObject.SetActive(_bossIcon.sprite != null);
                // Sprites served from cache appear at full alpha at once; freshly loaded ones fade
                // in through the prepared tween.
                if (fromCache)
                {
                    _bossIcon.SetAlpha(1);
                }
                else
                {
                    _bossIconAnim.Play();
                }
            });

            // Sets visibility from whatever sprite is on the image right after the load call,
            // which also covers a callback that ran before the call returned.
            _bossIcon.gameObject.SetActive(_bossIcon.sprite != null);
        }

        /// <summary>
        /// Regular stages show at most one extra-item icon, in cache slot 0 under _dropChanceList.
        /// All cached icons are hidden first, so icons left over from an event stage do not stay
        /// visible.
        /// </summary>
        private void SetExtraReward()
        {
            if (_config == null)
            {
                DisableAllRewardIcons();
                return;
            }

            if (_config.IsEventLocation)
            {
                return;
            }

            DisableAllRewardIcons();

            // No Stage check is made here; SetSlot only stores configs whose Stage is non-null.
            var item = _config.Stage.GetExtraItem(_config.Difficulty);
            if (item == null)
            {
                return;
            }

            var qlItemIcon = GetIcon(0);
            qlItemIcon.gameObject.Activate();
            // The icon is stripped down to the item picture by removing the enhance, price,
            // selected, frame, level, new and stats elements.
            qlItemIcon.Set(new QLItemIcon.Config()
            {
                Item = item,
                IconSize = _dropChanceGo == null ? ICON_SIZE : SMALLER_ICON_SIZE, // if no event drop chance label then use default size
                ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats,
            });
        }

        /// <summary>
        /// Returns the cached icon for index i, moving it under rect when one is given or under
        /// _dropChanceList otherwise. Otherwise it creates a new icon there and caches it. Regular
        /// and event rewards share indices, so index 0 can move between the two parents across
        /// refreshes.
        /// </summary>
        private QLItemIcon GetIcon(int i, RectTransform rect = null)
        {
            QLItemIcon qlItemIcon;
            if (_spawnedIcons.TryGetValue(i, out qlItemIcon))
            {
                if (rect != null && qlItemIcon.transform.parent != rect)
                {
                    qlItemIcon.transform.SetParent(rect);
                }
                else if (rect == null && qlItemIcon.transform.parent != _dropChanceList)
                {
                    qlItemIcon.transform.SetParent(_dropChanceList);
                }
                return qlItemIcon;
            }

            var targetRect = rect == null ? _dropChanceList : rect;
            qlItemIcon = ResourceLoader.CreateIcon(targetRect);
            _spawnedIcons[i] = qlItemIcon;
            return qlItemIcon;
        }

        /// <summary>
        /// Deactivates every cached icon. Nothing is destroyed, so GetIcon can reuse them.
        /// </summary>
        private void DisableAllRewardIcons()
        {
            foreach (var keyValuePair in _spawnedIcons.Each())
            {
                keyValuePair.Value.gameObject.Deactivate();
            }
        }

        /// <summary>
        /// Decides whether regular auto-battle is allowed. The order of checks fixes which alert
        /// the player sees first: three stars, then at least one win, then the running timer
        /// (silent), then the VIP use limit, then the stage's daily limit, and last the hero level
        /// and Done state. Alerts appear only when showAlerts is true. A missing VIP status returns
        /// false without any alert.
        /// </summary>
        private bool IsAutoBattleActive(bool showAlerts, bool validateResetTimer = false)
        {
            var vipStatus = GameMaster.Hero.Activity.VipStatus();
            if (vipStatus == null)
            {
                return false;
            }

            var autoBattleLimit = vipStatus.GetCurrentValueAsInt("battle_x10_uses");
            // Example: with a VIP value of 10 and 10 auto-battles already used,
            // hasReachedAutoBattleLimit is true. A stage with three stars and one win then returns
            // false with the daily auto-battle alert.
            var heroIsHighEnoughToUseAutoBattle =
                GameMaster.World.Hero.Data.Level >= GameMaster.World.Config.AutoBattleX10EnableLevel;
            var hasReachedAutoBattleLimit = GameMaster.Hero.Stats.BattleX10Used >= autoBattleLimit;
            var hasReachedDailyLimitAlready =
                _config.Stage.GetDailyWonBattles(_config.Difficulty) >= _config.Stage.DailyLimit;
            var atLeastOneWinInStage = _config.Stage.GetBattlesWon(_config.Difficulty) > 0;
            var hasMaxStarCount = _config.Stage.GetOwnedStars(_config.Difficulty) == 3; // 3 = max
            if (!hasMaxStarCount)
            {
                if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert("I_REQUIRED_ATLEAST_THREE_STARS_TO_USE_AUTOBATTLE");
                }
                return false;
            }

            if (!atLeastOneWinInStage)
            {
                if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_REQUIRED_ATLEAST_ONE_WIN_TO_USE_AUTOBATTLE);
                }
                return false;
            }

            // ResetAutoBattle passes validateResetTimer as true, so a running cooldown does not
            // block the reset itself. The other callers treat the cooldown as unavailable.
            if (Timer.HasTimer(TimerType.AutoBattle) && !validateResetTimer)
            {
                return false;
            }

            if (hasReachedAutoBattleLimit)
            {
                if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_AUTOBATTLE_DAILY_WIN_LIMIT_REACHED);
                }
                return false;
            }

            if (hasReachedDailyLimitAlready)
            {
                if (showAlerts)
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_STAGE_DAILY_WIN_LIMIT_REACHED);
                }
                return false;
            }

            // A hero at or above the required level still gets false, with no alert, unless the
            // stage state at this difficulty is Done. Only a hero below the level gets the level
            // alert.
            if (heroIsHighEnoughToUseAutoBattle && _config != null && _config.Stage != null)
            {
                var state = _config.Stage.GetState(_config.Difficulty);
                return state == StageSlotState.Done;
            }

            if (showAlerts)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_REQUIRED_HERO_LEVEL, GameMaster.World.Config.AutoBattleX10EnableLevel);
            }
            return false;
        }

        /// <summary>
        /// The Unity null test returns early for a destroyed slot that still receives the event.
        /// Otherwise the reset button is enabled only when not blocked and the AutoBattle timer has
        /// more than MIN_SECONDS_TO_RESET seconds left.
        /// </summary>
        private void BlockResetButton(bool block)
        {
            if (this == null || this.Destroyed())
            {
                return;
            }
            _buttonAutoBattleReset.IsEnabled =
                !block && Timer.HasTimer(TimerType.AutoBattle) && Timer.GetSecondsLeft(TimerType.AutoBattle) > MIN_SECONDS_TO_RESET;
        }

        /// <summary>
        /// Sets button visibility and enabled state for regular stages and hands event stages to
        /// SetupButtonsForEventLocation. Reaching the daily win limit swaps the fight button for
        /// the cap-reset button and the limit text. A Blocked stage hides the main content.
        /// </summary>
        private void SetState()
        {
            if (_config == null || _config.Stage == null)
            {
                return;
            }

            if (_config.IsEventLocation)
            {
                SetupButtonsForEventLocation();
                return;
            }

            var hasReachedDailyLimitAlready = _config.Stage.GetDailyWonBattles(_config.Difficulty) >= _config.Stage.DailyLimit;
            var vipStatus = GameMaster.Hero.Activity.VipStatus();
            // True when the VIP reset allowance is not above the resets already done. With no VIP
            // status the allowance counts as 0, which makes this true.
            var hasResetsLeft = (vipStatus == null ? 0 : vipStatus.GetCurrentValueAsInt("stage_battlecount_resets")) <= _config.Stage.GetDailyLimitResetsDone(_config.Difficulty);
            var atLeastOneWinInStage = _config.Stage.GetBattlesWon(_config.Difficulty) > 0;
            var isAutoBattleLoading = Timer.HasTimer(TimerType.AutoBattle);

            _buttonAutoBattle.IsEnabled = IsAutoBattleActive(false);
            _buttonBattle.IsEnabled = _config.Stage.IsBattleActive(_config.Difficulty);
            // Example: an allowance of 2 with 1 reset done gives hasResetsLeft false, so at the
            // limit the button is enabled. With 2 done it stays visible but disabled.
            _buttonCapReset.IsEnabled = hasReachedDailyLimitAlready && !hasResetsLeft;
            _buttonCapReset.gameObject.SetActive(hasReachedDailyLimitAlready);
            _txtDailyLimit.gameObject.SetActive(hasReachedDailyLimitAlready);
            _buttonBattle.gameObject.SetActive(!hasReachedDailyLimitAlready);

            var state = _config.Stage.GetState(_config.Difficulty);
            _mainContent.gameObject.SetActive(!(state == StageSlotState.Blocked));

            // The reset and auto-battle buttons take turns in one spot. Reset shows while the
            // AutoBattle timer runs on a stage with at least one win, and auto-battle shows in
            // every other case.
            _buttonAutoBattleReset.gameObject.SetActive(isAutoBattleLoading && atLeastOneWinInStage);
            _buttonAutoBattle.gameObject.SetActive(!isAutoBattleLoading || !atLeastOneWinInStage);
            _buttonAutoBattleReset.IsEnabled = _buttonAutoBattleReset.gameObject.activeSelf &&
                isAutoBattleLoading && Timer.GetSecondsLeft(TimerType.AutoBattle) > MIN_SECONDS_TO_RESET;
        }

        /// <summary>
        /// Example: two owned stars with three star images shows two active stars and one inactive
        /// star.
        /// </summary>
        private void SetStars()
        {
            int count = _config.Stage.GetOwnedStars(_config.Difficulty);
            for (int i = 0; i < _stars.Count; i++)
            {
                _stars[i].sprite = (i < count) ? _imageActiveStar : _imageInactiveStar;
            }
        }

        /// <summary>
        /// The numeric value of the difficulty sets how many leading skulls are active. A value of
        /// 2 shows indices 0 and 1 and hides the rest.
        /// </summary>
        private void SetSkulls()
        {
            var difficulty = (int)_config.Difficulty;
            for (var i = 0; i < _stars.Count; i++)
            {
                _skulls[i].SetActive((i < difficulty));
            }
            _skullsGrid.Reposition(false);
        }

        /// <summary>
        /// Runs every frame on regular stages while the AutoBattle timer exists. The reset price is
        /// refreshed each frame. The enabled state and cooldown text are rebuilt only when the
        /// whole-second value differs from _lastTimerSeconds.
        /// </summary>
        protected void Update()
        {
            if (_config != null && _config.IsEventLocation)
            {
                return;
            }

            if (Timer.HasTimer(TimerType.AutoBattle) && _config != null && _config.Stage != null)
            {
                var seconds = Timer.GetSecondsLeft(TimerType.AutoBattle);
                _txtCoolDown.gameObject.SetActive(true);
                _buttonAutoBattleReset.UpdateContent(Lexicon.Get(LexiconTags.B_RESET), _config.Stage.GetAutoBattleResetPrice(), QLTextIconType.Gems);

                if (seconds != _lastTimerSeconds)
                {
                    _buttonAutoBattleReset.IsEnabled = seconds > MIN_SECONDS_TO_RESET;
                    _lastTimerSeconds = seconds;

                    if (_txtCoolDown.gameObject.activeSelf)
                    {
                        _txtCoolDown.text = Lexicon.Get(LexiconTags.I_COOLDOWN) + "<sprite=\"text_icons\" name=\"text_icons_8\" color=#000000>" + StringFormatter.TimeWithSymbols(seconds);
                    }
                }
            }
        }

        /// <summary>
        /// Pays to clear the auto-battle cooldown. It validates with alerts while letting the
        /// running timer pass, then checks gems and raises BlockAllButtons, which disables the
        /// reset button through OnGameEvent. It spends the price on the client and sends the reset
        /// request; the request callback raises UnblockAllButtons.
        /// </summary>
        public void ResetAutoBattle()
        {
            if (_config != null && _config.IsEventLocation)
            {
                return;
            }

            if (!IsAutoBattleActive(true, true))
            {
                return;
            }
            var resetPrice = _config.Stage.GetAutoBattleResetPrice();
            // The price goes in the second Currency argument. The "autobattle_reset" string is
            // passed through to HasEnoughMoney as its last argument.
            if (!HeroActivity.HasEnoughMoney(new Currency(0, resetPrice), null, null, "autobattle_reset"))
            {
                return;
            }

            GameMaster.Events.Rise(GameEventType.BlockAllButtons);

            GameMaster.Hero.Stats.SpendPremium(resetPrice);
            
            GameMaster.Network.SendRequest<AutoBattleResetRequest>(new AutoBattleResetRequest(), request =>
            {
                GameMaster.Events.Rise(GameEventType.UnblockAllButtons);
            });
        }

        /// <summary>
        /// Buys back the daily win cap for this stage, and does nothing unless the limit has been
        /// reached. The price is looked up again for the funds check and for the spend, and is
        /// spent on the client before the request is sent.
        /// </summary>
        public void ResetBattleCap()
        {
            if (_config == null)
            {
                return;
            }

            if (_config.IsEventLocation)
            {
                return;
            }

            var hasReachedDailyLimitAlready = _config.Stage.GetDailyWonBattles(_config.Difficulty) >= _config.Stage.DailyLimit;
            if (!hasReachedDailyLimitAlready)
            {
                return;
            }

            if (!HeroActivity.HasEnoughMoney(
                new Currency(0, GameMaster.World.Config.GetBattleStageCapResetPrice(_config.LocationID,
                    _config.Stage.StageNumber, _config.Difficulty)), null, null, "reset_battle_cap"))
            {
                return;
            }

            GameMaster.Hero.Stats.SpendPremium(GameMaster.World.Config.GetBattleStageCapResetPrice(_config.LocationID,
                _config.Stage.StageNumber, _config.Difficulty));

            // Nothing in this method re-enables the button. It stays disabled until SetState runs
            // again through SetSlot.
            _buttonCapReset.IsEnabled = false;
            GameMaster.Network.SendRequest<BattleBuyStageRequest>(new BattleBuyStageRequest(_config.LocationID, _config.Stage.StageNumber, _config.Difficulty));
        }

        /// <summary>
        /// Regular battles need enough energy and no scheduled maintenance. Both battle buttons are
        /// disabled before CheckBeforeBattle; when that returns false they stay disabled until the
        /// next SetState.
        /// </summary>
        public void StartBattle()
        {
            if (_config == null)
            {
                return;
            }

            if (_config.IsEventLocation)
            {
                StartEventBattle();
                return;
            }

            if (!GameMaster.Hero.Stats.HasEnoughEnergy(_config.Stage.GetBattleCost(_config.Difficulty)))
            {
                return;
            }

            if (HeroActivity.IsMaintenanceScheduled())
            {
                return;
            }

            _buttonBattle.IsEnabled = false;
            _buttonAutoBattle.IsEnabled = false;
            var canStart = HeroActivity.CheckBeforeBattle(_config.LocationID, _config.Stage.StageNumber, _config.Difficulty, false, null);
            if (canStart)
            {
                PopupManager.Instance.HidePopup(PopupType.BattleStageInfo);
                PopupManager.Instance.HidePopup(PopupType.BattleStages);

                // Stores the stage, mode and difficulty to fight, then switches to the quest
                // battle screen.
                GameMaster.Hero.Activity.ScheduledBattle = new HeroActivity.ScheduledBattleInfo()
                {
                    LocationID = _config.LocationID,
                    StageNumber = _config.Stage.StageNumber,
                    Mode = BattleMode.Normal,
                    Difficulty = _config.Difficulty,
                };

                GameMaster.Switcher.ShowQuestBattleScreen();
            }
        }

        /// <summary>
        /// Runs the auto-battle checks only for their alerts, to explain a disabled button; the
        /// result is discarded.
        /// </summary>
        public void OnClickAutoBattleHover()
        {
            if (_config != null && _config.IsEventLocation)
            {
                return;
            }

            IsAutoBattleActive(true);
        }

        /// <summary>
        /// Regular auto-battle first passes IsAutoBattleActive with alerts and the energy check. It
        /// then disables both buttons, blocks input in the Loading group and starts the auto-battle
        /// with the event flag false. The BattleStageInfo popup's parameters are replaced with this
        /// stage's location, number and difficulty.
        /// </summary>
        public void StartAutoBattle()
        {
            if (_config == null)
            {
                return;
            }

            if (_config.IsEventLocation)
            {
                StartAutoEventBattle();
                return;
            }

            if (!IsAutoBattleActive(true))
            {
                return;
            }

            if (!GameMaster.Hero.Stats.HasEnoughEnergy(_config.Stage.GetEnergyCostAutoBattle(_config.Difficulty)))
            {
                return;
            }

            _buttonBattle.IsEnabled = false;
            _buttonAutoBattle.IsEnabled = false;

            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Hero.Activity.StartNewAutoBattle(_config.LocationID, _config.Stage.StageNumber, _config.Difficulty, false);

            var config = new QLStageListInfoPopup.Config()
            {
                LocationID = _config.LocationID,
                StageNumber = _config.Stage.StageNumber,
                Difficulty = _config.Difficulty,
            };

            PopupManager.Instance.OverridePopupParam(PopupType.BattleStageInfo, config);
        }

        public void Close()
        {
            PopupManager.Instance.HidePopup(PopupType.BattleStageInfo);
        }

        /// <summary>
        /// Reads _config.Stage directly, so it relies on SetSlot having stored a config first.
        /// </summary>
        public int GetStageNumber()
        {
            return _config.Stage.StageNumber;
        }

        #region star widget
        /// <summary>
        /// The widget is cloned under _starWidgetContainer on first use and reset to unit scale at
        /// the local origin. A prefab without StarRequirementWidget leaves _starWidget null, which
        /// logs a warning and skips Show.
        /// </summary>
        public void ShowStarWidget()
        {
            if (_starWidget == null)
            {
                var clone = Instantiate(_starWidgetPrefab, _starWidgetContainer) as GameObject;
                if (clone != null)
                {
                    _starWidget = clone.GetComponent<StarRequirementWidget>();
                    _starWidget.transform.localScale = Vector3.one;
                    _starWidget.transform.localPosition = Vector3.zero;
                }
            }

            if (_starWidget == null)
            {
                GLog.Warning("Star widget after instantiate is still null");
                return;
            }
            _starWidget.Show(_config.Stage, _config.Difficulty);
        }

        public void HideStarWidget()
        {
            if (_starWidget == null)
            {
                return;
            }
            _starWidget.Hide();
        }
        #endregion

        #region Event Stage

        /// <summary>
        /// Each invalid field logs its own error: null config, null stage, a location ID of 0 or
        /// below, or Unknown difficulty. Buttons and popups change only when
        /// GameMaster.Switcher.StartEventBattle returns true.
        /// </summary>
        void StartEventBattle()
        {
            if (_config == null)
            {
                GLog.Error("Cannot start event battle config is null");
                return;
            }
            if (_config.Stage == null)
            {
                GLog.Error("Cannot start event battle stage is null in config");
                return;
            }
            if (_config.LocationID <= 0)
            {
                GLog.Error("Cannot start event battle location id is <= 0");
                return;
            }
            if (_config.Difficulty == BattleDifficulty.Unknown)
            {
                GLog.Error("Cannot start event battle difficulty is Unknown");
                return;
            }

            if (GameMaster.Switcher.StartEventBattle(_config.LocationID, _config.Stage, _config.Difficulty))
            {
                _buttonBattle.IsEnabled = false;
                _buttonAutoBattle.IsEnabled = false;
                PopupManager.Instance.HidePopup(PopupType.BattleStageInfo);
                PopupManager.Instance.HidePopup(PopupType.BattleStages);
            }
        }

        /// <summary>
        /// After the same field checks as StartEventBattle, it needs at least one auto ticket,
        /// battle tickets covering the stage cost and three owned stars, with an alert for each
        /// failure. Example: a cost of 2 with 1 battle ticket shows the tickets alert.
        /// </summary>
        void StartAutoEventBattle()
        {
            if (_config == null)
            {
                GLog.Error("Cannot start AUTO event battle config is null");
                return;
            }
            if (_config.Stage == null)
            {
                GLog.Error("Cannot start AUTOevent battle stage is null in config");
                return;
            }
            if (_config.LocationID <= 0)
            {
                GLog.Error("Cannot start AUTO event battle location id is <= 0");
                return;
            }
            if (_config.Difficulty == BattleDifficulty.Unknown)
            {
                GLog.Error("Cannot start Auto event battle difficulty is Unknown");
                return;
            }
            var autoTickets = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapAutoBattleTickets);
            if (autoTickets <= 0)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_NOT_ENOUGH_EVENT_BATTLE_AUTO_TICKETS");
                return;
            }
            var tickets = GameMaster.World.Items.ItemAmount(GameMaster.World.Config.BattleEventMapTickets);
            if (tickets < _config.Stage.GetBattleCost(_config.Difficulty))
            {
                AlertManager.Instance.ShowAlert("I_ALERT_NOT_ENOUGH_EVENT_BATTLE_TICKETS");
                return;
            }
            if (_config.Stage.GetOwnedStars(_config.Difficulty) < 3)
            {
                AlertManager.Instance.ShowAlert("I_ALERT_EVENT_BATTLE_AUTO_COMPLETE_3_STARS_FIRST");
                return;
            }

            _buttonBattle.IsEnabled = false;
            _buttonAutoBattle.IsEnabled = false;

            // Input stays blocked in the Loading group from here on; the auto-battle is then
            // started with the event flag true.
            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Hero.Activity.StartNewAutoBattle(_config.LocationID, _config.Stage.StageNumber, _config.Difficulty, true);

            var config = new QLStageListInfoPopup.Config()
            {
                LocationID = _config.LocationID,
                StageNumber = _config.Stage.StageNumber,
                Difficulty = _config.Difficulty,
                IsEvent = _config.IsEventLocation
            };

            PopupManager.Instance.OverridePopupParam(PopupType.BattleStageInfo, config);
        }

        /// <summary>
        /// Hides both reset buttons and shows fight and auto-battle with event prices: the stage
        /// cost in event energy, plus 1 auto currency on the auto button. Both are enabled without
        /// checks here, because StartAutoEventBattle makes its checks on click.
        /// </summary>
        void SetupButtonsForEventLocation()
        {
            if (_config == null || !_config.IsEventLocation)
            {
                return;
            }
            
            _buttonCapReset.gameObject.Deactivate();
            _buttonAutoBattleReset.gameObject.Deactivate();

            if (_config.Stage == null)
            {
                _buttonAutoBattle.IsEnabled = false;
                _buttonBattle.IsEnabled = false;
                _buttonBattle.UpdateContent(Lexicon.GetByTextTag("B_FIGHT"), 0, QLTextIconType.BattleEventEnergy);
                return;
            }

            var cost = _config.Stage.GetBattleCost(_config.Difficulty);

            _buttonAutoBattle.gameObject.Activate();
            _buttonAutoBattle.SetContentType(QLButtonContentType.TitleIconPriceIconPrice);
            _buttonAutoBattle.UpdateContent(Lexicon.GetByTextTag("B_AUTO"), cost, QLTextIconType.BattleEventEnergy, 1, QLTextIconType.BattleEventAutoCurrency);
            _buttonAutoBattle.IsEnabled = true;

            _buttonBattle.gameObject.Activate();
            _buttonBattle.SetContentType(QLButtonContentType.TitleIconPrice);
            _buttonBattle.UpdateContent(Lexicon.GetByTextTag("B_FIGHT"), cost, QLTextIconType.BattleEventEnergy);
            _buttonBattle.IsEnabled = true;
        }

        void SetupEventLocationRewards()
        {
            // The parent is hidden first and shown again only for an event stage with a Stage, so
            // a regular stage never shows a stale event row.
            if (_eventRewardsParent != null)
            {
                _eventRewardsParent.gameObject.Deactivate();
            }

            if (_config == null || !_config.IsEventLocation)
            {
                return;
            }

            DisableAllRewardIcons();

            if (_config.Stage == null)
            {
                GLog.Warning("Can't set event location rewards, Stage in config is null");
                return;
            }

            if (_eventRewardsParent != null)
            {
                _eventRewardsParent.gameObject.Activate();
            }

            var itemRewards = _config.Stage.GetEventRewardItems(_config.Difficulty);
            // A separate counter keeps icon slots packed when items are null. For items [A, null,
            // B], A uses slot 0 and B uses slot 1.
            var qlItemIndex = 0;
            for (int i = 0, length = itemRewards.Count; i < length; i++)
            {
                var item = itemRewards[i];
                if (item == null)
                {
                    GLog.Warning("Can't display item reward for event loot, item is null");
                    continue;
                }

                var qlItemIcon = GetIcon(qlItemIndex++, _eventRewardsParent);
                if (qlItemIcon == null)
                {
                    GLog.Warning("Can't display reward, item icon is null");
                    continue;
                }
                
                qlItemIcon.gameObject.Activate();
                qlItemIcon.Set(new QLItemIcon.Config()
                {
                    Item = item,
                    IconSize = _dropChanceGo == null ? ICON_SIZE : SMALLER_ICON_SIZE, // if no event drop chance label then use default size
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price | QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Frame | QLItemIcon.RemovableElement.Level | QLItemIcon.RemovableElement.New | QLItemIcon.RemovableElement.Stats,
                });
            }
        }

        /// <summary>
        /// Every pet slot is given the hero's current pet config. The call passes false as the
        /// second argument.
        /// </summary>
        void SetupPets()
        {
            if (_petSlots == null || _petSlots.Length <= 0)
            {
                return;
            }

            for (int i = 0, length = _petSlots.Length; i < length; i++)
            {
                var petSlot = _petSlots[i];
                petSlot.Setup(GameMaster.Hero.CurrentPetConfig, false);
            }
        }

        /// <summary>
        /// The drop-chance object is shown only for regular stages whose current difficulty is a
        /// boss, and is hidden for events and when no config is set.
        /// </summary>
        void SetupDropChanceGameObject()
        {
            if (_config == null || _config.IsEventLocation)
            {
                _dropChanceGo.Deactivate();
                return;
            }

            var isBoss = _config.Stage.IsBoss(_config.Difficulty);
            _dropChanceGo.ChangeActive(isBoss);
        }

        void SetupPotentialEventRewardsButton()
        {
            if (_config == null || !_config.IsEventLocation)
            {
                _possibleRewardsButton.Deactivate();
                return;
            }

            // GetPotentialEventRewards returns null only when the stage's own list is null; an
            // empty list still shows the button.
            if (GetPotentialEventRewards() == null)
            {
                _possibleRewardsButton.gameObject.Deactivate();
                return;
            }

            _possibleRewardsButton.Activate();
        }

        /// <summary>
        /// Opens the small rewards list popup with the event reward items, and does nothing on
        /// regular stages.
        /// </summary>
        public void OnClickShowRewardsPopup()
        {
            var items = GetPotentialEventRewards();
            if (items == null)
            {
                return;
            }

            var config = new QLPossibleRewardsPopupBehaviour.Config()
            {
                ItemsToDisplay = items
            };
            PopupManager.Instance.ShowPopup(PopupType.RewardsListPopupSmall, config);
        }

        public void OnClickChangePets()
        {
            // Pet selection opens only while the GameplaySettings.TestDots setting is on.
            if (!GameplaySettings.TestDots.Get())
            {
                return;
            }

            PopupManager.Instance.ShowPopup(PopupType.PetConfigSelection, null);
        }

        /// <summary>
        /// Null for regular stages. Event stages return the stage's event reward items for the
        /// current difficulty.
        /// </summary>
        public List<GearItem> GetPotentialEventRewards()
        {
            if (_config == null || !_config.IsEventLocation)
            {
                return null;
            }

            return _config.Stage.GetEventRewardItems(_config.Difficulty);
        }
        #endregion

        /// <summary>
        /// Plain data passed to SetSlot. Stage must be non-null to be accepted. Event battles also
        /// need a LocationID above 0 and a difficulty other than Unknown, and an Unknown difficulty
        /// hides the boss icon.
        /// </summary>
        public class Config
        {
            public BattleStage Stage;
            public int LocationID;
            public BattleDifficulty Difficulty;
            public bool IsEventLocation;
        }
    }
}
