using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Class that contains all challenges of the current unranked league
    /// </summary>
    public class QLUnrankedChallengePanelBehaviour : GenericPanel
    {
        #region Serialized Fields

        /// <summary>
        /// Text of left wins
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _fightsLeft;
        
        /// <summary>
        /// Text under the title
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _subTitleLabel;
        
        /// <summary>
        /// Text of the League name showed on the title 
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _leagueTitleName;

        /// <summary>
        /// Icons of the league's cups 
        /// </summary>
        [SerializeField]
        private List<GameObject> _cupIcons;

        /// <summary>
        /// Slots with unranked players
        /// </summary>
        [SerializeField]
        private List<QLLeagueUnrankedSlotBehaviour> _unrankedSlots;

        /// <summary>
        /// Icons of the swords that are active
        /// </summary>
        [SerializeField]
        private GameObject[] _swordsActive;
        
        /// <summary>
        /// Text with timer of the arena fights
        /// </summary>
        [SerializeField]
        private TMPro.TextMeshProUGUI _arenaFightsTimer;
        #endregion

        #region Fields

        /// <summary>
        /// Current League class
        /// </summary>
        private PvpLeague _league;

        /// <summary>
        /// Format of the timer based on the localization file
        /// </summary>
        private const string ARENA_FIGHT_TIMER_FORMAT = "({0})";
        
        /// <summary>
        /// SecondsLeft for the arena fight
        /// </summary>
        private int _arenaFightsSecondsLeft = -1;
        #endregion

        #region Position
        /// <inheritdoc />
        public override Rect BackButtonRect()
        {
            // These are fixed layout values for the back button of this panel.
            return new Rect(-140f, 0, -310, 50);
        }
        #endregion

        #region Unity Methods
        
        protected override void OnEnable()
        {
            _league = GameMaster.World.Leagues.GetHeroLeague();

            if (_league == null)
            {
                // With no league yet, data is requested and SetupAll runs again when it arrives.
                // The immediate call below blanks or hides everything in the meantime.
                QLLeaguePanelBehaviour.RequestData(SetupAll);
            }
            
            SetupAll();
            
            base.OnEnable();
        }
        #endregion

        #region Setup Methods

        /// <summary>
        /// Setups all elements on the panel
        /// </summary>
        private void SetupAll()
        {
            _league = GameMaster.World.Leagues.GetHeroLeague();
            // Reset to -1 so the timer text is written on the first update.
            _arenaFightsSecondsLeft = -1;
            
            SetLabels();
            SetupCup();
            SetupEnemies();
            UpdateArenaFightTimer();
        }
        
        /// <summary>
        /// Updates texts on the panels
        /// </summary>
        private void SetLabels()
        {
            _fightsLeft.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_FIGHTS_LEFT);

            var fightsLeft = GameMaster.Hero.Stats.PvpPossibleLeagueBattles;

            for (int i = 0, c = _swordsActive.Length; i < c; i++)
            {
                // One active sword per remaining fight. Example: 2 fights with 5 swords lights the
                // first two.
                _swordsActive[i].ChangeActive(i < fightsLeft);
            }
            
            if (_league == null)
            {
                _leagueTitleName.text = string.Empty;
                _subTitleLabel.text = string.Empty;
            }
            else
            {
                _leagueTitleName.text = Lexicon.Get(LexiconTags.T_LEADERBOARD_TITLE_LEAGUE, _league.Name);
                _subTitleLabel.text = Lexicon.GetByTextTag("I_LEAGUE_UNRANKED_SELECTION");
            }
        }

        /// <summary>
        /// Setups league's cup
        /// </summary>
        private void SetupCup()
        {
            foreach (var cupIcon in _cupIcons)
            {
                cupIcon.Deactivate();
            }
            
            // Unranked heroes always show the last cup in the list.
            if (GameMaster.Hero.Stats.IsUnranked)
            {
                _cupIcons[_cupIcons.Count - 1].Activate();
                
                return;   
            }
            
            // League numbers start at 1, so number 1 maps to index 0. Numbers below 1 show no cup.
            if (_league == null || _league.Number < 1)
            {
                return;    
            }
            
            _cupIcons[_league.Number - 1].Activate();
        }
        
        /// <summary>
        /// Setups slots with enemies
        /// </summary>
        public void SetupEnemies()
        {
            // With no league, all enemy slots are hidden.
            if (_league == null)
            {
                for (int i = 0, c = _unrankedSlots.Count; i < c; i++)
                {
                    var behaviour = _unrankedSlots[i];
                    
                    behaviour.gameObject.Deactivate();
                }
                
                return;
            }
            
            var enemies = _league.GetUnrankedEnemies();
            
            if (enemies == null)
            {
                for (int i = 0, c = _unrankedSlots.Count; i < c; i++)
                {
                    var behaviour = _unrankedSlots[i];
                    
                    behaviour.gameObject.Deactivate();
                }
                
                return;
            }
             
            for (int i = 0, c = _unrankedSlots.Count; i < c; i++)
            {
                var behaviour = _unrankedSlots[i];

                // Slots beyond the number of enemies are hidden.
                if (enemies.Count <= i)
                {
                    behaviour.gameObject.Deactivate();
                    continue;
                }
                
                behaviour.gameObject.Activate();
                behaviour.Setup(enemies[i]);
            }
        }
        #endregion
        
        #region Timer Methods

        /// <summary>
        /// Updates timer of the arena fights
        /// </summary>
        private void UpdateArenaFightTimer()
        {
            var secondsLeft = Timer.GetSecondsLeft(TimerType.ArenaFightRenew);

            // The timer label is hidden once the refill time is zero or less.
            if (secondsLeft <= 0)
            {
                _arenaFightsTimer.gameObject.Deactivate();
                return;
            }

            if (secondsLeft != _arenaFightsSecondsLeft)
            {
                _arenaFightsTimer.gameObject.Activate();
                _arenaFightsTimer.text = string.Format(ARENA_FIGHT_TIMER_FORMAT, StringFormatter.TimeWithSymbols(secondsLeft, false, false));
            }
        }
        #endregion
        
        #region Unity Methods

        /// <summary>
        /// Polls the refill timer every frame while the panel is active.
        /// </summary>
        private void Update()
        {
            UpdateArenaFightTimer();
        }
        #endregion
    }
}
