/*
 * Builds and refreshes a tabbed, horizontally snapping panel of craft challenges, with one tab
 * button and one vertical list of craft slots per tab, plus four token counters. OnEnable reloads
 * the tab data, then creates or reuses tabs, lists and slots, fills the token texts and badges,
 * and one frame later scrolls to the remembered tab. Lists and slots are pooled by tab ID and only
 * ever added, never destroyed; surplus ones are hidden. The two static fields keep the chosen tab
 * across reopenings. Dragging the pager or picking a tab keeps both snaps and the active tab
 * highlight in step.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class CraftChallengesMainPanelBehaviour : GenericPanel
    {
        [SerializeField] private GameObject _slotPrefab;
        [SerializeField] private GameObject _listPrefab;
        [SerializeField] private GameObject _tabPrefab;
        [SerializeField] private RectTransform _content;
        [SerializeField] private RectTransform _tabsParent;

        [SerializeField] private ScrollRectSnap _menuSnap;
        [SerializeField] private ScrollRectSnap _horizontalSnap;
        [SerializeField] private ScrollRectEx _horizontalScroll;

        [Header("Tokens")] [SerializeField] private List<TextMeshProUGUI> _txtTokens;

        /// <summary>
        /// Template IDs in uncommon, rare, epic, legendary order; SetTokens writes entry i into
        /// _txtTokens[i], so that list needs at least four texts.
        /// </summary>
        private List<uint> _tokenIds;

        /// <summary>
        /// Current tab data, reloaded on every enable; it is null when the panel was turned off by
        /// deactivating its GameObject.
        /// </summary>
        private List<ChallengeCraftTab> _tabsData;

        /// <summary>
        /// Badges are attached to tabs only on the first enable of this instance; tabs spawned on
        /// later enables get none.
        /// </summary>
        private bool _badgesSet = false;

        /// <summary>
        /// Slots, lists and list content grids are all keyed by tab ID rather than by position, so
        /// a tab keeps its pooled objects when the tab order changes.
        /// </summary>
        private Dictionary<int, List<ChallengeCraftSlotBehaviour>> _slots =
            new Dictionary<int, List<ChallengeCraftSlotBehaviour>>();

        private Dictionary<int, ScrollRectEx> _scrolls = new Dictionary<int, ScrollRectEx>();
        private Dictionary<int, RectTransform> _grids = new Dictionary<int, RectTransform>();

        private List<ChallengeCraftTabBehaviour> _tabs = new List<ChallengeCraftTabBehaviour>();
        public List<ChallengeCraftTabBehaviour> Tabs => _tabs;

        /// <summary>
        /// Static, so the selection is shared by every instance and survives disabling; it is a
        /// position among _tabs, not a tab ID.
        /// </summary>
        public static int CurrentTabIndex;
        /// <summary>
        /// Tab ID of the last tab scrolled to, turned back into a position by FindTabIdToScrollTo
        /// on the next enable.
        /// </summary>
        public static int TabIdToScroll;
        
        public override Rect BackButtonRect()
        {
            return new Rect(-81, -20f, -134, -82);
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.NewChallengeCraftsProgressInfo);
            // Dragging the pager to a new page selects the matching tab button.
            _horizontalSnap.OnDragEndIndexEvent += ChangeActiveTab;
            _tokenIds = new List<uint>
            {
                GameMaster.World.Config.CraftTokenUncommonTplId,
                GameMaster.World.Config.CraftTokenRareTplId,
                GameMaster.World.Config.CraftTokenEpicTplId,
                GameMaster.World.Config.CraftTokenLegendaryTplId
            };
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewChallengeCraftsProgressInfo:
                {
                    // Rebuilds slots from the fresh progress data; tabs and tokens are not
                    // refreshed here.
                    SetScrolls();
                    break;
                }

                default:
                {
                    break;
                }
            }

            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            Init();

            if (_tabsData == null || _tabsData.Count == 0)
            {
                // With no tabs the panel hands over to the forge screen and returns early, so
                // base.OnEnable is not called on this path.
                GameMaster.Switcher.ShowForgeScreen();

                Log.Message(MessageType.Warning, $"There is no active crafts");
                return;
            }

            SetTabs();
            SetScrolls();
            SetTokens();
            SetupBadges();
            FindTabIdToScrollTo();
            
            // Copied to a local so the delayed job scrolls to the index chosen now, even if
            // CurrentTabIndex changes before the next frame.
            var index = CurrentTabIndex;
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1,
                () =>
                {
                    ScrollToTab(index, true);
                }, this));

            base.OnEnable();
        }

        /// <summary>
        /// If several tabs share the ID, the last match wins; if none match, CurrentTabIndex keeps
        /// its old value. Sibling order equals spawn order under _tabsParent.
        /// </summary>
        private void FindTabIdToScrollTo()
        {
            for (int i = 0, length = _tabs.Count; i < length; ++i)
            {
                if (_tabs[i].GetTabID() == TabIdToScroll)
                {
                    CurrentTabIndex = _tabs[i].transform.GetSiblingIndex();
                }
            }
        }

        private void SetupBadges()
        {
            if (_badgesSet)
            {
                return;
            }

            _badgesSet = true;
            var events = BadgeActions.GetForgeCraftEvents();
            for (var i = 0; i < _tabs.Count; i++)
            {
                // Each delegate needs its own copy of the loop index; capturing i would give every
                // badge the final value.
                var index = i;
                QLBadge.CreateBadge(new QLBadge.Config
                {
                    Parent = _tabs[i].BadgeParent,
                    Events = events,
                    ExclemationDelegate = () =>
                    {
                        // The delegate runs later, possibly after tabs changed, so it rechecks the
                        // bounds and shows no exclamation when out of range.
                        if (_tabs == null || _tabs.Count == 0 || index < 0 || index >= _tabs.Count)
                        {
                            return false;
                        }

                        var tabId = _tabs[index].GetTabID();
                        return BadgeActions.CraftExclamationPerTab(tabId);
                    }
                });
            }
        }

        protected override void OnDisable()
        {
            // Unity leaves enabled true when the GameObject is deactivated but sets it false when
            // only the component is disabled, so data is dropped only in the first case.
            if (enabled)
            {
                _tabsData = null;
            }

            base.OnDisable();
        }

        private void Init()
        {
            _tabsData = GameMaster.World.ChallengeCrafts.Tabs.GetAll();
        }

        private void ChangeActiveTab(int index)
        {
            if (_tabs.Count == 0)
            {
                return;
            }

            // The static index may come from another instance or an earlier, larger tab set; for
            // example, with 3 tabs a stored 5 is clamped to 2 before it is used.
            CurrentTabIndex = Mathf.Clamp(CurrentTabIndex, 0, _tabs.Count - 1);
            index = Mathf.Clamp(index, 0, _tabs.Count - 1);
            _tabs[CurrentTabIndex].IsActive = false;

            _tabs[index].IsActive = true;

            CurrentTabIndex = index;

            // Horizontal snapping on the tab menu is switched on only for this programmatic snap
            // and off again afterwards.
            _menuSnap.EnableHorizontalSnap(true);
            _menuSnap.Snap(CurrentTabIndex, true);
            _menuSnap.EnableHorizontalSnap(false);
        }

        private void SpawnTabs()
        {
            // Spawns only the missing tabs: with 5 data entries and 3 existing tabs it creates 2,
            // and with fewer entries it creates none.
            for (int i = 0, len = Mathf.Max(0, _tabsData.Count - _tabs.Count); i < len; i++)
            {
                var tab = Instantiate(_tabPrefab, _tabsParent);

                if (tab == null)
                {
                    Log.Message(MessageType.Warning, $"Spawned tab in craft panel is equal null");
                    // A failed instantiation stops the loop, leaving fewer tabs than data entries.
                    return;
                }

                tab.transform.localScale = Vector3.one;
                tab.transform.localPosition = Vector3.zero;

                _tabs.Add(tab.GetComponent<ChallengeCraftTabBehaviour>());
            }
        }

        private void SetTabs()
        {
            SpawnTabs();

            for (int i = 0, length = _tabs.Count; i < length; i++)
            {
                var tab = _tabs[i];

                // Pooled tabs beyond the current data count are hidden rather than destroyed.
                if (i >= _tabsData.Count)
                {
                    tab.gameObject.Deactivate();
                }
                else
                {
                    tab.gameObject.Activate();
                    // Passes ScrollToTab as the callback so clicking a tab moves the pager.
                    tab.Setup(ScrollToTab, _tabsData[i]);
                }
            }
        }

        public void ScrollToTabWithRewardItem(uint ItemTplId, bool instant)
        {
            int id = GetTabIdWithRewardItem(ItemTplId);
            if (id < 0)
            {
                return;
            }

            ScrollToTab(id, instant);
        }

        /// <summary>
        /// Returns the position in _tabsData, not a tab ID, of the first tab with a craft whose
        /// main reward includes the template, or -1. For example, a match only in the third tab's
        /// crafts gives 2.
        /// </summary>
        private int GetTabIdWithRewardItem(uint ItemTplId)
        {
            int length = _tabsData.Count;
            for (int i = 0; i < length; ++i)
            {
                if (_tabsData[i] == null)
                {
                    continue;
                }

                var crafts = GameMaster.World.ChallengeCrafts.GetCraftsForTab(_tabsData[i].ID);
                for (int j = 0; j < crafts.Count; ++j)
                {
                    var rewards = crafts[j].MainReward.Items;
                    for (int k = 0; k < rewards.Count; ++k)
                    {
                        if (rewards[k].TemplateID == ItemTplId)
                        {
                            return i;
                        }
                    }
                }
            }

            return -1;
        }

        private void ScrollToTab(int index, bool instant)
        {
            var tabsLength = _tabs.Count;

            if (tabsLength == 0)
            {
                return;
            }

            // Out-of-range requests are clamped: with 4 tabs, 7 becomes 3 and -2 becomes 0.
            if (index >= tabsLength)
            {
                index = tabsLength - 1;
            }

            if (index < 0)
            {
                index = 0;
            }

            ChangeActiveTab(index);
            // Snaps the pager to the same index; this relies on list i being sibling i, which
            // SetScrolls arranges.
            _horizontalSnap.Snap(index, instant);

            // Stores the ID so the next OnEnable can find this tab again even if its position
            // changes.
            TabIdToScroll = _tabs[index].GetTabID();
        }

        private void SetTokens()
        {
            for (int i = 0; i < _tokenIds.Count; i++)
            {
                _txtTokens[i].text = GameMaster.World.Items.ItemAmount(_tokenIds[i]).ToString();
            }
        }

        private void SpawnScrolls(int tabId)
        {
            // One list per tab ID is created once and then reused.
            if (_scrolls.ContainsKey(tabId))
            {
                return;
            }

            var list = Instantiate(_listPrefab, _content);

            if (list == null)
            {
                Log.Message(MessageType.Warning, $"Spawned list prefab is equal null");
                return;
            }

            list.transform.localScale = Vector3.one;
            list.transform.localPosition = Vector3.zero;
            var scroll = list.GetComponent<ScrollRectEx>();
            // Links the vertical list to the horizontal scroll and snap.
            scroll.SetParentScroll(_horizontalScroll);
            scroll.SetParentSnap(_horizontalSnap);
            _scrolls[tabId] = scroll.GetComponent<ScrollRectEx>();
            _grids[tabId] = scroll.content.GetComponent<RectTransform>();
        }

        private void SpawnSlots(int tabId, int amount, Transform parent)
        {
            if (!_slots.ContainsKey(tabId))
            {
                _slots[tabId] = new List<ChallengeCraftSlotBehaviour>();
            }

            // Only tops up the pool: a tab with 2 slots and 5 crafts gets 3 new ones; with more
            // slots than crafts, none are added.
            amount = Mathf.Max(0, amount - _slots[tabId].Count);

            for (int i = 0; i < amount; i++)
            {
                // Slots are parented to the grid stored for this tab ID.
                var slot = Instantiate(_slotPrefab, _grids[tabId], false);

                if (slot == null)
                {
                    Log.Message(MessageType.Warning, $"Spawned slot in craft challenege panel is equal null");
                    return;
                }

                slot.transform.localScale = Vector3.one;
                slot.transform.localPosition = Vector3.zero;

                _slots[tabId].Add(slot.GetComponent<ChallengeCraftSlotBehaviour>());
            }
        }

        private void SetScrolls()
        {
            int len = _tabsData.Count;
            var activeIds = new HashSet<int>();

            for (int i = 0; i < len; i++)
            {
                // Null tab data entries share ID 0, so they all use the same list.
                var id = _tabsData[i] != null ? _tabsData[i].ID : 0;
                SpawnScrolls(id);
                var scroll = _scrolls[id];
                activeIds.Add(id);
                // Puts lists in tab order, so page i of the pager shows tab i.
                scroll.transform.SetSiblingIndex(i);
                // Never true inside this loop; lists from tabs that no longer exist are hidden
                // after it.
                if (i >= len)
                {
                    scroll.gameObject.Deactivate();
                }
                else
                {
                    scroll.gameObject.Activate();
                    var crafts = GameMaster.World.ChallengeCrafts.GetCraftsForTab(id);

                    // With no craft list the tab's list stays visible with whatever slots it
                    // already had.
                    if (crafts == null) continue;

                    SpawnSlots(id, crafts.Count, scroll.content);

                    for (int j = 0; j < _slots[id].Count; j++)
                    {
                        var slot = _slots[id][j];
                        // Pooled slots beyond the current craft count are hidden; the rest are
                        // filled in craft order.
                        if (j >= crafts.Count)
                        {
                            slot.gameObject.Deactivate();
                        }
                        else
                        {
                            slot.gameObject.Activate();
                            slot.Setup(crafts[j]);
                        }
                    }
                }
            }

            // Lists for tab IDs that are absent from the current data are hidden but kept for
            // reuse.
            foreach (var pair in _scrolls)
            {
                if (!activeIds.Contains(pair.Key))
                {
                    pair.Value.gameObject.Deactivate();
                }
            }
        }
    }
}
