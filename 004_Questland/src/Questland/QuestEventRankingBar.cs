/*
 * Ranking summary bar for a mini event. Setup loads the hero's avatar asynchronously and draws the
 * bar at once from current data. It then requests the ranking and redraws when the reply comes,
 * whatever the success flag. Refresh resets to an unranked default, then fills in the required
 * score, the hero's score and the rank position in turn, stopping at the first missing piece of
 * data. Both callbacks return early once the component has been destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class QuestEventRankingBar : MonoBehaviour {
        [SerializeField] private QLButtonLoader _openRankingButton;

        [SerializeField] private TextMeshProUGUI _requiredPointsValue;

        [SerializeField] private TextMeshProUGUI _rankLabel;

        [SerializeField] private string _rankTextTag;

        [SerializeField] private string _unrankedTextTag;

        [SerializeField] private RawImage _avatarImage;

        private MiniEventRankings _miniEventRankings;

        public void Setup(MiniEvent miniEvent) {
            _miniEventRankings = Di.Resolve<MiniEventRankings>();

            // Hidden and cleared until the avatar callback delivers a texture, so an earlier
            // avatar is not shown in the meantime.
            _avatarImage.gameObject.SetActive(false);
            _avatarImage.texture = null;

            HeroAvatarGetter.GetAvatar(GameMaster.Hero.ID, texture => {
                if(this == null || texture == null)
                    return;
                _avatarImage.texture = texture;
                _avatarImage.gameObject.SetActive(true);
            }, this);

            Refresh(miniEvent);

            miniEvent.SendGetMiniEventRankingRequest(success => {
                if(this == null)
                    return;
                Refresh(miniEvent);
            });
        }

        private void Refresh(MiniEvent miniEvent) {
            _openRankingButton.gameObject.SetActive(false);
            _requiredPointsValue.gameObject.SetActive(true);
            _requiredPointsValue.text = "0 / 0";
            _rankLabel.text = Lexicon.GetByTextTag(_unrankedTextTag, "N/A");

            if(miniEvent == null)
                return;

            _requiredPointsValue.text = "0 / " + miniEvent.RequiredRankScore;

            var heroMiniEvent = miniEvent.GetHeroMiniEvent();
            if(heroMiniEvent == null)
                return;
            _requiredPointsValue.text = heroMiniEvent.Score + " / " + miniEvent.RequiredRankScore;

            // Reaching the required score swaps the points text for the ranking button: a score of
            // 120 against 100 shows the button.
            var hasEnoughPoints = heroMiniEvent.Score >= miniEvent.RequiredRankScore;
            if(hasEnoughPoints) {
                _openRankingButton.gameObject.SetActive(true);
                _requiredPointsValue.gameObject.SetActive(false);
            }

            // A league index of 0 leaves the rank label at the unranked text.
            if(heroMiniEvent.LeagueIndex == 0)
                return;

            var miniEventRankingList = _miniEventRankings.GetMiniEventRanking(miniEvent.ID, heroMiniEvent.LeagueIndex);
            if(miniEventRankingList == null)
                return;

            var miniEventRankingEntry = miniEventRankingList.GetMyPosition();
            if(miniEventRankingEntry == null)
                return;

            var miniEventRankingEntryPositions = miniEventRankingList.Ladder;
            if(miniEventRankingEntryPositions == null)
                return;

            // The rank reads as position over ladder length, such as 7/50.
            _rankLabel.text = Lexicon.GetByTextTag(_rankTextTag,
                miniEventRankingEntry.Position + "/" + miniEventRankingEntryPositions.Length);
        }
    }
}
