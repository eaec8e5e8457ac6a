/*
 * Fills a popup with the ranking of one sub-event. Show takes a Config carrying the sub-event,
 * then Setup runs the header, background, ranking rows, player row and help-mark steps in turn.
 * Each step reads the shared _subEvent and blanks or hides its part when that is null. Rows are
 * instantiated from a prefab on first use and cached by index, so later showings reuse them. All
 * rows are hidden first and only those with data are shown again. The player's row comes from the
 * ranking if the hero appears there; otherwise it is built from the hero's stats with position 0.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewEventRankingPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField] private TMPro.TextMeshProUGUI _popupHeader;
        [SerializeField] private Image                 _background;
        [SerializeField] private VerticalLayoutGroup   _parent;
        [SerializeField] private QLNewEventRankingSlotBehaviour _slotPrefab;
        [SerializeField] private List<Color>                    _backgroundColors;
        [SerializeField] private QLNewEventRankingSlotBehaviour _myRankPosition;
        [SerializeField] private QLQmarkSpawnerBehaviour        _qmarkPopup;

        private Config                                                _config;
        private SubEvent                                              _subEvent;
        /// <summary>
        /// Entries are added but never removed, so this grows to the longest ranking list shown so
        /// far.
        /// </summary>
        private readonly Dictionary<int, QLNewEventRankingSlotBehaviour> _spawnedSlots = new Dictionary<int, QLNewEventRankingSlotBehaviour>();

        /// <summary>
        /// Parameter object for Show. Any other parameter type leaves _config null and every part
        /// of the popup blank or hidden.
        /// </summary>
        public class Config
        {
            public SubEvent SubEvent;
        }
        
        public override TweenBase Show(object parameter)
        {
            // Cleared first so a sub-event from an earlier showing cannot survive when the new
            // parameter is not a Config.
            _subEvent = null;
            _config   = parameter as Config;
            // Content is filled before the base Show runs.
            Setup();

            return base.Show(parameter);
        }

        private void Setup()
        {
            if (_config != null)
            {
                _subEvent = _config.SubEvent;
            }
            SetupTopHeader();
            SetupBackgroundColor();
            SetupRankingSlots();
            SetupMyRankingPosition();
            SetupQmark();
        }

        private void SetupQmark()
        {
            // The help mark may be unassigned. With no config or sub-event it keeps whatever
            // active state it already had.
            if (_qmarkPopup == null || _config == null || _subEvent == null)
                return;

            // _config.SubEvent is the same reference Setup copied into _subEvent. Unmatched types
            // hide the mark and return, so they skip the Activate below.
            switch (_config.SubEvent.Type)
            {
                case SubeventType.SpendPremium:
                    _qmarkPopup.UpdateQmarkType(QmarkType.EventSpendPremium);
                    break;
                case SubeventType.TopupPremium:
                    _qmarkPopup.UpdateQmarkType(QmarkType.EventTopup);
                    break;
                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    _qmarkPopup.UpdateQmarkType(QmarkType.EventSpinBuy);
                    break;
                default:
                    _qmarkPopup.gameObject.Deactivate();
                    return;
            }
            _qmarkPopup.gameObject.Activate();
        }

        private void SetupMyRankingPosition()
        {
            if (_subEvent == null)
            {
                _myRankPosition.gameObject.Deactivate();
                return;
            }
            // Same lookup as in SetupRankingSlots, keyed by the sub-event type.
            var ranking  = GameMaster.World.EventNew.Ranking.GetRanking(_subEvent.Type);
            if (ranking == null)
            {
                _myRankPosition.gameObject.Deactivate();
                return;
            }

            EventRanking.RankingPosition me = null;
            {
                var positions = ranking.RankingPositions;
                if (positions != null)
                {
                    // Linear scan for the current hero's ID. The first match wins and null entries
                    // are skipped.
                    for (int i = 0, constI = positions.Count; i < constI; i++)
                    {
                        if (positions[i] != null && positions[i].HeroId == GameMaster.Hero.ID)
                        {
                            me = positions[i];
                            break;
                        }
                    }
                }
            }

            if (me != null)
            {
                _myRankPosition.Setup(me, _subEvent);
                return;
            }
            // The hero is not ranked, so this builds a placeholder row. Position 0 makes the slot
            // show the rank as not available and switch its reward label to points still needed.
            // The sub-event's milestone progress serves as the score.
            me = new EventRanking.RankingPosition
            {
                Position = 0,
                Data =
                {
                    HeroName     = GameMaster.Hero.Stats.Name,
                    HeroLevel    = GameMaster.Hero.Stats.Level,
                    Score        = _subEvent.MilestoneProgress,
                    SubeventType = _subEvent.Type,
                    HeroId       = GameMaster.Hero.ID
                }
            };

            _myRankPosition.Setup(me, _subEvent);
        }

        private void SetupRankingSlots()
        {
            // Hiding everything first means a shorter list than last time leaves no stale rows
            // visible.
            DisableAllSlots();
            if (_subEvent == null)
            {
                return;
            }

            var ranking  = GameMaster.World.EventNew.Ranking.GetRanking(_subEvent.Type);
            if (ranking == null)
            {
                return;
            }

            var positions = ranking.RankingPositions;
            if (positions == null || positions.Count <= 0)
            {
                return;
            }
            
            // Ranking index i always uses slot i. A null position leaves that slot hidden, and a
            // failed instantiation skips the entry.
            for (int i = 0, constI = positions.Count; i < constI; i++)
            {
                var slot = GetSlot(i);  
                if (slot == null)
                    continue;
                
                var rankingPosition = positions[i];
                if (rankingPosition == null)
                    continue;
                slot.gameObject.Activate();
                slot.Setup(rankingPosition, _subEvent);
            }
        }

        private void DisableAllSlots()
        {
            foreach (var slotNode in _spawnedSlots.Each())
            {
                slotNode.Value.gameObject.Deactivate();
            }
        }

        private void SetupBackgroundColor()
        {
            if (_subEvent == null)
            {
                _background.color = Color.grey;
                return;
            }
            // Colour indices are 0 for spend, 1 for top-up and 2 for any spin type.
            // _backgroundColors needs at least three entries, or these cases throw
            // ArgumentOutOfRangeException.
            switch (_subEvent.Type)
            {
                case SubeventType.SpendPremium:
                    _background.color = _backgroundColors[0];
                    break;
                case SubeventType.TopupPremium:
                    _background.color = _backgroundColors[1];
                    break;
                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    _background.color = _backgroundColors[2];
                    break;
                default:
                    _background.color = Color.grey;
                    break;
            }
        }

        private void SetupTopHeader()
        {
            if (_subEvent == null)
            {
                _popupHeader.text = string.Empty;
                return;
            }

            // The three spin-like types share one header. Unknown types get an empty header.
            switch (_subEvent.Type)
            {
                case SubeventType.SpendPremium:
                    _popupHeader.text = Lexicon.GetByTextTag("T_EVENT_RANKING_SPEND_POPUP_HEADER");
                    break;
                case SubeventType.TopupPremium:
                    _popupHeader.text = Lexicon.GetByTextTag("T_EVENT_RANKING_TOP_UP_POPUP_HEADER");
                    break;
                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    _popupHeader.text = Lexicon.GetByTextTag("T_EVENT_RANKING_SPIN_POPUP_HEADER");
                    break;
                default:
                    _popupHeader.text = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Returns the cached slot for index i, or instantiates the prefab under the layout group
        /// with instantiateInWorldSpace false so the new slot takes the parent's local layout.
        /// </summary>
        private QLNewEventRankingSlotBehaviour GetSlot(int i)
        {
            var result                                                      = default(QLNewEventRankingSlotBehaviour);
            if (_spawnedSlots.TryGetValue(i, out result)) return result;
            
            var go                                                          = Instantiate(_slotPrefab, _parent.transform, false);
            // A null result is logged and not cached, so a later call for the same index tries
            // again.
            if (go == null)
            {
                GLog.Warning("Can't instantiate ranking slot behaviour in new events");
                return null;
            }

            result = go;
            _spawnedSlots[i] = result;
            return result;
        }

        /// <summary>
        /// Hides through the popup manager using this popup's own PopupType.
        /// </summary>
        public void OnClickCloseButton() => PopupManager.Instance.HidePopup(PopupType);
    }
}
