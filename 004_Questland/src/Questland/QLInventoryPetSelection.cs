/*
 * Serializable entry for a selection frame tied to one pet kind from 1 to 3. The frame is shown
 * only when the pet belongs to that kind and is the very pet (same ID) in that slot of the
 * configuration currently open in the inventory.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	[Serializable]
	public class QLInventoryPetSelection
	{
		[Range(1, 3)]
		public int PetKind;
		public GameObject Frame;

		public void Setup(GearItem pet)
		{
			if (pet == null ||  PetKind != pet.GetPetSlotNumberFromEquipSlot())
			{
				Frame.Deactivate();
				return;
			}
			
			var petConfigs = GameMaster.Hero.PetConfigs;
			var configuration = petConfigs?.GetConfiguration(QLPetsInventoryBehaviour.CurrentPetConfig);
			var itemInHeroSlot = configuration?.GetPetFromSlot(pet.Slot);
			Frame.ChangeActive(itemInHeroSlot != null && itemInHeroSlot.ID == pet.ID);
		}
	}
}
