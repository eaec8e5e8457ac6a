using System.Collections.Generic;
using Tornelia.Stone.Network;

namespace Questland
{
	/// <summary>
	/// One reward tier of the boss challenge's damage ranking: the places it covers (in its data),
	/// its index among the tiers, and its item rewards as items.
	/// </summary>
	public class BossChallengeDamageRank : DataObject<BossChallengeDamageRankData>
	{
		/// <summary>The tier's place in the list of tiers, 0 for the top one.</summary>
		public int Index { get; set; }

		public List<GearItem> GearItems
		{
			get
			{
				var items = new List<GearItem>();
				if (Data == null)
					return items;

				foreach (var item in Data.Items)
					items.Add(DataObject<ItemData>.Create<GearItem>(item));
				return items;
			}
		}
	}
}
