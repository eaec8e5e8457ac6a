/*
 * Wraps one numbered talent configuration entity whose children hold item IDs. A slot lookup walks
 * the children, resolves each positive ID to a world item and returns the first one whose equip
 * slot matches. SwapTalent sends a swap request with the config number unless that slot already
 * holds the same item, and calls onFinish when the response arrives.
 */
using System;
using DataEntity;
using Tornelia.Stone.Utils;

namespace Questland
{
	public class TalentConfig : InfoEntityData
	{
		readonly int _configurationNumber;

		public TalentConfig(int configNumber, InterEntity entity) : base(entity)
		{
			_configurationNumber = configNumber;
		}

		public int ConfigNumber => _configurationNumber;

		public GearItem GetTalentFromSlot(GearItem.EquipSlot slot)
		{
			return GetItemInternal(slot);
		}

		GearItem GetItemInternal(GearItem.EquipSlot slot)
		{
			var list = Entity.ChildrenKeys();
			if (list == null)
				return null;

			// Children are read by position from 0 to count-1, not by their keys.
			for (int i = 0, count = list.Count; i < count; ++i)
			{
				var gearItem = GetItemInternal(i);
				if (gearItem == null)
					continue;
				if (gearItem.Slot == slot)
					return gearItem;
			}
			return null;
		}

		GearItem GetItemInternal(int slot)
		{
			var id = GetItemIdFromSlot(slot);
			// A zero or negative ID marks an empty child and gives no item.
			if (id <= 0)
				return null;
			return GameMaster.World.Items.GetItem(id);
		}

		long GetItemIdFromSlot(int slot)
		{
			return Entity.Value<long>(false, slot);
		}

		public void SwapTalent(GearItem talent, Action onFinish)
		{
			if (talent == null)
				return;

			var thisTalent = GetItemInternal(talent.Slot);
			// When the same item is already in place, it returns without calling onFinish.
			if (thisTalent != null && thisTalent.ID == talent.ID)
				return;

			GameMaster.Network.SendRequest(new ItemSwapPetRequest(talent.ID, ConfigNumber), data => { if (onFinish != null) CallGuard.Invoke(onFinish); });
		}

		public System.Collections.Generic.List<long> GetTalentsIDs()
		{
			return Entity.GetMyChildren(e => e.Value<long>(true));
		}
	}
}
