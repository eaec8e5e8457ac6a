/*
 * Plain data holder for a chain: color, dot count and activated item slot.
 */
using Questland;

namespace Tornelia.Questland.Battle
{
	public class Chain
	{
		public bool IsChain;
		public int Color;
		public int DotsCount;
		public GearItem.EquipSlot ActivatedItemSlot;
	}
}
