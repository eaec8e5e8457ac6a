/*
 * Describes one milestone tier: the items it requires and the rewards it gives. Each list is built
 * anew from the entry's require or reward children, and every item is a pair of item id at index 0
 * and count at 1.
 */
using System.Collections.Generic;

namespace Questland
{
	public class MilestonesTier : InfoEntityData
	{


		public MilestonesTier(DataEntity.InterEntity entity) : base(entity)
		{
		}

		public List<Item> RequireItems
		{
			get
			{
				return Entity.GetChildren(entity => new Item(entity), "require");
			}
		}

		public List<Item> Rewards
		{
			get
			{
				return Entity.GetChildren(entity => new Item(entity), "reward");
			}
		}




		public class Item : InfoEntityData
		{
			public Item(DataEntity.InterEntity entity) : base(entity)
			{
			}

			public uint ItemId
			{
				get { return Entity.Value<uint>(false, 0); }
			}

			public int Count
			{
				get { return Entity.Value<int>(false, 1); }
			}
		}

	}
}
