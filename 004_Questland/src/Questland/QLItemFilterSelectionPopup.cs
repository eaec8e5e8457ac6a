/*
 * Shows a popup of toggle buttons for choosing which qualities, equip slots, wearable sets or
 * stats an item filter requires. Show reads a Config holding the filter and the selection type.
 * Setup then hides every pooled button and fills one button per option of that type. Buttons are
 * created on demand by GetSlot and kept by index, so reopening the popup reuses them and spare
 * ones stay hidden. Each button starts selected when the filter's acceptable list already holds
 * its value, and a click updates the filter and the button together.
 */
namespace Questland
{
	using UnityEngine;
	using System.Collections.Generic;
	using Tornelia.Stone;
	using Tornelia.Stone.Extensions;

	public class QLItemFilterSelectionPopup : GenericPopupBehaviour 
	{
		[SerializeField]
		private QLItemFilterSelectionSlot	_buttonPrefab;

		[SerializeField]
		private RectTransform				_buttonsParent;

		private IItemFilter					_itemFilter;

		/// <summary>
		/// Pool of spawned buttons keyed by their position in the list; it survives across Show
		/// calls and only grows.
		/// </summary>
		private Dictionary<int, QLItemFilterSelectionSlot> 	_spawnedSlots = new Dictionary<int, QLItemFilterSelectionSlot>();

		/// <summary>
		/// Unknown matches no case in Setup, so the popup opens with every button hidden.
		/// </summary>
		private SelectionType				_selection;

		public class Config
		{
			public IItemFilter				Filter;
			public SelectionType			SelectionType;
		}

		public enum SelectionType
		{
			Unknown		= 0,
			Quality		= 1,
			EquipSlot	= 2,
			WearableSet	= 3,
			Stat		= 4
		}

		public override TweenBase Show( object parameter )
		{
			// Reset first so that a null or non-Config parameter leaves no filter or type from the
			// previous opening.
			_selection = SelectionType.Unknown;
			_itemFilter = null;

			var config = parameter as Config;
			if( config != null )
			{
				_itemFilter = config.Filter;	
				_selection = config.SelectionType;	
			}

			if( _itemFilter == null )
			{
				Log.Message( MessageType.Warning, "Given item filter is null" );				
			}
			
			// Buttons are rebuilt on every Show, so their selected states always reflect the
			// filter's current lists.
			Setup();
			
			return base.Show( parameter );
		}

		private void Setup()
		{
			// Hiding all first matters when the new type has fewer options than the pool, e.g. 4
			// stats after 9 equip slots leaves buttons 4 to 8 hidden.
			DeactivateAllSlots();
			
			switch( _selection )
			{
				case SelectionType.Quality:
					SetupSlotsForQualitySelection();
					break;
				case SelectionType.EquipSlot:
					SetupSLotsForEquipSlotSelection();
					break;
				case SelectionType.WearableSet:
					SetupSlotsForWearableSets();
					break;
				case SelectionType.Stat:
					SetupSlotsForStatSelection();
					break;
			}
		}

		private void SetupSlotsForStatSelection()
		{
			var items = new List<GearItem.StatType>(){
				GearItem.StatType.Health,
				GearItem.StatType.Attack,
				GearItem.StatType.Defence,
				GearItem.StatType.Magic
			};
			for( var i = 0; i < items.Count; ++i )
			{
				var slot = GetSlot( i );
				if( slot == null )
					continue;
				
				// The click lambda captures this per-iteration local and the slot, so each button
				// toggles its own value.
				var tmpStat = items[i];
				// A button starts selected only when the filter, its list and the value are all
				// present; otherwise it starts unselected.
				var isEnabled = _itemFilter != null && _itemFilter.AcceptableOrbTypes != null && _itemFilter.AcceptableOrbTypes.Contains( tmpStat );
				
				slot.gameObject.Activate();
				slot.SetButton( 
					() => OnClickStatSlot( slot, tmpStat ), Lexicon.GetStatAbbreviation( tmpStat ), isEnabled
				);
			}
		}

		private void OnClickStatSlot( QLItemFilterSelectionSlot slot, GearItem.StatType tmpStat)
		{
			if( _itemFilter == null )
				return;

			// The button's own selected flag decides add or remove; it stays in step with the
			// filter because both start from the same Contains check and change together on each
			// click.
			if( slot.IsSelected )
				_itemFilter.RemoveRequiredStatType( tmpStat );
			else		
				_itemFilter.AddRequiredStatType( tmpStat );
			
			slot.IsSelected = !slot.IsSelected;
		}

		private void OnClickQualitySlot( QLItemFilterSelectionSlot slot, GearItem.ItemQuality tmpQuality )
		{
			if( _itemFilter == null )
				return;

			if( slot.IsSelected )
				_itemFilter.RemoveRequiredQuality( tmpQuality );
			else		
				_itemFilter.AddRequiredQuality( tmpQuality );

			
			slot.IsSelected = !slot.IsSelected;
		}

		private void OnClickEquipSlot( QLItemFilterSelectionSlot slot, GearItem.EquipSlot eqSlot )
		{
			if( _itemFilter == null )
				return;

			if( slot.IsSelected )
				_itemFilter.RemoveRequiredEquipSlot( eqSlot );
			else		
				_itemFilter.AddRequiredEquipSlot( eqSlot );
			
			slot.IsSelected = !slot.IsSelected;
		}

		private void OnClickSetSlot( QLItemFilterSelectionSlot slot, uint setId )
		{
			if( _itemFilter == null )
				return;

			if( slot.IsSelected )
				_itemFilter.RemoveRequiredWearableSet( setId );
			else		
				_itemFilter.AddRequiredWearableSet( setId );
			
			slot.IsSelected = !slot.IsSelected;
		}

		private void SetupSlotsForWearableSets() 
		{
			// One button per wearable set, in the order GetAll returns them; a null entry skips
			// its index, leaving that pooled button hidden.
			var sets = GameMaster.World.WearableSets.GetAll();
			for( var i = 0; i < sets.Count; ++i )
			{
				var slot = GetSlot( i );
				if( slot == null )
					continue;
				
				var set = sets[i];
				if( set == null )
					continue;

				var tmpStat = set.ID;
				var isEnabled = _itemFilter != null && _itemFilter.AcceptableWearableSets != null && _itemFilter.AcceptableWearableSets.Contains( tmpStat );
				
				slot.gameObject.Activate();
				// Unlike the other types, set buttons also get an icon item from the set.
				slot.SetButton( 
					() => OnClickSetSlot( slot, tmpStat ), set.Name.ToUpper(), isEnabled, GameMaster.World.WearableSets.GetSetIconItem( set.ID )
				);
			}
		}

		private void SetupSLotsForEquipSlotSelection() 
		{
			var slots = new List<GearItem.EquipSlot>(){
				GearItem.EquipSlot.Head,
				GearItem.EquipSlot.Chest,
				GearItem.EquipSlot.Hands,
				GearItem.EquipSlot.Legs,
				GearItem.EquipSlot.Ring,
				GearItem.EquipSlot.Amulet,
				GearItem.EquipSlot.MainHand,
				GearItem.EquipSlot.OffHand,
				GearItem.EquipSlot.Talisman
			};
			for( var i = 0; i < slots.Count; ++i )
			{
				var slot = GetSlot( i );
				if( slot == null )
					continue;
				
				var tmpStat = slots[i];
				var isEnabled = _itemFilter != null && _itemFilter.AcceptableSlots != null && _itemFilter.AcceptableSlots.Contains( tmpStat );
				
				slot.gameObject.Activate();
				slot.SetButton( 
					() => OnClickEquipSlot( slot, tmpStat ), Lexicon.GetEquipSlot( tmpStat ), isEnabled
				);
			}
		}

		private void SetupSlotsForQualitySelection() 
		{
			var qualities = new List<GearItem.ItemQuality>(){
				GearItem.ItemQuality.Common,
				GearItem.ItemQuality.Uncommon,
				GearItem.ItemQuality.Rare,
				GearItem.ItemQuality.Epic,
				GearItem.ItemQuality.Legendary
			};
			for( var i = 0; i < qualities.Count; ++i )
			{
				var slot = GetSlot( i );
				if( slot == null )
					continue;
				
				var tmpStat = qualities[i];
				var isEnabled = _itemFilter != null && _itemFilter.AcceptableQualities != null && _itemFilter.AcceptableQualities.Contains( tmpStat );
				
				slot.gameObject.Activate();
				slot.SetButton( 
					() => OnClickQualitySlot( slot, tmpStat ), Lexicon.GetItemQuality( tmpStat ), isEnabled 
				);
			}
		}

		private void DeactivateAllSlots()
		{
			foreach( var slot in _spawnedSlots.Each() )
			{
				slot.Value.gameObject.Deactivate();
			}
		}

		/// <summary>
		/// Returns the pooled button for index i, or instantiates one under _buttonsParent and
		/// stores it; on a failed spawn it returns null and callers skip that option.
		/// </summary>
		private QLItemFilterSelectionSlot GetSlot( int i )
		{
			QLItemFilterSelectionSlot slot = null;
			if( _spawnedSlots.TryGetValue( i, out slot ) )
			{
				return slot;
			}

			slot = Instantiate( _buttonPrefab, _buttonsParent );
			if( slot == null )
			{
				Log.Message( MessageType.Warning, "Spawned slot is null" );			
				return null;
			}
		
			_spawnedSlots[i] = slot;

			return slot;
		}

		/// <summary>
		/// Closing applies nothing further, since each click already changed the filter.
		/// </summary>
		public void OnClickCloseSelf()
		{
			CloseSelf();
		}
	}
}
