/*
 * Hall of fame panel with ranking pages in _panels that snap horizontally, plus menu buttons that
 * jump between them. On enable it shows or hides the guild ranking button by a flag, and the guild
 * page one frame later, then either reuses rankings updated within the last 40 seconds or fetches
 * all four rankings one after another under a loading input block, and finally fills the pages.
 * The current page follows button taps and drag snapping; the matching button is made
 * non-interactable and its blink animation plays. The static _lastVisitedPage and _pageToDefault
 * let a caller reopen a chosen page once.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLHallOfFamePanelBehaviour : GenericPanel
	{
		[Header("Label tags")]
		[SerializeField] private string _menuHallOfFameTag;

		[Header("Button labels")]
		[SerializeField] private TextMeshProUGUI _menuHallOfFame;
		[SerializeField] private TextMeshProUGUI _menuYourRank;

		[Header("Page titles")]
		[SerializeField] private TextMeshProUGUI _pageTitleHallOfFame;
		[SerializeField] private TextMeshProUGUI _pageTitleYourRank;

		[Header("Buttons")]
		[SerializeField] private List<QLRankingPageBase> _panels;

		[SerializeField] private Button _buttonHallOfFame;
		[SerializeField] private Button _buttonYourRank;
		[SerializeField] private Button _buttonGuildsRanking;
		[SerializeField] private Button _buttonBossRank;

		[SerializeField] private QLRankingPageBase _guildsRankingPanel;

		[SerializeField] private QLBlinkAndBump _blinkAndBumpHallOfFame;
		[SerializeField] private QLBlinkAndBump _blinkAndBumpYourRank;
		[SerializeField] private QLBlinkAndBump _blinkAndBumpBossRank;
		[SerializeField] private QLBlinkAndBump _blinkAndBumpGuildsRanking;
		[SerializeField] private ScrollRectSnap _horizontalCenter;

		/// <summary>
		/// Static and shared by every instance; updated on each page change and used on the next
		/// enable only when _pageToDefault is false.
		/// </summary>
		public static RankingType _lastVisitedPage = RankingType.Power;
		/// <summary>
		/// One-shot: OpenDefaultTab resets it to true, so setting it false affects just the next
		/// open.
		/// </summary>
		public static bool _pageToDefault = true;

		private RankingType CurrentRankingType { get; set; }

		private const int REFRESH_RATE_IN_SECONDS = 40;
		
		public override float BackButtonScale => 0.6f;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.LocalizationChanged);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			_buttonGuildsRanking.gameObject.ChangeActive(GameMaster.Flags.HallOfFameGuildsRankingEnabled);

			// Guild page visibility is applied one frame later; the callback bails if the panel
			// was destroyed meanwhile.
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
			{
				if (this == null || Destroyed())
					return;

				if (_guildsRankingPanel == null)
					return;
					
				_guildsRankingPanel.gameObject.ChangeActive(GameMaster.Flags.HallOfFameGuildsRankingEnabled);
			}, this));

			CheckContet();
			// Subscribed on each enable and removed in OnDisable.
			_horizontalCenter.OnDragEndEvent += OnDragEnd;
			OpenDefaultTab();
		}

		protected override void OnDisable()
		{
			// enabled is still true here when the GameObject is being deactivated, and false when
			// this component itself was disabled.
			if (enabled)
			{
				_horizontalCenter.OnDragEndEvent -= OnDragEnd;
			}

			base.OnDisable();
		}

		public override Rect BackButtonRect()
		{
			return new Rect(-89, -37, -140, -88);
		}

		private void CheckContet()
		{
			var ranking = GameMaster.World.Rankings.GetRankingByType(RankingType.Power);
			var heroRanking = GameMaster.World.Rankings.GetRankingByType(RankingType.HeroPower);
			var bossRanking = GameMaster.World.Rankings.GetRankingByType(RankingType.GlobalBossChallenge);

			// Any missing ranking or any older than 40 seconds triggers a refetch of all of them;
			// e.g. ages 10, 35 and 41 refetch because of the last.
			if (ranking == null || ranking.SecondsFromLastUpdate() > REFRESH_RATE_IN_SECONDS 
				|| heroRanking == null || heroRanking.SecondsFromLastUpdate() > REFRESH_RATE_IN_SECONDS
				|| bossRanking == null || bossRanking.SecondsFromLastUpdate() > REFRESH_RATE_IN_SECONDS)
			{
				RefreshContent();
			}
			else
			{
				// Cached path: end any loading block and fill the pages at once.
				InputBlocker.EndBlocking(BlockGroup.Loading);
				SetupContent();
			}
		}

		private void RefreshContent()
		{
			var guildRanking = Di.Resolve<GuildGlobalRanking>();
			guildRanking.ClearMyGuildPosition();
			
			InputBlocker.StartBlocking(BlockGroup.Loading);

			// Each request is sent only from the previous one's callback; only the last, guild
			// ranking, callback unblocks input and fills the pages.
			GameMaster.Network.SendRequest(new RankingsGetHeroRankingRequest(RankingType.Power), request =>
			{
				GameMaster.Network.SendRequest(new RankingsGetHeroRankingRequest(RankingType.HeroPower), secondRequest =>
				{
					GameMaster.Network.SendRequest(new RankingsGetHeroRankingRequest(RankingType.GlobalBossChallenge), thirdRequest => 
					{
						GameMaster.Network.SendRequest(new RankingsGetGuildRankingRequest("global_guild"), fourthRequest =>
						{
							// Input is unblocked before the destroyed check, so it doesn't stay
							// blocked if the panel went away mid-fetch.
							InputBlocker.EndBlocking(BlockGroup.Loading);

							if (this == null || Destroyed())
								return;

							SetupContent();
						});
					});
				});
			});
		}

		private void SetupContent()
		{
			// Needs at least four entries in _panels; fewer throws an out-of-range exception.
			_panels[0].SetSlots();
			_panels[1].SetSlots();
			_panels[2].SetSlots();
			_panels[3].SetSlots();
		}

		protected override void UpdateLocalization()
		{
			// The T_TOP_X text is filled with the number 20.
			_pageTitleHallOfFame.text = Lexicon.Get(LexiconTags.T_TOP_X, 20);
			_pageTitleYourRank.text = Lexicon.Get(LexiconTags.T_YOUR_RANK);

			_menuHallOfFame.text = Lexicon.GetByTextTag(_menuHallOfFameTag);
			_menuYourRank.text = Lexicon.Get(LexiconTags.T_YOUR_RANK);

			base.UpdateLocalization();
		}

		private void OpenDefaultTab()
		{
			// Hero power opens by default, or the last visited page when a caller set
			// _pageToDefault to false beforehand.
			CurrentRankingType = _pageToDefault ? RankingType.HeroPower : _lastVisitedPage;
			_pageToDefault = true;

			SetMenuButtons();
			// Only activates every page's GameObject; no scroll position is changed.
			SetLocalScrollsToTop();
			CenterOnTab(CurrentRankingType);
		}

		private void SetLocalScrollsToTop()
		{
			for (var i = 0; i < _panels.Count; i++)
			{
				_panels[i].gameObject.Activate();
			}
		}

		private void OnDragEnd(Transform snappedTransform)
		{
			if (snappedTransform == null)
				return;

			var page = snappedTransform.GetComponent<QLRankingPageBase>();
			if (page == null)
				return;

			// A drag that settles on a page updates both the current and the remembered page.
			CurrentRankingType = page.GetRankingType();
			_lastVisitedPage = CurrentRankingType;

			SetMenuButtons();
		}

		private void SetMenuButtons()
		{
			// Each button is disabled while its own page is showing.
			_buttonHallOfFame.interactable = CurrentRankingType != RankingType.Power;
			_buttonYourRank.interactable = CurrentRankingType != RankingType.HeroPower;
			_buttonBossRank.interactable = CurrentRankingType != RankingType.GlobalBossChallenge;
			_buttonGuildsRanking.interactable = CurrentRankingType != RankingType.GuildsEventBattleRanking;
			// Blink animations run only when all four are assigned; the current page's gets true,
			// the rest false.
			if (_blinkAndBumpHallOfFame != null && _blinkAndBumpYourRank != null && _blinkAndBumpBossRank != null && _blinkAndBumpGuildsRanking != null)
			{
				_blinkAndBumpHallOfFame.BlinkAndBumpAction(CurrentRankingType == RankingType.Power);
				_blinkAndBumpYourRank.BlinkAndBumpAction(CurrentRankingType == RankingType.HeroPower);
				_blinkAndBumpBossRank.BlinkAndBumpAction(CurrentRankingType == RankingType.GlobalBossChallenge);
				_blinkAndBumpGuildsRanking.BlinkAndBumpAction(CurrentRankingType == RankingType.GuildsEventBattleRanking);
			}
		}

		private void CenterOnTab(RankingType type)
		{
			// Snaps to the page whose type matches; if none matches, nothing snaps and
			// CurrentRankingType is unchanged.
			for (var i = 0; i < _panels.Count; i++)
			{
				if (_panels[i].GetRankingType() == type)
				{
					_horizontalCenter.Snap(i);
					CurrentRankingType = type;
					_lastVisitedPage = CurrentRankingType;
				}
			}
		}

		public void OpenHallOfFameRanking()
		{
			CenterOnTab(RankingType.Power);
		}

		public void OpenYourRankRanking()
		{
			// Scrolls inside the hero power page to the player's entry before snapping to that
			// page.
			ScrollToPlayerPosition(RankingType.HeroPower);
			CenterOnTab(RankingType.HeroPower);
		}

		public void OpenChallengeBossRank()
		{
			CenterOnTab(RankingType.GlobalBossChallenge);
		}

		public void OpenGuildsRanking()
		{
			CenterOnTab(RankingType.GuildsEventBattleRanking);
		}

		private void ScrollToPlayerPosition(RankingType rankingType)
		{
			for (var i = 0; i < _panels.Count; i++)
			{
				if (_panels[i].GetRankingType() == rankingType)
				{
					_panels[i].ScrollToPlayerPosition();
				}
			}
		}
	}
}
