/*
 * Serializable drop-rate table holding per-group quality chances and a list of typed extra drops.
 */
using System.Collections.Generic;

namespace Questland
{
	[System.Serializable]
	public class DropRatesData
	{
		public List<DropRatesGroupData> groups;
		public List<ExtraDropRate> extra;
		public bool extraContainsLoot;

		public enum ExtraDropRateType
		{
			Unknown,
			Item,
			Loot
		}

		[System.Serializable]
		public struct ExtraDropRate
		{
			public ExtraDropRateType type;
			public uint itemId;
			public float chance;
			/// <summary>
			/// Refers back to DropRatesData, so tables can nest.
			/// </summary>
			public DropRatesData dropRates;
		}
	}
}
