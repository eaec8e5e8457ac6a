/*
 * Runs the screen panel for the whole battle event. Awake configures the one-time parts: boss
 * currencies (shown only when a bosses mode exists), the multipliers tab badge and seen marking on
 * tab 1, multiplier links, event buttons, and the milestones button with its badge. Each OnEnable
 * opens the tab requested through OpenOnTab and records the event and milestone state as seen. It
 * also rebuilds the mode slots from a pool and reloads the top bar prefab when its graphics id
 * changed. Update shows the time left until the event ends, turning red inside
 * _secondsWithRedColor. Once the event is unavailable, it shows the ended text and hides the event
 * popups.
 */
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class BattleEventPanelBehaviour : GenericPanel
    {
        [SerializeField]
        private TextMeshProUGUI _timer;
        [SerializeField]
        private SwitchBehaviour _isEventNotActive;
        [SerializeField]
        private BattleEventModeSlotBehaviour _prefab;
        [SerializeField]
        RectTransform _parentForModes;
        [SerializeField]
        GameObject _milestonesButton;
        [Header("Top Bar")]
        [SerializeField]
        RectTransform _topBarGraphic;
        [SerializeField]
        SwitchBehaviour _topBarGraphicLoading;
        [SerializeField]
        Transform _milestonesButtonBadgeParent;
        [Header("Multipliers")]
        [SerializeField]
        private TabMenuBehaviour _menu;
        [SerializeField]
        private GameObject _multipliersPanel;
        [SerializeField]
        private GameObject[] _currenciesForBossesMode;
        [SerializeField]
        private BattleEventButtonBehaviour[] _buttonsToSetup;
        [SerializeField]
        private EventMultiplierLinks[] _linksCollection;
        /// <summary>
        /// Last second count shown, so the timer text is rebuilt only on change.
        /// </summary>
        int _secondsLeft;
        /// <summary>
        /// Pool of slot instances reused by index across enables; it only grows.
        /// </summary>
        readonly List<BattleEventModeSlotBehaviour> _spawnedSlots = new List<BattleEventModeSlotBehaviour>();
        /// <summary>
        /// Graphics id of the currently instantiated top bar; 0 after it is cleared.
        /// </summary>
        private int _currentTopBarGraphic;
        private GameObject _eventTopBar;
        /// <summary>
        /// Static so OpenOnTab can set it before the panel is shown. The next OnEnable consumes it
        /// and resets it to 0.
        /// </summary>
        static int _tabToOpen;
        [Header("Timer Colors")]
        [SerializeField]
        Color _endingColor = Color.red;
        [SerializeField]
        Color _normalColor = Color.white;
        /// <summary>
        /// 12 hours in seconds (43200). The timer turns _endingColor at 43200 seconds left and
        /// below.
        /// </summary>
        [SerializeField] int _secondsWithRedColor = 12 * 60 * 60;
        private const string TIMER_FORMAT = "{0} {1} {2}";
        private const string TIMER_STRING = "I_EVENT_WILL_END";
        public static void OpenOnTab(int tabId)
        {
            _tabToOpen = tabId;
            GameMaster.Switcher.ShowBattleEvent();
        }
        /// <summary>
        /// Only the first slot whose mode type matches is entered. The whole pool is searched,
        /// including slots deactivated by SetupAvailableModes.
        /// </summary>
        public void OpenSlotByEventType(EventMode type)
        {
            var list = _spawnedSlots;
            if (list == null)
            {
                return;
            }
            for (int i = 0; i < list.Count; i++)
            {
                var el = list[i];
                if (el == null)
                {
                    continue;
                }
                if (el.GetSingleEventMode.ModeType == type)
                {
                    el.OnClickEnter();
                    return;
                }
            }
        }
        protected override void Awake()
        {
            var bosses = GameMaster.World.BattleEvent.GetModeByType(EventMode.Bosses);
            for (int i = 0; i < _currenciesForBossesMode.Length; i++)
            {
                var currency = _currenciesForBossesMode[i];
                // Bosses currencies are shown only if the event has a bosses mode when the panel
                // wakes.
                currency.gameObject.ChangeActive(bosses != null);
            }
            // Tab 1 is the multipliers tab: its badge uses the multiplier delegate, and tapping it
            // records the current event id as seen for multipliers.
            _menu.SetBadgeConfig(1, new QLBadge.Config()
            {
                ExclemationDelegate = BadgeActions.BattleEventMultiplierExclamationBadgeDelegate
            });
            _menu.SetButtonClick(1, MarkMultiplierAsSeen);

            for (int i = 0; i < _linksCollection.Length; i++)
            {
                var link = _linksCollection[i];
                link.gameObject.SetActive(true);
            }
            _menu.gameObject.ChangeActive(true);
            _multipliersPanel.ChangeActive(true);
            for (int i = 0; i < _buttonsToSetup.Length; i++)
            {
                var el = _buttonsToSetup[i];
                el.Setup();
            }
            if(!GameMaster.Flags.BattleEventMilestonesEnabled)
            {
                _milestonesButton.SetActive(false);
            }
            // The milestones badge is re-evaluated whenever hero stats or the inventory change.
            QLBadge.CreateBadge(new QLBadge.Config()
            {
                Parent = _milestonesButtonBadgeParent,
                Events = new HashSet<GameEventType>() { GameEventType.HeroStatsChanged, GameEventType.HeroInventoryChanged },
                DoneDelegate = BadgeActions.MilestonesDoneDelegate
            });
            base.Awake();
        }
        protected override void OnEnable()
        {
            // The tab is read and then cleared before opening, so a later plain open starts on tab
            // 0.
            int tabId = _tabToOpen;
            _tabToOpen = 0;
            _menu.SetCurrentTab(tabId, false);
            MarkAsSeen();
            Setup();
            base.OnEnable();
        }
        private void Setup()
        {
            SetupAvailableModes();
            SetupTopBar();
        }
        void MarkAsSeen()
        {
            var eventID = GameMaster.World.EventNew.Id;
            // AddUnique keeps the event id in the stored list only once, however often the panel
            // opens.
            GameplaySettings.BattleEventsSeen.ModifyInPlace(ints => ints.AddUnique(eventID));
            // Stores a snapshot of which milestones are claimable now, then raises the refresh
            // event so listening badges can update.
            GameplaySettings.MilestonesBadgeState.Set(GameMaster.World.BattleEvent.GetMilestonesClaimableState().ToList());
            GameMaster.Events.Rise(GameEventType.BattleEventMilestonesBadgeRefresh);
        }
        void MarkMultiplierAsSeen()
        {
            GameplaySettings.BattleEventMultiplierSeen.ModifyInPlace(ints => ints.AddUnique(GameMaster.World.EventNew.Id));
        }
        
        void SetupTopBar()
        {
            if (GameMaster.World.BattleEvent == null || !GameMaster.World.BattleEvent.IsEventAvailable())
            {
                if (_eventTopBar != null)
                {
                    Destroy(_eventTopBar);
                }
                _currentTopBarGraphic = 0;
                _topBarGraphicLoading.Value = true;
                return;
            }
            var info = GameMaster.World.BattleEvent.GetTopBarInfo();
            if (info == null)
            {
                GLog.Warning($"Top Bar graphic for battle event is null");
                if (_eventTopBar != null)
                {
                    Destroy(_eventTopBar);
                }
                _currentTopBarGraphic = 0;
                _topBarGraphicLoading.Value = true;
                return;
            }
            // If an instance with the same graphics id is already present, it is kept and only the
            // loading switch is turned off.
            if (_eventTopBar != null && _currentTopBarGraphic == info.GraphicsId)
            {
                _topBarGraphicLoading.Value = false;
                return;
            }
            _topBarGraphicLoading.Value = true;
            // The old top bar stays until the new one loads and is then replaced.
            ResourceLoader.LoadGameObjectFromBundle(info, OnTopBarLoaded);
        }
        private void OnTopBarLoaded(GameObject prefab)
        {
            if (this == null || this.Destroyed())
            {
                return;
            }
            if (prefab == null)
            {
                GLog.Warning($"Can't load prefab of top bar from given graphic id, in BattleEvent panel");
                return;
            }
            // Destroying before instantiating keeps only one top bar under _topBarGraphic.
            if (_eventTopBar != null)
            {
                Destroy(_eventTopBar);
            }
            _eventTopBar = Instantiate(prefab, _topBarGraphic, false);
            if (_eventTopBar == null)
            {
                GLog.Warning($"Instantiated top bar prefab is null, int BattleEvent panel");
                return;
            }
            _topBarGraphicLoading.SetValue(false, true);
            // The id is read from the top bar info current at load time, not from the request. It
            // is left unchanged if the event no longer has that info.
            var graphicInfo = GameMaster.World.BattleEvent != null ? GameMaster.World.BattleEvent.GetTopBarInfo() : null;
            if (graphicInfo != null)
            {
                _currentTopBarGraphic = graphicInfo.GraphicsId;
            }
        }
        void SetupAvailableModes()
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                // With no available event, every pooled slot is deactivated.
                for (int i = 0; i < _spawnedSlots.Count; i++)
                {
                    var spawn = _spawnedSlots[i];
                    spawn.gameObject.Deactivate();
                }
                return;
            }
            int index = 0;
            var modes = GameMaster.World.BattleEvent.AvailableModes;
            for (int i = 0, l = modes.Count; i < l; i++)
            {
                var mode = modes[i];
                // Slot i comes from the pool, or is newly instantiated when the pool is shorter.
                // The index advances even if spawning fails.
                var slot = GetEventModeSlot(index);
                index++;
                if (slot == null)
                {
                    continue;
                }
                slot.Setup(mode);
            }
            // Slots beyond the number of modes are deactivated; e.g. 4 pooled slots and 2 modes
            // deactivate slots 2 and 3.
            for (int i = index, count = _spawnedSlots.Count; i < count; i++)
            {
                _spawnedSlots[i].gameObject.Deactivate();
            }
        }
        BattleEventModeSlotBehaviour GetEventModeSlot(int i)
        {
            if (_spawnedSlots.Count > i)
            {
                return _spawnedSlots[i];
            }
            var entry = Instantiate(_prefab, _parentForModes, false);
            if (entry == null)
            {
                GLog.Warning($"Spawn problem with prefab of {nameof(BattleEventModeSlotBehaviour)}");
                return null;
            }
            _spawnedSlots.Add(entry);
            return entry;
        }
        private void Update()
        {
            if (!GameMaster.World.BattleEvent.IsEventAvailable())
            {
                // The ended text and color are set only on the frame the switch turns on.
                if (!_isEventNotActive.Value)
                {
                    _timer.text = Lexicon.GetByTextTag("I_SUBEVENT_ENDED");
                    _timer.color = _endingColor;
                }
                _isEventNotActive.SetValue(true, true);
                // These popups are hidden on every frame while the event is unavailable.
                PopupManager.Instance.HidePopup(PopupType.EventBossPopup);
                PopupManager.Instance.HidePopup(PopupType.FeaturedItemsPopup);
                PopupManager.Instance.HidePopup(PopupType.EventBossListPopup);
                return;
            }
            _isEventNotActive.Value = false;
            var secondsleft = GameMaster.World.BattleEvent.GetSecondsLeftToEnd();
            if (secondsleft == _secondsLeft)
            {
                return;
            }
            _secondsLeft = secondsleft;
            // Example: with 43200 seconds left the color is _endingColor; with 43201 it is
            // _normalColor.
            var color = _secondsLeft <= _secondsWithRedColor ? _endingColor : _normalColor;
            // Here the localised prefix, icon and time are joined directly by TIMER_FORMAT; the
            // prefix tag gets no arguments.
            _timer.text = string.Format(TIMER_FORMAT, Lexicon.GetByTextTag(TIMER_STRING), QLTextIconGetter.GetIconString(QLTextIconType.Timer), StringFormatter.TimeWithSymbols(_secondsLeft));
            if (_timer.color != color)
            {
                _timer.color = color;
            }
        }
        public override Rect BackButtonRect()
        {
            return new Rect(10000, 1000, 10000, 100);
        }
        public void ShowMilestonesPopup()
        {
            PopupManager.Instance.ShowPopup(PopupType.BattleEventMilestonesPopup);
        }
        public void GoToEventShop()
        {
            GameMaster.Switcher.GoToPlace(Place.BarterShopEvent, Tornelia.Questland.Battle.BattleLocationType.Unknown);
        }
    }
}
