/*
 * Popup that lists every level of one event boss kind and shows the selected level's live boss.
 * Show passes its parameter to Setup as the kind. Setup fills a looping grid with the kind's
 * static levels, highest first, and picks the highest fightable level to select and scroll to.
 * Rows report clicks back through IEventBossLevelSlotSelected into SelectBoss, which calls
 * RefreshBoss; when the live boss for that level is not in the battle event data yet, a refresh
 * request is sent and RefreshBoss runs again from its callback or from the RefreshEventBossesList
 * game event. RefreshBoss fills the boss panel, model, stats, timer and fight buttons, and the
 * fight handlers read _selectedBoss from it.
 */
using System;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using JetBrains.Annotations;
using ModestTree;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLEventBossLevelsListPopup : GenericPopupBehaviour, IEventBossLevelSlotSelected
    {
        [SerializeField] private QLLoopGrid _grid;
        [SerializeField] private ScrollRect _scroll;
        [SerializeField] private QLEventBossLevelSlot _slotPrefab;
        [SerializeField] private SwitchBehaviour _bossLoadingSwitch;
        [SerializeField] private QLEventBossPopupBossStatsBehaviour _bossContent;
        [SerializeField] private Transform _bossTransform;
        [SerializeField] private TextMeshProUGUI[] _statsValuesTexts;
        [SerializeField] private CurrencySlotBehaviour _warriorCurrency;
        [SerializeField] private uint _warriorCurrencyItemTemplateID;
        [SerializeField] private CurrencySlotBehaviour _mageCurrency;
        [SerializeField] private uint _mageCurrencyItemTemplateID;
        [SerializeField] private TextMeshProUGUI _bossName;
        [SerializeField] private int _bossScale = 100;
        [SerializeField] private QLButtonLoader _fightButton;
        [SerializeField] private QLButtonLoader _fightPowerButton;
        [SerializeField] private GenericTimerBehaviour _ribbonTimer;
        [SerializeField] private string _bFightEventBossX1 = "B_FIGHT_EVENT_BOSS_X1";
        [SerializeField] private string _bFightEventBossX5 = "B_FIGHT_EVENT_BOSS_X5";
        [SerializeField] private int _debugScrollToBossLevel = 25;
        [SerializeField] private string _bossFightAlreadyStartedTextTag;
        [SerializeField] private QLPriceChangedWidget _bossFightResetAlert;
        [SerializeField] private string _statFormat = "<size=20>{0}</size> <color=#CEBEB3>{1}</color>";
        /// <summary>
        /// Highest live boss level of this kind, set by Setup. Rows above it count as locked, and
        /// rows at least BattleEventMaxPastBosses below it count as unavailable.
        /// </summary>
        private int _lastBossLevel;
        private string _kind;
        /// <summary>
        /// Makes the grid positioner reset only on the first scroll of this popup instance.
        /// </summary>
        private bool _wasPositionerReset;
        [CanBeNull] private Boss _selectedBoss;
        /// <summary>
        /// -1 means no selection. Setup resets it so that SelectBoss does not skip a level that was
        /// already selected the last time the popup was shown.
        /// </summary>
        private int _selectedBossLevel = -1;

        /// <summary>
        /// Graphic ID of the model now shown; it is set only after a model has been instantiated.
        /// </summary>
        private int _loadedBossId;
        private GameObject _monsterObj;
        /// <summary>
        /// Once filled, this code never clears it, so later lookups reuse the first Bosses object
        /// found.
        /// </summary>
        private Bosses _bossesObjectCache;

        public override TweenBase Show(object parameter)
        {
            // The parameter's string form is taken as the boss kind; a null parameter would throw
            // here.
            Setup(parameter.ToString());
            return base.Show(parameter);
        }

        protected override void CustomAwake()
        {
            // From now on every RefreshEventBossesList event redraws the selected boss.
            ListenToEvents(GameEventType.RefreshEventBossesList);
            base.CustomAwake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.RefreshEventBossesList:
                    RefreshBoss();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void SendRefreshRequest()
        {
            // The selection is captured so that a reply arriving after the player picked another
            // level is dropped.
            var lastSelectedLevel = _selectedBossLevel;
            GameMaster.Network.SendRequest(
                new BossesRefreshEventBossesRequest(),
                _ =>
                {
                    // Unity's overloaded == makes this true once the popup's component has been
                    // destroyed.
                    if (this == null || _selectedBossLevel != lastSelectedLevel)
                    {
                        return;
                    }
                    RefreshBoss();
                },
                true);
        }

        private void SelectBoss(int level)
        {
            // Selecting the current level again does nothing, so no extra request is sent.
            if (_selectedBossLevel == level)
            {
                return;
            }

            _selectedBossLevel = level;
            // The boss is cleared before RefreshBoss so that a non-null value afterwards means the
            // new level's boss was found.
            _selectedBoss = null;
            // All rows are redrawn so that both the old and the new row update their selected
            // look.
            _grid.RefreshAllItems();
            RefreshBoss();
            // A request is sent only for a real level (0 or above) whose live boss is still
            // missing.
            if (_selectedBossLevel < 0 || _selectedBoss != null)
            {
                return;
            }
            SendRefreshRequest();
        }

        private void RefreshBoss()
        {
            // Unlike GetBossesObject, this reads the live bosses anew on each call, so data that
            // came in after the request is picked up.
            var currentMode = GameMaster.World.BattleEvent.GetBosses();
            if (currentMode == null)
            {
                // Each early return leaves the loading switch on and _selectedBoss unchanged, so
                // the fight buttons do nothing until a boss is found.
                _bossLoadingSwitch.Value = true;
                return;
            }

            var heroBoss = currentMode.GetAll()
                .FirstOrDefault(x => x.Kind == _kind && x.Level == _selectedBossLevel);
            if (heroBoss == null)
            {
                _bossLoadingSwitch.Value = true;
                return;
            }

            if (heroBoss.Level != _selectedBossLevel)
            {
                _bossLoadingSwitch.Value = true;
                return;
            }

            _selectedBoss = heroBoss;
            _bossLoadingSwitch.Value = false;
            // The static data is needed only for the trophy and medal amounts shown in the boss
            // panel.
            var staticBossInfo = GameMaster.World.StaticBossesList.GetBoss(_kind);
            if (staticBossInfo == null)
            {
                GLog.Error("Cannot find bosses.", "Kind: ", _kind);
                return;
            }

            var staticBoss = staticBossInfo.GetAll().FirstOrDefault(x => x.Level == heroBoss.Level);
            if (staticBoss == null)
            {
                GLog.Error("Could not find static boss with given level", "Boss level: ", heroBoss.Level);
                return;
            }

            _bossContent.Setup(heroBoss, staticBoss.TrophiesAmount, staticBoss.MedalsAmount);
            LoadBoss(heroBoss);
            SetupStats();
            SetupTimer(heroBoss);
            _bossName.text = heroBoss.Name;
            var iconType = heroBoss.GetIconType();
            _fightButton.UpdateContent(
                Lexicon.GetByTextTag(_bFightEventBossX1),
                (int)heroBoss.GetFightCost(BossFightType.Normal),
                iconType);
            _fightPowerButton.UpdateContent(
                Lexicon.GetByTextTag(_bFightEventBossX5),
                (int)heroBoss.GetFightCost(BossFightType.Power),
                iconType);
            // The reset alert appears when a fight against another boss of this kind is already
            // running.
            _bossFightResetAlert.Show(IsOtherBossFightStarted(heroBoss));
        }

        private void Setup(string kind)
        {
            _kind = kind;
            SetupCurrencies(kind);
            var staticBossInfo = GameMaster.World.StaticBossesList.GetBoss(kind);
            if (staticBossInfo == null)
            {
                GLog.Error("Cannot find bosses.", "Kind: ", kind);
                return;
            }

            // Without the Bosses object the grid is left unfilled and nothing is selected.
            var bosses = GetBossesObject();
            if(bosses == null)
            {
                return;
            }

            var staticBoss = bosses.GetAll().Where(x => x.Kind == kind).OrderByDescending(x => x.Level)
                .FirstOrDefault();
            if (staticBoss == null)
            {
                GLog.Error("Cannot find last boss");
                return;
            }

            _lastBossLevel = staticBoss.Level;
            // The delegates are set before AddGridItems so that the grid can build and fill rows
            // as soon as items are added.
            _grid.OnGridItemCreateDelegate = OnGridItemCreateDelegate;
            _grid.OnUpdateGridItemDelegate = OnUpdateGridItemDelegate;
            var bossLevels = GetBosses();
            GLog.Info("Spawning '" + bossLevels.Length + "' bosses levels");
            _grid.RemoveAllGridItems();
            _grid.AddGridItems(bossLevels);
            // The highest level of this kind that is fightable now is preferred; otherwise the
            // highest live level is used.
            var bossToScroll = bosses.GetHighestAvailableToFightBosses().FirstOrDefault(x => x.Kind == kind);
            if (bossToScroll == null)
            {
                bossToScroll = staticBoss;
            }
            
            _selectedBossLevel = -1;
            SelectBoss(bossToScroll.Level);
            // The scroll target is at least level 1; for example, a selected level of 0 scrolls to
            // level 1. If no static level matches, only the scroll is skipped and the selection
            // already made stays.
            var targetScrollBossLevel = Math.Max(1, bossToScroll.Level);
            var targetScrollBoss = bossLevels.FirstOrDefault(x=> x.Level == targetScrollBossLevel);
            if(targetScrollBoss == null)
            {
                GLog.Warning("Cannot find selected boss in static bosses list");
                return;
            }
            
            ScrollToBoss(targetScrollBoss.Level);
        }

        private Bosses GetBossesObject()
        {
            if (_bossesObjectCache == null)
            {
                var eventMode = GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses);
                if (eventMode == null)
                {
                    GLog.Error("Bosses mode is null");
                    return null;
                }
                
                var bosses = eventMode.GetBosses();
                if (bosses == null)
                {
                    GLog.Error("Bosses is null");
                    return null;
                }

                _bossesObjectCache = bosses;
            }

            return _bossesObjectCache;
        }
        
        [UsedImplicitly]
        public void DEBUG_ScrollToBoss()
        {
            ScrollToBoss(_debugScrollToBossLevel);
        }

        private void ScrollToBoss(int bossLevel)
        {
            if (this == null || _grid == null)
            {
                return;
            }

            // An unknown level leaves the index at 0, which is the top row, since GetBosses sorts
            // highest first.
            var bossIndex = 0;
            var bosses = GetBosses();
            var bossCount = bosses.Length;
            for (var i = 0; i < bosses.Length; i++)
            {
                var boss = bosses[i];
                if (boss.Level == bossLevel)
                {
                    bossIndex = i;
                    break;
                }
            }

            // The target is placed three rows below the top of the view; for example, index 10
            // scrolls to index 7 and index 2 scrolls to index 0.
            bossIndex = Math.Max(bossIndex - 3, 0);
            // The found index is always below the length, so this only stops an empty level list.
            if (bossIndex >= bosses.Length)
            {
                GLog.Warning(
                    "Cannot scroll to boss: cannot find boss with given index.",
                    "Index: ",
                    bossIndex);
                return;
            }

            if (!_wasPositionerReset)
            {
                _grid.ResetPositioner();
                _wasPositionerReset = true;
            }
            
            var scrollViewport = (RectTransform)_scroll.viewport.transform;
            // verticalNormalizedPosition 1 is the top of the list; with 21 levels, index 7 gives 1
            // - 7/20 = 0.65.
            var scrollValue = 1f - (float) bossIndex / (bossCount - 1);
            // Viewport height measured in grid slots.
            var viewportHeight = scrollViewport.rect.height/_grid.GetSlotHeight();
            var offset = viewportHeight/_grid.ItemsCount();
            // The shift grows toward the bottom of the list: with a 5-slot viewport and 20 grid
            // items the offset is 0.25, so 0.65 becomes 0.65 - 0.25 * 0.35 = 0.5625.
            scrollValue -= offset * (1 - scrollValue);
            _scroll.verticalNormalizedPosition = scrollValue;
        }

        /// <summary>
        /// Returns the kind's static levels sorted from highest to lowest, or an empty array for an
        /// unknown kind; grid indexes and scroll indexes both follow this order.
        /// </summary>
        private StaticBossSingleLevelData[] GetBosses()
        {
            var staticBossInfo = GameMaster.World.StaticBossesList.GetBoss(_kind);
            if (staticBossInfo == null)
            {
                return new StaticBossSingleLevelData[0];
            }

            return staticBossInfo.GetAll()
                .OrderByDescending(x => x.Level)
                .ToArray();
        }

        private void SetupCurrencies(string kind)
        {
            // Only the exact kind "warrior" selects the warrior currency; every other kind shows
            // the mage one, and only one of the two slots stays visible.
            var isWarrior = kind == "warrior";
            var currencyId = isWarrior ? _warriorCurrencyItemTemplateID : _mageCurrencyItemTemplateID;
            var currencySlot = isWarrior ? _warriorCurrency : _mageCurrency;
            currencySlot.SetTemplateId(currencyId, null);
            _warriorCurrency.gameObject.ChangeActive(isWarrior);
            _mageCurrency.gameObject.ChangeActive(!isWarrior);
        }

        private void SetupTimer(Boss boss)
        {
            // The timer is hidden for bosses with no time left; otherwise it counts to
            // RunAwayTimestamp and then calls OnTimerEnded.
            if (boss.SecondsLeft() <= 0)
            {
                _ribbonTimer.HideTimer();
            }
            else
            {
                _ribbonTimer.SetTimer(boss.RunAwayTimestamp, OnTimerEnded);
            }
        }

        private void OnTimerEnded()
        {
            // The refresh is delayed by one second, and the null check skips it if the popup was
            // destroyed during the wait.
            GameMaster.Jobs.AddJob(Job.CreateDelayedSec(1, () =>
            {
                if (this != null)
                {
                    SendRefreshRequest();
                }
            }, this));
        }

        private void OnUpdateGridItemDelegate(object item, MonoBehaviour slot, int slotIndex)
        {
            var data = (StaticBossSingleLevelData) item;
            var eventSlot = slot as QLEventBossLevelSlot;
            if (eventSlot == null)
            {
                return;
            }

            // A row is available when it is fewer than BattleEventMaxPastBosses levels below the
            // last level; with last level 30 and a limit of 5, levels 26 and up are available and
            // 25 is not.
            var bossAvailable = _lastBossLevel - data.Level < GameMaster.Flags.BattleEventMaxPastBosses;
            var timerTimestamp = GetRunawayTimestamp(data.Level);
            eventSlot.Setup(data, bossAvailable, data.Level > _lastBossLevel, data.Level == _selectedBossLevel, this,
                timerTimestamp);
        }

        /// <summary>
        /// Returns 0 when there is no live boss for the level; the row receives this value as its
        /// timer timestamp.
        /// </summary>
        private double GetRunawayTimestamp(int level)
        {
            var eventBossesMode = GetBossesObject();
            if (eventBossesMode == null)
            {
                return 0;
            }

            var boss = eventBossesMode.GetBossByLevelOrDefault(_kind, level);
            if (boss == null)
            {
                return 0;
            }

            return boss.RunAwayTimestamp;
        }

        private MonoBehaviour OnGridItemCreateDelegate()
        {
            var slot = Instantiate(_slotPrefab, Vector3.zero, Quaternion.identity);
            if (slot == null)
            {
                return null;
            }

            // The new row is moved to the popup's own layer.
            ResourceLoader.SetLayer(slot.transform, gameObject.layer);
            return slot;
        }

        void IEventBossLevelSlotSelected.Selected(int selectedLevel)
        {
            SelectBoss(selectedLevel);
        }

        [UsedImplicitly]
        public void Fight()
        {
            StartBattle(BossFightType.Normal);
        }

        [UsedImplicitly]
        public void FightX5()
        {
            StartBattle(BossFightType.Power);
        }

        private void StartBattle(BossFightType fightType)
        {
            if (_selectedBoss == null)
            {
                return;
            }

            // A boss that has run away shows an alert instead of starting a fight.
            if (_selectedBoss.HasRunAway())
            {
                AlertManager.Instance.ShowAlert("I_EVENT_BOSS_RUN_AWAY");
                return;
            }

            HeroActivity.StartEventBossBattle(_selectedBoss, fightType);
        }

        private bool IsOtherBossFightStarted(Boss selectedBoss)
        {
            // Returns false when the selected boss's own fight has started. Otherwise it is true
            // when any available boss of this kind has a fight already running.
            if (selectedBoss.HasFightStarted())
            {
                return false;
            }

            var bosses = GetBossesObject();
            return bosses != null 
                   && bosses.GetAvailableToFightBosses(_kind).Any(x=> x.HasFightStarted());
        }

        [UsedImplicitly]
        public void ShowDetails()
        {
            if (_selectedBoss == null)
            {
                return;
            }

            var warriorModel = _selectedBoss.GetWarriorModel();
            if (warriorModel == null)
            {
                GLog.Warning("Cannot show boss info popup: boss warrior model is null");
                return;
            }

            var param = new TalenSkillDescriptionParam
            {
                Warrior = warriorModel,
                HideOnPointerUp = false,
                UseOnlyTopPosition = true,
            };
            PopupManager.Instance.ShowPopup(PopupType.BattleEnemyDescription, param);
        }

        private void LoadBoss(Boss boss)
        {
            // A null boss maps to ID 0, which clears the model and loads nothing.
            var bossId = boss != null ? boss.GraphicID : 0;
            // The current model is destroyed when the ID is 0 or differs from the loaded one.
            if (bossId == 0 || _loadedBossId != bossId)
            {
                Destroy(_monsterObj);
            }

            // The same ID keeps the model on screen, so no bundle is requested.
            if (_loadedBossId == bossId)
            {
                return;
            }

            GameMaster.Resources.GetAssetBundle(bossId, delegate(ResourceInfo resource, Action onFinish)
            {
                // onFinish is invoked on every path, including when the popup is gone or the
                // transform is missing.
                if (this != null && !this.Destroyed() && _bossTransform != null)
                {
                    ResourceLoader.GetMonsterFromBundle(resource?.Bundle, delegate(GameObject monster)
                    {
                        // _loadedBossId changes only after a model is instantiated, so quick
                        // selections can start several loads; each callback destroys the previous
                        // model first, so only the last one to arrive stays.
                        Destroy(_monsterObj);
                        _monsterObj = Instantiate(monster, _bossTransform, false);
                        if (_monsterObj != null)
                        {
                            var monsterTransform = _monsterObj.transform;
                            ResourceLoader.SetLayer(monsterTransform, gameObject.layer);
                            monsterTransform.localScale = new Vector3(_bossScale, _bossScale, _bossScale);

                            _loadedBossId = bossId;
                            var renderers = monsterTransform.GetComponentsInChildren<Renderer>();
                            Array.ForEach(renderers, x =>
                            {
                                // Renderers are placed 8 sorting steps above the popup's depth.
                                x.sortingOrder = GetDepth() + 8;
                            });
                        }

                        onFinish?.Invoke();
                    });
                }
                else
                {
                    onFinish?.Invoke();
                }
            });
        }

        /// <summary>
        /// _statsValuesTexts needs at least four entries, in the order health, attack, shield,
        /// magic; any missing boss, model or stats shows 0.
        /// </summary>
        private void SetupStats()
        {
            var warriorModel = _selectedBoss == null ? null : _selectedBoss.GetWarriorModel();
            var warriorStats = warriorModel == null ? null : warriorModel.InitialStats;
            var healthValue = warriorStats != null ? warriorStats.HPMax : 0;
            _statsValuesTexts[0].text = string.Format(_statFormat, QLTextIconGetter.GetSkillIcon(SkillIcon.Health, Color.white), StringFormatter.StatNumber(healthValue));
            var attackValue = warriorStats != null ? warriorStats.Attack : 0;
            _statsValuesTexts[1].text = string.Format(_statFormat, QLTextIconGetter.GetSkillIcon(SkillIcon.Attack, Color.white), StringFormatter.StatNumber(attackValue));
            var shieldValue = warriorStats != null ? warriorStats.ShieldMax : 0;
            _statsValuesTexts[2].text = string.Format(_statFormat, QLTextIconGetter.GetSkillIcon(SkillIcon.Shield, Color.white), StringFormatter.StatNumber(shieldValue));
            var magicValue = warriorStats != null ? warriorStats.Magic : 0;
            _statsValuesTexts[3].text = string.Format(_statFormat, QLTextIconGetter.GetSkillIcon(SkillIcon.Magic, Color.white), StringFormatter.StatNumber(magicValue));
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method unless a FALSE symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("FALSE")]
        public void LogInfo(string text)
        {
            GLog.Info("[EventBoss] " + text);
        }
    }
}
