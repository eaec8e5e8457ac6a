/*
 * Shows one league card in the league list: the league name, a background chosen by league number,
 * and the hero's avatar when the hero belongs to that league. Setup(int) stores the number, then
 * fills the name, the background and the hero marker in that order. The card listens for
 * NewUnrankedPositions from Awake, and that event refreshes only the hero marker. A click stores
 * the league number in a static field of the preview panel and switches to the preview screen.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLLeagueSlotBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField]
        private TextMeshProUGUI _leagueNameLabel;
        [SerializeField]
        private List<GameObject> _backgrounds;
        [SerializeField]
        private GameObject _heroRankingPosition;

        private int _leagueNumber;

        protected override void Awake()
        {
            // The subscription is made before base.Awake runs.
            this.ListenToEvents(GameEventType.NewUnrankedPositions);
            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent) 
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewUnrankedPositions:
                {
                    this.SetupHeroRank();
                    break;
                }
            }
            // The event is still passed to the base handler after this card's own handling.
            base.OnGameEvent(gameEvent);
        }

        public void Setup(int leagueNumber)
        {
            _leagueNumber = leagueNumber;
            this.SetupName();
            this.SetupBackground();
            this.SetupHeroRank();
        }

        private void SetupBackground()
        {
            foreach (GameObject background in this._backgrounds.Each())
            {
                background.Deactivate();
            }

            // League numbers are one-based: league 1 uses background 0. A number with no
            // background logs a warning and leaves every background hidden.
            int index = this._leagueNumber - 1;
            if (index < 0 || index >= this._backgrounds.Count)
            {
                Log.Message(MessageType.Warning, "there is no background for league number: " + this._leagueNumber);
                return;
            }

            this._backgrounds[index].Activate();
        }

        private void SetupName()
        {
            // The upper-cased league name sits on the first line and the localized league label on
            // the second.
            this._leagueNameLabel.text = PvpLeagues.GetLeagueName(this._leagueNumber).ToUpper() + "\n" +
                                         Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_LEAGUE);
        }

        private void SetupHeroRank()
        {
            // Both the hero's stats and the hero's league object must name this league; either
            // mismatch hides the marker.
            if (GameMaster.Hero.Stats.LeagueNumber != this._leagueNumber)
            {
                this._heroRankingPosition.SetActive(false);
                return;
            }

            PvpLeague league = GameMaster.World.Leagues.GetHeroLeague();
            if (league == null || league.Number != this._leagueNumber)
            {
                this._heroRankingPosition.SetActive(false);
                return;
            }

            RankingPosition heroRank = league.GetHeroRankingPositionProfile();
            if (heroRank == null)
            {
                Log.Message(MessageType.Warning, "Can't get hero ranking position profile from his league");
                this._heroRankingPosition.SetActive(false);
                return;
            }
            this._heroRankingPosition.SetActive(true);
            if (_avatarConfig != null)
            {
                int heroId = heroRank.HeroId;
                _avatarConfig.SetupAvatar(heroId);
                // The avatar is hidden when the hero id is zero or less.
                _avatarConfig.ChangeActive(heroId > 0);
            }
        }

        public void OnClickShowLeaguePanel()
        {
            // The static league number is set before the screen switch, so the preview panel reads
            // the clicked league.
            QLLeaguePreviewPanelBehaviour.LeagueNumber = this._leagueNumber;
            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.LeaguePreview);
        }
    }
}
