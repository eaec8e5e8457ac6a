/*
 * Fills one row of a ranking list in one of two modes. In player mode, a Set overload takes a
 * ranking position and shows rank, score, score icon, and the hero's name, level and avatar looked
 * up by player id. In tier mode, SetTierSlot switches the row to a tier summary with the rank
 * range, required points and a second score icon. The _isTierSlot switch tells the row which mode
 * it is in. Player-mode Set clears the tier, and SetTierSlot clears the position and profile, so
 * each mode starts from a clean state. Rows of the player's own hero get different text colours
 * and hide the _toDisableWhenOurSlot objects.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class TierRankingPositionSlotBehaviour : MonoBehaviour
    {
        #region Serializable fields

        [SerializeField]
        private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField]
        private TMPro.TextMeshProUGUI _name;
        [SerializeField]
        private TMPro.TextMeshProUGUI _level;
        [SerializeField]
        private TMPro.TextMeshProUGUI _score;
        [SerializeField]
        private TMPro.TextMeshProUGUI _rank;
        [SerializeField]
        private Image _iconOfScores;
        /// <summary>
        /// Shown on other players' rows and hidden on the row of the local hero.
        /// </summary>
        [SerializeField]
        private GameObject[] _toDisableWhenOurSlot;
        [SerializeField]
        private Color _colorForTextsOnOurSlot;
        [SerializeField]
        private Color _colorForTextsOnOtherSlot;
        [Header("TierSlot")]
        [SerializeField]
        private SwitchBehaviour _isTierSlot;
        [SerializeField]
        private TMPro.TextMeshProUGUI _reqPoints;
        [SerializeField]
        private TMPro.TextMeshProUGUI _rankPositions;
        [SerializeField]
        private Image _iconOfScores2;
        #endregion

        private IPlayerRankingPosition _position;
        private HeroAvatar _heroProfile;
        private TiersSettings.TierRankingsSetup _rankingSetup;
        private GuildsRankingsSetting.RankingSetup _guildRankingSetup;

        private ISingleTier _tier;

        /// <summary>
        /// The steps run in this order because SetupProfileData looks up _heroProfile before name,
        /// level, avatar and own-slot steps read it. A null position gives player id 0, which
        /// leaves the profile fields empty as long as HeroAvatars.Get finds no hero for 0.
        /// </summary>
        public void Set(IPlayerRankingPosition position, TiersSettings.TierRankingsSetup rankingSetup)
        {
            _tier = null;
            _heroProfile = null;
            _isTierSlot.Value = false;
            _position = position;
            _rankingSetup = rankingSetup;
            SetupScores();
            SetupScoreIcon();
            SetupRank();
            SetupProfileData(position?.PlayerId ?? 0);
        }

        /// <summary>
        /// _rankingSetup is not cleared here. If a tier setup was set earlier, it takes priority
        /// over _guildRankingSetup in SetupScoreIcon.
        /// </summary>
        public void Set(IPlayerRankingPosition position, GuildsRankingsSetting.RankingSetup rankingSetup)
        {
            _tier = null;
            _heroProfile = null;
            _isTierSlot.Value = false;
            _position = position;
            _guildRankingSetup = rankingSetup;
            SetupScores();
            SetupScoreIcon();
            SetupRank();
            SetupProfileData(position?.PlayerId ?? 0);
        }

        private void SetupRank()
        {
            // Shows the position with a leading hash, for example 12 becomes "#12". With no
            // position the text is empty.
            _rank.text = _position != null ? $"#{_position.Position}" : string.Empty;
        }

        private void SetupProfileData(int heroId)
        {
            _heroProfile = HeroAvatars.Get(heroId);
            SetupName();
            SetupLevel();
            SetupAvatar();
            SetupOurSlot();
        }

        private void SetupOurSlot()
        {
            for (int i = 0, length = _toDisableWhenOurSlot.Length; i < length; i++)
            {
                var toDeactivate = _toDisableWhenOurSlot[i];
                // A missing profile counts as another player's row, so the objects stay visible.
                toDeactivate.ChangeActive(_heroProfile == null || _heroProfile.ID != GameMaster.Hero.ID);
            }
        }

        private void SetupScores()
        {
            if (_position == null)
            {
                _score.text = string.Empty;
                return;
            }
            // The mesh is forced to update so that bounds measure the new text, and the rect is
            // then sized to that width plus 5 units of padding.
            _score.text = StringFormatter.StatNumber(_position.Score);
            _score.ForceMeshUpdate();
            var width = string.IsNullOrEmpty(_score.text) ? 0 : _score.bounds.size.x;
            width += 5;
            _score.rectTransform.SetUIWidth(width);
        }

        private void SetupScoreIcon()
        {
            if ((_rankingSetup == null && _guildRankingSetup == null) || _position == null)
            {
                _iconOfScores.gameObject.Deactivate();
                return;
            }

            // When both setups are present, the tier ranking setup wins over the guild one.
            var scoreSprite = _rankingSetup != null ? _rankingSetup.ScoreSprite : _guildRankingSetup.ScoreSprite;
            if (scoreSprite == null)
            {
                _iconOfScores.gameObject.Deactivate();
            }
            else
            {
                _iconOfScores.sprite = scoreSprite;
                _iconOfScores.gameObject.Activate();
            }
        }

        private void SetupAvatar()
        {
            // The Unity null check together with Destroyed guards against writing to a row whose
            // component has already been destroyed, which can happen when this runs late.
            // SetupName and SetupLevel use the same guard.
            if (this == null || this.Destroyed())
            {
                return;
            }

            if (_avatarConfig != null)
            {
                var avatarId = _heroProfile != null ? _heroProfile.ID : 0;
                _avatarConfig.SetupAvatar(avatarId);
                _avatarConfig.ChangeActive(avatarId > 0);
            }
        }

        private void SetupName()
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            var isOurSlot = _heroProfile != null && _heroProfile.ID == GameMaster.Hero.ID;
            var color = isOurSlot ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
            _name.color = color;

            // The guild shortcut is coloured light on the player's own row and dark on other rows,
            // to match the row's text colour.
            _name.text = _heroProfile != null ? Guild.FormatNameWithShortcut(_name, _heroProfile.Name, _heroProfile.GuildShortcut, isOurSlot ? Guild.SHORTCUT_COLOR_LIGHT : Guild.SHORTCUT_COLOR_DARK) : string.Empty;
        }

        private void SetupLevel()
        {
            if (this == null || this.Destroyed())
            {
                return;
            }

            var colorOfLevelText = _heroProfile != null && _heroProfile.ID == (long)GameMaster.Hero.ID ? _colorForTextsOnOurSlot : _colorForTextsOnOtherSlot;
            _level.color = colorOfLevelText;
            // The level reads as the upper-cased localized shortcut followed directly by the
            // number, with no space between them.
            _level.text = _heroProfile != null ? Lexicon.GetByTextTag("T_LEVEL_SHORTCUT").ToUpper() + _heroProfile.Level : string.Empty;
        }

        #region Create Top100 tier slot

        /// <summary>
        /// Run by a tap on a tier row; the panel that fills the row sets it (null: the tap does nothing).
        /// </summary>
        public Action ShowRewardsPopupAction { get; set; }

        public void OnClickShowRewards()
        {
            ShowRewardsPopupAction?.Invoke();
        }

        /// <summary>
        /// Only the tier fields are filled here, while name, level, score and rank keep their
        /// previous text. The _isTierSlot switch is expected to show the tier layout over them.
        /// </summary>
        public void SetTierSlot(ISingleTier top100Tier, TiersSettings.TierRankingsSetup rankingSetup)
        {
            _isTierSlot.Value = true;
            _tier = top100Tier;
            _rankingSetup = rankingSetup;
            _heroProfile = null;
            _position = null;

            SetupRankLabel();
            SetupReqScores();
            SetupScoreIcon2();
        }

        private void SetupRankLabel()
        {
            if (_tier == null)
            {
                _rankPositions.text = String.Empty;
                return;
            }

            // Gives the I_RANK text followed by "#5" when Min equals Max, or by "#1-100" for a
            // range from 1 to 100.
            _rankPositions.text = Lexicon.GetByTextTag("I_RANK") + (_tier.Max == _tier.Min ? $"#{_tier.Min}" : $"#{_tier.Min}-{_tier.Max}");
        }

        private void SetupReqScores()
        {
            if (_tier == null)
            {
                _reqPoints.text = null;
                return;
            }
            _reqPoints.text = StringFormatter.StatNumber(_tier.RequiredAmount());
            _reqPoints.ForceMeshUpdate();
            var width = string.IsNullOrEmpty(_reqPoints.text) ? 0 : _reqPoints.bounds.size.x;
            width += 5;
            _reqPoints.rectTransform.SetUIWidth(width);
        }

        private void SetupScoreIcon2()
        {
            if (_rankingSetup == null || _tier == null || _rankingSetup.ScoreSprite == null)
            {
                _iconOfScores2.gameObject.Deactivate();
                return;
            }

            _iconOfScores2.sprite = _rankingSetup.ScoreSprite;
            _iconOfScores2.gameObject.Activate();
        }

        #endregion
    }
}
