/*
 * Shows a ranking entry as its place number and formatted score.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;

namespace Questland.UniversalRanking
{
	public class BasicRankingPositionSlotPosition : ExtendedMonoBehaviour
	{
		[SerializeField, RequiredField]
		private TextMeshProUGUI _nameText;

		[SerializeField, RequiredField]
		private TextMeshProUGUI _scoreText;

		public void Setup(IRanking ranking, IRankingPosition position)
		{
			if (position == null)
			{
				// A null position shows ? in both texts.
				_nameText.text = "?";
				_scoreText.text = "?";
				
				return;
			}

			// Place 3 with score 450 shows #3 and StringFormatter's rendering of 450.
			_nameText.text = "#" + position.Position;
			_scoreText.text = StringFormatter.StatNumber(position.Score);
		}
	}
}
