/*
 * Holds the shop's chests, built from ChestData records matched by Id. It finds a chest by ID,
 * splits chests into event and standard lists, and ranks kinds for display. It also reports the
 * hero's key amount and a key item for each standard chest kind. Only bronze, silver and golden
 * chests have keys; other kinds get 0 keys and a null key item.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class ChestShop : MultiDataContainer<Chest, ChestData>
	{
		/// <summary>
		/// A kind ranks by its position here: ChestKind.ChestSilver gives 2.
		/// </summary>
		private static List<ChestKind> _chestOrder = new List<ChestKind>
		{
			ChestKind.ChestEvent,
			ChestKind.ChestGolden,
			ChestKind.ChestSilver,
			ChestKind.ChestBronze,
			ChestKind.Unknown
		};

		/// <summary>
		/// Each read returns a new copy of Objects, so changing the returned list leaves the
		/// container untouched.
		/// </summary>
		public List<Chest> Chests => new List<Chest>(Objects);

		public Chest GetChestById(uint id)
		{
			for (var i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].ID == id)
					return Objects[i];
			}

			return null;
		}

		public static int GetChestOrderByKind(ChestKind kind)
		{
			for (var i = 0; i < _chestOrder.Count; i++)
			{
				if (_chestOrder[i] == kind)
				{
					return i;
				}
			}

			// A kind missing from _chestOrder gets 0, the same rank as event chests.
			return 0;
		}

		public int GetCountOfEventChests()
		{
			return GetEventChests().Count;
		}

		public List<Chest> GetEventChests()
		{
			var list = new List<Chest>();
			for (var i = 0; i < Chests.Count; i++)
			{
				var chest = Chests[i];
				if (chest.Kind == ChestKind.ChestEvent)
				{
					list.Add(chest);
				}
			}
			return list;
		}

		public List<Chest> GetStandardChests()
		{
			var list = new List<Chest>();
			for (var i = 0; i < Chests.Count; i++)
			{
				var chest = Chests[i];
				// Every chest that is not an event chest counts as standard, ChestKind.Unknown
				// included.
				if (chest.Kind != ChestKind.ChestEvent)
				{
					list.Add(chest);
				}
			}
			return list;
		}

		public int GetOwnedAmountOfKeysForChestType(ChestKind kind)
		{

			uint keyItemId;
			switch (kind)
			{
				case ChestKind.ChestBronze:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.BronzeChestKey);
					break;
				case ChestKind.ChestSilver:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.SilverChestKey);
					break;
				case ChestKind.ChestGolden:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.GoldenChestKey);
					break;
				default:
					return 0;
			}

			return GameMaster.World.Items.ItemAmount(keyItemId);
		}

		public GearItem GetKeyForChestType(ChestKind kind)
		{
			uint keyItemId;
			switch (kind)
			{
				case ChestKind.ChestBronze:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.BronzeChestKey);
					break;
				case ChestKind.ChestSilver:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.SilverChestKey);
					break;
				case ChestKind.ChestGolden:
					keyItemId = GameMaster.World.ItemTemplates.GetTemplate(GearItem.ItemEffect.GoldenChestKey);
					break;
				default:
					return null;
			}

			// The key item is built from the key template ID and the amount counted above, which
			// is 0 when the hero holds none.
			return GearItem.CreateItem(keyItemId, GetOwnedAmountOfKeysForChestType(kind));
		}


		protected override bool AreSame(ChestData a, ChestData b)
		{
			return a.Id == b.Id;
		}

		protected override Chest Create(ChestData data)
		{
			return DataObject<ChestData>.Create<Chest>(data);
		}
	}
}
