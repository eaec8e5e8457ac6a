/*
 * Shows a popup listing the rewards of one PvP league. Show reads the league number from a Config
 * parameter, lights the matching cup icon, writes the league title, then fills a grid with one
 * slot per reward. Slots are created lazily by GetSlot and kept in _spawnedSlots across shows.
 * Each Setup pass hides every pooled slot and re-activates only the ones it fills. Localized
 * labels refresh on LocalizationChanged events.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class QLLeagueRewardPopupBehaviour : GenericPopupBehaviour
    {
        [SerializeField]
        private TMPro.TextMeshProUGUI _titleLabel;

        [SerializeField]
        private TMPro.TextMeshProUGUI _leagueTitleName;

        [SerializeField]
        private TMPro.TextMeshProUGUI _rewardsLabel;

        [SerializeField]
        protected QLButtonLoader _backButton;

        [SerializeField]
        private List<GameObject> _cupIcons;

        [SerializeField]
        private GameObject _slotPrefab;

        [SerializeField]
        private QLGrid _gridForSlots;

        private Config _config;

        /// <summary>
        /// Pool kept for the popup's lifetime; index i holds the slot used for reward i on every
        /// show.
        /// </summary>
        private readonly List<QLLeagueRankingRewardSlot> _spawnedSlots = new List<QLLeagueRankingRewardSlot>();

        /// <summary>
        /// -1 when Show got no usable Config; SetupCup treats it as out of range, and PvpRewards
        /// still queries with it.
        /// </summary>
        private int LeagueNumber => _config != null ? _config.LeagueNumber : -1;
        /// <summary>
        /// Re-queried on each access, so Setup reads it once into a local.
        /// </summary>
        private List<PvpReward> PvpRewards => GameMaster.World.PvpRewards.GetLeagueRewards(LeagueNumber);


        public class Config
        {
            public int LeagueNumber;
        }

        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged);

            base.Awake();
        }

        protected override void UpdateLocalization()
        {
            _titleLabel.text = Lexicon.Get(LexiconTags.T_REWARDS_LIST);
            _rewardsLabel.text = Lexicon.Get(LexiconTags.T_REWARDS);
            if (_backButton != null)
            {
                _backButton.UpdateContent(Lexicon.Get(LexiconTags.B_BACK).ToUpper());
            }

            base.UpdateLocalization();
        }

        public override TweenBase Show(object parameter)
        {
            // Reset first so a config from an earlier show is not reused when the parameter is
            // null or not a Config.
            _config = null;
            
            if (parameter != null)
            {
                _config = parameter as Config;
            }

            if (_config == null)
            {
                Log.Message(MessageType.Warning, "Config with needed paramters is null");
            }
            
            // These three steps read _config or LeagueNumber, so they must run after _config is
            // assigned above.
            SetupCup();
            SetupLeagueLabel();
            
            Setup();
            return base.Show(parameter);
        }

        private void SetupLeagueLabel()
        {
            if (_config == null)
            {
                _leagueTitleName.text = string.Empty;
                return;
            }
            
            _leagueTitleName.text = PvpLeagues.GetLeagueName(_config.LeagueNumber).ToUpper()+" "+Lexicon.Get(LexiconTags.T_LEADERBOARD_PANEL_LEAGUE);
        }

        private void SetupCup()
        {
            for (int i = 0; i < _cupIcons.Count; i++)
            {
                _cupIcons[i].Deactivate();
            }

            // Cup icons are indexed by league starting at 1: league 1 lights _cupIcons[0]; with
            // three icons, league 4 or -1 leaves all of them hidden.
            if (LeagueNumber < 1 || LeagueNumber > _cupIcons.Count)
            {
                return;
            }
                
            _cupIcons[LeagueNumber - 1].Activate();
        }
        
        private void Setup()
        {
            // Hide the whole pool first so slots left from a longer earlier list do not stay
            // visible.
            for (int i = 0, count = _spawnedSlots.Count; i < count; i++)
            {
                _spawnedSlots[i].gameObject.SetActive(false);
            }

            var pvpRewards = PvpRewards;
            if (pvpRewards == null || pvpRewards.Count == 0)
            {
                Log.Message(MessageType.Warning, "Pvp reward list for league nr: ", LeagueNumber, " is null or empty");
                return;
            }

            for (int i = 0, count = pvpRewards.Count; i < count; i++)
            {
                var slot = GetSlot(i);
                var pvpReward = pvpRewards[i];
                
                // A missing slot or a null reward ends the whole pass here, so SortedReposition
                // below is not reached either.
                if (slot == null)
                {
                    return;
                }
                
                if (pvpReward == null)
                {
                    slot.gameObject.SetActive(false);
                    return;
                }
                
                slot.Setup(pvpReward.RankingReward, 0);
            }

            _gridForSlots.SortedReposition();
        }

        private QLLeagueRankingRewardSlot GetSlot(int i)
        {
            // Reuse path: an existing pooled slot is re-activated, since Setup hid it at the
            // start.
            if (_spawnedSlots.Count > i && _spawnedSlots[i] != null)
            {
                _spawnedSlots[i].gameObject.SetActive(true);
                return _spawnedSlots[i];
            }

            var go = Instantiate(_slotPrefab);
            if (go == null)
            {
                Log.Message(MessageType.Error, "Ranking Reward Slot prefab is null");
                return null;
            }

            _gridForSlots.AddChild(go.transform);
            go.transform.localScale    = Vector3.one;
            go.transform.localPosition = Vector3.zero;
            // The index padded to four digits becomes the instance name, e.g. index 7 gives
            // "0007".
            go.name = StringFormatter.AddLeadingZeros(i, 4);

            var behaviour = go.GetComponent<QLLeagueRankingRewardSlot>();
            // When the component is missing, the instance stays in the grid but is not pooled, so
            // the next call for this index instantiates again.
            if (behaviour == null)
            {
                Log.Message(MessageType.Warning, "spawned Ranking Reward Slot don't have correct behaviour");
                return null;
            }
            
            _spawnedSlots.Add(behaviour);
            return behaviour;
        }

        public void OnClickBackButton()
        {
            // Hides this popup through the manager, using its own PopupType.
            PopupManager.Instance.HidePopup(PopupType);
        }
    }
}
