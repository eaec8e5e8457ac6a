/*
 * Runs the guild ranking panel: a scrolling list of ranked guilds, the player's own guild slot,
 * the members of the player's guild, a refresh countdown, and per-league reward and ranking views
 * with selection buttons. OnEnable picks the ranking for SelectedGuildRankingType, fills the views
 * and subscribes to GuildRankings refreshes. Update counts down and starts a refresh when the
 * ranking asks for one, and OnRankingRefreshed refills the lists. Start opens the league that
 * contains the player's guild.
 */
using System.Linq;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class GuildRankingPanelBehaviour : QLScrollableGenericPanel
    {
        
        /// <summary>
        /// Static, so the value is shared by all panel instances; OnEnable and RefreshRanking read
        /// it to choose the ranking and its display setup.
        /// </summary>
        public static string SelectedGuildRankingType = string.Empty;

        private GuildRankings _guildRankings;

        private UniversalGuildRanking _guildRanking;
        
        [SerializeField]
        private Image _background;
        
        [Header("Guild Ranking")]

        [SerializeField]
        private GuildsRankingsSetting _setting;

        [SerializeField]
        private QLLoopGrid _gridForGuildsRanking;

        [SerializeField]
        private SwitchBehaviour _isRankingEmpty;

        [SerializeField]
        private GuildRankingPositionSlot _myGuildSlot;

        [SerializeField]
        private GuildRankingPositionSlot _prefab;

        [SerializeField]
        private GameObject _myGuildRank;

        [SerializeField]
        private ScrollRectEx _guildsScroll;

        [Header("Guild Members Ranking")]

        [SerializeField]
        private SwitchBehaviour _isHeroInGuild;

        [SerializeField]
        private QLLoopGrid _gridForMembers;

        [SerializeField]
        private TierRankingPositionSlotBehaviour _playerPositionPrefab;

        [SerializeField]
        private ScrollRectEx _membersScroll;

        [Header("Refreshing rankings")]

        [SerializeField]
        private TMPro.TextMeshProUGUI _timerLabel;

        [SerializeField]
        private SwitchBehaviour _isRefreshing;
        
        [SerializeField]
        private GuildRankingLeagueSelectionButtons _buttons;

        [SerializeField]
        private GuildLeaguesSettings _guildRankingLeaguesSettings;

        [SerializeField]
        private GuildRankingLeagueRewards _leagueRewards;
        
        [SerializeField]
        private GuildRankingGuildsRankings _guildsRanking;

        private int _lastSeconds;

        private GuildsRankingsSetting.RankingSetup _setup;
        private Guilds _guilds;

        private GuildRankings GuildRankings => _guildRankings ??= Di.Resolve<GuildRankings>();

        /// <summary>
        /// Cached after the first non-null result until the next OnEnable, which reads
        /// SelectedGuildRankingType again.
        /// </summary>
        private UniversalGuildRanking Ranking => _guildRanking ??= GuildRankings.GetRankingByType(SelectedGuildRankingType);

        private Guilds Guilds => _guilds ??= Di.Resolve<Guilds>();

        /// <summary>
        /// Hooks the loop grids' create and update delegates, so the grids build slots from the
        /// prefabs and bind each ranking entry to a slot. The league buttons are set up before the
        /// base Awake runs.
        /// </summary>
        protected override void Awake()
        {
            if (_gridForGuildsRanking != null)
            {
                _gridForGuildsRanking.OnUpdateGridItemDelegate += SetComponent;
                _gridForGuildsRanking.OnGridItemCreateDelegate += CreateSlot;
            }
                _gridForMembers.OnUpdateGridItemDelegate += SetMemberComponent;
            _gridForMembers.OnGridItemCreateDelegate += CreateMemberSlot;

            if (_buttons != null)
            {
                _buttons.Setup(_guildRankingLeaguesSettings);
            }
            
            base.Awake();
        }

        /// <summary>
        /// Start runs once, after the first OnEnable, so the league view opens on the player's
        /// league when the panel is first shown.
        /// </summary>
        private void Start()
        {
            ShowLeague(GetMyLeagueIndex());
        }

        /// <summary>
        /// Returns the index of the first league list containing the player's guild ID, e.g. 1 when
        /// the guild sits in the second list. It returns 0 when the ranking, its leagues or the
        /// player's guild is missing, or when the guild is in no list.
        /// </summary>
        private int GetMyLeagueIndex()
        {
            if (Ranking == null)
                return 0;

            var leagues = Ranking.LeagueRankingPositions;

            if (leagues == null || leagues.Count <= 0)
                return 0;

            var myGuild = Guilds.GetMyGuild();
            
            if (myGuild == null)
                return 0;

            for (var i = 0; i < leagues.Count; i++)
            {
                var league = leagues[i];

                if (league.Any(x => x.GuildId == myGuild.ID))
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Switches the reward and guild ranking views only when both are assigned, marks the
        /// matching button, and tints the background with that league's colour.
        /// </summary>
        public void ShowLeague(int index)
        {
            if (_leagueRewards != null && _guildsRanking != null)
            {
                _leagueRewards.ShowLeague(index);
                _guildsRanking.ShowLeague(index);
            }

            if (_buttons != null)
            {
                _buttons.OnLeagueSelected(index);
            }

            // The setup is taken by array position here, not by matching ID.
            var setup = _guildRankingLeaguesSettings.Leagues.ElementAtOrDefault(index);

            if (setup != null && _background != null)
            {
                _background.color = setup.BackgroundColor;
            }
        }
        
        /// <summary>
        /// Grid callback that casts the entry and the slot, then fills the slot with the current
        /// _setup; a null entry is passed on as it is.
        /// </summary>
        private void SetComponent(object item, MonoBehaviour behaviour, int slotindex)
        {
            var position = behaviour as GuildRankingPositionSlot;
            var guild = item as GuildRankingPosition;

            if (position == null)
            {
                GLog.Warning("behaviour in set component is null");
                return;
            }

            position.SetupAsSlot(guild, _setup, GuildRankingPositionSlot.Status.Normal);
        }

        private MonoBehaviour CreateSlot()
        {
            return Instantiate(_prefab, _gridForGuildsRanking.transform, false);
        }
        
        private void SetMemberComponent(object item, MonoBehaviour behaviour, int slotindex)
        {
            var position = behaviour as TierRankingPositionSlotBehaviour;
            var player = item as PlayerRankingPosition;

            if (position == null)
            {
                GLog.Warning("behaviour in set member component is null");
                return;
            }

            position.Set(player, _setup);
        }

        private MonoBehaviour CreateMemberSlot()
        {
            return Instantiate(_playerPositionPrefab, _gridForMembers.transform, false);
        }

        public override Rect BackButtonRect()
        {
            return new Rect(-10000, 10000, 10000, 10000);
        }
        
        /// <summary>
        /// Clearing _guildRanking makes Ranking look up SelectedGuildRankingType again, and _setup
        /// is read before the slots that use it are filled.
        /// </summary>
        protected override void OnEnable()
        {
            _guildRanking = null;
            _setup = _setting.GetRankingSetup(SelectedGuildRankingType);
            SetupMyGuildRankingSlot();
            SetupGuildsRanking();
            SetupMembersRanking();

            GuildRankings.OnGuildRankingsRefreshed += OnRankingRefreshed;
            // One frame later the lists are refreshed once more, as if a refresh had arrived; the
            // this != null test skips this if the panel was destroyed.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (this != null)
                    OnRankingRefreshed();
            }, this));
            base.OnEnable();

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                _snap.Snap(1);
            }, this));
        }

        /// <summary>
        /// Shows the member list only when a ranking exists, the hero's GuildID is positive and the
        /// ranking has members. The list is rebuilt from scratch with the scroll at the top.
        /// </summary>
        private void SetupMembersRanking(bool firstEnter = true)
        {
            if (Ranking == null || GameMaster.Hero.Stats.GuildID <= 0)
            {
                _isHeroInGuild.Value = false;
                return;
            }

            var members = Ranking.GuildMembers;

            if (members == null || members.Count <= 0)
            {
                _isHeroInGuild.Value = false;
                return;
            }
            
            _isHeroInGuild.Value = true;

            _membersScroll.verticalNormalizedPosition = 1;

            _gridForMembers.RemoveAllGridItems();

            _membersScroll.verticalNormalizedPosition = 1;
            _gridForMembers.ResetPositioner();
            _gridForMembers.AddGridItems(members);
            _gridForMembers.RefreshCurrent();

            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (_gridForMembers != null && _membersScroll != null)
                {
                    // A frame later the list scrolls to the player's place.
                    // verticalNormalizedPosition 1 is the top of a ScrollRect, so a members
                    // progress of 0.25 gives 0.75.
                    _membersScroll.verticalNormalizedPosition = 1 - Ranking.GetMembersProgress();
                }
            }, this));
        }

        protected override void OnDisable()
        {
            GuildRankings.OnGuildRankingsRefreshed -= OnRankingRefreshed;
            base.OnDisable();
        }

        /// <summary>
        /// Each frame, the timer label is cleared while the service is missing or a refresh is
        /// running; otherwise it shows the ranking's remaining seconds.
        /// </summary>
        private void Update()
        {
            if (GuildRankings == null)
            {
                if (_timerLabel.text != string.Empty)
                {
                    _timerLabel.text = string.Empty;
                }
                return;
            }

            if (_isRefreshing.Value)
            {
                if (_timerLabel.text != string.Empty)
                {
                    _timerLabel.text = string.Empty;
                }
                return;
            }
            
            if (Ranking == null)
                return;
            
            // Starting a refresh sets _isRefreshing, so later frames return early above until
            // OnRankingRefreshed clears it, and Refresh is not called again meanwhile.
            if (Ranking.IsNeededToBeRefreshed)
            {
                RefreshRanking();

                if (_timerLabel.text != string.Empty)
                {
                    _timerLabel.text = string.Empty;
                }
                
                return;
            }

            var seconds = Ranking.SecondsLeft;
            
            // The label text is rebuilt only when the whole-second count changes, e.g. from 59 to
            // 58, not on every frame.
            if (seconds == _lastSeconds)
                return;

            _lastSeconds = seconds;

            _timerLabel.text = Lexicon.GetByTextTag("I_TIER_RANKINGS_RELOAD", QLTextIconGetter.GetIconString(QLTextIconType.Timer) + StringFormatter.TimeWithSymbols(_lastSeconds));
        }

        private void RefreshRanking()
        {
            _isRefreshing.SetValue(true, true);
            GuildRankings.Refresh(SelectedGuildRankingType);
        }

        /// <summary>
        /// The refresh path passes false, so the guild list does not scroll again to the player's
        /// guild.
        /// </summary>
        private void OnRankingRefreshed()
        {
            _isRefreshing.SetValue(false, true);
            SetupGuildsRanking(false);
            SetupMembersRanking(false);
            RefreshButtons();
        }

        /// <summary>
        /// The own-guild slot is hidden when the hero has no guild, no ranking is loaded, or the
        /// ranking has no entry for the hero's guild.
        /// </summary>
        private void SetupMyGuildRankingSlot()
        {
            if (GameMaster.Hero.Stats.GuildID <= 0)
            {
                _myGuildRank.gameObject.Deactivate();
                return;
            }
            
            if (Ranking == null)
            {
                _myGuildRank.Deactivate();
                return;
            }

            var myGuild = Ranking.MyGuild;

            if (myGuild == null)
            {
                _myGuildRank.Deactivate();
                return;
            }

            _myGuildRank.Activate();
            
            _myGuildSlot.SetupAsSlot(myGuild, _setup, GuildRankingPositionSlot.Status.Normal);
        }

        /// <summary>
        /// Shows the empty state when there is no ranking or no positions; otherwise reloads all
        /// positions into the grid.
        /// </summary>
        private void SetupGuildsRanking(bool firstEnter = true)
        {
            if (_gridForGuildsRanking == null)
                return;
            
            if (Ranking == null)
            {
                _isRankingEmpty.Value = true;
                return;
            }
            
            var positions = Ranking.RankingPositions;

            if (positions == null || positions.Count <= 0)
            {
                _isRankingEmpty.Value = true;
                return;
            }

            _isRankingEmpty.Value = false;
            
            _gridForGuildsRanking.RemoveAllGridItems();
            _gridForGuildsRanking.AddGridItems(positions);
            _gridForGuildsRanking.RefreshCurrent();

            // Only the first fill after enabling scrolls, one frame later, to 1 minus the guilds
            // progress, so a progress of 0.1 puts the view near the top.
            if (firstEnter)
            {
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                {
                    _guildsScroll.verticalNormalizedPosition = 1 - Ranking.GetGuildsProgress();
                }, this));
            }
        }
    }
}
