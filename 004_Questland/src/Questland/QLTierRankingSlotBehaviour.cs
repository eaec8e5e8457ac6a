/*
 * Fills one row of a tier ranking list: its name, required score, share of players, colours, cup,
 * chest, rank range and promotion or demotion arrows. Set stores the tier, its ranking setup and
 * the shared settings, looks up the tier's visual setup, and hides the row if any of these is
 * missing. Setup then fills the parts every row has, and only for the player's own tier also fills
 * the progress bar, own score, next tier's cup and name, avatar and the first-place marker. The
 * stored tier and setups are reused later by the tap handler that opens the rewards popup.
 */
using Tornelia.Questland;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLTierRankingSlotBehaviour : MonoBehaviour
    {
        #region Serializable fields
        [SerializeField]
        private Image _cupImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI _requiredAmount;
        [SerializeField]
        private TMPContentWidthFitter _requiredAmountFitter;
        [SerializeField]
        private TMPro.TextMeshProUGUI _milestoneLeagueName;
        [SerializeField]
        private TMPro.TextMeshProUGUI _percentsOfAllHeroes;
        /// <summary>
        /// Objects shown only on the player's own tier row; _nonCurrentGameObjects are toggled the
        /// opposite way, so each row shows exactly one of the two groups.
        /// </summary>
        [SerializeField]
        private GameObject[] _currentGameObjects;
        [SerializeField]
        private GameObject[] _nonCurrentGameObjects;
        [SerializeField]
        private Image _backgroundToColor;
        [SerializeField]
        private Image _iconOfScores;
        [SerializeField]
        private Image _chestIcon;
        [SerializeField]
        private GameObject _arrowUp;
        [SerializeField]
        private GameObject _arrowDown;
        [Header("Current Tier")]
        [SerializeField]
        private QLHeroInfoAvatarBehaviour.AvatarConfig _avatarConfig;
        [SerializeField]
        private Image _nextCupImage;
        [SerializeField]
        private TMPro.TextMeshProUGUI _myScore;
        [SerializeField]
        private TMPro.TextMeshProUGUI _nextTierName;
        [SerializeField]
        private TMPro.TextMeshProUGUI _rankDescription;
        [SerializeField]
        private GameObject _rankLabels;
        [SerializeField]
        private QLProgressBar _progressBar;
        [SerializeField]
        private Image _currentSlotBackgroundColor;
        [SerializeField]
        private Image _iconOfScores2;
        [SerializeField]
        private GameObject _youAreFirst;
        #endregion

        /// <summary>
        /// Filled by Set and read by every Setup step and by the rewards popup; they stay null
        /// until Set succeeds.
        /// </summary>
        private TiersSettings.TierRankingsSetup _rankingsSetup;
        private TiersSettings.TierSetup _tierSetup;
        private ISingleTier _tier;
        private TiersSettings _settings;

        #region Public methods

        /// <summary>
        /// The visual setup is looked up by slotIndex, the row's position in the list, while the
        /// warning below logs the tier's own index. On any missing input the whole row is
        /// deactivated and Setup is never reached.
        /// </summary>
        public void Set(ISingleTier tier, TiersSettings.TierRankingsSetup tierRankingSetup, TiersSettings settings, int slotIndex)
        {
            _tier = tier;
            _settings = settings;
            if (_tier == null)
            {
                gameObject.Deactivate();
                GLog.Warning("Given ranking tier is null");
                return;
            }

            if (_settings == null)
            {
                gameObject.Deactivate();
                GLog.Warning("Settings were not provided");
                return;
            }

            _tierSetup = _settings.GetSetupForIndex(slotIndex);
            if (_tierSetup == null)
            {
                GLog.Warning("Tier setup is not provided for index", "Not provided tier index: " + _tier.GetIndex());
                gameObject.Deactivate();
                return;
            }
            _rankingsSetup = tierRankingSetup;
            if (_rankingsSetup == null)
            {
                GLog.Warning("Tier ranking setup is null");
                gameObject.Deactivate();
                return;
            }
            Setup();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The shared parts are filled first, then the current-tier groups are toggled. For any
        /// other tier the method returns early, so the progress, own score, next tier and avatar
        /// widgets keep whatever they last showed and are only hidden through _currentGameObjects.
        /// </summary>
        private void Setup()
        {
            if (_tier == null || _tierSetup == null || _rankingsSetup == null || _settings == null)
            {
                return;
            }

            SetupName();
            SetupReqAmount();
            SetupScoreIcon();
            SetupPercents();
            SetupBackground();
            SetupCup();
            SetupChest();
            SetupRankLabels();
            SetupArrows();

            
            var isMyTier = _tier != null && _tier.IsMyTier(); 
            EnableCurrentSlotObjects(isMyTier);
            if (!isMyTier)
            {
                return;
            }
            SetupProgress();
            SetupMyScore();
            SetupNextTierCupIcon();
            SetupNextTierName();
            SetupCurrentSlotBackgroundColor();
            SetupAvatar();
            SetupYouAreFirstObject();
        }

        private void SetupArrows()
        {
            if (_arrowUp != null)
            {
                _arrowUp.SetActive(_tier.IsPromotionTier);
            }

            if (_arrowDown != null)
            {
                _arrowDown.SetActive(_tier.IsDemotionTier);
            }
        }

        private void SetupYouAreFirstObject()
        {
            if (null == _tier)
            {
                _youAreFirst.Deactivate();
                return;
            }
            // Marks the player as first only when the tier's index is 0, so index 0 is the top
            // tier.
            _youAreFirst.ChangeActive(_tier.GetIndex() == 0);
        }

        /// <summary>
        /// The avatar comes from the hero's FakeRankingProfile, not from the tier. An id of 0 or
        /// below still goes to SetupAvatar but leaves the avatar hidden.
        /// </summary>
        private void SetupAvatar()
        {
            if (_avatarConfig != null)
            {
                var fakeProfile = GameMaster.Hero.Stats.FakeRankingProfile;
                var avatarId = fakeProfile.HeroId;
                _avatarConfig.SetupAvatar(avatarId);
                _avatarConfig.ChangeActive(avatarId > 0);
            }
        }

        /// <summary>
        /// The label stays hidden when both Min and Max are 0, though the text is still written.
        /// For example, Min 11 and Max 20 gives "11-20", and Min equal to Max at 5 gives "5".
        /// </summary>
        private void SetupRankLabels()
        {
            if (_tier == null || !_tierSetup.ShowRankLabel)
            {
                _rankLabels.gameObject.Deactivate(); 
                return;
            }
            _rankLabels.gameObject.ChangeActive(_tier.Min > 0 || _tier.Max > 0);
            var rankText = _tier.Min == _tier.Max ? _tier.Min.ToString() : $"{_tier.Min}-{_tier.Max}";
            _rankDescription.text = rankText;
        }

        private void SetupNextTierName()
        {
            if (_tierSetup == null || _settings == null)
            {
                _nextTierName.text = string.Empty;
                return;
            }

            // The next tier is the setup whose Index is one lower, so a tier with Index 3 shows
            // the name of Index 2. If no setup has that Index, as at the top, the name is left
            // empty.
            var nextTierSetup = _settings.GetSetupForIndex(_tierSetup.Index - 1);
            if (nextTierSetup == null)
            {
                _nextTierName.text = string.Empty;
                return;
            }

            string nameText;
            // TranslateName chooses between treating TierNameTag as a lexicon tag and showing it
            // as literal text, the same rule SetupName uses.
            if (nextTierSetup.TranslateName)
            {
                nameText = Lexicon.GetByTextTag(nextTierSetup.TierNameTag);
            }
            else
            {
                nameText = nextTierSetup.TierNameTag;
            }

            _nextTierName.text = nameText;
        }

        private void SetupChest()
        {
            if (_tierSetup == null)
            {
                _chestIcon.gameObject.Deactivate();
                return;
            }

            _chestIcon.sprite = _tierSetup.ChestSprite;
            _chestIcon.gameObject.Activate();
        }

        private void SetupCup()
        {
            if (_tierSetup == null)
            {
                _cupImage.gameObject.Deactivate();
                return;
            }

            _cupImage.gameObject.Activate();
            _cupImage.sprite = _tierSetup.CupSprite;
        }

        private void SetupBackground()
        {
            if (_tierSetup == null)
            {
                _backgroundToColor.color = Color.black;
                return;
            }
            _backgroundToColor.color = _tierSetup.TierBackgroundColor;
        }

        private void SetupNextTierCupIcon()
        {
            if (_tierSetup == null)
            {
                _nextCupImage.gameObject.Deactivate();
                return;
            }
            _nextCupImage.gameObject.Activate();
            _nextCupImage.sprite = _tierSetup.NextTierCupSprite;
        }

        private void SetupMyScore()
        {
            if (_tier == null)
            {
                _myScore.text = string.Empty;
                return;
            }
            _myScore.text = StringFormatter.StatNumber(_tier.MyScore());
        }

        private void SetupProgress()
        {
            if (_tier == null)
            {
                _progressBar.SetValue(0, false);
                return;
            }

            // Progress is cast to float and animated over half a second. The null branch above
            // sets 0 with no animation.
            _progressBar.SetValue((float)_tier.Progress(), true, .5f);
        }

        private void EnableCurrentSlotObjects(bool isMyTier)
        {
            for (int i = 0, length = _currentGameObjects.Length; i < length; i++)
            {
                _currentGameObjects[i].ChangeActive(isMyTier);
            }

            for (int i = 0, length = _nonCurrentGameObjects.Length; i < length; i++)
            {
                _nonCurrentGameObjects[i].ChangeActive(!isMyTier);
            }
        }

        private void SetupPercents()
        {
            if (_tier == null)
            {
                _percentsOfAllHeroes.text = string.Empty;
                return;
            }

            var percents = _tier.PercentsOfPlayers();
            // A share of 0 shows the plain I_RANK text instead of a percentage. Any other value is
            // passed as the format argument of I_TIER_PERCENTS_OF_PEOPLE.
            _percentsOfAllHeroes.text = percents == 0 ? Lexicon.GetByTextTag("I_RANK") : Lexicon.GetByTextTag("I_TIER_PERCENTS_OF_PEOPLE", percents);
        }

        private void SetupReqAmount()
        {
            if (_tier == null)
            {
                _requiredAmount.text = string.Empty;
                return;
            }
            var text = StringFormatter.StatNumber(_tier.RequiredAmount());
            // With a content fitter, the fitter sets the text and handles sizing. Without one, the
            // mesh is rebuilt first so that bounds reflect the new text, and the rect is then
            // sized to the text width plus 5 units. An empty text still gets a width of 5.
            if (_requiredAmountFitter != null)
            {
                _requiredAmountFitter.SetText(text);
            }
            else
            {
                _requiredAmount.text = text;
                _requiredAmount.ForceMeshUpdate();
                var width = string.IsNullOrEmpty(_requiredAmount.text) ? 0 : _requiredAmount.bounds.size.x;
                width += 5;
                _requiredAmount.rectTransform.SetUIWidth(width);
            }
        }

        private void SetupScoreIcon()
        {
            // Both score icons share the ranking's sprite. A missing setup or sprite hides both,
            // including the second icon on the current-tier part.
            if (_rankingsSetup == null || _rankingsSetup.ScoreSprite == null)
            {
                _iconOfScores.gameObject.Deactivate();
                _iconOfScores2.gameObject.Deactivate();
                return;
            }

            _iconOfScores.sprite = _rankingsSetup.ScoreSprite;
            _iconOfScores2.sprite = _rankingsSetup.ScoreSprite;
            _iconOfScores.gameObject.Activate();
            _iconOfScores2.gameObject.Activate();
        }

        private void SetupName()
        {
            if (_tierSetup == null)
            {
                _milestoneLeagueName.text = string.Empty;
                return;
            }

            string nameText;
            if (_tierSetup.TranslateName)
            {
                nameText = Lexicon.GetByTextTag(_tierSetup.TierNameTag);    
            }
            else
            {
                nameText = _tierSetup.TierNameTag;
            }

            _milestoneLeagueName.text = nameText;
        }

        private void SetupCurrentSlotBackgroundColor()
        {
            if (_settings == null)
            {
                return;
            }

            _currentSlotBackgroundColor.color = _settings.CurrentSlotBackgroundColor;
        }

        #endregion

        #region Button callbacks

        /// <summary>
        /// Guild tiers open the guild ranking reward popup and all others open the tier rewards
        /// popup. Both get the same config holding this row's tier and setup, so nothing opens
        /// before Set has succeeded.
        /// </summary>
        public void OnClickOpenRewardsPopup()
        {
            if (_tier == null)
            {
                GLog.Warning("Tier is null cannot show popup with rewards");
                return;
            }

            if (_tierSetup == null)
            {
                GLog.Warning("TierSetup is null cannot show popup with rewards");
                return;
            }

            if (_tier.IsGuildTier)
            {
                ShowRewardsPopup(PopupType.GuildRankingReward);
            }
            else
            {
                ShowRewardsPopup(PopupType.TierRewardsInfo);
            }
        }

        private void ShowRewardsPopup(PopupType type)
        {
            // If a popup of the same type is already visible, the tap is ignored, so repeated taps
            // do not stack popups.
            if (PopupManager.Instance.IsPopupVisible(type))
            {
                return;
            }

            var config = new TierRewardsPopup.Config
            {
                TierSetup = _tierSetup
                , Tier = _tier
            };
            PopupManager.Instance.ShowPopup(type, config);
        }

        #endregion
    }
}
