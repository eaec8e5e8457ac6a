namespace Questland
{
	/// <summary>
	/// Called when the player merges dots: the merged dots mask, the pet slot they belong to and
	/// how many dots were merged.
	/// </summary>
	public delegate void BattleDotsMergedDelegate(int dotsMerged, GearItem.EquipSlot slot, int mergedCount);
}
