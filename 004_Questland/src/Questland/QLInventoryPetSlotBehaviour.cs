using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	/// <summary>
	/// Shows one pet in the pet inventory and takes part in choosing a pet for a slot. A static
	/// slot value shared by all instances holds the selection mode; Unknown means no selection is
	/// active. While selection is active, slots whose pet does not fit the selected slot are shown
	/// as disabled. Clicking a slot's icon either opens the pet popup or, in selection mode, ends
	/// selection and asks the current configuration to swap in this pet. Mode changes are announced
	/// by events, and every instance re-evaluates its state from them.
	/// </summary>
	public class QLInventoryPetSlotBehaviour : ExtendedMonoBehaviour
	{
		[SerializeField] private RectTransform _iconParent;
		[SerializeField] private QLInventoryPetSelection[] _selectionFrames;
		[SerializeField] private SwitchBehaviour _isSelectionDisabled;
		
		protected QLItemIcon _icon;
		private GearItem _pet;
		
		private static GearItem.EquipSlot _slotToSelect = GearItem.EquipSlot.Unknown;

		//----------------------------------------------------------------------------------------
		// SELECTED STATE
		
		private bool IsInSelectedMode()
		{
			return _slotToSelect != GearItem.EquipSlot.Unknown;
		}

		private bool IsAbleToBeChosen()
		{
			// A slot can be chosen only during selection and only when its pet's equip slot equals
			// the slot being selected.
			return IsInSelectedMode() && _pet != null && _pet.Slot == _slotToSelect;
		}

		//----------------------------------------------------------------------------------------
		// UNITY    
		
		public virtual void Setup(GearItem pet)
		{
			_pet = pet;
			if (_pet == null)
			{
				GLog.Warning("pet is null");
			}
			SelectionStateChanged();
			SetupIcon();
			SetupSelectionFrame();
		}

		private void SetupSelectionFrame()
		{
			if (_selectionFrames == null)
			{
				return;
			}

			for (int i = 0, iMax = _selectionFrames.Length; i < iMax; i++)
			{
				var frame = _selectionFrames[i];
				frame?.Setup(_pet);
			}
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
				OnItemSelected = i => OnClickItemIcon(), 
			};
			
			_icon.Set(conf);
		}

		private QLItemIcon GetIcon()
		{
			return _icon = _icon ?? ResourceLoader.CreateIcon(_iconParent);
		}

		protected override void Awake()
		{
			ListenToEvents(
				GameEventType.PetSelectionModeEnabled,
				GameEventType.PetSelectionModeDisabled,
				GameEventType.PetConfigChanged);
			
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.PetConfigChanged:
					// After a configuration change only the frames depend on it, so only they are
					// rebuilt.
					SetupSelectionFrame();
					break;
				case GameEventType.PetSelectionModeEnabled:
					SelectionStateChanged();
					break;
				case GameEventType.PetSelectionModeDisabled:
					SelectionStateChanged();
					SetupSelectionFrame();
					break;
			}
			
			base.OnGameEvent(gameEvent);
		}

		private void SelectionStateChanged()
		{
			// Outside selection mode every slot is shown enabled.
			if (!IsInSelectedMode())
			{
				_isSelectionDisabled.SetValue(false, true);
				return;
			}

			_isSelectionDisabled.SetValue(!IsAbleToBeChosen(), true);
		}
		
		//----------------------------------------------------------------------------------------
		// CLICKS

		private void OnClickChoose()
		{
			if (!IsAbleToBeChosen())
			{
				return;
			}

			// Selection ends before the swap request is sent, so the disable event updates every
			// slot straight away.
			SetSelectionState(GearItem.EquipSlot.Unknown);
			GameMaster.Hero.PetConfigs.SwapPet(_pet, QLPetsInventoryBehaviour.CurrentPetConfig);
		}

		public virtual void OnClickPet()
		{
			if (IsInSelectedMode() || _pet == null)
			{
				return;
			}
			
			_pet.ShowPopup();
		}
		
		public void OnClickItemIcon()
		{
			// Only one of the two calls takes effect: OnClickPet acts outside selection mode and
			// OnClickChoose only inside it.
			OnClickPet();
			OnClickChoose();
		}

		public static void SetSelectionState(GearItem.EquipSlot slot, bool withoutRise = false)
		{
			// Setting the slot that is already selected changes nothing and raises no event.
			if (_slotToSelect == slot)
			{
				return;
			}

			_slotToSelect = slot;
			// The state can be changed silently, with no slot notified.
			if (withoutRise)
			{
				return;
			}

			GameMaster.Events.Rise(_slotToSelect == GearItem.EquipSlot.Unknown ? 
				GameEventType.PetSelectionModeDisabled : GameEventType.PetSelectionModeEnabled);
		}
	}
}
