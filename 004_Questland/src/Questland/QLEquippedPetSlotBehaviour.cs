/*
 * Shows the pet equipped in one of three pet slots of a chosen configuration, as an icon and a
 * name. Setup loads the configuration and reads the pet for this component's slot. In inventory
 * mode, clicking the icon toggles the shared pet-selection state for that slot; the selection-mode
 * events keep a local flag in step with it.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Questland
{
	public class QLEquippedPetSlotBehaviour : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Stored as an int from 1 to 3 and mapped to an equip slot by the Slot property.
		/// </summary>
		[Tooltip("1 - EquipSlot PetOne,\r\n2 - EquipSlot PetTwo\r\n3 - EquipSlot PetThree\r\n Serialized as int to prevent from enum serialization")]
		[SerializeField] [Range(1, 3)] private int _petKind;
		[SerializeField] private RectTransform _iconParent;
		[SerializeField] private TextMeshProUGUI _petNameLabel;

		private GearItem _pet;
		private QLItemIcon _icon;
		private PetConfig _configuration;
		private bool _inventoryState;
		private bool _inSelectionMode;
		
		//----------------------------------------------------------------------------------------
		// UNITY    
		
		protected override void Awake()
		{
			ListenToEvents(
				GameEventType.PetSelectionModeEnabled,
				GameEventType.PetSelectionModeDisabled);
			
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			// The selection flag is tracked only in inventory state, because clicks do nothing
			// outside it.
			if (_inventoryState)
			{
				switch (gameEvent.Type)
				{
					//handle event for enabling and disabling interaction - confing tabs
					case GameEventType.PetSelectionModeEnabled:
						_inSelectionMode = true;
						break;
					case GameEventType.PetSelectionModeDisabled:
						_inSelectionMode = false;
						break;
				}
			}
			
			base.OnGameEvent(gameEvent);
		}

		private GearItem.EquipSlot Slot
		{
			get
			{
				switch (_petKind)
				{
					case 1:
						return GearItem.EquipSlot.PetOne;
					case 2:
						return GearItem.EquipSlot.PetTwo;
					case 3:
						return GearItem.EquipSlot.PetThree;
				}
			
				// Any value outside 1 to 3 maps to Unknown.
				return GearItem.EquipSlot.Unknown;
			}	
		}


		//----------------------------------------------------------------------------------------
		// SETUP

		public void Setup(int configNumber, bool inventoryState = true)
		{
			_configuration = GameMaster.Hero.PetConfigs.GetConfiguration(configNumber);
			// GetPetFromSlot logs an error when the slot is empty, and _pet is then null, which
			// hides the icon and blanks the name.
			_pet = _configuration?.GetPetFromSlot(Slot);
			_inventoryState = inventoryState;
			SetupIcon();
			SetupName();
		}

		private void SetupName()
		{
			if (_petNameLabel == null)
			{
				return;
			}

			_petNameLabel.text = _pet != null ? _pet.Name : string.Empty;
		}

		private void SetupIcon()
		{
			var icon = GetIcon();
			if (icon == null)
			{
				GLog.Warning("Icon is null");
				return;
			}
			
			if (_pet == null)
			{
				icon.gameObject.Deactivate();
				return;
			}

			icon.gameObject.Activate();
			var conf = new QLItemIcon.Config()
			{
				Item = _pet,
				IconSize = (int) _iconParent.sizeDelta.x,
				OnItemSelected = i => OnClickItem(), 
			};
			_icon.Set(conf);
		}

		private QLItemIcon GetIcon()
		{
			// Creates the icon on first use and caches it in _icon, so later Setups reuse it.
			return _icon = (_icon ?? ResourceLoader.CreateIcon(_iconParent));
		}
		
		//----------------------------------------------------------------------------------------
		// CLICKS

		private void OnClickItem()
		{
			if (!_inventoryState)
			{
				return;
			}

			if (_pet != null)
			{
				// Works as a toggle: outside selection mode it starts selecting for this pet's
				// slot, and inside it ends selection by setting Unknown.
				QLInventoryPetSlotBehaviour.SetSelectionState(_inSelectionMode ? GearItem.EquipSlot.Unknown : _pet.Slot);
			}
		}
	}
}
