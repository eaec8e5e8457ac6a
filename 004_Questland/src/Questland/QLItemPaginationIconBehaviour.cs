/*
 * Shows a small marker for one item: a slot icon when the item is unequipped or on a hero,
 * otherwise a stat icon for the collection slot it sits in. Setup stores the ids and clears the
 * cached item. The Item property then looks the item up lazily, from the custom provider if given,
 * else from hero profile items when the hero id is non-zero, else from world items.
 * EnableCorrectIcons picks which icon group is visible, and SetupCollectionIcon and SetupIcon each
 * act only in their own case. SetupColor tints every icon and the frame.
 */
namespace Questland
{
	using UnityEngine;
	using System.Collections.Generic;
	using UnityEngine.UI;
	using Tornelia.Stone.Extensions;
	
	public class QLItemPaginationIconBehaviour : MonoBehaviour
	{
		[SerializeField]
		private List<Image>		_iconsSet;

		[SerializeField]
		private Color			_activeColor;

		[SerializeField]
		private Color			_inactiveColor;

		[SerializeField]
		private Image 			_frameSprite;
		
		[SerializeField]
		private List<Image>		_statIcons;

		[SerializeField]
		private GameObject		_statIconsParent;
		
		[SerializeField]
		private GameObject		_slotIconsParent;

		private long				_heroProfileID;
		
		private long				_itemID;

		private GetItem				_customItemProvider;
		
		private GearItem			_item;

		/// <summary>
		/// A null lookup result is not cached, so each access retries the lookup.
		/// </summary>
		private GearItem Item
		{
			get
			{
				if( _item == null )
				{
					if( _customItemProvider != null )
					{
						_item = _customItemProvider( _itemID );
					}
					else if( _heroProfileID != 0 )
					{
						_item = GameMaster.World.HeroProfileItems.GetItem( _itemID, _heroProfileID );
					}
					else
					{
						_item = GameMaster.World.Items.GetItem( _itemID );	
					}
				}
				return _item;
			}
		}
		
		public void Setup( long itemId, long heroProfileID, GetItem customItemProvider = null )
		{
			_customItemProvider = customItemProvider;
			_heroProfileID		= heroProfileID;
			_itemID 			= itemId;
			// Clearing the cache forces a new lookup for the new id and source.
			_item				= null;
			// A missing item is logged and setup stops here; the methods that follow read
			// Item.EquippedOn and are not guarded against null.
			if( Item == null )
			{
				Log.Message( MessageType.Warning, "item is null, id : " + _itemID  );
				return;
			}
			
			EnableCorrectIcons();
			SetupCollectionIcon();
			SetupIcon();
		}

		private void EnableCorrectIcons()
		{
			if( Item.EquippedOn == GearItem.EquipedPlace.None || Item.EquippedOn == GearItem.EquipedPlace.Hero )
			{
				_slotIconsParent.Activate();
				_statIconsParent.Deactivate();
			}
			else		
			{
				_slotIconsParent.Deactivate();
				_statIconsParent.Activate();
			}
		}
		
		private void SetupCollectionIcon()
		{
			if( Item.EquippedOn == GearItem.EquipedPlace.None || Item.EquippedOn == GearItem.EquipedPlace.Hero )
				return;
			
			// Looks up the stat type of the collection slot the item sits in and maps it to an
			// icon; e.g. Defence gives index 2, so only _statIcons[2] is shown.
			var type = GameMaster.World.Config.GetCollectionSlotType( Item.GetEquipedOnCollectionType(), Item.CollectionSlot );
			var id = GetStatIconIndex( type );
			// An unmapped stat (-1) or an index past the list hides every stat icon.
			if( id < 0 || id >= _statIcons.Count)
			{
				for( var i = 0; i < _statIcons.Count; ++i )
				{
					_statIcons[i].gameObject.Deactivate();
				}
				return;
			}
			
			for( var i = 0; i < _statIcons.Count; ++i )
			{
				if( i == id )
				{
					_statIcons[i].gameObject.Activate();
				}
				else
				{
					_statIcons[i].gameObject.Deactivate();
				}
			}
		}
		
		private void SetupIcon()
		{
			if( Item.EquippedOn != GearItem.EquipedPlace.None && Item.EquippedOn != GearItem.EquipedPlace.Hero )		
				return;

			// All slot icons are hidden first so at most one is shown.
			for( var i = 0; i < _iconsSet.Count; ++i )
			{
				_iconsSet[i].gameObject.SetActive( false );
			}
			
			if( Item == null )
				return;
			
			// Icon indices follow slot order Head 0 through Pet 10, so _iconsSet must hold at
			// least 11 images in that order.
			switch( Item.Slot )
			{
				case GearItem.EquipSlot.Head:
				_iconsSet[0].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Chest:
				_iconsSet[1].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Hands:
				_iconsSet[2].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Legs:
				_iconsSet[3].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Ring:
				_iconsSet[4].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Amulet:
				_iconsSet[5].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.MainHand:
				_iconsSet[6].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.OffHand:
				_iconsSet[7].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Talisman:
				_iconsSet[8].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Glyphs:
				_iconsSet[9].gameObject.SetActive( true );
				break;
				case GearItem.EquipSlot.Pet:
				_iconsSet[10].gameObject.SetActive( true );
				break;
			default:
				Log.Message( MessageType.Warning, "Slot don't have icon, slot : " + Item.Slot );
				break;
			}
		}
		
		/// <summary>
		/// Order differs from the filter popup's stat list: Attack is 0 and Health is 1; any other
		/// stat gives -1.
		/// </summary>
		public int GetStatIconIndex( GearItem.StatType statType )
		{
			switch( statType )
			{
				case GearItem.StatType.Attack: return 0;
				case GearItem.StatType.Health: return 1;
				case GearItem.StatType.Defence: return 2;
				case GearItem.StatType.Magic: return 3;
			}
			
			return -1;
		}
		
		/// <summary>
		/// Tints hidden icons too, so a later switch between slot and stat icons keeps the same
		/// tint.
		/// </summary>
		public void SetupColor( bool isActive )
		{
			foreach( var image in _iconsSet )
			{
				image.color = isActive ? _activeColor : _inactiveColor;
			}

			foreach (var image  in _statIcons)
			{
				image.color = isActive ? _activeColor : _inactiveColor;
			}

			_frameSprite.color = isActive ? _activeColor : _inactiveColor;

		}
	}
}
