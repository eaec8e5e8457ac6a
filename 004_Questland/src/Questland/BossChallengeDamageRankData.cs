/*
 * Serializable reward tier: a ranking position range paying gold, premium currency and items.
 */
using System;
using System.Collections.Generic;

namespace Questland
{
	[Serializable]
	public class BossChallengeDamageRankData
	{
		public int MinPosition;
		public int MaxPosition;
		public uint Gold;
		public uint Premium;
		public readonly List<ItemData> Items = new List<ItemData>();
	}
}
