/*
 * One selectable pet-configuration card. Setup fills its pet slots with its own config number and
 * marks it active when that number equals the hero's current config. OnClick makes it current and
 * raises PetConfigChanged on the next frame, and the parent popup answers by re-running Setup on
 * every card.
 */
using Tornelia.Stone.Extensions;
using System;
using UnityEngine;

namespace Questland {
	public class SelectPetConfigPopupSlot : MonoBehaviour {

		[SerializeField, Range(1, 3)] int _petConfigNumber;
		[SerializeField] QLEquippedPetSlotBehaviour[] _slots;
		[SerializeField] SwitchBehaviour _isActive;
		[SerializeField] GameObject _activeLabel;

		bool IsActive() {
			return GameMaster.Hero.CurrentPetConfig == _petConfigNumber;
		}

		public void Setup() {
			SetupSlots();
			SetupActivity();
		}

		void SetupActivity() {
			_activeLabel.ChangeActive(IsActive());
			_isActive.SetValue(IsActive(), false);
		}

		void SetupSlots() {
			for (int i = 0, length = _slots.Length; i < length; ++i) {
				QLEquippedPetSlotBehaviour slot = _slots[i];
				// Empty array entries are skipped, so a card may have fewer than its full number
				// of pet slots.
				if (slot == null) {
					continue;
				}
				slot.Setup(_petConfigNumber);
			}
		}

		public void OnClick() {
			// Clicking the active card does nothing, so it raises no event.
			if (GameMaster.Hero.CurrentPetConfig == _petConfigNumber) {
				return;
			}
			GameMaster.Hero.CurrentPetConfig = _petConfigNumber;
			GameMaster.Events.RiseNextFrame(GameEventType.PetConfigChanged);
		}
	}
}
