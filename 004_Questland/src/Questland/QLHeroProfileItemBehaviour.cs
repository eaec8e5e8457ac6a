/*
 * Makes an equipped-item slot that shows an item set directly together with a hero ID, and reads
 * docked orbs from that hero's profile items.
 */
using System.Collections.Generic;

namespace Questland
{
public class QLHeroProfileItemBehaviour : QLEquippedItemBehaviour 
{
	private GearItem _item;
	private long _heroID;

	public GearItem Item
	{
		get{return _item;}
	}

	public void SetItem(long heroID, GearItem item)
	{
		_heroID = heroID;
		_item = item;
		SetValues();
	}

	protected override GearItem GetCurrentItem()
	{
		return _item;
	}

	protected override List<GearItem> GetDockedOrbs()
	{
		return GameMaster.World.HeroProfileItems.GetDockedOrbs(_heroID, EquipSlot);
	}
}
}
