using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    /// <summary>
    /// The ranking bar of a quests group with a ranking: the hero's points against the points
    /// needed to be ranked, the hero's place once ranked, and the button that opens the ranking.
    /// </summary>
    public class QuestsGroupRankingBar : MonoBehaviour
    {
        [SerializeField] private QLButtonLoader _openRankingButton;

        [SerializeField] private TextMeshProUGUI _requiredPointsValue;

        [SerializeField] private TextMeshProUGUI _rankLabel;

        [SerializeField] private string _rankTextTag;

        [SerializeField] private string _unrankedTextTag;

        [SerializeField] private RawImage _avatarImage;

        /// <summary>
        /// Draws the bar from the data at hand; with <paramref name="requestRanking"/> the ranking is
        /// asked from the server too and the bar is drawn again when it arrives.
        /// </summary>
        public void Setup(QuestsGroup questsGroup, bool requestRanking)
        {
            if (_avatarImage != null)
            {
                _avatarImage.gameObject.SetActive(false);
                _avatarImage.texture = null;

                HeroAvatarGetter.GetAvatar(GameMaster.Hero.ID, texture =>
                {
                    // The bar may be gone by the time the avatar arrives.
                    if (this == null || texture == null)
                        return;
                    _avatarImage.texture = texture;
                    _avatarImage.gameObject.SetActive(true);
                }, this);
            }

            Refresh(questsGroup);

            if (!requestRanking || questsGroup == null)
                return;

            questsGroup.SendGetRankingRequest(() =>
            {
                if (this == null)
                    return;
                Refresh(questsGroup);
            });
        }

        /// <summary>
        /// Starts from the unranked look, so each early return leaves a consistent bar.
        /// </summary>
        private void Refresh(QuestsGroup questsGroup)
        {
            _openRankingButton.gameObject.SetActive(false);
            _requiredPointsValue.gameObject.SetActive(true);
            _requiredPointsValue.text = "0 / 0";
            _rankLabel.text = Lexicon.GetByTextTag(_unrankedTextTag, "N/A");

            if (questsGroup == null)
                return;

            var score = questsGroup.GetCurrentScore();
            var required = questsGroup.PointsRequiredForRanking;
            _requiredPointsValue.text = score + " / " + required;

            // Once the hero has enough points, the ranking button takes the place of the counter.
            if (score < required)
                return;

            _openRankingButton.gameObject.SetActive(true);
            _requiredPointsValue.gameObject.SetActive(false);

            var ranking = questsGroup.GetRanking();
            var myPosition = ranking != null ? ranking.GetMyPosition() : null;
            if (myPosition == null || ranking.Ladder == null)
                return;

            // The place shows as position over ladder size, for example 12/100.
            _rankLabel.text = Lexicon.GetByTextTag(_rankTextTag, myPosition.Position + "/" + ranking.Ladder.Length);
        }
    }
}
