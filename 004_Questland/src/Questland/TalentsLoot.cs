namespace Questland
{
	using Tornelia.Stone.Network;

	/// <summary>
	/// A talent loot offer of the talents-loot sub-event, with its purchase thresholds.
	/// </summary>
	public class TalentsLoot : DataObject<TalentsLootData>
	{
	}
}
