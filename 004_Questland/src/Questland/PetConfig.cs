/*
 * Wraps the data entity for one pet configuration and looks up the equipped pets by equip slot.
 * The entity's children are read by position as item IDs and resolved to GearItems through the
 * world item list. SwapPet only sends a swap request to the server; it does not change the local
 * entity.
 */
using System.Collections.Generic;
using DataEntity;


namespace Questland
{
	public class PetConfig : InfoEntityData
	{
		private readonly int _configurationNumber;

		public PetConfig(int configNumber, InterEntity entity) : base(entity)
		{
			_configurationNumber = configNumber;
		}

		public int ConfigNumber => _configurationNumber;

		public GearItem GetPetFromSlot(GearItem.EquipSlot slot)
		{
			var pet = GetItemInternal(slot);
			if (pet == null)
			{
				// Logs the error but still returns null, so callers must handle a missing pet.
				GLog.Error("Pet slot cannot be empty!!!!");
			}

			return pet;
		}

		private GearItem GetItemInternal(GearItem.EquipSlot slot)
		{
			List<object> indexes = Entity.ChildrenKeys();
			if (indexes == null)
			{
				return null;
			}

			// Scans positions 0 to count-1 and returns the first item whose slot matches; a
			// non-positive ID counts as an empty position.
			for (int i = 0, iMax = indexes.Count; i < iMax; i++)
			{
				var item = GetItemInternal(i);
				if (item == null)
				{
					continue;
				}

				if (item.Slot == slot)
				{
					return item;
				}
			}

			return null;
		}

		private GearItem GetItemInternal(int slot)
		{
			var itemId = GetItemIdFromSlot(slot);
			if (itemId <= 0)
			{
				return null;
			}

			return GameMaster.World.Items.GetItem(itemId);
		}
		
		private long GetItemIdFromSlot(int slot)
		{
			return Entity.Value<long>(false, slot);
		}

		/// <summary>The item ids of this setup, in entity order.</summary>
		public List<long> GetPetIDs()
		{
			return Entity.GetMyChildren(e => e.Value<long>(true));
		}

		public void SwapPet(GearItem pet)
		{
			var prevOne = GetItemInternal(pet.Slot);
			// Sends no request when the same pet is already in that slot.
			if (prevOne != null && prevOne.ID == pet.ID)
			{
				return;
			}
			var request = new ItemSwapPetRequest(pet.ID, ConfigNumber);
			GameMaster.Network.SendRequest(request);
		}
	}
}
