/*
 * Displays four stat strings (health, attack, defense and magic) in their TextMeshPro fields,
 * exactly as the caller formatted them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
	public class CollectionComparasion : MonoBehaviour {
		[SerializeField] private TextMeshProUGUI _healthTextField;
		[SerializeField] private TextMeshProUGUI _attackTextField;
		[SerializeField] private TextMeshProUGUI _defenseTextField;
		[SerializeField] private TextMeshProUGUI _magicTextField;

		public void SetStats(string health, string attack, string defense, string magic) {
			_healthTextField.text = health;
			_attackTextField.text = attack;
			_defenseTextField.text = defense;
			_magicTextField.text = magic;
		}
	}
}
