/*
 * Runs the guild shop screen: a snapping scroll view with one page per tab (Limited, then
 * Unlimited), the matching bottom buttons, a refresh countdown, the hero's daily purchase limit
 * and a "no items" message. On enable it records the open time and asks the server for shop data.
 * A GuildShopUpdated event then rebuilds the tabs, limit, message and buttons. Update counts down
 * to the next shop change and requests fresh data when the countdown passes. The current tab index
 * and the in-flight request flag are static, so they persist across panel openings and are shared
 * with static callers.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLGuildShopPanel : GenericPanel
	{
		[Space]
		[SerializeField] private ScrollRectSnap     _scrollRectSnap;
		[SerializeField] private List<QLGuildShopPageBehaviour>        _guildShops;
		[SerializeField] private List<QLGuildShopBottomButtonBehaviour>        _guildBottomButtons;
		[SerializeField] private List<QLBlinkAndBump>        _blinkAndBumpObjects;
		
		[Space]
		[SerializeField] private TextMeshProUGUI _txtTimer;
		
		[Header("Currency")]
		[SerializeField] private CurrencySlotBehaviour _mbCurrency;
		[SerializeField] private uint _currencyTplId;
		[SerializeField] private Sprite _currencyCustomSprite = null;
		
		[Header("Fame Limit")]
		[SerializeField] private TextMeshProUGUI _txtLimit;
		[SerializeField] private Color _clrLimitReached;
		[SerializeField] private Color _clrLimitNotReached;

		[Header("No Items")]
		[SerializeField] private TextMeshProUGUI _txtNoItems;

		private Tornelia.Stone.TweenBase _tweenLimitText;
		
		/// <summary>
		/// Unix-style timestamp the countdown targets; any value below 1 means no countdown is
		/// shown.
		/// </summary>
		private int _resetTimestamp = -1;
		/// <summary>
		/// Last countdown value written to the label, so the text is rebuilt only when the seconds
		/// change.
		/// </summary>
		private int _lastResetTimestamp = -1;
		private int _previousTabIndex = -1;
		
		/// <summary>
		/// The index into this list is the index used for _guildShops, _guildBottomButtons and the
		/// scroll pages, so those lists must follow the same order.
		/// </summary>
		private static readonly List<GuildShopType> _tabsOrder = new List<GuildShopType>() { GuildShopType.Limited, GuildShopType.Unlimited };
		private static bool _requesting = false;
		
		//----------------------------------------------------------------------------------------
		// STATIC                                                                                 
		
		public static uint CurrencyTplId;
		private static int _currentTabIndex;
		
		public static void SetTab(int id)
		{
			// Valid indices are 0 and 1; an out-of-range index leaves the current tab unchanged.
			if (id < 0 || id >= _tabsOrder.Count)
			{
				GLog.Warning("[GuildShop] Selected tab is out of range");
				return;
			}
			_currentTabIndex = id;
		}
		
		public static void SetTab(GuildShopType type)
		{
			_currentTabIndex = GetIndexByType(type);
		}

		/// <summary>
		/// Allows only one request at a time and blocks input until the server answers.
		/// </summary>
		public static void RequestGuildShopData(bool refreshAllData = false)
		{
			if (_requesting)
			{
				return;
			}

			_requesting = true;
			InputBlocker.StartBlocking(BlockGroup.Loading);
			GameMaster.Network.SendRequest(new GetGuildShopRequest(refreshAllData), request =>
			{
				InputBlocker.EndBlocking(BlockGroup.Loading);
				_requesting = false;
			});
		}
		
		private static int GetIndexByType(GuildShopType type)
		{
			var index = 0;
			// Returns the index of the last match, or 0 when the type is not in the list.
			for (var i = 0; i < _tabsOrder.Count; i++)
			{
				if (_tabsOrder[i] == type)
				{
					index = i;	
				}
			}

			return index;
		}

		protected override void Awake()
		{
			base.Awake();

			for (int i = 0, iMax = _guildBottomButtons.Count; i < iMax; i++)
			{
				var id = i;
				_guildBottomButtons[i].SetDelegate(() => OnClickButton(id));
			}
			
			_scrollRectSnap.OnDragEndEvent += OnDragEnd;

			_mbCurrency.SetTemplateId(_currencyTplId, _currencyCustomSprite);
			CurrencyTplId = _currencyTplId;
			
			ListenToEvents(
				GameEventType.GuildShopOfferBought,
				GameEventType.GuildShopUpdated);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			GameplaySettings.GuildShopLastOpened.Set(Timer.Timestamp());

			// Requests all data when nothing is cached or when the cached shop's end time has
			// passed.
			var requestAll = true;
			var shop = GameMaster.World.GuildShops.GetFirst();
			if (shop != null)
			{
				requestAll = shop.EndTimestamp < Timer.Timestamp();
			}

			RequestGuildShopData(requestAll);
		}
		
		protected void Update()
		{
			if (_resetTimestamp < 1)
			{
				_txtTimer.text = string.Empty;
				return;
			}

			// For example, with a reset time of 1000 and a current time of 940, diff is 60 and the
			// label shows a 60-second countdown.
			var diff = _resetTimestamp - (int)Timer.Timestamp();
			if (diff == _lastResetTimestamp)
			{
				return;
			}

			// Once the countdown passes zero, a full refresh is requested once and the countdown
			// is cleared until the next update event sets it again.
			if (diff < 0)
			{
				if (!_requesting)
				{
					RequestGuildShopData(true);
					_resetTimestamp = -1;
					_lastResetTimestamp = -1;
				}
				_txtTimer.text = string.Empty;
				return;
			}

			_lastResetTimestamp = diff;
			_txtTimer.text = Lexicon.GetByTextTag("I_GUILDSHOP_REFRESH_IN",
				QLTextIconGetter.GetIconString(QLTextIconType.Timer) + " " + StringFormatter.TimeWithSymbols(diff, false, false, false, false));
		}
		
		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.GuildShopOfferBought:
					SetupDailyLimit(true);
					break;
				case GameEventType.GuildShopUpdated:
					Setup();
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		private void Setup()
		{
			var anyTabHasData = false;
			_resetTimestamp = -1;
			var shop = GameMaster.World.GuildShops.GetFirst();
			if (shop != null)
			{
				anyTabHasData = shop.Open;
				// An open shop counts down to its end; a closed one counts down to its opening. A
				// time already in the past turns the countdown off.
				_resetTimestamp = anyTabHasData ? (int)shop.EndTimestamp : (int)shop.StartTimestamp;
				if (_resetTimestamp < Timer.Timestamp())
				{
					_resetTimestamp = -1;
				}
			}

			SetupTabs(anyTabHasData);
			SetupDailyLimit(anyTabHasData);
			// The "no items" message is shown exactly when the shop is closed.
			SetupNoItems(!anyTabHasData);
			SetupButtons();
			
			// Scrolls to the stored tab, so a tab chosen earlier through SetTab is shown when the
			// data arrives.
			_scrollRectSnap.Snap(_currentTabIndex, false);
		}

		private void SetupTabs(bool showContent)
		{
			for (var i = 0; i < _tabsOrder.Count; i++)
			{
				var tabData = GameMaster.World.GuildShops.GetShop(_tabsOrder[i]);
				// ha a unlimited tabot nem mutatjuk, berakni es aktivalni sem szabad
				if (tabData != null && !GameMaster.Flags.GuildShopUnlimitedTab && tabData.Type == GuildShopType.Unlimited)
				{
					_guildBottomButtons[i].gameObject.Deactivate();
					_guildShops[i].gameObject.Deactivate();
					continue;
				}
			
				// limited: ha nem kapja be a databa
				if (tabData == null)
				{
					_guildBottomButtons[i].gameObject.Deactivate();
					_guildShops[i].gameObject.Deactivate();
					continue;
				}
				
				// ha mutatni kell a shopot: setup, akivalni
				if (showContent)
				{
					// The callback runs when a page reports the purchase limit, which shows an
					// alert and bumps the limit text.
					_guildShops[i].SetupContent(tabData, OnLimitReached);
				}
				else
				{
					_guildShops[i].ClearContent();
				}
				
				_guildBottomButtons[i].gameObject.Activate();
				_guildShops[i].gameObject.Activate();
			}
		}

		private void SetupDailyLimit(bool show) 
		{
			if (show)
			{
				if (GameMaster.Flags.GuildShopV2)
				{
					_txtLimit.text = Lexicon.GetByTextTag("L_GUILD_SHOP_LIMIT", GameMaster.World.GuildShops.HeroItemBought + "/" + GameMaster.World.GuildShops.HeroLimit);
					// Both branches use the same colour rule. For example, 5 bought with a limit
					// of 5 gives the reached colour, and 4 of 5 gives the normal one.
					_txtLimit.color = GameMaster.World.GuildShops.HeroItemBought >= GameMaster.World.GuildShops.HeroLimit ? _clrLimitReached : _clrLimitNotReached;
				}
				else
				{
					_txtLimit.text = Lexicon.GetByTextTag("L_GUILD_SHOP_LIMIT", GameMaster.World.GuildShopHeroComponents.GetDailyUsedSum() + "/" + GameMaster.World.GuildShops.HeroLimit);
					_txtLimit.color = GameMaster.World.GuildShopHeroComponents.GetDailyUsedSum() >= GameMaster.World.GuildShops.HeroLimit ? _clrLimitReached : _clrLimitNotReached;
				}
			}
			else
			{
				_txtLimit.text = string.Empty;
			}
		}

		private void SetupNoItems(bool show)
		{
			_txtNoItems.gameObject.ChangeActive(show);
		}

		private void SetupButtons()
		{
			for (int i = 0, iMax = _guildBottomButtons.Count; i < iMax; i++)
			{
				// Only the button of the current tab is active; every other button is deactivated.
				if (i == _currentTabIndex)
				{
					_guildBottomButtons[i].Activate();
				}
				else
				{
					_guildBottomButtons[i].Deactivate();
				}
			}
			
			//blink bump effect trigger
			if (_previousTabIndex != _currentTabIndex)
			{
				// The blink plays only when the tab has changed and that tab has a blink object;
				// the previous index is updated only when it plays.
				if (_currentTabIndex < _blinkAndBumpObjects.Count && _blinkAndBumpObjects[_currentTabIndex] != null)
				{
					_blinkAndBumpObjects[_currentTabIndex].StartBlinkAndBump();
					_previousTabIndex = _currentTabIndex;
				}
			}
		}
		
		private void BumpTween(ref Tornelia.Stone.TweenBase tween, Transform transform)
		{
			// Stops and removes a running bump first, so repeated alerts restart the scale from
			// 1.1 down to 1 over 0.3 seconds.
			if (tween != null)
			{
				tween.Stop();
				Tornelia.Stone.TweensManager.RemoveAnimation(tween);
				tween = null;
			}

			tween = new Tornelia.Stone.TweenScale(transform, Vector3.one * 1.1f, Vector3.one)
			{
				Time = 0.3f,
				Easing = Tornelia.Stone.TweenEasing.CreateSimple(Tornelia.Stone.EasingType.EaseOut),
				Creator = this,
			};
			tween.Play();
		}
		
		private void OnLimitReached()
		{
			AlertManager.Instance.ShowAlert("T_GUILD_SHOP_USER_DAILY_LIMIT_REACHED");
			BumpTween(ref _tweenLimitText, _txtLimit.transform);
		}

		//----------------------------------------------------------------------------------------
		// CLICKS                                                                                
		
		public void OnClickGuildShopLogButton()
		{
			PopupManager.Instance.ShowPopup(PopupType.GuildShopLogPopup, null);
		}
		
		public void OnClickButton(int index)
		{
			_currentTabIndex = index;
			_scrollRectSnap.Snap(_currentTabIndex, false);
			SetupButtons();
		}
		
		public void OnClickExit() 
		{ 
			// A hero with a positive guild ID returns to the guild screen; any other hero goes to
			// the city.
			var isInGuild = GameMaster.Hero.Stats.GuildID > 0;

			if (isInGuild)
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Guild);
			}
			else
			{
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.City);
			}
		}

		private void OnDragEnd(Transform t)
		{
			// After a drag, the snapped page decides the current tab.
			_currentTabIndex = _scrollRectSnap.GetCurrentIndex();
			SetupButtons();
		}
	}
}
