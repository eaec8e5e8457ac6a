/*
 * Hosts the barter shop screen: four shop types in a fixed order, each paired by position with a
 * shop panel, a bottom tab button and an optional blink effect. On enable it blocks input and
 * starts loading content for each shop that exists. It hides the tabs of missing shops, snaps the
 * scroll view to the current tab and refreshes the "new" labels. Input is unblocked once every
 * started load has reported back. The selected tab index is static, so it survives between
 * openings and can be preset through SetTab; it changes on tab clicks and when a drag ends.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLBarterShopMainPanelBehaviour : GenericPanel
    {
        /// <summary>
        /// Position in this list is the tab index. The serialized shop, button and blink lists are
        /// read at the same positions, so each needs entries lined up with this order.
        /// </summary>
        private static readonly List<BarterShopType> _tabsOrder = new List<BarterShopType>{ BarterShopType.DailyTask, BarterShopType.Journey, BarterShopType.PVP, BarterShopType.Event };
        [SerializeField] private List<QLBarterShopPanelBehaviour> _barterShops;
        [SerializeField] private List<QLBarterShopBottomButttonBehaviour> _barterBottomButtons;
        [SerializeField] private ScrollRectSnap _scrollRectSnap;
        [SerializeField] private List<QLBlinkAndBump> _blinkAndBumpObjects;

        private int _shopsLoadingCount;
        /// <summary>
        /// Static, so SetTab can choose the tab before the panel is enabled, and OnEnable snaps to
        /// it.
        /// </summary>
        private static int _currentTabIndex;
        /// <summary>
        /// Starts at -1, so the first activation of any tab plays its blink effect.
        /// </summary>
        private int _previousTabIndex = -1;

        public static void SetTab(BarterShopType type)
        {
            _currentTabIndex = GetIndexByType(type);
        }

        /// <summary>
        /// Returns the position of the type in _tabsOrder. A type missing from the list gives 0,
        /// which opens the first tab.
        /// </summary>
        private static int GetIndexByType(BarterShopType type)
        {
            var index = 0;
            for (int i = 0; i < _tabsOrder.Count; i++)
            {
                if (_tabsOrder[i] == type)
                {
                    index = i;
                }
            }

            return index;
        }

        public override Rect BackButtonRect()
        {
            return new Rect(-100f, 0f, -175f, 64f);
        }
        
        protected override void Awake()
        {
            for (int i = 0, count = _barterBottomButtons.Count; i < count; i++)
            {
                // A for-loop variable is one variable shared by all iterations. Lambdas capturing
                // i directly would all see its final value, count, so the copy gives each delegate
                // its own index.
                int tmp = i; //avoid lamda capture
                _barterBottomButtons[i].SetDelegate(()=>OnClickButton(tmp));
            }
            _scrollRectSnap.OnDragEndEvent += OnDragEnd;
            base.Awake();
        }

        private void OnDragEnd(Transform t)
        {
            // The snap component reports which page the drag settled on, and the buttons follow
            // it.
            _currentTabIndex = _scrollRectSnap.GetCurrentIndex();
            ActivateAndDeactivateButtons();
        }

        protected override void OnEnable()
        {
            // Input stays blocked until SetupTabs finds nothing to load or ShopContentLoaded sees
            // the last load finish.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            SetupTabs();

            _scrollRectSnap.Snap(_currentTabIndex, false);
            ActivateAndDeactivateButtons();
            SetNewLabels();
            base.OnEnable();
        }

        private void SetupTabs()
        {
            for (int i = 0; i < _tabsOrder.Count; i++)
            {
                var shop = GameMaster.World.BarterShops.GetShop(_tabsOrder[i]);
                if (shop == null)
                {
                    _barterBottomButtons[i].gameObject.Deactivate();
                    _barterShops[i].gameObject.Deactivate();
                    continue;
                }

                // Each existing shop adds one pending load and passes ShopContentLoaded as its
                // completion callback.
                _shopsLoadingCount++;
                _barterShops[i].SetupContent(_tabsOrder[i], ShopContentLoaded);
                _barterBottomButtons[i].Setup(_tabsOrder[i]);

                _barterBottomButtons[i].gameObject.Activate();
                _barterShops[i].gameObject.Activate();
            }

            // No shop started loading, so no callback will come to end the blocking.
            if (_shopsLoadingCount == 0)
                InputBlocker.EndBlocking(BlockGroup.Loading);
        }

        /// <summary>
        /// Counts down one finished load and ends blocking at zero or below. With three shops
        /// loading, the third call ends it.
        /// </summary>
        private void ShopContentLoaded()
        {
            if ((_shopsLoadingCount -= 1) <= 0)
            {
                InputBlocker.EndBlocking(BlockGroup.Loading);
            }
        }

        public void OnClickButton(int index)
        {
            _currentTabIndex = index;
            ActivateAndDeactivateButtons();
            _scrollRectSnap.Snap(_currentTabIndex, false);
            
        }

        /// <summary>
        /// Only the button at the current index is selected and the rest go idle. An index past the
        /// button count leaves every button idle.
        /// </summary>
        private void ActivateAndDeactivateButtons()
        {
            for (int i = 0, count = _barterBottomButtons.Count; i < count; i++)
            {
                if (i == _currentTabIndex)
                {
                    _barterBottomButtons[i].SetActive();
                }
                else
                {
                    _barterBottomButtons[i].Deactivate();
                }
            }

            // The blink plays once per tab change. It needs an index different from the last
            // blinked one, inside the list, with a non-null entry. _previousTabIndex moves only
            // when a blink plays.
            if (_previousTabIndex != _currentTabIndex
                && _currentTabIndex < _blinkAndBumpObjects.Count
                && _blinkAndBumpObjects[_currentTabIndex] != null)
            {
                _blinkAndBumpObjects[_currentTabIndex].StartBlinkAndBump();

                _previousTabIndex = _currentTabIndex;
            }
        }

        /// <summary>
        /// Marks a tab "new" when its shop started after the saved last visit, or when no visit is
        /// saved. With last visit 1000, a start of 1500 shows the label and a start of 900 does
        /// not. Positions without a button are skipped, and missing shops get no label.
        /// </summary>
        private void SetNewLabels()
        {
            if(GameplaySettings.TradeShopVisitTimes == null)
                return;
            
            Dictionary<BarterShopType, double> visitsDic = GameplaySettings.TradeShopVisitTimes.Get();

            //Shops Visit
            for (int i = 0; i < _tabsOrder.Count; i++)
            {
                var type = _tabsOrder[i];
                var shop = GameMaster.World.BarterShops.GetShop(type);
                var tabBtn = i < _barterBottomButtons.Count ? _barterBottomButtons[i] : null;
                
                if(tabBtn == null)
                    continue;
                
                if (shop == null)
                {
                    tabBtn.SetNewLabel(false);
                    continue;
                }

                if (visitsDic.ContainsKey(type))
                {
                    var lastVisitTime = visitsDic[type];
                    tabBtn.SetNewLabel(shop.StartTimeStamp > lastVisitTime);
                }
                else
                {
                    //never visited before
                    tabBtn.SetNewLabel(true);
                }
            }
            
            //Features Visit
            for (int i = 0; i < _tabsOrder.Count; i++)
            {
                // This second pass sets every button's label again and also clears it when
                // ShouldShowShop is false. Because it runs last, its result is what is shown.
                var type = _tabsOrder[i];
                var shop = GameMaster.World.BarterShops.GetShop(type);
                var tabBtn = i < _barterBottomButtons.Count ? _barterBottomButtons[i] : null;
                
                if(tabBtn == null)
                    continue;
                
                if (shop == null || !GameMaster.World.FeaturesUnlock.ShouldShowShop(type))
                {
                    tabBtn.SetNewLabel(false);
                    continue;
                }

                if (visitsDic.ContainsKey(type))
                {
                    var lastVisitTime = visitsDic[type];
                    tabBtn.SetNewLabel(shop.StartTimeStamp > lastVisitTime);
                }
                else
                {
                    //never visited before
                    tabBtn.SetNewLabel(true);
                }
            }
        }
    }
}
