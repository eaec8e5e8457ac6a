namespace Questland
{
	/// <summary>
	/// Members are the values the server data and the screens name; Questland.ServerDictionary maps
	/// the server strings to them.
	/// </summary>
	public enum ChallengeCraftRequirementType
	{
		None,
		MaximumAveragePotential,
		MaximumAverageUpgradeLevel,
		MaximumDifferentSets,
		MaximumItemsAmountOfQuality,
		MaximumItemsAmountOfSet,
		MaximumItemsWithEquipSlot,
		MaximumOrbsAmountWithStat,
		MaximumPotential,
		MaximumUpgradeLevel,
		MinimumAveragePotential,
		MinimumAverageUpgradeLevel,
		MinimumDifferentSets,
		MinimumItemsAmountOfQuality,
		MinimumItemsAmountOfSet,
		MinimumItemsWithEquipSlot,
		MinimumOrbsAmountWithStat,
		MinimumPotential,
		MinimumUpgradeLevel,
		SlotsNumber
	}
}
