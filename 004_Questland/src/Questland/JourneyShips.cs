/*
 * Keeps the available ships, treating two entries with the same Id as the same ship, and looks
 * them up by id, type or default flag.
 */
using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	public class JourneyShips : MultiDataContainer<Ship, ShipData>
	{
		protected override bool AreSame(ShipData a, ShipData b)
		{
			return a.Id == b.Id;
		}

		protected override Ship Create(ShipData data)
		{
			return DataObject<ShipData>.Create<Ship>(data);
		}

		public int DefaultShipId
		{
			get
			{
				// Returns the ID of the first default ship in list order, or 0 when none is
				// flagged.
				for (int i = 0; i < Objects.Count; i++)
				{
					if (Objects[i].IsDefault)
					{
						return Objects[i].ID;
					}
				}

				return 0;
			}
		}

		public void RemoveAll()
		{
			RemoveAllObjects();
		}

		public Ship GetShipByType(ShipType type)
		{
			// First match only; null if no ship has this type.
			for (int i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].Type == type)
				{
					return Objects[i];
				}
			}

			return null;
		}

		public Ship GetShipById(int id)
		{
			for (int i = 0; i < Objects.Count; i++)
			{
				if (Objects[i].ID == id)
				{
					return Objects[i];
				}
			}

			return null;
		}

		public List<Ship> GetAll()
		{
			return new List<Ship>(Objects);
		}
	}
}
