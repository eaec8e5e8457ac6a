using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// Behaviour of the QLLeagueUnrankedMyHeroBarPrefab, the prefab with MyHeroBar in QLUnrankedRankingTabContainerContents
    /// </summary>
    public class QLLeagueUnrankedMyHeroBarBehaviour : ExtendedMonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// Text with RankingPosition of the hero
        /// </summary>
        [SerializeField] private TextMeshProUGUI _rankPositionLabel;

        /// <summary>
        /// Text with name of the Hero
        /// </summary>
        [SerializeField] private TextMeshProUGUI _heroName;

        /// <summary>
        /// Text with current LeagueWins
        /// </summary>
        [SerializeField] private TextMeshProUGUI _leagueWins;

        /// <summary>
        /// Text with current level of the hero
        /// </summary>
        [SerializeField] private TextMeshProUGUI _heroLevel;

        /// <summary>
        /// Text with Power of the Hero
        /// </summary>
        [SerializeField] private TextMeshProUGUI _heroPower;

        /// <summary>
        /// Avatar of the hero
        /// </summary>
        [SerializeField] private RawImage _avatar;
        #endregion

        #region Fields

        /// <summary>
        /// Current League class
        /// </summary>
        private PvpLeague _league;
        #endregion

        #region Unity Methods

        /// <summary>
        /// Subscribes before base.Awake, so any change to the hero's stats redraws the whole bar.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.HeroStatsChanged,
            });
            
            base.Awake();
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HeroStatsChanged:
                {
                    // Redraws every label, not only the stat that changed. Rank and wins still
                    // come from the league cached in OnEnable.
                    Setup();
                    break;
                }
            }
            
            base.OnGameEvent(gameEvent);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            
            // The league is read again on each enable, so a reused bar picks up a league change.
            // Between enables the cached reference is used.
            _league = GameMaster.World.Leagues.GetHeroLeague();
            
            // Runs after the league is cached because the rank and wins labels read it.
            Setup();
        }
        #endregion

        #region Setup Methods

        /// <summary>
        /// Setups all elements on the bar
        /// </summary>
        private void Setup()
        {
            SetupRankPosition();
            SetupName();
            SetupLevel();
            SetupLeagueWins();
            SetupAvatar();
            SetupHeroPower();
        }
        
        /// <summary>
        /// Setups HeroPower label
        /// </summary>
        private void SetupHeroPower()
        {
            _heroPower.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_POWER,
                StringFormatter.StatNumber(GameMaster.Hero.Stats.HeroPower));
        }

        /// <summary>
        /// Setups RankingPosition label
        /// </summary>
        private void SetupRankPosition()
        {
            // With no league, rank and wins are blanked while name, level and power still fill in.
            if (_league == null)
            {
                _rankPositionLabel.text = string.Empty;
                
                return;
            }
            
            // Example: an unranked position of 7 shows as "#7".
            _rankPositionLabel.text = $"#{_league.UnrankedHeroPosition}";
        }
        
        /// <summary>
        /// Setups LeagueWins label
        /// </summary>
        private void SetupLeagueWins()
        {
            if (_league == null)
            {
                _leagueWins.text = string.Empty;
                
                return;
            }
            
            _leagueWins.text = $"{Lexicon.Get(LexiconTags.I_LEADERBOARD_PANEL_WINS).ToUpper()}: {_league.UnrankedHeroWins}";
        }

        /// <summary>
        /// Setups name of the hero
        /// </summary>
        private void SetupName()
        {
            _heroName.text = GameMaster.Hero.Stats.Name.ToUpper();
        }

        /// <summary>
        /// Setups level of the hero
        /// </summary>
        private void SetupLevel()
        {
            _heroLevel.text = $"{Lexicon.Get(LexiconTags.B_LEVEL).ToUpper()} {GameMaster.Hero.Stats.Level}";
        }
        
        /// <summary>
        /// Setups image of the hero.
        /// </summary>
        protected virtual void SetupAvatar()
        {
            // With no profile the method returns early and the previous avatar texture stays.
            var data = GameMaster.Hero.Stats.FakeRankingProfile;

            if (data == null)
            {
                GLog.Info($"FAKE RANKING PROFILE IN HERO STATS IS NULL");
                
                return;
            }
            
            // The texture may arrive after the bar is destroyed, so the callback guards before
            // writing to it.
            HeroAvatarGetter.GetAvatar(data.HeroId, texture =>
            {
                // check if is valid after callback, becouse it takes some time to download pictures
                if (this == null || this.Destroyed() || _avatar == null || texture == null)
                {
                    return;
                }
                            
                _avatar.texture = texture;
            }, this);
        }
        #endregion
        
        #region Action Methods
        
        /// <summary>
        /// Called when the hero slot is selected
        /// </summary>
        public void OnSlotSelected()
        {
            // Opens the profile of the player's own hero, not of a ranking entry.
            GameMaster.World.HeroProfiles.Show(GameMaster.Hero.ID);
        }
        #endregion
    }
}
