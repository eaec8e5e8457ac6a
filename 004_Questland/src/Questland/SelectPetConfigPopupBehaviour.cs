/*
 * Lets the player choose among pet configurations. Show remembers the current configuration number
 * and refreshes every slot, and each PetConfigChanged event refreshes them again. Confirm closes
 * and keeps the new choice. Exit puts the remembered number back and raises PetConfigChanged
 * before closing, so that listeners revert.
 */
using Tornelia.Stone;
using System;
using UnityEngine;

namespace Questland {
	public class SelectPetConfigPopupBehaviour : GenericPopupBehaviour {
		private int _initialConfig;
		[SerializeField] SelectPetConfigPopupSlot[] _slots;

		protected override void Awake() {
			ListenToEvents(GameEventType.PetConfigChanged);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent) {
			switch (gameEvent.Type) {
				case GameEventType.PetConfigChanged: {
					SetupSlots();
				}
				break;
			}
			base.OnGameEvent(gameEvent);
		}

		public override TweenBase Show(object parameter) {
			this._initialConfig = GameMaster.Hero.CurrentPetConfig;
			SetupSlots();
			return base.Show(parameter);
		}

		private void SetupSlots() {
			for (int i = 0, length = _slots.Length; i < length; ++i) {
				_slots[i].Setup();
			}
		}

		public void OnClickHero() {
			GameMaster.Switcher.GoToFeature(FeatureType.Pets);
		}

		public void OnClickConfirm() {
			CloseSelf();
		}

		public void OnClickExitButton() {
			// Restoring the config without raising the event would leave the screens that listen
			// for it showing the abandoned choice.
			GameMaster.Hero.CurrentPetConfig = this._initialConfig;
			GameMaster.Events.Rise(GameEventType.PetConfigChanged);
			CloseSelf();
		}
	}
}
