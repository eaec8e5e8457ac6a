/*
 * Fills each serialized skill slot with the pet skill that matches that slot's merge-dots count,
 * or hides every slot when the pet is null.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
	public class QLPetSkillsPrefabBehaviour : MonoBehaviour
	{
		#region Fields

		/// <summary>
		/// Each slot decides which skill it shows through GetMergeDotsCount.
		/// </summary>
		[SerializeField] private QLPetSkillSlotBehaviour[] _skills;

		private GearItem _pet;

		#region LifeCycle

		#region Inspector

		#endregion
		#endregion
		public void Setup(GearItem pet)
		{
			// A null pet is logged but still passed on, so the slots are hidden rather than left
			// showing a previous pet.
			_pet = pet;

			if (null == _pet)
			{
				GLog.Warning("Given pet is null");
			}

			SetupSkills();
		}

		private void SetupSkills()
		{
			int length = _skills.Length;
			
			for (int i = 0; i < length; i++)
			{
				QLPetSkillSlotBehaviour slot = _skills[i];

				if (null == _pet)
				{
					slot.gameObject.Deactivate();
					continue;
				}
				
				slot.gameObject.Activate();
				slot.Setup(_pet.GetPetSkill(slot.GetMergeDotsCount()), _pet);
			}
		}
		#endregion
	}
}
