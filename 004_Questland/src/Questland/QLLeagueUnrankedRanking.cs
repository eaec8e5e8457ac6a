using System;
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using UnityEngine;

namespace Questland
{
    /// <summary>
    /// Class with all RankingPositions in the current League
    /// </summary>
    public class QLLeagueUnrankedRanking : ExtendedMonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Count of the positions that should be requested every request on scroll
        /// </summary>
        private const int OFFSET_OF_REQUESTED_POSITIONS = 25;

        /// <summary>
        /// Max count of the slots that can be counted in the grid before new request will be sent
        /// </summary>
        private const int POSITIONS_BEFORE_REQUEST = 5;
        #endregion

        #region Serialized Fields

        /// <summary>
        /// Loop grid with all slots
        /// </summary>
        [SerializeField]
        private QLLoopGrid _leagueGrid;

        /// <summary>
        /// Prefab of the slot
        /// </summary>
        [SerializeField]
        private GameObject _leagueSlotPrefab;

        /// <summary>
        /// Scrollview of this league tier
        /// </summary>
        [SerializeField] private ScrollRectEx _leagueView;
        #endregion
        
        #region Fields

        /// <summary>
        /// Callback on full download
        /// </summary>
        private Action _onDownloadFinished;

        /// <summary>
        /// Current League class
        /// </summary>
        private PvpLeague _league;

        /// <summary>
        /// Current offset of the RankingPosition that are requested and displayed in the game
        /// </summary>
        private int _currentOffset;

        /// <summary>
        /// Is this class initialized
        /// </summary>
        private bool _init;

        /// <summary>
        /// Currently counted positions in the requested range
        /// </summary>
        private int _currentlyCounted;

        /// <summary>
        /// Last Index in the grid that was checked favorite
        /// </summary>
        private int _lastIndex;
        
        /// <summary>
        /// Cached index of the last leagues promoted position
        /// </summary>
        private int _lastPromotedPosition = -1;
        #endregion

        #region Properties

        /// <summary>
        /// Position of the last promoted player
        /// </summary>
        private int LastPromotedPosition =>
            _lastPromotedPosition != -1
                ? _lastPromotedPosition
                : _lastPromotedPosition = GameMaster.World.Config.GetDropCount(
                        GameMaster.World.Config.PvpLeaguesCount) *
                    PvpLeagues.GetSubleaguesCount(GameMaster.World.Config.PvpLeaguesCount);

        /// <summary>
        /// Count of the unranked players in the current League
        /// </summary>
        private int NumberOfUnrankedPlayers => _league == null ? 0 : _league.UnrankedPlayersCount;

        /// <summary>
        /// Count of the positions that will be automatically promted in this League
        /// </summary>
        private int NumberOfPromotedPlayers => _league == null ? 0 : _league.UnrankedFirstPromotedPosition;

        /// <summary>
        /// Count of wins for the first place
        /// </summary>
        private int NumberOfWinsAtFirstPlace => _league == null ? 0 : _league.UnrankedFirstPositionWinsNumber;

        /// <summary>
        /// Count of wins that are required for promotion in this League
        /// </summary>
        private int NumberOfNeededWins => _league == null ? 0 : _league.UnrankedMinimumWins;

        /// <summary>
        /// Current position of the hero in the League grid
        /// </summary>
        private int CurrentHeroRank => _league == null ? 0 : _league.GetCurrentHeroLeaguePosition();

        /// <summary>
        /// Wins in the current League for the hero
        /// </summary>
        private int CurrentHeroWins => _league == null ? 0 : _league.UnrankedHeroWins;
        #endregion

        #region Unity Methods

        protected override void Awake()
        {
            ListenToEvents(new[]
            {
                GameEventType.NewUnrankedPositions,
            });
            
            base.Awake();
        }
        
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.NewUnrankedPositions:
                {
                    // Redraws the visible slots so rows that were shown as loading pick up newly
                    // received positions.
                    _leagueGrid.RefreshCurrent();
                    break;
                }
            }
            
            base.OnGameEvent(gameEvent);
        }
        #endregion

        #region Setup Methods
        
        /// <summary>
        /// Public method to setup all content
        /// </summary>
        public void Setup()
        {
            // Resets the paging state. _init stays true during the rebuild so that grid callbacks
            // fired by Reposition are not counted as scrolling.
            _currentOffset = 0;
            _currentlyCounted = 0;
            _lastIndex = -1;
            _init = true;
            _league = GameMaster.World.Leagues.GetHeroLeague();

            if (_leagueGrid != null)
            {
                // The delegates are assigned again on every Setup, before the grid is cleared and
                // rebuilt.
                _leagueGrid.OnGridItemCreateDelegate = CreateSlot;
                _leagueGrid.OnUpdateGridItemDelegate = OnUpdateSlot;
                _leagueGrid.OnPositionsSetDelegate = OnPositionsAreSet;
                _leagueGrid.RemoveAllGridItems();

                if (_league != null)
                {
                    // The grid is sized from the league's unranked player count, so it spans the
                    // whole ranking before any page is loaded.
                    _leagueGrid.MinCount = _league.UnrankedPlayersCount
                        + (_league.UnrankedPlayersCount > LastPromotedPosition ? 1 : 0);
                } 
                
                _leagueGrid.Reposition();                
                _leagueGrid.RefreshCurrent();
            }
            
            // Waits four frames so the grid has laid out before the scroll position is set.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(4, SetupScrollviewPosition, this));

            // Cleared right away, before the delayed scroll job runs.
            _init = false;
        }

        /// <summary>
        /// Setups position of the scrollview.
        /// </summary>
        private void SetupScrollviewPosition()
        {
            if (_league == null)
            {
                return;
            }

            // Only scrolls when the shown league is the hero's own league and number.
            if (GameMaster.Hero.Stats.LeagueIndex == _league.Index
                && GameMaster.Hero.Stats.LeagueNumber == _league.Number)
            {
                // Keeps three rows above the hero. Example: hero at 10 of 100 players gives 7, so
                // the normalized y is 1 - 7/100 = 0.93, where 1 is the top.
                var position = _league.GetCurrentHeroLeaguePosition() - 3;

                if (position <= 0)
                {
                    position = 0;
                }
                
                // magic number because of vector full top
                _leagueView.normalizedPosition = new Vector2(0, 1 - (float)position / _league.UnrankedPlayersCount);
            }
        }
        
        #endregion

        #region Grid Logic

        /// <summary>
        /// Creates instance of the prefab for the League slot
        /// </summary>
        private MonoBehaviour CreateSlot()
        {
            // The slot keeps its local layout and gets this object's layer.
            var go = Instantiate(_leagueSlotPrefab, _leagueGrid.transform, false);
            
            ResourceLoader.SetLayer(go.transform, gameObject.layer);

            var behaviour = go.GetComponent<QLLeagueRankingSlotBehaviour>();
            
            if (behaviour == null)
            {
                Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
                // A null slot is handed back to the grid when the prefab lacks the slot behaviour.
                return null;
            }
            
            return behaviour;
        }

        /// <summary>
        /// Action called when positions in the grid are set.
        /// </summary>
        private void OnPositionsAreSet()
        {
            // Ignores position callbacks raised while Setup rebuilds the grid.
            if (_init)
            {
                return;
            }

            // Each callback moves the counter by at most one step, whatever the number of rows
            // skipped. Moving up counts down and moving down counts up.
            if (_lastIndex != -1
                && _leagueGrid.SkipItemsCount < _lastIndex)
            {
                _currentlyCounted--;
            }
                
            if (_lastIndex != -1
                && _leagueGrid.SkipItemsCount > _lastIndex)
            {
                _currentlyCounted++;
            }
                
            _lastIndex = _leagueGrid.SkipItemsCount;

            // 25 - 5 = 20 net steps down requests the next page and -20 requests the previous one.
            // The counter then restarts from zero.
            if (_currentlyCounted.Equals(OFFSET_OF_REQUESTED_POSITIONS - POSITIONS_BEFORE_REQUEST))
            {
                _currentlyCounted = 0;
                UpdatePositions(false);
            }
            
            if (_currentlyCounted.Equals(-(OFFSET_OF_REQUESTED_POSITIONS - POSITIONS_BEFORE_REQUEST)))
            {
                _currentlyCounted = 0;
                UpdatePositions(true);
            }
        }

        /// <summary>
        /// Updated slot in the grid
        /// </summary>
        private void OnUpdateSlot(object item, MonoBehaviour behaviour, int index)
        {
            // Grid indices start at 0 and ranking positions start at 1.
            var positionValue = index + 1;

            var slot = behaviour as QLLeagueRankingSlotBehaviour;

            if (slot == null)
            {
                Log.Message(MessageType.Warning, "cannot update ranking slot, slot is null,");
                return;
            }

            // if this is the last promoted position, then show faking info there
            if (index.Equals(LastPromotedPosition))
            {
                var fakedPosition = DataObject<RankingPositionData>.Create<RankingPosition>(new RankingPositionData());
                fakedPosition.IsFakePromotionRankingPosition = true;

                slot.Setup(fakedPosition);
                return;
            }

            // position has to be corresponded with the index, so if index is greater than last index, then substract 1 'cause of the faked position
            if (index > LastPromotedPosition)
            {
                // Rows after the marker shift back by one. With the marker at 12, index 13 shows
                // position 14 - 1 = 13.
                positionValue--;
            }
            
            var currentRankingPosition = _league.GetUnrankedRankingPosition(positionValue);

            if (currentRankingPosition == null)
            {
                // A position that has not arrived yet shows the loading state.
                slot.SetupLoading();
            }
            else
            {
                slot.League = _league;
                slot.Setup(currentRankingPosition);
            }
        }
        #endregion
        
        #region Request Methods

        /// <summary>
        /// Updates positions in the grid with new ones, based on the given value
        /// </summary>
        private void UpdatePositions(bool higher, bool isInit = false)
        {
            if (!isInit)
            {
                // The offset moves by 25 while each request asks for COUNT_OF_REQUESTED_POSITIONS
                // (50). Example: after two downward pages the offset is 50.
                _currentOffset += OFFSET_OF_REQUESTED_POSITIONS * (higher ? -1 : 1);   
            }

            // offset is in the request struct counted over first request was done successfully so its always 0 for the init request. 
            // count of the received positions are counted over COUNT_OF_REQUESTED_POSITIONS all the time
            GameMaster.Network.SendRequest(new PvpGetUnrankedRankingRequest(isInit ? 0 :_currentOffset, COUNT_OF_REQUESTED_POSITIONS, isInit));
        }
        #endregion

        #region On Click Methods

        /// <summary>
        /// Called when the challenge button is pressed
        /// </summary>
        public void OnClickChallenge()
        {
            // While arena maintenance is locked, an alert is shown and no screen opens.
            if (GameMaster.World.PvpMaintenance.IsLocked)
            {
                AlertManager.Instance.ShowAlert(LexiconTags.I_ARENA_MAINTENANCE_IS_PLANNED_ALERT_BATTLE_BEGIN);
                return;
            }

            GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.UnrankedChallenge);
        }
        #endregion
    
        #region Constants

        /// <summary>
        /// Count of positions that will be requested from backend
        /// </summary>
        public static int COUNT_OF_REQUESTED_POSITIONS = 50;
        #endregion
    }
}
