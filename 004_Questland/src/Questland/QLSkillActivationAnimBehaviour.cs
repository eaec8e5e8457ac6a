/*
 * Plays the skill activation effect in the battle UI, tinted and shaped per equipment slot. A
 * dot-merge start sets up the slot and raises the in-progress animator flag, a merge finish clears
 * it, and a skill activation clears it and fires the activated trigger. Setting up a slot shows
 * only that slot's image group, tints the common images and that group with the slot color, and
 * for the three pet slots enables just the matching rect watcher.
 */
using System;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {

	public class QLSkillActivationAnimBehaviour: ExtendedMonoBehaviour {

		[SerializeField]
		private Color _colorBlue = default(Color);
		[SerializeField]
		private Color _colorWhite = default(Color);
		[SerializeField]
		private Color _colorYellow = default(Color);
		[SerializeField]
		private Color _mainHandColor = default(Color);
		[SerializeField]
		private Color _offHandColor = default(Color);
		[SerializeField]
		private Image[] _blueElements = null;
		[SerializeField]
		private Image[] _whiteElements = null;
		[SerializeField]
		private Image[] _yellowElements = null;
		[SerializeField]
		private Image[] _mainHandElements = null;
		[SerializeField]
		private Image[] _offHandElements = null;
		[SerializeField]
		private Image[] _commonElements = null;
		[SerializeField]
		private Animator _animator = null;
		[SerializeField]
		private AnimRectWatcher _blueWatcher = null;
		[SerializeField]
		private AnimRectWatcher _whiteWatcher = null;
		[SerializeField]
		private AnimRectWatcher _yellowWatcher = null;

		private const string IN_PROGRESS = "in_progress";
		private const string ACTIVATED = "activated";

		protected override void Awake() {
			ListenToEvents(GameEventType.BattleSkillActivated, GameEventType.BattleDotsMergeStarted, GameEventType.BattleDotsMergeFinished);
			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent) {
			switch (gameEvent.Type) {
				case GameEventType.BattleDotsMergeStarted:
					// The parameter is unboxed directly, so it has to be an EquipSlot; slots
					// outside the five handled ones leave the animator untouched.
					var startedSlot = (GearItem.EquipSlot)gameEvent.Parameter;
					if (SetupSlot(startedSlot))
						_animator.SetBool(IN_PROGRESS, true);
					break;

				case GameEventType.BattleDotsMergeFinished:
					_animator.SetBool(IN_PROGRESS, false);
					break;

				case GameEventType.BattleSkillActivated:
					var parameter = gameEvent.Parameter as SkillActivatedParam;
					if (parameter == null)
						break;

					// The in-progress flag is cleared even when the slot is unhandled and no
					// trigger fires.
					_animator.SetBool(IN_PROGRESS, false);
					if (SetupSlot(parameter.ActivatedSkillSlot))
						_animator.SetTrigger(ACTIVATED);
					break;
			}
			base.OnGameEvent(gameEvent);
		}

		/// <summary>
		/// Returns false for any slot other than the three pets, main hand and off hand, so callers
		/// skip the animator change.
		/// </summary>
		private bool SetupSlot(GearItem.EquipSlot slot) {
			switch(slot) {
				case GearItem.EquipSlot.PetOne:
					SetupBlue();
					break;

				case GearItem.EquipSlot.PetTwo:
					SetupWhite();
					break;

				case GearItem.EquipSlot.PetThree:
					SetupYellow();
					break;

				case GearItem.EquipSlot.MainHand:
					// Hand slots do not call SetupWatcher, so whichever pet watcher was last
					// enabled stays enabled.
					SetupMainHand();
					break;

				case GearItem.EquipSlot.OffHand:
					SetupOffHand();
					break;

				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// A null group is skipped, so unassigned groups are left alone.
		/// </summary>
		private static void SwitchAll(Image[] elements, bool on) {
			if (elements == null)
				return;

			for (int i = 0; i < elements.Length; i++) {
				elements[i].gameObject.ChangeActive(on);
			}
		}

		private void SetupColor(Color color, Image[] elements) {
			// Groups are matched by array reference, so only the passed group is switched on and
			// the others off.
			SwitchAll(_blueElements, _blueElements == elements);
			SwitchAll(_whiteElements, _whiteElements == elements);
			SwitchAll(_yellowElements, _yellowElements == elements);
			SwitchAll(_mainHandElements, _mainHandElements == elements);
			SwitchAll(_offHandElements, _offHandElements == elements);

			for (int i = 0; i < _commonElements.Length; i++) {
				var element = _commonElements[i];
				// Only RGB is replaced and alpha is kept, e.g. color (1, 0, 0) on an image at
				// alpha 0.5 gives (1, 0, 0, 0.5).
				element.color = new Color(color.r, color.g, color.b, element.color.a);
			}

			for (int i = 0; i < elements.Length; i++) {
				var element = elements[i];
				element.color = new Color(color.r, color.g, color.b, element.color.a);
			}
		}

		private void SetupWatcher(AnimRectWatcher watcher) {
			// Enables only the watcher that was passed and disables the other two.
			_blueWatcher.enabled = watcher == _blueWatcher;
			_whiteWatcher.enabled = watcher == _whiteWatcher;
			_yellowWatcher.enabled = watcher == _yellowWatcher;
		}

		private void SetupBlue() {
			SetupWatcher(_blueWatcher);
			SetupColor(_colorBlue, _blueElements);
		}

		private void SetupWhite() {
			SetupWatcher(_whiteWatcher);
			SetupColor(_colorWhite, _whiteElements);
		}

		private void SetupYellow() {
			SetupWatcher(_yellowWatcher);
			SetupColor(_colorYellow, _yellowElements);
		}

		private void SetupMainHand() {
			SetupColor(_mainHandColor, _mainHandElements);
		}

		private void SetupOffHand() {
			SetupColor(_offHandColor, _offHandElements);
		}
	}

}
