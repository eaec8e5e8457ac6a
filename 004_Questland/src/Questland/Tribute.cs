/*
 * Reads a tribute from an entity as a gold pair and a list of item triples and turns them into
 * TributeInfo entries. Each entry holds the item created with the amount the local hero owns, its
 * cost, its required count and two position numbers. Gold always comes first.
 */
using System.Collections.Generic;
using DataEntity;

namespace Questland
{
	public class Tribute : InfoEntityData
	{
		public class TributeInfo
		{
			public GearItem Item;
			public int Cost;
			public int Required;
			public int Number;
			public int Index;
		}

		public Tribute(InterEntity entity)
			: base(entity)
		{
		}

		/// <summary>
		/// The gold child is read as cost at element 0 and required at element 1.
		/// </summary>
		public int GoldCost
		{
			get
			{
				return new InterEntity(Entity, false, "gold").Value<int>(false, 0);
			}
		}

		public int GoldRequired
		{
			get
			{
				return new InterEntity(Entity, false, "gold").Value<int>(false, 1);
			}
		}

		public List<TributeInfo> Get()
		{
			int gold = GoldCost;
			int goldReq = GoldRequired;

			Currency money = GameMaster.Hero.Stats.Money;
			List<TributeInfo> tributes = new List<TributeInfo>();

			// The gold entry uses the hero's basic money as its amount, with Number 1 and Index 0.
			tributes.Add(CreateTribute(GameMaster.World.Config.GoldTplId, gold, goldReq, money.Basic, 1, 0));

			InterEntity items = new InterEntity(Entity, true, "items");
			int itemCount = items.ChildrenCount();

			int itemNumber = 1;
			for (int i = 0; i < itemCount; ++i)
			{
				InterEntity item = new InterEntity(items, true, i);
				// Invalid children are skipped. Number is i + 2, so it keeps the raw position,
				// while Index counts only valid items. If child 0 is invalid and child 1 is valid,
				// that item gets Number 3 and Index 1.
				if (!item.IsValid)
				{
					continue;
				}

				// Each item child holds the ID at 0, the cost at 1 and the required count at 2.
				uint itemId = item.Value<uint>(false, 0);
				int cost = item.Value<int>(false, 1);
				int req = item.Value<int>(false, 2);
				int ownedAmount = GameMaster.World.Items.ItemAmount(itemId);

				tributes.Add(CreateTribute(itemId, cost, req, ownedAmount, i + 2, itemNumber));
				++itemNumber;
			}
			return tributes;
		}

		private TributeInfo CreateTribute(uint itemID, int cost, int required, int amount, int number, int index)
		{
			TributeInfo tribute = new TributeInfo();
			// An item ID of 0 leaves Item null. Cost and required are still filled in.
			GearItem item = itemID == 0 ? null : GearItem.CreateItem(itemID, amount);
			tribute.Item = item;
			tribute.Cost = cost;
			tribute.Required = required;
			tribute.Number = number;
			tribute.Index = index;
			return tribute;
		}
	}
}
