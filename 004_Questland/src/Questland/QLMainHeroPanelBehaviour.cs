/*
 * Drives the main hero panel: a horizontally snapping content view whose pages are kept in step
 * with a tab menu, plus badges, localized labels and a record of the equipped chest. Code-driven
 * tab changes come in through the IHeroTabSwitcher methods, each of which calls CenterOn. Drags
 * come in through OnDragFinished. Both paths select the tab on the menu and end in OnTabSwitch,
 * which does per-tab bookkeeping and raises HeroPanelInventoryViewed with the tab's inventory
 * type. The serialized TabSetup array is the only link between menu ids, tab types and snap
 * targets. Enable records the chest template id, and OnDisable compares it again to decide whether
 * the hero body must be refreshed.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.FlowProfiler;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLMainHeroPanelBehaviour : GenericPanel, IHeroTabSwitcher
    {
        /// <summary>
        /// Tab kinds matched against TabSetup.TabType; Unknown is what GetTabTypeById returns when
        /// no setup has the given menu id.
        /// </summary>
        public enum HeroPanelTabs
        {
            Hero,
            Gear,
            Orbs,
            Items,
            Schemes,
            Collections1,
            Collections2,
            Pets,
            Collections3,
            Unknown
        }

        [SerializeField]
        private ScrollRect _horizontalView;

        [SerializeField]
        private ScrollRect _menuScroll;

        [SerializeField]
        private Image _menuArrowLeft;

        [SerializeField]
        private Image _menuArrowRight;

        [SerializeField]
        private List<Transform> _badges;

        [SerializeField]
        private GameObject _particles;

        [SerializeField]
        private GameObject[] _forceActive;

        [SerializeField]
        private ScrollRectSnap _contentSnap;

        [Space]
        [SerializeField]
        private GameObject[] _petsTabObjects;

        [Header("Localization")]
        [SerializeField]
        private TextMeshProUGUI _equipped;

        [SerializeField]
        private TextMeshProUGUI _gear;

        [SerializeField]
        private TextMeshProUGUI _orbs;

        [SerializeField]
        private TextMeshProUGUI _items;

        [SerializeField]
        private TextMeshProUGUI _parts;

        [SerializeField]
        private TextMeshProUGUI _collections1;

        [SerializeField]
        private TextMeshProUGUI _collections2;

        [SerializeField]
        private GameObject _oldParts;

        [SerializeField]
        private GameObject _newParts;

        [Space]
        [SerializeField]
        private TabMenuBehaviour _tabMenu;

        /// <summary>
        /// Menu id of the tab shown before the last menu switch, written by BeforeTabMenuSwitched
        /// and reset to -1 by Enable; GetPreviousTab maps it back through _tabSetups, so -1 yields
        /// Unknown unless a setup uses id -1.
        /// </summary>
        private int _previewsTabIndex;

        /// <summary>
        /// Template id of the chest worn when Enable ran, or 0 when the slot was empty;
        /// CheckIfChestIsChangedOnExit compares against it.
        /// </summary>
        private uint _chestEquippedAtEnter;
        /// <summary>
        /// Per-tab wiring set in the inspector; the three lookup methods scan it linearly and take
        /// the first match, so a duplicate id or type hides any later entry.
        /// </summary>
        [SerializeField]
        private TabSetup[] _tabSetups;
        [SerializeField]
        private ScrollRect _heroInventoryScroll;


        /// <summary>
        /// Inventory type reported for each tab in HeroPanelInventoryViewed and by
        /// GetCurrentInventoryType; tabs without an inventory map to InventoryType.Unknown.
        /// HeroPanelTabs.Unknown has no key, so the current menu id must belong to a TabSetup
        /// whenever OnTabSwitch or GetCurrentInventoryType indexes this dictionary, or the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<HeroPanelTabs, InventoryType> _tabToInventoryType

            = new Dictionary<HeroPanelTabs, InventoryType>
            {
                 { HeroPanelTabs.Gear, InventoryType.Gear },
                 { HeroPanelTabs.Orbs, InventoryType.Glyphs },
                 { HeroPanelTabs.Items, InventoryType.Items },
                 { HeroPanelTabs.Schemes, InventoryType.Schemes },
                 { HeroPanelTabs.Hero, InventoryType.Unknown },
                 { HeroPanelTabs.Collections1, InventoryType.Unknown },
                 { HeroPanelTabs.Collections2, InventoryType.Unknown },
                 { HeroPanelTabs.Collections3, InventoryType.Unknown},
                 { HeroPanelTabs.Pets, InventoryType.Pets}
            };

        /// <summary>
        /// Derived on each read from the tab menu's current id, so it follows the menu, not the
        /// snap position of the content view.
        /// </summary>
        public HeroPanelTabs CurrentTab
        {
            get
            {
                return GetTabTypeById(_tabMenu.CurrentTabId);
            }
        }

        /// <summary>
        /// Set by CenterOn and cleared by the next OnDragFinished; while it is set, that callback
        /// passes false for the last two SetCurrentTab flags, which it otherwise passes as true.
        /// </summary>
        private bool _snapByCenter;

        /// <summary>
        /// Selects the tab on the menu, snaps the content to the tab's CenterTarget with !animate
        /// as the snap's second argument, then runs OnTabSwitch. The menu must be switched first
        /// because OnTabSwitch reads CurrentTab from the menu.
        /// </summary>
        private void CenterOn(HeroPanelTabs tab, bool animate = true)
        {
            _snapByCenter = true;
            var tabId = GetTabMenuIdByTabType(tab);

            _tabMenu.SetCurrentTab(tabId, animate, false, false, false);

            var chosenTabSetup = GetTabSetupById(tabId);

            if (chosenTabSetup != null && chosenTabSetup.CenterTarget != null)
            {
                _contentSnap.Snap(chosenTabSetup.CenterTarget, !animate);
            }

            OnTabSwitch();
        }

        /// <summary>
        /// Returns the menu id of the first TabSetup with the given type, or 1 when none matches;
        /// for example, asking for Pets when no Pets setup exists selects menu id 1.
        /// </summary>
        private int GetTabMenuIdByTabType(HeroPanelTabs tab)
        {
            for (var i = 0; i < _tabSetups.Length; i++)
            {
                if (_tabSetups[i].TabType == tab)
                {
                    return _tabSetups[i].TabMenuId;
                }
            }

            return 1;
        }

        /// <summary>
        /// Reverse lookup that returns the first setup's type for the menu id, or Unknown when no
        /// setup matches.
        /// </summary>
        private HeroPanelTabs GetTabTypeById(int tabMenuCurrentTabId)
        {
            for (var i = 0; i < _tabSetups.Length; i++)
            {
                if (_tabSetups[i].TabMenuId == tabMenuCurrentTabId)
                {
                    return _tabSetups[i].TabType;
                }
            }

            return HeroPanelTabs.Unknown;
        }

        /// <summary>
        /// Returns null when no setup has the id, and CenterOn checks for that before snapping.
        /// </summary>
        private TabSetup GetTabSetupById(int tabId)
        {
            for (var i = 0; i < _tabSetups.Length; i++)
            {
                if (_tabSetups[i].TabMenuId == tabId)
                {
                    return _tabSetups[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Runs after every tab change. Collections tabs save badge progress and Schemes marks
        /// every part as seen for the home badge. It then raises HeroPanelInventoryViewed with the
        /// tab's inventory type, which the Schemes badge and the parts inventory panel listen for.
        /// </summary>
        private void OnTabSwitch()
        {
            var tab = CurrentTab;

            switch (tab)
            {
                case HeroPanelTabs.Collections1:
                case HeroPanelTabs.Collections2:
                case HeroPanelTabs.Collections3:
                    SaveCollectionBadgesPogress(tab);
                    break;
                case HeroPanelTabs.Schemes:
                    UpdatePartsBadgeData();
                    break;
            }


            GameMaster.Events.Rise(GameEventType.HeroPanelInventoryViewed, _tabToInventoryType[CurrentTab]);
        }

        /// <summary>
        /// Handles the snap's drag-end event with the index of the page now centered. That index is
        /// used directly as the menu id, so page order in the content view must match the menu ids.
        /// </summary>
        private void OnDragFinished(int centeredIndex)
        {
            _tabMenu.SetCurrentTab(centeredIndex, true, false, !_snapByCenter, !_snapByCenter);
            _snapByCenter = false;
            OnTabSwitch();
        }

        /// <summary>
        /// Inspector entry tying a menu id to a tab type and to the object the content view centers
        /// on; CenterTarget may be left empty, in which case CenterOn only switches the menu.
        /// </summary>
        [Serializable]
        private class TabSetup
        {
            public int TabMenuId;
            public HeroPanelTabs TabType;
            public GameObject CenterTarget;
        }

        #region Init

        /// <summary>
        /// Subscribes to localization and tutorial-completion events and creates the badges before
        /// base.Awake; CreateBadges indexes _badges up to 6, so the list needs at least seven
        /// entries.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents
            (
                GameEventType.LocalizationChanged,
                GameEventType.TutorialCompleted
            );

            CreateBadges();
            base.Awake();

            Flows.GetHeroOpeningProfiler().SetMilestone("Main Hero Panel Awake");
        }

        /// <summary>
        /// Badge visibility is recomputed on tutorial completion because SetupBadges hides the
        /// badges while the initial tutorial is active; every event still reaches the base handler.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            if (gameEvent.Type == GameEventType.TutorialCompleted)
            {
                SetupBadges();
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Runs when the panel is opened: it shows the particles and every force-active object,
        /// records the chest, clears the previous tab to -1 and applies badge visibility.
        /// </summary>
        public override void Enable()
        {
            base.Enable();

            _particles.SetActive(true);

            SetEquippedChest();


            for (int i = 0; i < _forceActive.Length; i++)
            {
                _forceActive[i].SetActive(true);
            }

            _previewsTabIndex = -1;

            SetupBadges();
        }

        /// <summary>
        /// An empty chest slot is stored as 0, so it compares equal to any other empty state on
        /// exit.
        /// </summary>
        private void SetEquippedChest()
        {
            var chest = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Chest);

            _chestEquippedAtEnter = chest != null
                                        ? chest.TemplateID
                                        : 0;
        }

        public override void Disable()
        {
            base.Disable();

            _particles.SetActive(false);

            for (int i = 0; i < _forceActive.Length; i++)
            {
                _forceActive[i].SetActive(false);
            }
        }

        /// <summary>
        /// Chooses the old or new parts UI by flag and shows the pet tab objects according to a
        /// test setting. It refreshes the hero body's items if a body exists and rewinds both
        /// scroll views to the left. It then subscribes to the drag-end and pre-switch events,
        /// which OnDisable removes again.
        /// </summary>
        protected override void OnEnable()
        {
            _oldParts.ChangeActive(!GameMaster.Flags.IsUsingNewPartsUI);
            _newParts.ChangeActive(GameMaster.Flags.IsUsingNewPartsUI);

            EnableOrDisablePets();

            if (HeroBodiesManager.MainHeroBody != null && HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour != null)
            {
                HeroBodiesManager.MainHeroBody.CurrentBodyBehaviour.UpdateItems();
            }

            _horizontalView.horizontalNormalizedPosition = 0f;

            if (_menuScroll != null)
            {
                _menuScroll.horizontalNormalizedPosition = 0f;
                // Refreshes the arrows for the rewound position: with x = 0 the left arrow is
                // cleared, and both arrows are cleared if the content fits the viewport.
                OnMenuScrollValueChanged(Vector2.zero);
            }

            _particles.SetActive(true);

            _contentSnap.OnDragEndIndexEvent += OnDragFinished;
            _tabMenu.BeforeSwitch += BeforeTabMenuSwitched;

            base.OnEnable();

            Flows.GetHeroOpeningProfiler().SetMilestone("Main Hero Panel OnEnable");
        }

        private void EnableOrDisablePets()
        {
            for (int i = 0, count = _petsTabObjects.Length; i < count; i++)
            {
                var panel = _petsTabObjects[i];
                panel.ChangeActive(GameplaySettings.TestDots.Get());
            }
        }

        /// <summary>
        /// Hides every badge parent while the initial tutorial is active and shows all of them
        /// otherwise.
        /// </summary>
        private void SetupBadges()
        {
            for (int i = 0, count = _badges.Count; i < count; i++)
            {
                if (QLTutorialManager.Instance.IsTutorialActive(TutorialType.Initial))
                {
                    _badges[i].gameObject.Deactivate();
                }
                else
                {
                    _badges[i].gameObject.Activate();
                }
            }
        }

        /// <summary>
        /// The teardown runs only while the component's enabled flag is true. It cancels tweens and
        /// delayed jobs created by this panel and drops the two event subscriptions. It then
        /// refreshes the hero body if the chest changed since Enable and clears the sprite cache,
        /// all before base.OnDisable.
        /// </summary>
        protected override void OnDisable()
        {
            if (enabled)
            {
                TweensManager.RemoveAllAnimationsByCreator(this);
                GameMaster.Jobs.RemoveDelayedJobByCreator(this);

                _contentSnap.OnDragEndIndexEvent -= OnDragFinished;
                _tabMenu.BeforeSwitch -= BeforeTabMenuSwitched;
                _particles.SetActive(false);

                CheckIfChestIsChangedOnExit();
                ResourceLoader.ForceClearSpriteCache();
            }

            base.OnDisable();
        }

        /// <summary>
        /// The menu calls this before it switches, so CurrentTabId still holds the outgoing tab.
        /// </summary>
        private void BeforeTabMenuSwitched()
        {
            _previewsTabIndex = _tabMenu.CurrentTabId;
        }

        /// <summary>
        /// Compares template ids. For example, entering with an empty slot (0) and leaving with any
        /// chest equipped triggers RefreshHeroBody, while swapping to another item of the same
        /// template does not.
        /// </summary>
        private void CheckIfChestIsChangedOnExit()
        {
            var chest = GameMaster.Hero.Gear.GetEquippedItemAtSlot(GearItem.EquipSlot.Chest);

            var finalEquip = chest != null ? chest.TemplateID : 0;

            if (finalEquip != _chestEquippedAtEnter)
            {
                HeroRenderGetter.RefreshHeroBody();
            }
        }

        #endregion

        /// <summary>
        /// Controls arrow visibility for the tab menu. Both arrows are cleared when the content is
        /// no wider than the viewport. Otherwise the left arrow hides below 0.1 and the right arrow
        /// above 0.9, so x = 0.95 shows the left arrow and hides the right one. A null _menuScroll
        /// skips the width check but still updates the arrows.
        /// </summary>
        public void OnMenuScrollValueChanged(Vector2 newPos)
        {
            if (_menuScroll != null)
            {
                if (_menuScroll.content.rect.width <= _menuScroll.viewport.rect.width)
                {
                    _menuArrowLeft.color = Color.clear;
                    _menuArrowRight.color = Color.clear;
                    return;
                }
            }

            var scroll = newPos.x;
            _menuArrowLeft.color = scroll < 0.1f ? Color.clear : Color.white;
            _menuArrowRight.color = scroll > 0.9f ? Color.clear : Color.white;
        }

        private static QLBadgeCounter _new1;
        private static QLBadgeCounter _new2;
        private static QLBadgeCounter _new3;
        private static QLBadgeExclemationMark _enough1;
        private static QLBadgeExclemationMark _enough2;

        #region Badges

        /// <summary>
        /// Attaches badges at fixed indices of _badges. Indices 1, 2 and 4 count new gear, orbs and
        /// schemes and refresh on their listed events. Indices 5 and 6 show an exclamation mark for
        /// the two collections. Indices 0 and 3 get no badge here.
        /// </summary>
        private void CreateBadges()
        {
            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badges[1],
                Events = new HashSet<GameEventType>
                {
                    GameEventType.RefreshNewItemsBadge,
                    GameEventType.HeroInventoryChanged,
                },
                CounterDelegate = BadgeActions.NewGearCount
            });

            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badges[2],
                Events = new HashSet<GameEventType>
                {
                    GameEventType.RefreshNewItemsBadge,
                    GameEventType.GlyphDocked,
                    GameEventType.HeroInventoryChanged
                },
                CounterDelegate = BadgeActions.NewOrbsCount
            });

            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badges[4],
                Events = new HashSet<GameEventType>
                {
                    GameEventType.RefreshNewItemsBadge,
                    GameEventType.HeroInventoryChanged,
                    GameEventType.RefreshPartInventoryBadge,
                    GameEventType.HeroPanelInventoryViewed
                },
                CounterDelegate = BadgeActions.NewSchemesCount
            });

            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badges[5],
                Events = BadgeActions.CollectionsBadgeEvents(),
                ExclemationDelegate = BadgeActions.Collection1ExclamationBadgeAction
            });

            QLBadge.CreateBadge(new QLBadge.Config
            {
                Parent = _badges[6],
                Events = BadgeActions.CollectionsBadgeEvents(),
                ExclemationDelegate = BadgeActions.Collection2ExclamationBadgeAction
            });
        }

        #endregion

        protected override void UpdateLocalization()
        {
            _equipped.text = Lexicon.Get(LexiconTags.T_EQUIPPED);
            _gear.text = Lexicon.Get(LexiconTags.B_GEAR);
            _orbs.text = Lexicon.Get(LexiconTags.T_ORBS);
            _items.text = Lexicon.Get(LexiconTags.B_ITEMS);
            _parts.text = Lexicon.Get(LexiconTags.T_PARTS);
            _collections1.text = Lexicon.Get(LexiconTags.B_COLLECTION_I);
            _collections2.text = Lexicon.Get(LexiconTags.B_COLLECTION_II);
        }

        #region Public methods from IHeroTabSwitcher

        public void SwitchToHero()
        {
            CenterOn(HeroPanelTabs.Hero);
        }

        public void SwitchToGear()
        {
            CenterOn(HeroPanelTabs.Gear);
        }

        public void SwitchToOrbs()
        {
            CenterOn(HeroPanelTabs.Orbs);
        }

        public void SwitchToSchemes()
        {
            CenterOn(HeroPanelTabs.Schemes);
        }

        public void SwitchToItems()
        {
            CenterOn(HeroPanelTabs.Items);
        }

        public void SwitchToCollections()
        {
            CenterOn(HeroPanelTabs.Collections1);
        }

        public void SwitchToCollections2()
        {
            CenterOn(HeroPanelTabs.Collections2);
        }

        public void SwitchToPets()
        {
            CenterOn(HeroPanelTabs.Pets);
        }

        /// <summary>
        /// After centering, when showExtendInventory is set, the hero inventory scroll is moved to
        /// vertical position 0, which in Unity's normalized coordinates is the bottom.
        /// </summary>
        public void SwitchToTab(HeroPanelTabs tab, bool animate = true, bool showExtendInventory = false)
        {
            CenterOn(tab, animate);

            if (showExtendInventory == false)
            {
                return;
            }

            _heroInventoryScroll.verticalNormalizedPosition = 0f;
        }
        #endregion

        public InventoryType GetCurrentInventoryType()
        {
            return _tabToInventoryType[CurrentTab];
        }

        /// <summary>
        /// Returns Unknown until a menu switch has happened since Enable, because -1 matches no
        /// setup unless one uses that id.
        /// </summary>
        public HeroPanelTabs GetPreviousTab()
        {
            return GetTabTypeById(_previewsTabIndex);
        }

        /// <summary>
        /// Marks each non-null Schemes item as seen for the home badge and skips any that are
        /// already marked.
        /// </summary>
        private static void UpdatePartsBadgeData()
        {
            var parts = GameMaster.World.Items.GetInventoryItems(InventoryType.Schemes);

            foreach (var part in parts)
            {
                if (part != null && !GameplaySettings.IsPartSeenHomeBadge(part.TemplateID))
                {
                    GameplaySettings.MarkPartAsSeenHomeBadge(part.TemplateID);
                }
            }
        }

        /// <summary>
        /// Maps the tab to its collection. If BadgeActions reports a slot that can be unlocked, it
        /// writes that slot number, filled through ref, for the collection into the persisted badge
        /// map. It always raises RefreshCollectionBadges afterwards. A non-collection tab would map
        /// to Unknown, but OnTabSwitch only calls this for the collection tabs.
        /// </summary>
        private static void SaveCollectionBadgesPogress(HeroPanelTabs currentTab)
        {
            CollectionsType type;

            switch (currentTab)
            {
                case HeroPanelTabs.Collections1:
                    type = CollectionsType.Collection1;
                    break;
                case HeroPanelTabs.Collections2:
                    type = CollectionsType.Collection2;
                    break;
                case HeroPanelTabs.Collections3:
                    type = CollectionsType.Collection3;
                    break;
                default:
                    type = CollectionsType.Unknown;
                    break;
            }

            int slotNumber = 0;

            if (BadgeActions.IsCollectionAbleToUnlockSlot(type, ref slotNumber))
            {
                GameplaySettings.CollectionBadges.Modify(badges =>
                {
                    badges[type] = slotNumber;
                    return badges;
                });
            }

            GameMaster.Events.Rise(GameEventType.RefreshCollectionBadges);
        }
    }
}
