/*
 * Shows one damage leaderboard row in one of two modes: ConfigMyHero fills it from the local hero
 * and the world's boss challenge data, while Setup fills it from a RankingPosition. The _isMyHero
 * flag set by each entry point decides which refresh runs on localization or arena-maintenance
 * events, and which profile opens on tap. The row shares its GameObject with a damage break bar,
 * and Setup hides that bar so a reused grid row stops showing a milestone.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    public class QLBossChallengeDamageLeaderboardStripBehaviour : ExtendedMonoBehaviour
    {
        private const string RANK_FORMAT_STRING = "#{0}";
        private const string LEVEL_FORMAT_STRING = "{0} {1}";
        private const string T_LEVEL_SHORTCUT = "T_LEVEL_SHORTCUT";
        private const string L_BC_PROFILE_DETAILS = "L_BC_PROFILE_DETAILS";

        [SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField] private GameObject _stripParent;
        [SerializeField] private TextMeshProUGUI _rankNumberLabel;
        [SerializeField] private TextMeshProUGUI _heroLevelLabel;
        [SerializeField] private TextMeshProUGUI _heroNameLabel;
        [SerializeField] private TextMeshProUGUI _heroDetailsLabel;
        [SerializeField] private TextMeshProUGUI _damageDoneLabel;

        private RankingPosition _rankPos { get; set; }
        /// <summary>
        /// Looked up in Awake on the same GameObject and hidden by every Setup call.
        /// </summary>
        public QLBossChallengeDamageBreakBarBehaviour CachedBar { get; set; }
        private int prevHeroID { get; set; }
        private bool _isMyHero { get; set; }

        public void ConfigMyHero()
        {
            _isMyHero = true;
            long dmgDone = GameMaster.World.BossChallenge.InflictedDamage;
            // The rank is shown one-based and only once damage was dealt, e.g. RankPosition 4 with
            // 1200 damage shows "#5", while zero damage shows "-" for both rank and damage.
            _rankNumberLabel.text = dmgDone > 0 ? string.Format(RANK_FORMAT_STRING, (GameMaster.World.BossChallenge.RankPosition + 1)) : "-";
            _heroLevelLabel.text = string.Format(LEVEL_FORMAT_STRING, Lexicon.GetByTextTag(T_LEVEL_SHORTCUT), GameMaster.World.Hero.Stats.Level);
            _heroNameLabel.text = GameMaster.World.Hero.Stats.Name;
            _heroDetailsLabel.text = Lexicon.GetByTextTag(L_BC_PROFILE_DETAILS);
            _damageDoneLabel.text = dmgDone > 0 ? StringFormatter.StatNumber(GameMaster.World.BossChallenge.InflictedDamage) : "-";

            if (_avatarConfig != null)
            {
                int avatarID = (int)(GameMaster.World.Hero.ID);
                _avatarConfig.SetupAvatar(avatarID);
                // A non-positive ID hides the avatar instead of showing an empty one.
                _avatarConfig.ChangeActive(avatarID > 0);
            }
        }

        public void Setup(RankingPosition data)
        {
            _isMyHero = false;

            if (_rankPos != null) prevHeroID = _rankPos.HeroId;

            // Reactivates the row in case Hide or a break bar setup hid it earlier.
            _stripParent.Activate();
            CachedBar.Hide();

            _rankPos = data;
            SetupLocalization();

            if (_avatarConfig != null)
                SetupAvatar();
            SetupPosition();
        }

        public void Hide()
        {
            _stripParent.Deactivate();
        }

        public void OnSlotClicked()
        {
            // The local hero's profile opens by its own ID; a row that has no ranking data ignores
            // the tap.
            if (_isMyHero)
                GameMaster.World.HeroProfiles.Show(GameMaster.Hero.ID);
            else if (_rankPos != null)
                GameMaster.World.HeroProfiles.Show(_rankPos.HeroId);
        }

        protected override void OnEnable()
        {
            _stripParent.Activate();

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            _stripParent.Deactivate();

            base.OnDisable();
        }

        protected override void Awake()
        {
            CachedBar = GetComponent<QLBossChallengeDamageBreakBarBehaviour>();

            ListenToEvents(
                GameEventType.LocalizationChanged,
                GameEventType.ArenaMaintenanceEnded
                );

            base.Awake();
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.LocalizationChanged:
                    // The local hero's labels mix lexicon text with live stats, so the whole row
                    // is rebuilt rather than only the localized parts.
                    if (_isMyHero)
                        ConfigMyHero();
                    else
                        SetupLocalization();
                    break;
                // After arena maintenance, other players' rows refresh only the rank number, while
                // the local hero's row is rebuilt from current world data.
                case GameEventType.ArenaMaintenanceEnded:
                    if (_isMyHero)
                        ConfigMyHero();
                    else
                        SetupPosition();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        private void SetupPosition()
        {
            // Like the localization path, this skips rows that have no ranking data yet.
            if (_rankPos == null) return;
            // Position is printed as stored, without the +1 that ConfigMyHero adds to
            // RankPosition.
            _rankNumberLabel.text = string.Format(RANK_FORMAT_STRING, _rankPos.Position);
        }

        private void SetupLocalization()
        {
            if (_rankPos == null) return; // Better lost object than lost execution...

            _rankNumberLabel.text = string.Format(RANK_FORMAT_STRING, _rankPos.Position);
            _heroLevelLabel.text = string.Format(LEVEL_FORMAT_STRING, Lexicon.GetByTextTag(T_LEVEL_SHORTCUT), _rankPos.HeroLevel);
            _heroNameLabel.text = Guild.FormatNameWithShortcut(_heroNameLabel, _rankPos.HeroName, _rankPos.GuildShortcut, "7A5D2E");
            _heroDetailsLabel.text = Lexicon.GetByTextTag(L_BC_PROFILE_DETAILS);
            // The score is formatted without the zero check that ConfigMyHero applies to its own
            // damage.
            _damageDoneLabel.text = StringFormatter.StatNumber(_rankPos.HeroScore);
        }

        /// <summary>
        /// Called only when an avatar config is assigned, so overrides need not check it.
        /// </summary>
        protected virtual void SetupAvatar()
        {
            if (_rankPos == null) return; // Better lost object than lost execution...

            int avatarID = _rankPos.HeroId;

            _avatarConfig.SetupAvatar(avatarID);
            _avatarConfig.ChangeActive(avatarID > 0);
        }
    }
}
