/*
 * Fills one passive-skill row of an enemy hold popup with the skill's name and description, and
 * shows or hides the separator after the row.
 */
using Tornelia.Stone.Extensions;
using Tornelia.Questland.MVC;
using TMPro;
using UnityEngine;

namespace Questland.Abilities
{
	public class BattleEnemyHoldPopupPassiveSkillBehaviour : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _txtSkillName;
		[SerializeField] private TextMeshProUGUI _txtSkillDesc;
		[SerializeField] private GameObject _slotSeparator;

		public void SetupSkill(IPassiveEffectModel skillData, bool hideSeparator = false)
		{			
			if (_txtSkillName != null)
			{
				_txtSkillName.text = skillData.Stats.Name;
			}
			
			if (_txtSkillDesc != null)
			{
				_txtSkillDesc.text = skillData.Stats.GetDescription();
			}	
			
			// The separator is shown by default; callers pass hideSeparator as true for the row
			// that should have no separator.
			_slotSeparator.gameObject.ChangeActive(!hideSeparator);
		}
	}
}
