/*
 * Draws one row of the PvP league leaderboard from a RankingPosition and handles the row's
 * actions: opening a profile, starting a league fight and opening duel history. Setup picks one of
 * three layouts (normal row, promotion divider, degradation divider), then fills labels, colours,
 * buttons and arrows from the position and the current hero's state in GameMaster.
 * GetRankProgressIndex returns 0 for no change, 1 for advancing or 2 for dropping; that value
 * drives both the palette colour and the arrows. IsButtonFightActive is checked again when the
 * profile is opened, and StartFight either spends a league battle or offers the ticket popup.
 * OnDisable cancels pending work and clears the position, so Setup must run again before the row
 * acts.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

namespace Questland
{
    using System.Collections.Generic;
    using ModestTree;
    using TMPro;
    using Zenject;

    public class QLLeagueRankingSlotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField]
        protected TextMeshProUGUI _name;
        [SerializeField]
        protected TextMeshProUGUI _levelLabel;
        [SerializeField]
        protected TextMeshProUGUI _rankValueLabel;
        [SerializeField]
        protected TextMeshProUGUI _heroPower;
        [SerializeField]
        protected TextMeshProUGUI _winsLabel;
        [SerializeField]
        protected QLButtonLoader _buttonFight;
        [SerializeField]
        private GameObject _arrowUp;
        [SerializeField]
        private GameObject _arrowDown;
        [SerializeField]
        private List<UUITextMeshProColorPalette> _rankColorPalette;
        [SerializeField]
        private Color _lightTextColor;
        [SerializeField]
        private Color _darkTextColor;
        [SerializeField]
        private Color _orangeTextColor;
        [SerializeField]
        private GameObject _leagueSlotWrapper;
        [SerializeField]
        private GameObject _leagueSlotPromotion;
        [SerializeField]
        private GameObject _leagueSlotDegradation;
        [SerializeField]
        private GameObject _whiteBackground;
        [SerializeField]
        private GameObject _downloadingData;
        [SerializeField]
        private GameObject _buttonHistory;
        [SerializeField]
        private GameObject _battleBadge;
        [SerializeField]
        private TextMeshProUGUI _duelHistory;
        [SerializeField]
        private LeagueSlotDetailsBehaviour _leagueSlotDetails;

        /// <summary>
        /// Measured in seconds: battle history fetched within this window is shown without a new
        /// request.
        /// </summary>
        private const int SECONDS_TO_NEXT_UPDATE_OF_HISTORY_BATTLES = 10;

        /// <summary>
        /// Static, so the count is shared by every row; a positive value shows the battle badge on
        /// ranked rows, and OnShowHistory resets it to zero.
        /// </summary>
        public static int FightsLost;

        protected RankingPosition RankingPosition;
        [HideInInspector]
        public PvpLeague League;

        private bool IsHeroLeagueSlot
        {
            get
            {
                // Both the league number and its index must match the hero's stats, so a different
                // sub-league of the same tier does not count.
                return this.League != null && this.League.Number == GameMaster.Hero.Stats.LeagueNumber &&
                       this.League.Index == GameMaster.Hero.Stats.LeagueIndex;
            }
        }

        public virtual void Setup(RankingPosition rankingPosition)
        {
            this.DisableDownloadingDataObject();
            if (rankingPosition == null)
            {
                Log.Message(MessageType.Warning, "Given rank position is null");
            }

            this.RankingPosition = rankingPosition;
            SetupLeagueSlot();

            // Divider rows stop here so none of the player-specific labels or buttons are filled;
            // a null position logged above skips this check and continues with the null-safe steps.
            if (this.RankingPosition != null && (this.RankingPosition.IsFakePromotionRankingPosition ||
                this.RankingPosition.IsFakeDegradationRankingPosition))
            {
                return;
            }
            if (_avatarConfig != null)
            {
                // A null position gives hero id 0, which hides the avatar.
                int heroId = this.RankingPosition != null ? this.RankingPosition.HeroId : 0;
                _avatarConfig.SetupAvatar(heroId);
                _avatarConfig.ChangeActive(heroId > 0);
            }

            this.SetupName();
            this.SetupRankIcon();  
            this.SetupRankPosition();
            this.SetupLevelLabel();           
            this.SetupCurrentProgressLabel();          
            this.SetupButtons();
            this.SetupRankProgress();
            this.SetupTextColor();
            this.SetupWinsLabel();
            this.SetupLeagueSlotDetails();
            this.SetupSlotBackground();
        }

        private void SetupLeagueSlotDetails()
        {
            if (this._leagueSlotDetails != null)
            {
                this._leagueSlotDetails.Setup(RankingPosition, this.League);
            }
        }

        protected virtual void SetupWinsLabel()
        {
            // Wins are shown only to an unranked hero on the hero's own league slot; every other
            // case clears the label. HeroScore is used as the wins count.
            if (!GameMaster.Hero.Stats.IsUnranked || this.RankingPosition == null || !IsHeroLeagueSlot)
            {
                _winsLabel.text = string.Empty;
                return;
            }
            _winsLabel.text = Lexicon.Get(LexiconTags.I_LEADERBOARD_PANEL_WINS).ToUpper() + ": " + this.RankingPosition.HeroScore;
        }

        protected virtual void DisableDownloadingDataObject()
        {
            this._downloadingData.Deactivate();
        }

        protected virtual void SetupLeagueSlot()
        {
            // If any of the three layout objects is unassigned, the layout is left exactly as it
            // was.
            if (this._leagueSlotPromotion == null || this._leagueSlotWrapper == null || this._leagueSlotDegradation == null)
            {
                return;
            }

            // A null position hides the promotion divider and the normal wrapper but leaves the
            // degradation divider as it was.
            if (this.RankingPosition == null)
            {
                this._leagueSlotPromotion.gameObject.Deactivate();
                this._leagueSlotWrapper.gameObject.Deactivate();
                return;
            }

            if (this.RankingPosition.IsFakePromotionRankingPosition)
            {
                this._leagueSlotPromotion.Activate();
                this._leagueSlotDegradation.Deactivate();
                this._leagueSlotWrapper.Deactivate();
            }
            else if (this.RankingPosition.IsFakeDegradationRankingPosition)
            {
                this._leagueSlotPromotion.Deactivate();
                this._leagueSlotDegradation.Activate();
                this._leagueSlotWrapper.Deactivate();
            }
            else
            {
                this._leagueSlotPromotion.Deactivate();
                this._leagueSlotDegradation.Deactivate();
                this._leagueSlotWrapper.Activate();
            }
        }

        protected virtual void SetupRankProgress()
        { 
            if (this._arrowUp == null || this._arrowDown == null)
            {
                return;
            }
            
            // Progress 2 shows the down arrow, 1 shows the up arrow, and 0 hides both.
            this._arrowDown.SetActive(GetRankProgressIndex() == 2);
            this._arrowUp.SetActive(GetRankProgressIndex() == 1);
        }

        protected virtual void SetupButtons()
        {
            // Only the button's visibility depends on eligibility; its title, cost of 1 and sword
            // icon are set on every call.
            this._buttonFight.gameObject.SetActive(this.IsButtonFightActive());

            this._buttonFight.SetContentType(QLButtonContentType.TitleIconPrice);
            this._buttonFight.UpdateContent(Lexicon.Get(LexiconTags.B_FIGHT), 1, QLTextIconType.Sword);

            // Unranked heroes never see history controls or the badge on any row.
            if (GameMaster.Hero.Stats.IsUnranked)
            {
                if (this._buttonHistory != null)
                {
                    this._buttonHistory.gameObject.Deactivate();
                }

                if (this._duelHistory != null)
                {
                    this._duelHistory.gameObject.Deactivate();
                }

                if (this._battleBadge != null)
                {
                    this._battleBadge.Deactivate();
                }
            }
            else
            {
                // The history button and duel label appear only on the hero's own row.
                bool isCurrentPositionHero = this.RankingPosition != null && this.RankingPosition.HeroId == GameMaster.Hero.ID;

                if (this._buttonHistory != null)
                {
                    this._buttonHistory.gameObject.ChangeActive(isCurrentPositionHero);
                }

                if (this._duelHistory != null)
                {
                    this._duelHistory.gameObject.ChangeActive(isCurrentPositionHero);
                    this._duelHistory.text = Lexicon.GetByTextTag("T_DUEL_HISTORY");
                }

                if (this._battleBadge != null)
                {
                    this._battleBadge.ChangeActive(FightsLost > 0);
                }
            }
        }

        /// <summary>
        /// Each failed check returns false, and true is returned only when the row belongs to the
        /// hero's current league and falls inside the attack window.
        /// </summary>
        protected virtual bool IsButtonFightActive()
        {
            if (GameMaster.Hero.Stats.IsUnranked)
            {
                return false;
            }

            if (this.RankingPosition == null)
            {
                return false;
            }

            //don't start fight with oneself
            if (this.RankingPosition.HeroId == GameMaster.Hero.ID)
            {
                return false;
            }

            PvpLeague heroLeague = GameMaster.World.Leagues.GetHeroLeague();
            //check if user is not in any league

            if (heroLeague == null)
            {
                return false;
            }

            // The row's League must equal the hero's current league under the != operator, so rows
            // of other leagues never allow a fight.
            if (heroLeague != this.League)
            {
                return false;
            }

            int heroLeaguePosition = heroLeague.GetCurrentHeroLeaguePosition();

            //player with worse stats can't attack
            if (this.RankingPosition.Position >= heroLeaguePosition ||
                this.RankingPosition.Position < heroLeaguePosition -
                GameMaster.World.Config.GetLeagueNumberPlacesPossibleToAttack(heroLeaguePosition))
            {
                return false;
            }

            return true;
        }


        protected void OnDisable()
        {
            // Removes delayed jobs queued by this row and cancels the avatar request keyed by hero
            // id and this row. Clearing the position afterwards makes the action handlers return
            // early until Setup runs again.
            GameMaster.Jobs.RemoveDelayedJobByCreator(this);

            if (this.RankingPosition != null)
            {
                HeroAvatarGetter.Instance.CancelRequest(this.RankingPosition.HeroId, this);
            }

            this.RankingPosition = null;
        }

        protected virtual void SetupTextColor()
        {
            if (this.RankingPosition == null)
            {
                return;
            }
            this._name.color = this.RankingPosition.HeroId == GameMaster.Hero.ID ? this._darkTextColor : this._lightTextColor;
            this._levelLabel.color =
                this.RankingPosition.HeroId == GameMaster.Hero.ID ? this._darkTextColor : this._lightTextColor;
            this._heroPower.color =
                this.RankingPosition.HeroId == GameMaster.Hero.ID ? this._darkTextColor : this._orangeTextColor;
        }

        protected virtual void SetupLevelLabel()
        {
            if (this.RankingPosition == null)
            {
                this._levelLabel.text = string.Empty;
                return;
            }

            this._levelLabel.text = Lexicon.Get(LexiconTags.T_LEVEL_SHORTCUT).ToUpper() + this.RankingPosition.HeroLevel;
        }

        protected virtual void SetupCurrentProgressLabel()
        {
            if (this.RankingPosition == null)
            {
                this._heroPower.text = string.Empty;
                return;
            }

            this._heroPower.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_POWER,
                StringFormatter.StatNumber(this.RankingPosition.HeroPower));
        }

        protected virtual void SetupName()
        {
            // The `this == null` test uses Unity's overloaded equality, which is true once the
            // object has been destroyed.
            if ((this == null) || this.Destroyed() || this._name == null)
            {
                return;
            }

            this._name.text = string.Empty;
            if (this.RankingPosition == null || this.RankingPosition.HeroName == null)
            {
                return;
            }

            bool isHero = this.RankingPosition.HeroId == GameMaster.Hero.ID;
            string heroName = this.RankingPosition.HeroName.ToUpper();
            // The hero's own row draws the guild shortcut in the light colour, and other rows use
            // the dark colour.
            this._name.text = Guild.FormatNameWithShortcut(this._name,
                heroName, this.RankingPosition.GuildShortcut, isHero
                ? Guild.SHORTCUT_COLOR_LIGHT
                : Guild.SHORTCUT_COLOR_DARK);
        }

        protected virtual void SetupRankPosition()
        {
            if (this.RankingPosition == null)
            {
                this._rankValueLabel.text = string.Empty;
                return;
            }

            this._rankValueLabel.text = "#" + this.RankingPosition.Position;
        }

        private int GetRankProgressIndex()
        {
            if (this.League == null)
            {
                return 0;
            }

            if (this.RankingPosition == null)
            {
                Log.Message(MessageType.Warning, "Can't get hero ranking position");
                return 0;
            }

            // For an unranked hero on the hero's own league slot, the promotion cutoff is the drop
            // count of the top league times the sub-league count. A drop count of 5 with 4
            // sub-leagues gives up arrows to positions 1 through 20. This branch never returns 2.
            if (GameMaster.Hero.Stats.IsUnranked && IsHeroLeagueSlot)
            {
                int promotionCutoff = GameMaster.World.Config.GetDropCount(GameMaster.World.Config.PvpLeaguesCount) *
                         PvpLeagues.GetSubleaguesCount(GameMaster.World.Config.PvpLeaguesCount);
                if (this.RankingPosition.Position <= promotionCutoff)
                {
                    return 1;
                }
            }
            else
            {
                // With an advance limit of 3 and a stay limit of 20, positions 1 to 3 return 1,
                // positions 21 and below return 2, and positions 4 to 20 return 0. A null limit
                // skips its check.
                int? lastPositionToAvanse = GameMaster.World.Config.GetLeagueLastPositionToAvanse(this.League);
                if (lastPositionToAvanse != null && this.RankingPosition.Position <= lastPositionToAvanse)
                {
                    return 1;
                }

                int? lastPositionToStayInLeague = GameMaster.World.Config.GetLastPositionThatStayInLeague(this.League);
                if (lastPositionToStayInLeague != null && this.RankingPosition.Position > lastPositionToStayInLeague)
                {
                    return 2;
                }
            }

            return 0;
        }

        protected virtual void SetupRankIcon()
        {
            // The same progress index is written to every palette, and null entries are skipped.
            int progressIndex = this.GetRankProgressIndex();

            for (int index = 0, end = this._rankColorPalette.Count; index < end; index++)
            {
                if (this._rankColorPalette[index] == null)
                {
                    continue;
                }

                this._rankColorPalette[index].ColorIndex = progressIndex;
                this._rankColorPalette[index].updateColor();
            }
        }

        public void LeagueBeginFight()
        {
            if (this.RankingPosition == null)
            {
                return;
            }

            // The attack position passed on is one less than the displayed rank, so rank #5 sends
            // 4.
            StartFight(this.RankingPosition.HeroId, this.RankingPosition.Position - 1);
        }

        protected virtual void SetupSlotBackground()
        {
            if (this.RankingPosition == null)
            {
                return;
            }

            // This runs after SetupTextColor in Setup and writes the same three labels, so these
            // colours are the ones left on screen. The hero's own row loses the white background
            // and gets light text.
            this._whiteBackground.gameObject.SetActive(!(this.RankingPosition.HeroId == GameMaster.Hero.ID));
            this._name.color = this.RankingPosition.HeroId == GameMaster.Hero.ID
                ? this._lightTextColor
                : this._darkTextColor;
            this._heroPower.color = this.RankingPosition.HeroId == GameMaster.Hero.ID
                ? this._lightTextColor
                : this._orangeTextColor;
            this._levelLabel.color = this.RankingPosition.HeroId == GameMaster.Hero.ID
                ? this._lightTextColor
                : this._darkTextColor;
        }

        /// <summary>
        /// Shows the downloading indicator and hides the divider and row layouts; the next Setup
        /// hides the indicator again through DisableDownloadingDataObject.
        /// </summary>
        public virtual void SetupLoading()
        {
            _downloadingData.gameObject.Activate();
            this._leagueSlotPromotion.gameObject.Deactivate();
            this._leagueSlotWrapper.gameObject.Deactivate();
        }

        public void OnSlotSelected()
        {
            if (this.RankingPosition == null)
            {
                return;
            }

            // Id and position are copied into locals, so the fight callback stays valid after
            // OnDisable clears RankingPosition.
            int enemyID = this.RankingPosition.HeroId;
            int enemyPosition = this.RankingPosition.Position - 1;

            // The fight callback is passed only if the fight is allowed when the profile opens.
            // The second flag is true for a ranked league.
            GameMaster.World.HeroProfiles.Show(this.RankingPosition.HeroId, League != null && !League.IsUnranked, IsButtonFightActive()? () => StartFight(enemyID, enemyPosition) : null);
        }

        public void OnShowHistory()
        {
            if (this.RankingPosition == null || this.RankingPosition.HeroId != GameMaster.Hero.ID)
            {
                return;
            }
            // The shared lost-fights counter is cleared, and this row's buttons are refreshed so
            // its badge hides.
            FightsLost = 0;
            SetupButtons();

            // Math.Abs treats a timestamp up to 10 seconds on either side of now as fresh, so the
            // popup opens with no request.
            if (Math.Abs(GameMaster.World.PvpLeagueBattleHistory.UpdateTimestamp - Timer.Timestamp()) <=
                SECONDS_TO_NEXT_UPDATE_OF_HISTORY_BATTLES)
            {
                PopupManager.Instance.ShowPopup(PopupType.PvpBattleHistory);
                return;
            }

            // Input is blocked until the history response arrives; the response callback unblocks
            // input and opens the popup.
            InputBlocker.StartBlocking(BlockGroup.Loading);
            GameMaster.Network.SendRequest(new PvpGetLeagueBattleHistoryRequest(),
                (PvpGetLeagueBattleHistoryRequest req) =>
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    PopupManager.Instance.ShowPopup(PopupType.PvpBattleHistory);
                });
        }

        protected virtual void StartFight(int heroId, int positionToAttack)
        {
            // A hero can never attack their own row.
            if (heroId == GameMaster.World.Hero.ID)
            {
                return;
            }

            if (GameMaster.World.PvpMaintenance.IsLocked)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ARENA_MAINTENANCE_IS_PLANNED_ALERT_BATTLE_BEGIN);
                return;
            }

            // The local battle count is decremented before the start request is sent. The callback
            // then opens the arena battle if battle info is present, and the world screen
            // otherwise.
            if (GameMaster.Hero.Stats.PvpPossibleLeagueBattles > 0)
            {
                GameMaster.Hero.Data.PvpPossibleLeagueBattles--;
                GameMaster.Switcher.ShowEmptyScreen(() =>
                {
                    GameMaster.Network.SendRequest(new PvpLeagueFightStartRequest(positionToAttack),
                        (PvpLeagueFightStartRequest request) =>
                        {
                            GameMaster.Switcher.ShowScreen((SceneSwitcher.GameplayScreen)(GameMaster.World.CurrentBattleInfo == null
                                    ? SceneSwitcher.GameplayScreen.World
                                    : SceneSwitcher.GameplayScreen.ArenaBattle));
                        });
                });
            }
            else
            {
                int itemCount = 0;
                // A template id of 0 means no ticket template exists, so the ticket count stays 0
                // and the not-enough alert is shown.
                uint leagueTicketTemplateId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.LeagueFight);
                if (leagueTicketTemplateId > 0)
                {
                    itemCount = GameMaster.World.Items.ItemAmount(leagueTicketTemplateId);
                }

                if (itemCount > 0)
                {
                    NotEnoughArenaFightsLeftPopupBehaviour.Config config = new NotEnoughArenaFightsLeftPopupBehaviour.Config()
                    {
                        HeroID = (uint)heroId,
                        PositionToAttack = positionToAttack,
                    };
                    // The fight button stays disabled while the ticket popup is open. The popup
                    // callback re-enables it only if the row and button still exist.
                    this._buttonFight.IsEnabled = false;
                    PopupManager.Instance.ShowPopup(PopupType.NotEnoughFightPoints, config, () =>
                    {
                        if (this == null || this.Destroyed() || this._buttonFight == null || this._buttonFight.Destroyed())
                        {
                            return;
                        }
                        this._buttonFight.IsEnabled = true;
                    });
                }
                else
                {
                    AlertManager.Instance.ShowAlert(LexiconTags.I_ALERT_NOT_ENOUGH_LEAGUE_FIGHTS_LEFT);
                }
            }
        }
    }
}
