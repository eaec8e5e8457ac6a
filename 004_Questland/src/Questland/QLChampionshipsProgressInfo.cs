/*
 * Fills a championship progress widget from a ranking and an array of reward tiers. It shows the
 * player's score and finds the tier whose place range holds the player's rank. Then it shows
 * either a "max tier reached" state or the next tier with a bar filled toward it, and finally
 * requests the hero avatar.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLChampionshipsProgressInfo : ExtendedMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _currentScoreValue;
		[SerializeField] private QLProgressBar _progressToNextTier;
		[SerializeField] private TextMeshProUGUI _nextTierName;
		[SerializeField] private SpriteLoader _nextTierImage;
		[SerializeField] private RawImage _avatarImage;

		[SerializeField] private TextMeshProUGUI _currentProgressLabel;
		[SerializeField] private TextMeshProUGUI _maxTierReachedLabel;

		[SerializeField] private TextMeshProUGUI _requiredMinValue;

		/// <summary>
		/// Resets the score, required value and next-tier name and image first, so each early
		/// return (no ranking, no position, no tiers) leaves a zeroed display.
		/// </summary>
		public void Setup(IRankingList ranking, MiniEventRewards[] tiers)
		{
			_currentScoreValue.text = "0";
			_nextTierName.gameObject.SetActive(false);
			_nextTierImage.ImageComponent.enabled = false;
			if (_requiredMinValue != null)
				_requiredMinValue.text = "0";

			if (ranking == null)
				return;

			IPlayerRankingPosition myPositionInRanking = ranking.GetMyPosition();
			if (myPositionInRanking == null)
				return;

			_currentScoreValue.text = StringFormatter.StatNumber(myPositionInRanking.Score);

			if (tiers == null || tiers.Length == 0)
				return;

			MiniEventRewards maxTier = null;
			MiniEventRewards nextMaxTier = null;

			int myRank = myPositionInRanking.Position;

			// The scan runs from index 0. maxTier stops on the tier whose PlaceMin..PlaceMax holds
			// the rank, and nextMaxTier holds the tier just before it. A rank matching tiers[2]
			// gives maxTier tiers[2] and nextMaxTier tiers[1]. A match in tiers[0] leaves
			// nextMaxTier null, and with no match both end on the last tier.
			for (int i = 0; i < tiers.Length; i++)
			{
				MiniEventRewards tier = tiers[i];
				maxTier = tier;
				if (myRank >= tier.PlaceMin && myRank <= tier.PlaceMax)
					break;

				nextMaxTier = tier;
			}

			// Shows maxTier's name, image and required amount; when a next tier exists, the lines
			// below overwrite these with the next tier's values.
			SetupMaxTier(maxTier != null && nextMaxTier == null, maxTier);

			// Top tier: the bar is shown full and the method returns before the avatar is
			// requested.
			if (nextMaxTier == null)
			{
				_progressToNextTier.Value = 1;
				return;
			}

			if (maxTier == null)
				return;

			long currentMaxPoints = maxTier.GetRequiredPoints(ranking);
			long nextMaxPoints = 0;

			// The target is the score of the ladder entry one place above the player's; ladder
			// index 0 or an index outside the ladder leaves it 0.
			int myLadderIndex = ranking.GetMyLadderIndex();
			if (myLadderIndex >= 0 && myLadderIndex < ranking.Ladder.Length)
				nextMaxPoints = myLadderIndex == 0 ? 0 : ranking.Ladder[myLadderIndex - 1].Score;

			_nextTierImage.LoadSprite(nextMaxTier.TierImageGraphicsId);
			_nextTierName.text = nextMaxTier.Name;
			_nextTierName.gameObject.SetActive(true);

			if (_requiredMinValue != null)
				_requiredMinValue.text = StringFormatter.StatNumber(nextMaxPoints);

			// Example: current tier needs 100, the entry above has 300, the score is 200, so
			// (200-100)/(300-100) = 0.5. With a target of 0 the bar stays at 1.
			float calculatedValue = 1;

			if (nextMaxPoints > 0)
			{
				long myPoints = myPositionInRanking.Score - currentMaxPoints;
				long nextPoints = nextMaxPoints - currentMaxPoints;
				calculatedValue = (float) ((double) myPoints / nextPoints);
			}

			_progressToNextTier.Value = calculatedValue;

			SetupAvatar();
		}

		private void SetupMaxTier(bool isMaxTier, MiniEventRewards maxTier)
		{
			_nextTierImage.LoadSprite(maxTier.TierImageGraphicsId);
			_nextTierName.text = maxTier.Name;
			_nextTierName.gameObject.SetActive(true);

			if (_requiredMinValue != null)
				_requiredMinValue.text = StringFormatter.StatNumber(maxTier.RequiredAmountValue);

			_currentProgressLabel.gameObject.SetActive(!isMaxTier);
			_maxTierReachedLabel.gameObject.SetActive(isMaxTier);
		}

		/// <summary>
		/// Hides and clears the avatar while the texture loads and shows it from the callback; the
		/// this == null check skips the update if the component was destroyed before the callback
		/// ran.
		/// </summary>
		private void SetupAvatar()
		{
			if (_avatarImage == null)
				return;

			_avatarImage.gameObject.SetActive(false);
			_avatarImage.texture = null;

			HeroAvatarGetter.GetAvatar(GameMaster.Hero.ID, texture =>
			{
				if (this == null || texture == null)
					return;

				_avatarImage.texture = texture;
				_avatarImage.gameObject.SetActive(true);
			}, this);
		}
	}
}
