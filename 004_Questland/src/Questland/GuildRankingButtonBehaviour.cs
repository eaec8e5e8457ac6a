/*
 * Drives a guild ranking button for one ranking type. It shows the player's guild score and score
 * icon, a rank line, the top guild's name when the player's guild is not ranked, and, behind a
 * flag, a league cup image. OnEnable first draws from whatever ranking is cached, then asks
 * GuildRankings to refresh when the data is missing or stale and redraws in the callback.
 * OnDisable drops the cached ranking and setup, so every enable looks them up again.
 */
using System.Linq;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class GuildRankingButtonBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The same string keys the ranking setup in _settings and the ranking in GuildRankings.
        /// </summary>
        [Header("Have to be defined here and in ranking settings")]
        [SerializeField]
        private string _rankingType;

        [Space]
        [SerializeField]
        private GuildsRankingsSetting _settings;

        [SerializeField]
        private GuildLeaguesSettings _leagueSettings;

        [SerializeField]
        private TextMeshProUGUI _ranking;

        [SerializeField]
        private TextMeshProUGUI _guildName;

        [SerializeField]
        private TextMeshProUGUI _trophiesAmount;

        [SerializeField]
        private Image _icon;
        
        [SerializeField]
        private Image _myGuildRankCupImage;

        [SerializeField]
        private GameObject _myGuildRankImageObject;

        private GuildRankings _guildRankings;
        private UniversalGuildRanking _tierRanking;

        private GuildsRankingsSetting.RankingSetup _rankingSetup;

        /// <summary>
        /// Resolved on first use and kept for the component's lifetime. OnDisable does not clear
        /// it.
        /// </summary>
        private GuildRankings Rankings => _guildRankings ?? (_guildRankings = Di.Resolve<GuildRankings>());
        /// <summary>
        /// Looked up lazily and then cached. If the lookup returns null, the next access looks
        /// again.
        /// </summary>
        private UniversalGuildRanking Ranking => _tierRanking ?? (_tierRanking = Rankings.GetRankingByType(_rankingType, false));

        protected void OnEnable()
        {
            _rankingSetup = _settings.GetRankingSetup(_rankingType);
            if (_rankingSetup == null)
            {
                // Missing setup only hides the score icon. The remaining steps still run.
                GLog.Warning("GUILD ranking setup is null", "GUILD ranking setupis null for type: " + _rankingType);
            }
            
            SetupInternal();

            // The first draw uses possibly old or missing data. The refresh callback then redraws
            // with the fresh ranking.
            if (Ranking == null || Ranking.IsNeededToBeRefreshed)
            {
                Rankings.Refresh(_rankingType, SetupInternal);
            }
        }

        private void SetupInternal()
        {
            // Also serves as the refresh callback, which can fire after the button was destroyed.
            if (this == null || this.Destroyed())
            {
                return;
            }
            SetupTrophiesAmount();
            SetupIcon();
            SetupRank();
            SetupTopGuildName();
        }

        private void SetupRank()
        {
            // The old rank text is always written. Both paths hide the cup object, and only the
            // new path shows it again.
            SetupRankOld();

            if (GameMaster.Flags.UseNewGuildRankingPanel)
            {
                SetupRankNew();
            }
        }

        private void SetupRankOld()
        {
            if (Ranking == null)
            {
                _ranking.text = string.Empty;
                return;
            }

            if (_myGuildRankImageObject != null)
            {
                _myGuildRankImageObject.SetActive(false);
            }

            // The player's guild takes priority. Otherwise the top guild's position is shown as
            // "#n" inside a TextMeshPro color tag.
            var guild = Ranking.MyGuild ?? Ranking.TopGuild;
            if (guild == null)
            {
                _ranking.text = string.Empty;
                return;
            }

            _ranking.text = $"{Lexicon.GetByTextTag("I_RANK")}: <color=#F5F1E6FF>#{guild.Position}</color>";
        }

        private void SetupRankNew()
        {
            if (_leagueSettings == null || _myGuildRankCupImage == null || _myGuildRankImageObject == null)
            {
                GLog.Info("Could not setup rank display: Invalid setup");
                return;
            }

            _myGuildRankImageObject.SetActive(false);
            if (Ranking == null)
            {
                return;
            }

            var guild = Ranking.MyGuild ?? Ranking.TopGuild;
            if (guild == null)
            {
                GLog.Info("Could not setup rank display: No guild was found");
                return;
            }

            // Example: a guild found in the third league list gives leagueIndex 2, which picks the
            // league whose ID is 2.
            var position = GetPosition(guild, out var leagueIndex);
            if (position == null)
            {
                GLog.Info("Could not setup rank display: Could not find position for given guild");
                return;
            }
            
            var league = _leagueSettings.Leagues.FirstOrDefault(x => x.ID == leagueIndex);

            if (league == null)
            {
                GLog.Info("Could not setup rank display: Invalid league setting or rank index");
                return;
            }

            _myGuildRankCupImage.sprite = league.ButtonImage;
            _myGuildRankImageObject.SetActive(true);
        }

        /// <summary>
        /// Linear search across every league list, matching by GuildId. Returns null with
        /// leagueIndex 0 when the guild appears in none.
        /// </summary>
        private GuildRankingPosition GetPosition(GuildRankingPosition guild, out int leagueIndex)
        {
            for (var i = 0; i < Ranking.LeagueRankingPositions.Count; i++)
            {
                var positions = Ranking.LeagueRankingPositions[i];
                for (var j = 0; j < positions.Count; j++)
                {
                    var position = positions[j];
                    if (position.GuildId == guild.GuildId)
                    {
                        leagueIndex = i;
                        return position;
                    }
                }
            }

            leagueIndex = 0;
            return null;
        }

        protected void OnDisable()
        {
            _tierRanking = null;
            _rankingSetup = null;
        }

        private void SetupIcon()
        {
            if (Ranking == null || _rankingSetup == null)
            {
                _icon.gameObject.Deactivate();
                return;
            }
            
            var myGuild = Ranking.MyGuild;
            if (myGuild == null)
            {
                _icon.gameObject.Deactivate();
                return;
            }
            
            _icon.gameObject.Activate();
            _icon.sprite = _rankingSetup.ScoreSprite;
        }
        
        private void SetupTrophiesAmount()
        {
            if (Ranking == null)
            {
                _trophiesAmount.text = string.Empty;
                return;
            }
            
            // The score shown is always the player's own guild's, so it stays empty for
            // non-members even when a top guild exists.
            var myGuild = Ranking.MyGuild;
            if (myGuild == null)
            {
                _trophiesAmount.text = string.Empty;
                return;
            }

            _trophiesAmount.text =  StringFormatter.StatNumber(myGuild.Score, false);
        }

        private void SetupTopGuildName()
        {
            if (Ranking == null)
            {
                _guildName.text = string.Empty;
                return;
            }
            
            var myGuild = Ranking.MyGuild;
            // The top guild's name appears only when the player's guild is not in this ranking.
            if (myGuild != null)
            {
                _guildName.text = string.Empty;
                return;
            }
            
            var topGuild = Ranking.TopGuild;
            if (topGuild == null)
            {
                _guildName.text = string.Empty;
                return;
            }

            var guilds = Di.Resolve<Guilds>();

            if (guilds == null)
            {
                _guildName.text = string.Empty;
                return;
            }

            // The name arrives asynchronously, so the label keeps its previous text until the
            // callback fires.
            guilds.GetGuild(topGuild.GuildId, guild =>
            {
                if (this == null || this.Destroyed())
                {
                    return;
                }
                _guildName.text = guild.Name;
            });
        }


        public void OnClickButton()
        {
            var battleManager = GameMaster.World.BattleEvent;

            // The ranking is blocked only when no mode is running and the first mode is still in
            // the future. With no mode running and no time left, it opens anyway.
            if (!battleManager.IsAnyGameModeCurrentlyAvailable()
                && battleManager.GetSecondsLeftTillFirstModeBegin() > 0)
            {
                AlertManager.Instance.ShowAlert("L_BATTLE_EVENT_GUILD_RANKING_NOT_AVAILABLE");
                return;
            }

            GameMaster.Switcher.ShowGuildsRanking( _rankingType, true );
        }
    }
}
