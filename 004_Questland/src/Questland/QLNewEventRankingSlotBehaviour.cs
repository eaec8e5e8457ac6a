/*
 * Displays one ranking row. Setup stores a ranking position and its sub-event, then each step
 * fills one widget from that pair, blanking or hiding it when data is missing. Position 0 marks a
 * player outside the ranking: the rank reads as not available, and the reward label shows the
 * points still needed to pass the last ranked score. Reward icons are created lazily under a fixed
 * list of parent layout elements and cached by index. Tapping the avatar opens the hero profile,
 * then the event panel, then this ranking popup again.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewEventRankingSlotBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Position 7 becomes "#7".
        /// </summary>
        private const string RANK_FORMAT = "#{0}";
        
        [SerializeField] private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        /// <summary>
        /// One parent per reward icon. Their count caps how many rewards a row can show.
        /// </summary>
        [SerializeField] private List<LayoutElement>                    _itemIconParents;
        [SerializeField] private TextMeshProUGUI _nameLabel;
        [SerializeField] private TextMeshProUGUI _levelLabel;
        [SerializeField] private TextMeshProUGUI _scoreValue;
        [SerializeField] private TextMeshProUGUI _scoreDescription;
        [SerializeField] private TextMeshProUGUI _rankingLabel;
        [SerializeField] private TextMeshProUGUI _rewardsInfoLabel;

        private SubEvent             _subEvent;
        private EventRanking.RankingPosition _rankingPosition;
        /// <summary>
        /// Icons keyed by parent index, created on first use and reused by later Setup calls.
        /// </summary>
        private readonly Dictionary<int, QLItemIcon> _spawnedIcons = new Dictionary<int, QLItemIcon>();

        public void Setup(EventRanking.RankingPosition rankingPosition, SubEvent subEventRanking)
        {
            _subEvent = subEventRanking;
            _rankingPosition     = rankingPosition;
            SetupName();
            SetupLevelLabel();
            SetupAvatar();
            SetupScoreValue();
            SetupRewards();
            SetupRankingLabel();
            SetupScoreDescription();
            SetupRewardLabel();
        }

        private void SetupRewardLabel()
        {
            if (_rankingPosition == null || _subEvent == null)
            {
                _rewardsInfoLabel.text = string.Empty;
                return;
            }

            // A real rank, meaning any position above 0, just labels the reward strip.
            if (_rankingPosition.Position > 0)
            {
                _rewardsInfoLabel.text = Lexicon.GetByTextTag("T_REWARDS");
                return;
            }
            
            var progress = _subEvent.MilestoneProgress;
            var lastRank = _subEvent.GetLastRankingPosition();
            // Example: progress 40 against a last ranked score of 100 shows the points-to-get text
            // with 60. Progress 120 passes it, so the plain label appears. Equal values (100 and
            // 100) fall through and show 0 needed.
            if (lastRank == null || progress > lastRank.Score)
            {
                _rewardsInfoLabel.text = Lexicon.GetByTextTag("T_REWARDS");
                return;
            }

            _rewardsInfoLabel.text = Lexicon.GetByTextTag("I_EVENT_RANKING_POPUP_POINTS_TO_GET", lastRank.Score - progress);
        }

        private void SetupScoreDescription()
        {
            if (_subEvent == null)
            {
                _scoreDescription.text = string.Empty;
                return;
            }

            switch (_subEvent.Type)
            {
                case SubeventType.SpendPremium:
                case SubeventType.TopupPremium:
                    _scoreDescription.text = Lexicon.GetByTextTag("I_EVENT_RANKING_SCORE");
                    break;
                case SubeventType.Spin1:
                case SubeventType.Spin2:
                case SubeventType.Spin3:
                case SubeventType.Spin4:
                case SubeventType.Spin5:
                    _scoreDescription.text = Lexicon.GetByTextTag("I_EVENT_RANKING_SPIN_AMOUNT");
                    break;
                default:
                    _scoreDescription.text = string.Empty;
                    break;
            }
        }

        private void SetupRankingLabel()
        {
            if (_rankingPosition == null)
            {
                _rankingLabel.text = string.Empty;
                return;
            }
           

            if (_rankingPosition.Position == 0)
            {
                _rankingLabel.text = Lexicon.GetByTextTag("I_NA");
                return;
            }
            
            _rankingLabel.text = string.Format(RANK_FORMAT, _rankingPosition.Position);
        }

        private void SetupRewards()
        {
            if (_rankingPosition == null || _subEvent == null)
            {
                DisableAllItemIconParents();
                return;
            }
            
            // Like the other steps, this one hides its content when there is no sub-event, so
            // _subEvent is non-null here.
            var reward = _subEvent.GetRankingReward(_rankingPosition.Position);
            // A missing reward for this position hides every icon parent.
            if (reward == null)
            {
                DisableAllItemIconParents();
                return;
            }

            var icons = reward.GetAllItemsIncludingCurrencies();
            if (icons == null || icons.Count <= 0)
            {
                DisableAllItemIconParents();
                return;
            }

            // The loop runs over parents, not rewards. Parents beyond the reward count are hidden,
            // and rewards beyond the parent count are never shown. Only GearItem entries get an
            // icon; any other entry hides its parent.
            for (int i = 0, constI = _itemIconParents.Count; i < constI; i++)
            {
                var itemIcon = _itemIconParents[i];
                if (i >= icons.Count)
                {
                    itemIcon.gameObject.Deactivate();
                    continue;
                }

                var icon = GetIcon(i);
                if (icon == null)
                {
                    itemIcon.gameObject.Deactivate();
                    continue;
                }

                var gear = icons[i] as GearItem;
                if (gear == null)
                {
                    itemIcon.gameObject.Deactivate();
                    continue;
                }
                // The icon size is the parent's preferred width, truncated by the int cast, so
                // 96.7 becomes 96. Tapping the icon opens that gear's popup.
                var config              = new QLItemIcon.Config
                {
                    Item           = gear,
                    IconSize       = (int) itemIcon.preferredWidth,
                    OnItemSelected = l => { gear.ShowPopup(); },
                    ColliderEnabled = true,
                    ElementsToRemove = QLItemIcon.RemovableElement.Enahance | QLItemIcon.RemovableElement.Price |
                                       QLItemIcon.RemovableElement.Selected | QLItemIcon.RemovableElement.Level |
                                       QLItemIcon.RemovableElement.New,
                    HoldActionEnabled = true,
                    IconType          = IconType.Icon
                };
                icon.Set(config);
                itemIcon.gameObject.Activate();
            }
        }

        private void SetupScoreValue()
        {
            if (_rankingPosition == null)
            {
                _scoreValue.text = string.Empty;
                return;
            }
            // The raw score, with no localisation or formatting.
            _scoreValue.text = _rankingPosition.Score.ToString();
        }

        private void SetupAvatar()
        {
            // Without a position, the avatar keeps whatever state the previous Setup left.
            if (_rankingPosition == null)
                return;

            if (_avatarConfig != null)
            {
                // HeroId is cast to int. An ID of zero or less still runs SetupAvatar but leaves
                // the avatar inactive.
                int avatarId = (int)_rankingPosition.HeroId;
                _avatarConfig.SetupAvatar(avatarId);
                _avatarConfig.ChangeActive(avatarId > 0);
            }
        }

        private void SetupLevelLabel()
        {
            if (_rankingPosition == null)
            {
                _levelLabel.text = string.Empty;
                return;
            }
            _levelLabel.text = Lexicon.GetByTextTag("I_PVP_BATTLE_LEVEL", _rankingPosition.HeroLevel);
        }

        private void SetupName()
        {
            if (_rankingPosition == null)
            {
                _nameLabel.text = string.Empty;
                return;
            }
            // Combines the hero name with the guild shortcut in the light shortcut colour.
            _nameLabel.text  = Guild.FormatNameWithShortcut(_nameLabel, _rankingPosition.HeroName, _rankingPosition.GuildShortcut, Guild.SHORTCUT_COLOR_LIGHT);
        }

        private void DisableAllItemIconParents()
        {
            for (int i = 0, constI = _itemIconParents.Count; i < constI; i++)
            {
                var icon = _itemIconParents[i];
                icon.gameObject.Deactivate();
            }
        }

        private QLItemIcon GetIcon(int index)
        {
            var result = default(QLItemIcon);
            // TryGetValue already yields the cached icon; the indexer below returns the same one.
            if (_spawnedIcons.TryGetValue(index, out result))
            {
                return _spawnedIcons[index];
            }

            // An index past the parent list logs an error and returns null. SetupRewards only
            // requests indices within that list.
            if (_itemIconParents.Count <= index)
            {
                Log.Message(MessageType.Error, "too small amount of parents");
                return null;
            }
            
            // A null from the loader is not cached, so the next Setup retries.
            result = ResourceLoader.CreateIcon(_itemIconParents[index].transform);
            if (result == null)
            {
                return null;
            }

            _spawnedIcons[index] = result;
            return result;
        }

        public void OnClickHeroAvatar()
        {
            if (_rankingPosition == null)
                return;

            // Callbacks chain: once the profile is ready, the event panel opens; once it has
            // opened, the ranking popup reopens. _subEvent is read only at that last step, so a
            // Setup in between changes which sub-event reopens.
            GameMaster.World.HeroProfiles.Show(_rankingPosition.HeroId, onReady: () =>
            {
                GameMaster.Switcher.ShowEventPanel(onOpened: () =>
                {
                    if (_subEvent != null)
                    {
                        PopupManager.Instance.ShowPopup(PopupType.EventRankingNew, new QLNewEventRankingPopupBehaviour.Config {SubEvent = _subEvent});
                    }
                });
            });
        }
    }
}
