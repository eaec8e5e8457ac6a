/*
 * Shows a hero's battle-event modifiers: the current multiplier, one entry per configured link
 * bonus, and rows of modifier slot widgets. Setup stores the profile and first checks whether the
 * event is available; if it is not, it flips the unavailable switch and leaves labels and slots
 * untouched. OnSlotsSpawned caches each spawned row's slot components under a zero-based row key
 * and then re-runs Setup with the last stored profile, so Setup may be called before or after
 * spawning. Slot data is looked up with one-based row numbers, and link bonuses with one-based
 * link numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Questland {
	public class HeroProfileEventModifiersPanel : ExtendedMonoBehaviour {
		/// <summary>
		/// One inspector-configured pair of labels for a link entry; a null bonus shows the
		/// inactive colour, a placeholder text and the inactive font material.
		/// </summary>
		[Serializable]
		public class LinkBonus {
			[SerializeField]
			private TMPro.TextMeshProUGUI _bonusValueText;
			[SerializeField]
			private TMPro.TextMeshProUGUI _linkTypeText;
			[SerializeField]
			private Color _activeAttributeColor;
			[SerializeField]
			private Color _activeValueColor;
			[SerializeField]
			private Color _inactiveColor;

			private const string ATTRIBUTE_FORMAT = "{0} {1}";

			public void Setup(BattleEventActiveBonus bonus, Material active, Material notActive) {
				_linkTypeText.color = bonus != null ? _activeAttributeColor : _inactiveColor;
				_bonusValueText.color = bonus != null ? _activeValueColor : _inactiveColor;
				_bonusValueText.text = bonus != null ? bonus.GetBonusValueString() : Lexicon.GetByTextTag("T_BATTLE_EVENT_NO_ACTIVE");
				// The icon string is tinted with the label colour assigned just above, so the
				// colour must be set before this text is built.
				_linkTypeText.text = bonus != null
					? string.Format(ATTRIBUTE_FORMAT, QLTextIconGetter.GetEventBonusIconString(bonus.Attribute, _linkTypeText.color), Lexicon.GetEventBonus(bonus.Attribute).ToUpper())
					: Lexicon.GetByTextTag("T_BATTLE_EVENT_LINK");
				_bonusValueText.fontSharedMaterial = bonus != null ? active : notActive;
				_linkTypeText.fontSharedMaterial = bonus != null ? active : notActive;
			}

			/// <summary>
			/// Only clears the texts; the colours and font materials from the last Setup stay as
			/// they were.
			/// </summary>
			public void Disable() {
				_bonusValueText.text = string.Empty;
				_linkTypeText.text = string.Empty;
			}		
		}
		[SerializeField]
		private SwitchBehaviour _isEventNotAvailable;
		[SerializeField]
		private TMPro.TextMeshProUGUI _currentMultiplierLabel;

		[SerializeField]
		private List<LinkBonus> _linkBonusesSetup;
		[SerializeField]
		private Material _linkActiveFontMaterial;
		[SerializeField]
		private Material _linkNotActiveFontMaterial;
		
		/// <summary>
		/// Keyed by the spawner's zero-based row index; each list holds that row's slot components
		/// in spawn order.
		/// </summary>
		private readonly Dictionary<int, List<EventBattleModifierSlotBehaviour>> _spawnedSlots = new Dictionary<int, List<EventBattleModifierSlotBehaviour>>();
		private HeroProfile _profile;

		private bool IsBattleEventActive => GameMaster.World.BattleEvent.IsEventAvailable();
		private BattleEventMultipliers Multipliers => GameMaster.World.BattleEvent.EventMultipliers;
		private HeroEventMultipliersProfile MultipliersProfile => _profile?.MultipliersProfile;

		/// <summary>
		/// Expects a one-based row number and returns null when the event is unavailable or the row
		/// does not exist.
		/// </summary>
		private List<BattleEventMultiplierSlot> GetSlotsForRow(int rowNo) {
			if (!IsBattleEventActive) {
				return null;
			}

			var row = Multipliers.GetRow(rowNo);
			return row?.GetSlots()?.Values.ToList();
		}
		
		public void OnSlotsSpawned(TemplateSpawnerBehaviour spawner) {
			var spawned = spawner.Spawner.SpawnedObjects;
			_spawnedSlots.Clear();
			
			// Each entry of the spawned array is one row of objects, mapped to their slot
			// components.
			for (int row = 0; row < spawned.Length; row++) {
				var rowSlots = spawned[row];
				_spawnedSlots[row] = rowSlots.Select(x => x.GetComponent<EventBattleModifierSlotBehaviour>()).ToList();
			}
			
			// Re-applies the stored profile so new slots are filled; with a null profile every
			// slot is deactivated.
			Setup(_profile);
		}

		public void Setup(HeroProfile profile) {
			_profile = profile;
			if (!IsBattleEventActive) {
				_isEventNotAvailable.Value = true;
				return;
			}
			
			_isEventNotAvailable.Value = false;
			SetupCurrentMultiplier();
			SetupBonuses();

			foreach (var rowGroup in _spawnedSlots) {
				for (int i = 0, l = rowGroup.Value.Count; i < l; i++) {
					// Key + 1 converts the zero-based cache key to the one-based row number used
					// by GetSlotsForRow.
					SetupSlots(rowGroup.Value, rowGroup.Key + 1);
				}
			}
		}

		private void SetupSlots(List<EventBattleModifierSlotBehaviour> slots, int row) {
			if (slots == null || row < 1) {
				GLog.Info("Slots are null or row is smaller than 1");
				return;
			}
			
			var slotsData = GetSlotsForRow(row);
			for (int i = 0, l = slots.Count; i < l; i++) {
				var slot = slots[i];
				// Extra widgets are hidden: with three widgets and two data entries, widgets 0 and
				// 1 are set up and widget 2 is deactivated.
				if (_profile == null || slotsData == null || slotsData.Count <= i) {
					slot.gameObject.Deactivate();
				} else {
					slot.gameObject.Activate();
					slot.Setup(slotsData[i], _profile);
				}
			}
		}

		private void SetupCurrentMultiplier() {
			var multipliersProfile = MultipliersProfile;
			if (!IsBattleEventActive || multipliersProfile == null) {
				_currentMultiplierLabel.text = string.Empty;
				return;
			}
			
			// A CurrentMultiplier of 2 displays as "x2".
			_currentMultiplierLabel.text = $"x{multipliersProfile.CurrentMultiplier}";
		}

		private void SetupBonuses() {
			if (!IsBattleEventActive) {
				for (int i = 0, l = _linkBonusesSetup.Count; i < l; i++) {
					_linkBonusesSetup[i].Disable();
				}
				return;
			}

			for (int i = 0, l = _linkBonusesSetup.Count; i < l; i++) {
				// Link numbers are one-based, so entry 0 asks for bonus 1; a null profile yields a
				// null bonus and the entry renders as inactive.
				var activeBonus = MultipliersProfile?.GetActiveBonus(i + 1);
				_linkBonusesSetup[i].Setup(activeBonus, _linkActiveFontMaterial, _linkNotActiveFontMaterial);
			}
		}
	}
}
