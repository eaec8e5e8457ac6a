/*
 * Drives a barter shop screen for one shop type. SetupContent is the entry point: it looks up the
 * shop, clamps the remembered page, builds the tabs, the page, the lock message, the layout and
 * the currency slots, then loads the top-bar graphic. The caller's finish callback is stored and
 * only runs when that graphic load reports back. _currentPage is shared by tabs, page and currency
 * slots. SetPage rebuilds the tabs each time so the selected-tab state follows the page. Game
 * events refresh the view while it is open, or leave the screen when the shop ends.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
	public class QLBarterShopPanelBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _titleLabel;
		[SerializeField] private TextMeshProUGUI _timerLabel;
		[SerializeField] private TextMeshProUGUI _lockMessage;
		
		[SerializeField] private QLGrid _tabGrid;
		[SerializeField] private RectTransform _tabWidget;
		[SerializeField] private RectTransform _topParent;
		[SerializeField] private QLGuildTributeAmountSlot[] _currencySlots;
		[SerializeField] private List<QLQmarkSpawnerBehaviour> _qmarks;
		[SerializeField] private List<QLBarterShopTabBehaviour> _tabs;
		
		[SerializeField] private QLBarterShopPage _page;
		[SerializeField] private RectTransform _pageTransform;
		[SerializeField] private GameObject _objSeparator;
		
		private GameObject _spawnedTop;
		private Action _onContentLoaded;

		private BarterShop _shop;
		private BarterShopType _shopType;
		private TimerType _timerType;
		private int _currentPage;

		private const int PAGE_TOP_ANCHOR = 300;
		private const int TAB_HEIGHT = 75;
		private const float TAB_HEIGHT_ON_TABLET = 57f;

		/// <summary>
		/// Types missing from this map get the default LexiconTags value from TryGetValue in
		/// SetText and SetLockMessage.
		/// </summary>
		private readonly Dictionary<BarterShopType, LexiconTags> _barterTitles = new Dictionary<BarterShopType, LexiconTags>
		{
			{ BarterShopType.DailyTask, LexiconTags.T_STAMP_SHOP_NAME },
			{ BarterShopType.Event, LexiconTags.T_EVENT_SHOP_NAME },
			{ BarterShopType.Journey, LexiconTags.T_BARREL_SHOP_NAME},
			{ BarterShopType.PVP, LexiconTags.T_HONOR_SHOP_NAME}
		};

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewBarterShops, GameEventType.BarterShopEnd);
			_currentPage = 0;
			base.Awake();
		}
		
		protected override void OnEnable()
		{
			base.OnEnable();
			GameMaster.Events.RiseNextFrame(GameEventType.RefreshBarterShopBadge);
			if(_objSeparator != null)
				_objSeparator.Activate();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// In Unity, `enabled` is still true here when the whole GameObject is being
			// deactivated, so the separator is hidden only in that case.
			if (enabled && _objSeparator != null && !_objSeparator.Destroyed())
				_objSeparator.Deactivate();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.NewBarterShops:
					SetText(_shopType);
					// Passes false so a data refresh keeps the current page and scroll position.
					SetPage(_shopType, _currentPage, false);
					SetCurrencyIcon();
					break;
				
				case GameEventType.BarterShopEnd:
					OnBarterShopEnd();
					break;
			}
			base.OnGameEvent(gameEvent);
		}

        private void Update()
        {
	        // Runs every frame, so the countdown text is rebuilt each frame while the timer exists
	        // and the shop asks for it.
	        if (Timer.HasTimer(_timerType) && _shop != null && _shop.ShowTimer)
	        {
		        _timerLabel.gameObject.Activate();
		        _timerLabel.text = Lexicon.GetByTextTag("I_BARTER_NEW_DELIVERY_IN") + " " + QLTextIconGetter.GetIconString(QLTextIconType.Timer)
		                           + " " + StringFormatter.TimeWithSymbols(Timer.GetSecondsLeft(_timerType), false, false, false, false);
	        }
	        else
	        {
		        _timerLabel.gameObject.Deactivate();
	        }
        }

        public void SetupContent(BarterShopType type, Action onFinish)
		{
			_onContentLoaded = onFinish;
			
			_shopType = type;
			_shop = GameMaster.World.BarterShops.GetShop(type);
			_timerType = BarterShops.GetTimerType(type);
			// Keeps the remembered page valid for a shop with fewer tabs. For example, page 2 with
			// two tabs becomes page 0.
			if (_shop != null && _shop.Tabs != null && _currentPage >= _shop.Tabs.Count)
				_currentPage = 0;
			
			if (_shop == null)
			{
				Log.Message(MessageType.Info, "Can't get barter shop of type: ", type);
			}

			SetText(type);

			// Tabs are built before SetPage, which builds them again once the page index is final.
			SetTabs(type);
			_page.SetDelegates();

			if (GameMaster.World.FeaturesUnlock.ShouldShowShop(type))
			{
				if(_shop != null)
					_shop.SetTimer();
				SetPage(type, _currentPage, true);
				SetQmarks(type);
			}
			
			SetLockMessage(type);
			SetupTabsWidgetAndPageHeight();
			SetCurrencyIcon();
			LoadGraphics(type);
		}

		private void OnContentLoaded()
		{
			_onContentLoaded?.Invoke();
			// Cleared so one setup triggers its callback at most once, even if a later load
			// completes.
			_onContentLoaded = null;
		}
		
		private void SetLockMessage(BarterShopType type)
		{
			if (_lockMessage == null) return;
			_barterTitles.TryGetValue(type, out var title);
			_lockMessage.text = Lexicon.Get(LexiconTags.I_FEATURE_LOCKED, Lexicon.Get(title), GameMaster.World.FeaturesUnlock.UnlockLevel(GameMaster.World.FeaturesUnlock.TypeFromBarterShopType(type)));
			// Shown exactly when the shop is hidden by feature unlock, so it is the only content
			// of a locked shop.
			_lockMessage.gameObject.SetActive(!GameMaster.World.FeaturesUnlock.ShouldShowShop(type));
		}
		
		private void LoadGraphics(BarterShopType type)
		{
			if (_shop == null) return;
			
			ResourceLoader.LoadUUIBarterShopTopBar(_shop.TopBarGraphicID, type,
				prefab =>
				{
					// Called before the null check so the caller is released even when the prefab
					// fails to load.
					OnContentLoaded();
					if (prefab == null)
					{
						Log.Message(MessageType.Warning, "Can't get top background for bartershop, type: ", type);
						return;
					}
					if (_spawnedTop != null)
					{
						// Removes the previous top bar so repeated setups do not stack copies
						// under _topParent.
						Destroy(_spawnedTop);
					}
					_spawnedTop = InstantiatePrefab(prefab, _topParent);
				});
		}

		private GameObject InstantiatePrefab(GameObject prefab, Transform parent)
		{
			if (parent == null) return null;
			
			var widget = Instantiate(prefab);
			if (widget == null)
			{
				Log.Message(MessageType.Warning, "Spawned widget is null");
				return null;
			}

			parent.gameObject.Activate();
			// Passing false keeps the prefab's local layout instead of its world position. Scale
			// and anchored position are then reset so it sits at the parent's origin.
			widget.transform.SetParent(parent, false);
			widget.transform.localScale = Vector3.one;
			
			var rect = widget.GetComponent<RectTransform>();
			if (rect != null)
			{
				rect.anchoredPosition = Vector3.zero;
			}

			return widget;
		}
		
		private void SetQmarks(BarterShopType type)
		{
			for (int i = 0; i < _qmarks.Count; i++)
			{
				// Only the marker whose type matches this shop's qmark type stays active.
				_qmarks[i].gameObject.SetActive(_qmarks[i].GetQmarkType() == BarterShops.GetQmarkType(type));
			}
		}
		
		private void SetCurrencyIcon()
		{
			if (_shop == null || _shop.Currency == null || _currencySlots == null)
				return;

			var items = _shop.GetItemsCurrencies(_currentPage);
			
			for (int i = 0; i < _currencySlots.Length; i++)
			{
				// Slots beyond the currency list are treated as empty. For example, three slots
				// and two currencies leave the third slot hidden.
				var currency = i < items.Count ? items[i] : null;
				var currencySlot = _currencySlots[i];

				// Deactivate slot if there is no currency for it
				if (currency == null)
				{
					currencySlot.gameObject.Deactivate();
				}
				else
				{
					currencySlot.Set(currency, false);
					currencySlot.gameObject.Activate();
				}
			}
		}
		
		private void SetText(BarterShopType type)
		{
			_barterTitles.TryGetValue(type, out var title);
			_titleLabel.text = Lexicon.Get(title);
		}
		
		private void SetTabs(BarterShopType type)
		{
			for(int i = 0, n = _tabs.Count; i < n; i++)
			{
				// Every tab starts hidden so that tabs with no matching shop page stay off.
				_tabs[i].gameObject.Deactivate();
			}
			
			if (_shop == null || _shop.Tabs == null) return;
			
			for (int i = 0, n = _shop.Tabs.Count; i < n; i++)
			{
				var tab = GetTab(i);
				if (tab == null) continue;
					
				tab.gameObject.Activate();
				var isSelected = _currentPage == i;
				tab.SetTab(i, _shop.Tabs[i], isSelected, !GameMaster.World.FeaturesUnlock.ShouldShowShop(_shop.Type));
				// The closure captures `type`, so clicking a tab reopens the page for the shop
				// type that was set up.
				tab.SetDelegate(index =>
				{
					SetPage(type, index, true);
					SetCurrencyIcon();
				});

			}

			_tabGrid.Reposition(false);
		}
		
		private void SetupTabsWidgetAndPageHeight()
		{
			// With zero or one tab the strip is hidden and the page starts 300 units below the
			// top. With more tabs it starts at -375, which is 300 plus the 75-unit tab height.
			if (_shop == null ||  _shop.Tabs.Count <= 1)
			{
				var ofSetMax = _pageTransform.offsetMax;
				ofSetMax.y = -300;
				_pageTransform.offsetMax = ofSetMax;
				_tabWidget.gameObject.Deactivate();
			}
			else
			{
				var ofSetMax = _pageTransform.offsetMax;
				ofSetMax.y = -375;
				_pageTransform.offsetMax = ofSetMax;
				_tabWidget.gameObject.Activate();
			}
		}
		
		private void SetPage(BarterShopType type, int index, bool resetScrollPosition)
		{
			_currentPage = index;
			_page.SetPage(type, _currentPage, resetScrollPosition);
			SetTabs(type);
		}

		private void OnBarterShopEnd()
		{
			// Leaves the ended shop for the marketplace, alerts the player, and asks the server
			// for a fresh shop list.
			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Marketplace, null, null, false);
			AlertManager.Instance.ShowAlert("I_BARTER_SHOP_ENDED_ALERT");
			GameMaster.Network.SendRequest(new GetBarterShopsRequest(), null, false, true);
		}

		private QLBarterShopTabBehaviour GetTab(int pageIndex)
		{
			// Returns null when the shop has more tabs than prepared tab objects; SetTabs skips
			// those pages.
			if (_tabs.Count <= pageIndex)
			{
				Log.Message(MessageType.Warning, "Single barter shop do not have prepared that many tabs");
				return null;
			}
			return _tabs[pageIndex];
		}
	}
}
