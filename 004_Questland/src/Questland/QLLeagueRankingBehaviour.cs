/*
 * Shows one sub-league's ranking in a recycling loop grid. Setup stores the league and refreshes
 * its ranking from the server when the last update is 30 or more seconds old, then SetupSlots
 * rebuilds the grid. The rebuild inserts marker rows where promotion and staying-in-league end,
 * and then restores the scroll position. The scroll position is static, shared across instances,
 * and is only saved and restored for the hero's own league.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Stone;
using Tornelia.Stone.Network;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLLeagueRankingBehaviour : ExtendedMonoBehaviour
    {
        [SerializeField]
        private QLLoopGrid _leagueGrid;

        [SerializeField]
        private GameObject _leagueSlotPrefab;

        [SerializeField]
        private ScrollRectEx _leagueView;

        /// <summary>
        /// Static, so the hero-league scroll position survives the panel being closed and opened
        /// again.
        /// </summary>
        private static Vector2 _verticalScrollViewPosition = Vector3.zero;

        [SerializeField]
        private GameObject _notLoadedYetObject;

        private PvpLeague _league;

        private bool _fakePromotedPositionAdded = false;
        private bool _fakeDegradationPositionAdded = false;

        public static bool SetInitialPositionOnHero = false;

        /// <summary>
        /// Refresh throttle: a ranking younger than this is shown from cache without a request.
        /// </summary>
        const double TIME_OFFSET_UNTIL_UPDATE_REQUEST = 30; // seconds


        protected override void Awake()
        {
            SetupClippingGridDelegates();

            if (_notLoadedYetObject != null && _league != null)
            {
                _notLoadedYetObject.gameObject.SetActive(true);
            }

            if (GameMaster.Switcher.CurrentScreen == SceneSwitcher.GameplayScreen.League)
            {
                // Scroll positions are only recorded when this behaviour wakes on the League
                // screen.
                _leagueView.onValueChanged.AddListener(OnScrollValueChanged);
            }

            base.Awake();
        }

        private void OnScrollValueChanged(Vector2 scroll)
        {
            // Only scrolling inside the hero's own league is stored, so restoring never applies
            // another league's offset.
            if (_league != null && GameMaster.Hero.Stats.LeagueIndex == _league.Index && GameMaster.Hero.Stats.LeagueNumber == _league.Number)
            {
                _verticalScrollViewPosition = scroll;
            }
        }

        private void SetupClippingGridDelegates()
        {
            // Each delegate is assigned only when empty, so calling this from both Awake and Setup
            // is harmless.
            if (_leagueGrid.OnGridItemCreateExpandedDelegate == null)
            {
                _leagueGrid.OnGridItemCreateExpandedDelegate = new QLLoopGrid.OnGridItemCreateExpanded(CreateSlot);
            }

            if (_leagueGrid.OnUpdateGridItemDelegate == null)
            {
                _leagueGrid.OnUpdateGridItemDelegate = new QLLoopGrid.OnUpdateGridItem(OnUpdateSlot);
            }
        }


        public void Setup(PvpLeague league, bool heroLeague = false)
        {
            // bugfix for called Awake before Setup
            SetupClippingGridDelegates();

            _league = league;

            if (_league != null && _notLoadedYetObject != null && _notLoadedYetObject.gameObject.activeSelf == true)
            {
                _notLoadedYetObject.gameObject.SetActive(false);
            }

            if (heroLeague)
            {
                if (GameMaster.Hero.Stats.IsUnranked)
                {
                    // For an unranked hero the league is still stored and the placeholder hidden,
                    // but no ranking is fetched or drawn.
                    return;
                }
            }

            if (league != null)
            {
                // SetupSlots runs after a fresh request succeeds, or at once when the cached data
                // is recent; it does not run when the request fails.
                UpdatePositions(SetupSlots);
            }
            else
            {
                Log.Message(MessageType.Warning, "Given league is null and it cannot be unranked becuase its not hero league.");
            }


        }

        private void SetupSlots()
        {
            _leagueGrid.RemoveAllGridItems();
            // The marker flags are reset on each rebuild so that each marker can appear once in
            // the new grid.
            _fakePromotedPositionAdded = false;
            _fakeDegradationPositionAdded = false;

            if (_league == null)
            {
                Log.Message(MessageType.Warning, "league is null");
                return;
            }

            var ranking = _league.GetRanking();

            if (ranking == null || ranking.Count <= 0)
            {
                return;
            }

            // Marker rows are empty ranking entries flagged as promotion or degradation. Because
            // they share the RankingPosition type with real entries, OnUpdateSlot hands them to
            // the slot.
            RankingPosition fakeRankingPositionToShowPromotions = DataObject<RankingPositionData>.Create<RankingPosition>(new RankingPositionData());
            fakeRankingPositionToShowPromotions.IsFakePromotionRankingPosition = true;

            RankingPosition fakeRankingPositionToShowDegradations = DataObject<RankingPositionData>.Create<RankingPosition>(new RankingPositionData());
            fakeRankingPositionToShowDegradations.IsFakeDegradationRankingPosition = true;

            // Get last postion that will be advanced to higher league by given league
            int? avansedPlayersLastPosition = GameMaster.World.Config.GetLeagueLastPositionToAvanse(_league);

            // Get last postition that are not required to play relegation and stay in same league
            int? degradationLastPosition = GameMaster.World.Config.GetLastPositionThatStayInLeague(_league);

            // Markers are checked before each entry is added, so a marker lands directly above the
            // first entry past its cutoff. With promotion cutoff 3 and positions 1 to 10, the
            // marker sits between 3 and 4. If both markers trigger on the same entry, the
            // promotion marker comes first.
            for (int i = 0, max = ranking.Count; i < max; ++i)
            {
                var positionData = ranking[i];

                if (positionData != null)
                {
                    if (avansedPlayersLastPosition != null)
                    {
                        TryAddFakePromotedPosition(fakeRankingPositionToShowPromotions, _leagueGrid, positionData.Position, avansedPlayersLastPosition.Value);
                    }

                    if (degradationLastPosition != null)
                    {
                        TryAddFakeDegradationPosition(fakeRankingPositionToShowDegradations, _leagueGrid, positionData.Position, degradationLastPosition.Value);
                    }

                    _leagueGrid.AddGridItem(positionData);
                }
            }

            SetupScrollviewPosition(ranking);
        }

        private void TryAddFakePromotedPosition(RankingPosition fakeRankingPositionToShowPromotions, QLLoopGrid _grid, int currPosition, int avansedPlayers)
        {
            // Do not add fake position when nobody advances
            if (avansedPlayers <= 0)
            {
                // A cutoff of zero or less means nobody is promoted, so no marker is shown.
                return;
            }

            // skip adding after first add
            if (_fakePromotedPositionAdded == true)
            {
                return;
            }
            
            // Add fake position to grid before first position below given one
            if (currPosition <= avansedPlayers)
            {
                // Entries at or above the cutoff position are skipped. If no entry lies past the
                // cutoff, no marker is added.
                return;
            }

            _fakePromotedPositionAdded = true;
            _grid.AddGridItem(fakeRankingPositionToShowPromotions);
        }

        private void TryAddFakeDegradationPosition(RankingPosition fakeRankingPositionToShowDegradations, QLLoopGrid _grid, int currPosition, int degradationPosition)
        {
            // Do not add fake position when downgrading is not available
            if (degradationPosition <= 0)
            {
                return;
            }

            // skip adding after first add
            if (_fakeDegradationPositionAdded == true)
            {
                return;
            }

            // Add fake position to grid before first position below given one
            if (currPosition <= degradationPosition)
            {
                return;
            }

            // warning currPosition value start with 1
            _fakeDegradationPositionAdded = true;
            _grid.AddGridItem(fakeRankingPositionToShowDegradations);
        }

        private void SetupScrollviewPosition(System.Collections.Generic.List<RankingPosition> ranking)
        {
            // This can run from a network callback after the object is gone, so destroyed objects
            // are checked first.
            if (this == null || this.Destroyed() || _leagueView == null || _leagueView.Destroyed())
            {
                return;
            }

            _leagueGrid.SortedReposition();

            if (SetInitialPositionOnHero == false)
            {
                if (_league != null && GameMaster.Hero.Stats.LeagueIndex == _league.Index && GameMaster.Hero.Stats.LeagueNumber == _league.Number)
                {
                    // The restore is delayed by one frame, after the reposition above, so it
                    // applies to the new content.
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => _leagueView.normalizedPosition = _verticalScrollViewPosition, this));
                }
            }
            else
            {
                // SetInitialPositionOnHero is a one-shot request: it is cleared on use, and later
                // rebuilds fall back to restoring the saved offset.
                SetInitialPositionOnHero = false;

                if (GameMaster.Hero.Stats.LeagueIndex == _league.Index && GameMaster.Hero.Stats.LeagueNumber == _league.Number)
                {
                    // The view scrolls to two rows above the hero, and never above the top. Hero
                    // position 12 in 50 entries gives 10 and a normalized y of 1 - 10/50 = 0.8.
                    // Positions up to 2 give 0, which is y = 1, the top. The count excludes marker
                    // rows.
                    int positionToScroll = _league.GetCurrentHeroLeaguePosition() - 2;

                    if (positionToScroll <= 0)
                    {
                        positionToScroll = 0;
                    }

                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () => _leagueView.normalizedPosition = new Vector2(0, (1f - (positionToScroll / (float)ranking.Count)))
                   , this));
                }
            }
        }

        private MonoBehaviour CreateSlot(Transform parent)
        {
            GameObject spawned = Instantiate(_leagueSlotPrefab, parent, false);

            // Pooled slots take this tab's layer so that they render with the panel.
            ResourceLoader.SetLayer(spawned.transform, gameObject.layer);

            QLLeagueRankingSlotBehaviour slotBehaviour = spawned.GetComponent<QLLeagueRankingSlotBehaviour>();

            if (slotBehaviour == null)
            {
                Log.Message(MessageType.Warning, "spawned icon dont have correct behaviour");
                return null;
            }

            return slotBehaviour;
        }

        private void OnUpdateSlot(object item, MonoBehaviour behaviour, int index)
        {
            var positionData = item as RankingPosition;
            var slotBehaviour = behaviour as QLLeagueRankingSlotBehaviour;
            if (positionData == null || slotBehaviour == null)
            {
                Log.Message(MessageType.Warning, "cannot update ranking slot");
                return;
            }

            // The slot receives the league before its data, so Setup can read the league.
            slotBehaviour.League = _league;
            slotBehaviour.Setup(positionData);
        }

        /// <summary>
        /// Update league ranking data from server
        /// </summary>
        /// <param name="onFinish">on ranking data received</param>
        private void UpdatePositions(Action onFinish)
        {
            // Math.Abs treats a stored timestamp slightly in the future as recent too.
            if (Math.Abs(Timer.Timestamp() - _league.LastRankingUpdateTimestamp) < TIME_OFFSET_UNTIL_UPDATE_REQUEST)
            {
                onFinish?.Invoke();
                return;
            }

            InputBlocker.StartBlocking(BlockGroup.Loading);

            GameMaster.Network.SendRequest(new PvpGetLeaguePlacesRequest(_league.Number, _league.Index), (PvpGetLeaguePlacesRequest req) =>
            {
                if (!req.IsSucces())
                {
                    InputBlocker.EndBlocking(BlockGroup.Loading);
                    return;
                }

                // On success the grid is rebuilt before the input block is lifted; on failure the
                // block is lifted and the grid keeps its previous contents.
                onFinish?.Invoke();
                InputBlocker.EndBlocking(BlockGroup.Loading);
            });
        }
    }
}
