/*
 * A popup behaviour that holds inspector references to melee and magic resistance slots and their
 * value texts, with no logic of its own.
 */
using TMPro;
using UnityEngine;

namespace Questland {
    public class QLResistanceTipPopupBehaviour : GenericPopupBehaviour {
        [SerializeField] private GameObject _meleeResistSlot;
        [SerializeField] private GameObject _magicResistSlot;
        [SerializeField] private TextMeshProUGUI _meleeResisteTextValue;
        [SerializeField] private TextMeshProUGUI _magicResisteTextValue;
    }
}
