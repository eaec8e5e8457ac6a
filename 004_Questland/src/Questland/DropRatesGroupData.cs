/*
 * Serializable drop chances for one gear group, as quality and chance lists.
 */
using System.Collections.Generic;


namespace Questland
{
	[System.Serializable]
	public class DropRatesGroupData
	{
		public GearItem.ItemGroup @group;
		public List<GearItem.ItemQuality> qualities;
		public List<float> chances;
	}
}
