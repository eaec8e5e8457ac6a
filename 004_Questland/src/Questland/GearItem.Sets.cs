namespace Questland
{
	public partial class GearItem
	{
		/// <summary>
		/// For a part: the wearable set of the item its parts combine into, or null when the part
		/// combines into nothing or that item belongs to no set.
		/// </summary>
		public uint? ShardCombineItemWearableSetId
		{
			get
			{
				var templateID = ShardCombineItemTemplateID;
				if (!templateID.HasValue)
					return null;
				var combined = GameMaster.World.ItemTemplates.GetTemplateData(templateID.Value);
				if (combined == null || combined.WearableSetID == 0)
					return null;
				return combined.WearableSetID;
			}
		}
	}
}
