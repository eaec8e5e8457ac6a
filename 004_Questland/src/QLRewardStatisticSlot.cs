/*
 * Fills one reward row with a plus-signed stat value and the upper-cased name of its serialized
 * stat.
 */
using UnityEngine;
using TMPro;
using Tornelia.Stone.Extensions;

public class QLRewardStatisticSlot : MonoBehaviour
{
    #region Inspector
    
	[SerializeField]
	private Questland.HeroCharacteristics.Stat _statistic;
	[SerializeField] 
	private TextMeshProUGUI _textValue;
	[SerializeField] 
	private TextMeshProUGUI _textName;
    
    #endregion


	public void Setup(float value, bool isOrb)
	{
		if (isOrb)
			gameObject.ChangeActive(value > 0);

		// Casts to int before formatting, so 2.7 shows as +2.
		_textValue.text = $"+{Questland.StringFormatter.StatNumber((int)value, false)}";

		_textName.text = Questland.Lexicon.GetHeroStat(_statistic).ToUpper();
	}
}
