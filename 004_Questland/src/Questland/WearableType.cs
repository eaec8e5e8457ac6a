namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum WearableType
	{
		// A gear type is its equip slot's value (WearableTypeHelper.GetIndexType casts the slot); the orbs follow the slots.
		Head = GearItem.EquipSlot.Head, Chest, Hands, Legs, Ring, Amulet, MainHand, OffHand, Talisman = GearItem.EquipSlot.Talisman,
		AttackOrb = GearItem.EquipSlot.COUNT,
		DefenseOrb,
		HealthOrb
	}
}
