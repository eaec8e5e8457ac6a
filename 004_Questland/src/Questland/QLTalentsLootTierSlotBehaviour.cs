/*
 * Fills one loot tier row from a threshold using lexicon tags: the tier number, the required
 * openings (a separate tag when RequiredBuyCount is 0 or less), the card count range, the mega
 * draw chance, and a guaranteed-talent marker shown when the minimum prop count is positive. A
 * null threshold leaves the row unchanged.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using TMPro;

namespace Questland
{
	public class QLTalentsLootTierSlotBehaviour : MonoBehaviour
	{
		[SerializeField]
		TextMeshProUGUI _tier;

		[SerializeField]
		string _tierTag;

		[SerializeField]
		TextMeshProUGUI _openings;

		[SerializeField]
		string _openingsTag;

		[SerializeField]
		string _openingsFirstTag;

		[SerializeField]
		TextMeshProUGUI _cards;

		[SerializeField]
		string _cardsTag;

		[SerializeField]
		TextMeshProUGUI _megaDrawChance;

		[SerializeField]
		string _megaDrawChanceTag;

		[SerializeField]
		GameObject _guaranteedTalent;

		public void Setup(TalentsLootData.Threshold threshold)
		{
			if (threshold == null)
				return;

			_tier.text = Lexicon.GetByTextTag(_tierTag, threshold.Number);
			_openings.text = threshold.RequiredBuyCount > 0 ? Lexicon.GetByTextTag(_openingsTag, threshold.RequiredBuyCount) : Lexicon.GetByTextTag(_openingsFirstTag);
			// The range adds normal and prop counts, so minimums 2+1 and maximums 3+1 give a range
			// of 3 to 4.
			_cards.text = Lexicon.GetByTextTag(_cardsTag, StringFormatter.GetFormattedRange(threshold.MinNormalDrawCount + threshold.MinPropDrawCount, threshold.MaxNormalDrawCount + threshold.MaxPropDrawCount));
			_megaDrawChance.text = Lexicon.GetByTextTag(_megaDrawChanceTag, threshold.MegaDrawChance);
			_guaranteedTalent.ChangeActive(threshold.MinPropDrawCount > 0);
		}
	}
}
