/*
 * Places an enemy's two skill cooldown widgets into fixed target places. With a second skill, the
 * widgets are sorted by their last shown cooldown and parented in that order, so the soonest skill
 * takes the first place. Without one, the second place is hidden and each widget keeps its own
 * place.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Tornelia.Stone.Extensions;

namespace Questland
{
	public class QLBattleGuiEnemySkillColdownsBehaviour : MonoBehaviour
	{
		#region Variables

		[SerializeField] private QLBattleGuiEnemySkillCooldownBehaviour[] _cooldownBehaviours;
		[SerializeField] private RectTransform[] _targetPlaces;

		#endregion

		#region Implementation

		public void SetWaitTimes(int skill1Id, int skill2Id, int skill1Cooldown, int skill2Cooldown)
		{
			if (skill1Id > 0)
			{
				_cooldownBehaviours[0].Setup(skill1Id, skill1Cooldown);
			}

			if (skill2Id > 0)
			{
				_cooldownBehaviours[1].Setup(skill2Id, skill2Cooldown);
			}

			if (skill2Id <= 0)
			{
				_targetPlaces[1].gameObject.Deactivate();
				_cooldownBehaviours[0].SetParent(_targetPlaces[0]);
				_cooldownBehaviours[1].SetParent(_targetPlaces[1]);
				return;
			}

			// Sorting relies on each widget's CompareTo, which reads the cooldown Setup just
			// stored. Example: cooldowns 3 and 1 put the second skill's widget into place 0.
			List<QLBattleGuiEnemySkillCooldownBehaviour> skillCooldownBehaviours = new List<QLBattleGuiEnemySkillCooldownBehaviour>(_cooldownBehaviours);
			skillCooldownBehaviours.Sort();

			for (int i = 0, skillsToSort = skillCooldownBehaviours.Count; i < skillsToSort; ++i)
			{
				if (_targetPlaces.Length > i)
				{
					skillCooldownBehaviours[i].SetParent(_targetPlaces[i]);
					_targetPlaces[i].gameObject.Activate();
				}
			}
		}

		/// <summary>
		/// Hides the second widget and shows only the first.
		/// </summary>
		public void SetSingleSpell(int skillId, int cooldown)
		{
			_cooldownBehaviours[1].gameObject.Deactivate();
			_cooldownBehaviours[0].Setup(skillId, cooldown);
		}

		#endregion
	}
}
