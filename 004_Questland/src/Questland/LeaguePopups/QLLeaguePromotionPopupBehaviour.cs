/*
 * Shows the popup that tells the player whether their PvP league went down, went up or stayed the
 * same. Show first saves the promotion info's reload day into the settings. It then runs Setup,
 * which fills every visual part from the shared promotion info and the lazily cached hero league.
 * After that it clears ForcePromotionInfo and raises NewPvpPromotionLeagueInfo before the base
 * popup shows. Every part checks the flags in the same order: degradation first, then promotion,
 * then staying, so degradation wins when several flags are set.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland.LeaguePopups
{
    public class QLLeaguePromotionPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private TextMeshProUGUI _title;
        [SerializeField] private TextMeshProUGUI _subTitle;
        [SerializeField] private TextMeshProUGUI _leagueName;

        [SerializeField] private List<GameObject> _cupIcons;
        [SerializeField] private List<Color> _cupOverlayColors;
        [SerializeField] private Image _overlay;

        [SerializeField] private GameObject _upArrow;
        [SerializeField] private GameObject _downArrow;
        [SerializeField] private GameObject _demotionGO;
        [SerializeField] private GameObject _stayingBackground;

        /// <summary>
        /// Filled by League on its first read and reused afterwards; nothing shown here resets it,
        /// so a later league change is not picked up by this instance.
        /// </summary>
        private PvpLeague _cachedLeague;

        #region LocalizationTags

        private const string LEX_TAG_LEAGUE_BAD_NEWS = "T_LEAGUE_BAD_NEWS_DEGRADATION";
        private const string LEX_TAG_LEAGUE_EXCELENT_NEWS = "T_LEAGUE_EXCELENT_NEWS_PROMOTION";
        private const string LEX_TAG_LEAGUE_GOOD_JOB = "T_LEAGUE_GOOD_JOB_STAYING";

        private const string LEX_TAG_LEAGUE_BAD_NEWS_SUBTITLE = "T_LEAGUE_BAD_NEWS_DEGRADATION_SUBTITLE";
        private const string LEX_TAG_LEAGUE_EXCELENT_NEWS_SUBTITLE = "T_LEAGUE_EXCELENT_NEWS_PROMOTION_SUBTITLE";
        private const string LEX_TAG_LEAGUE_GOOD_JOB_SUBTITLE = "T_LEAGUE_GOOD_JOB_STAYING_SUBTITLE";

        #endregion

        private PvpLeague League
        {
            [CanBeNull]
            get
            {
                // When GetHeroLeague returns null, the cache stays null and the lookup runs again
                // on the next read.
                return _cachedLeague ?? (_cachedLeague = GameMaster.World.Leagues.GetHeroLeague());
            }
        }

        /// <summary>
        /// Not cached, so each Setup step reads the current world flags.
        /// </summary>
        private PvpLeaguePromotionInfo Info
        {
            get
            {
                return GameMaster.World.PvpLeaguePromotionInfo;
            }
        }

		public override Tornelia.Stone.TweenBase Show(object parameter)
        {
            // This is saved before Setup, so the reload day is stored even when Setup exits early
            // on a null league.
            GameplaySettings.LastPvpRecalculationDay.Set(Info.ReloadDay);
            Setup();
            // The flag is cleared before the event is raised, so listeners of
            // NewPvpPromotionLeagueInfo already see it as false.
            GameMaster.World.PvpLeaguePromotionInfo.ForcePromotionInfo = false;
            GameMaster.Events.Rise(GameEventType.NewPvpPromotionLeagueInfo);
			return base.Show(parameter);
        }

        private void SetupSubTitle()
        {
            // With none of the three flags set, the subtitle is emptied rather than left with old
            // text.
            if (Info.IsDegradated)
            {
                _subTitle.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_BAD_NEWS_SUBTITLE);
            }
            else if (Info.IsPromoted)
            {
                _subTitle.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_EXCELENT_NEWS_SUBTITLE);
            }
            else if (Info.IsStayingInLeague)
            {
                _subTitle.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_GOOD_JOB_SUBTITLE);
            }
            else
            {
                _subTitle.text = string.Empty;
            }
            
        }

        private void SetupLeagueName()
        {
            if (League == null)
            {
                _leagueName.text = string.Empty;
                return;
            }

            _leagueName.text = League.Name;
        }

        private void Setup()
        {
            // With no league, the error is logged and no widget is touched, so cups, texts and
            // arrows keep whatever state they had before.
            if (League == null)
            {
                GLog.Error("League in promotion popup is null");
                return;
            }

            SetupCup();
            SetupTitle();
            SetupLeagueName();
            SetupSubTitle();
            SetupDemotionGameObject();
            SetupStayingBackground();
            SetupOverlay();
            SetupArrow();
        }

        private void SetupStayingBackground()
        {
            // The background shows only for the staying case and is hidden for both promotion and
            // demotion.
            _stayingBackground.ChangeActive(Info.IsStayingInLeague);
        }


        private void SetupOverlay()
        {
            // The overlay's parent is toggled, not the image, so the whole overlay group is hidden
            // unless the player was promoted.
            _overlay.transform.parent.gameObject.ChangeActive(Info.IsPromoted);
            if (!Info.IsPromoted)
            {
                return;
            }
            
            // An unranked hero always gets the last colour in the list, whatever the league
            // number.
            if(GameMaster.Hero.Stats.IsUnranked)
            {
                _overlay.color = _cupOverlayColors[_cupOverlayColors.Count - 1];
                return;
            }

            if (League == null || League.Number < 1)
            {
                return;
            }

            // League numbers are one-based: league 1 uses colour index 0, and league 3 uses index
            // 2. Numbers below 1 leave the colour unchanged.
            _overlay.color = _cupOverlayColors[League.Number - 1];
        }

        private void SetupDemotionGameObject()
        {
            _demotionGO.ChangeActive(Info.IsDegradated);
        }

        private void SetupTitle()
        {
            if (Info.IsDegradated)
            {
                _title.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_BAD_NEWS);
            }
            else if (Info.IsPromoted)
            {
                _title.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_EXCELENT_NEWS);
            }
            else if (Info.IsStayingInLeague)
            {
                _title.text = Lexicon.GetByTextTag(LEX_TAG_LEAGUE_GOOD_JOB);
            }
            else
            {
                _title.text = string.Empty;
            }
        }

        private void SetupArrow()
        {
            // Degradation shows only the down arrow, promotion shows only the up arrow, and
            // staying or no flag hides both.
            if (Info.IsDegradated)
            {
                _downArrow.gameObject.Activate();
                _upArrow.gameObject.Deactivate();
            }
            else if (Info.IsPromoted)
            {
                _downArrow.gameObject.Deactivate();
                _upArrow.gameObject.Activate();
            }
            else
            {
                _downArrow.gameObject.Deactivate();
                _upArrow.gameObject.Deactivate();
            }
        }

        private void SetupCup()
        {
            
            // Every cup is hidden first, so at most one is visible, and a demoted player sees
            // none.
            foreach (var cup in _cupIcons.Each())
            {
                cup.Deactivate();
            }

            if (Info.IsDegradated)
            {
                return;
            }
            
            if (GameMaster.Hero.Stats.IsUnranked)
            {
                // An unranked hero shows the last cup in the list.
                _cupIcons[_cupIcons.Count - 1].Activate();
                return;
            }

            if (League == null || League.Number < 1)
            {
                return;
            }

            // As with the overlay colour, league 2 activates _cupIcons[1].
            _cupIcons[League.Number - 1].Activate();
        }


        public void OnClickContinueButton()
        {
            PopupManager.Instance.HidePopup(PopupType);
        }
    }
}
