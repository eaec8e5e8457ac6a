/*
 * Runs the items index screen, a horizontally snapping scroll of tab pages with a row of buttons
 * that reflects the current page. On Start it creates one grid from the template and hands that
 * grid and the template to each index panel while all tabs are briefly active, then opens tab 0.
 * Each enable refreshes the index, returns to tab 0, updates the point bars and merges discovered
 * items into the home badge list. Leaving a tab by button, by swipe or by disabling the panel asks
 * that tab's panel to mark its content as seen.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLItemsIndexPanelBehaviour : GenericPanel
    {
        [SerializeField] private QLItemsIndexGrid _itemsCollectionTemplate;
        [SerializeField] private ScrollRectEx _scroll;
        [SerializeField] private ScrollRectSnap _snap;
        [SerializeField] private GameObject[] _tabs;
        [SerializeField] private ItemsIndexButton[] _tabsButtons;
        [SerializeField] private ItemsIndexPointsBar[] _pointsBars;
        [SerializeField] private Color _buttonSelectedColor = Color.black;
        [SerializeField] private Color _buttonNotSelectedColor = Color.white;
        [SerializeField] private QLGearIndexPanelBehaviour[] _indexPanels;
        [SerializeField] private Transform _orbsBadgeNewTransform;
        
        private int _currentPageIndex;
        
        private QLItemsIndexGrid _currentGrid;
        private QLItemsIndexGrid _secondGrid;

        /// <summary>
        /// Tabs 0 and 1 map to _indexPanels 0 and 1; only the opened panel is flagged as in use.
        /// </summary>
        public void OpenGearIndexTab()
        {
            NavigateToTab(0);
            
            _indexPanels[1].SetInUse(false);
            _indexPanels[0].SetInUse(true);
        }
        
        public void OpenOrbsIndexTab()
        {
            NavigateToTab(1);
            _indexPanels[0].SetInUse(false);
            _indexPanels[1].SetInUse(true);
            
            var itemsIndex = Di.Resolve<ItemsIndex>();
            // When new orbs exist relative to the stored badge list, they are merged in so the
            // list covers every discovered orb.
            if (itemsIndex.HasNewItems(GameplaySettings.ItemsIndexSeenOrbsBadge.Get()))
            {
                GameplaySettings.ItemsIndexSeenOrbsBadge.Modify(x =>
                {
                    HashSet<uint> orbs = new HashSet<uint>(x);
                    orbs.UnionWith(itemsIndex.GetDiscoveredOrbs());
                    return orbs.ToList();
                });
            }

            // Raised on every open, even when nothing was merged.
            GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
        }

        public void OpenSetRewardsTab()
        {
            NavigateToTab(2);
        }

        protected override void Awake()
        {
            // The template stays hidden; PreloadTabs later uses it as the second grid.
            _itemsCollectionTemplate.gameObject.SetActive(false);
            _snap.OnDragEndEvent += SnapOnOnDragEndEvent;
            
            foreach (GameObject go in _tabs)
            {
                go.SetActive(false);
            }   
            
            base.Awake();
        }

        public void Start()
        {
            // Start follows OnEnable in Unity, so the first enable navigates before the panels are
            // preloaded.
            Preload();
            _scroll.horizontalNormalizedPosition = 0;
            
            QLBadge.CreateBadge(new QLBadge.Config()
            {
                Parent = _orbsBadgeNewTransform, 
                Events = BadgeActions.ItemsIndexOrbBadgeActions(), 
                NewTextDelegate = BadgeActions.ShowItemsIndexOrbsBadge
            });
        }

        private void Preload()
        {
            PreloadTabs();
        }

        /// <summary>
        /// IsPreloading spans the whole sequence; every tab is active while the panels preload and
        /// hidden again before OpenGearIndexTab shows tab 0.
        /// </summary>
        private void PreloadTabs()
        {
            GameMaster.Switcher.IsPreloading = true;
            _currentGrid = CreateTab();
            _secondGrid = _itemsCollectionTemplate;
            foreach (GameObject go in _tabs)
            {
                go.SetActive(true);
            }

            for (int i = 0; i < _indexPanels.Length; i++)
            {
                _indexPanels[i].Preload(_currentGrid, _secondGrid);
            }
            
            
            foreach (GameObject go in _tabs)
            {
                go.SetActive(false);
            }
            OpenGearIndexTab();
            GameMaster.Switcher.IsPreloading = false;
        }
        
        private QLItemsIndexGrid CreateTab()
        {
            GameObject collectionGO = Instantiate(_itemsCollectionTemplate.gameObject);
            QLItemsIndexGrid grid = collectionGO.GetComponent<QLItemsIndexGrid>();
            // The copy starts inactive; showing it is left to the panels.
            collectionGO.SetActive(false);
            return grid;
        }

        protected override void OnEnable()
        {
            ItemsIndex itemsIndex = Di.Resolve<ItemsIndex>();
            itemsIndex.RefreshItems();
            NavigateToTab(0);

            // Every bar gets the hero's current index points.
            int maxPoints = GameMaster.Hero.Stats.CurrentItemsIndexPoints;
            foreach (ItemsIndexPointsBar pointsBar in _pointsBars)
            {
                pointsBar.SetPoints(maxPoints);
            }

            if (itemsIndex.HasNewItems(GameplaySettings.ItemsIndexSeenHomeBadge.Get()))
            {
                GameplaySettings.ItemsIndexSeenHomeBadge.Modify(x =>
                {
                    HashSet<uint> gear = new HashSet<uint>(x);
                    gear.UnionWith(itemsIndex.GetDiscoveredItems());
                    return gear.ToList();
                });
            }
            
            GameMaster.Events.RiseNextFrame(GameEventType.ItemsIndexSeenChanged);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            // Closing the panel counts as leaving the current tab, so its content is marked seen.
            UpdateSeenTabs(_currentPageIndex);
            
            base.OnDisable();
        }

        private void SnapOnOnDragEndEvent(Transform snapTransform)
        {
            OnIndexChanged();
        }

        private void OnIndexChanged()
        {
            int prevTab = _currentPageIndex;
            // After a swipe the snap decides the page, and the page that was left is marked seen
            // if it changed.
            _currentPageIndex = _snap.GetCurrentIndex();
            UpdateSeenTabs(prevTab, _currentPageIndex);
            
            UpdateMenu();
        }
        
        private void UpdateMenu()
        {
            for (int i = 0; i < _tabsButtons.Length; ++i)
            {
                bool isSelected = _currentPageIndex == i;
                // The selected tab's button is disabled and gets the selected colour; all the
                // others stay clickable.
                _tabsButtons[i].Button.interactable = !isSelected;
                _tabsButtons[i].Label.color = isSelected ? _buttonSelectedColor : _buttonNotSelectedColor;
            }
        }

        /// <summary>
        /// Indices outside the scroll content's child count are ignored. Example: going from 1 to 0
        /// hides tab 1, shows tab 0, marks _indexPanels[1] as seen, then snaps to 0.
        /// </summary>
        private void NavigateToTab(int index)
        {
            if (index < 0 || index >= _scroll.content.childCount)
                return;
            _tabs[_currentPageIndex].SetActive(false);
            _tabs[index].SetActive(true);
            UpdateSeenTabs(_currentPageIndex, index);
            _currentPageIndex = index;
            _snap.Snap(_currentPageIndex);
        }
        
        private void UpdateSeenTabs(int prevTab, int currentTab)
        {
            // -1 stands for no tab; nothing is marked when the tab did not change.
            if (prevTab != -1 && prevTab != currentTab)
            {
                _indexPanels[prevTab].MarkCurrentTabAsSeend();
            }
        }

        private void UpdateSeenTabs(int currentTab)
        {
            if (currentTab != -1)
            {
                _indexPanels[currentTab].MarkCurrentTabAsSeend();
            }
        }
    }
}
